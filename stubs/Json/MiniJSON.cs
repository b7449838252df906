// Stand-in for the MiniJSON library (the Hashtable/ArrayList flavour): JsonDecode turns JSON text into
// Hashtable (objects), ArrayList (arrays), string, double (numbers), bool and null, or null when the text is not JSON;
// JsonEncode writes such values (any IDictionary, any other IEnumerable, strings, numbers, bools, null) as JSON text,
// or gives null when a value cannot be written. Both hand on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON
{
	public static object JsonDecode(string __json)
	{
		if(__json == null)
			return null;

		try
		{
			using(JsonDocument __document = JsonDocument.Parse(__json))
			{
				return ToValue(__document.RootElement);
			}
		}
		catch(JsonException)
		{
			return null;
		}
	}

	public static string JsonEncode(object __json)
	{
		JsonWriterOptions __options = new JsonWriterOptions();
		__options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;

		try
		{
			using(MemoryStream __stream = new MemoryStream())
			{
				using(Utf8JsonWriter __writer = new Utf8JsonWriter(__stream, __options))
				{
					if(!WriteValue(__writer, __json))
						return null;
				}
				return Encoding.UTF8.GetString(__stream.ToArray());
			}
		}
		catch(ArgumentException)
		{
			// e.g. a string with a lone surrogate
			return null;
		}
		catch(InvalidOperationException)
		{
			// nested deeper than the writer allows (e.g. a table holding itself)
			return null;
		}
	}

	private static object ToValue(JsonElement __element)
	{
		switch(__element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable __table = new Hashtable();
				foreach(JsonProperty __property in __element.EnumerateObject())
					__table[__property.Name] = ToValue(__property.Value);
				return __table;
			case JsonValueKind.Array:
				ArrayList __list = new ArrayList();
				foreach(JsonElement __item in __element.EnumerateArray())
					__list.Add(ToValue(__item));
				return __list;
			case JsonValueKind.String:
				return __element.GetString();
			case JsonValueKind.Number:
				return __element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	private static bool WriteValue(Utf8JsonWriter __writer, object __value)
	{
		if(__value == null)
		{
			__writer.WriteNullValue();
			return true;
		}

		string __string = __value as string;
		if(__string != null)
		{
			__writer.WriteStringValue(__string);
			return true;
		}

		if(__value is char)
		{
			__writer.WriteStringValue(__value.ToString());
			return true;
		}

		if(__value is bool)
		{
			__writer.WriteBooleanValue((bool)__value);
			return true;
		}

		if(__value is sbyte || __value is byte || __value is short || __value is ushort || __value is int || __value is long)
		{
			__writer.WriteNumberValue(Convert.ToInt64(__value, CultureInfo.InvariantCulture));
			return true;
		}

		if(__value is uint || __value is ulong)
		{
			__writer.WriteNumberValue(Convert.ToUInt64(__value, CultureInfo.InvariantCulture));
			return true;
		}

		if(__value is float)
		{
			float __float = (float)__value;
			if(!float.IsFinite(__float))
				return false;
			__writer.WriteNumberValue(__float);
			return true;
		}

		if(__value is double)
		{
			double __double = (double)__value;
			if(!double.IsFinite(__double))
				return false;
			__writer.WriteNumberValue(__double);
			return true;
		}

		if(__value is decimal)
		{
			__writer.WriteNumberValue((decimal)__value);
			return true;
		}

		IDictionary __dictionary = __value as IDictionary;
		if(__dictionary != null)
		{
			__writer.WriteStartObject();
			foreach(DictionaryEntry __entry in __dictionary)
			{
				__writer.WritePropertyName(Convert.ToString(__entry.Key, CultureInfo.InvariantCulture));
				if(!WriteValue(__writer, __entry.Value))
					return false;
			}
			__writer.WriteEndObject();
			return true;
		}

		IEnumerable __enumerable = __value as IEnumerable;
		if(__enumerable != null)
		{
			__writer.WriteStartArray();
			foreach(object __item in __enumerable)
			{
				if(!WriteValue(__writer, __item))
					return false;
			}
			__writer.WriteEndArray();
			return true;
		}

		return false;
	}
}
