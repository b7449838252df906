// Stand-in for the ValneZo.JSON library's JSONSerializer: DeserializeObjectArray reads a JSON array of objects into
// a list of dictionaries. Values: string, long (whole numbers), double (other numbers), bool, null, and for nested
// values Dictionary<string, object> and List<object>. Text that is not a JSON array gives an empty list; items that
// are not objects are left out. Hands on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace ValneZo.JSON
{
	public static class JSONSerializer
	{
		public static List<Dictionary<string, object>> DeserializeObjectArray(string __json)
		{
			List<Dictionary<string, object>> __list = new List<Dictionary<string, object>>();

			if(string.IsNullOrEmpty(__json))
				return __list;

			try
			{
				using(JsonDocument __document = JsonDocument.Parse(__json))
				{
					if(__document.RootElement.ValueKind != JsonValueKind.Array)
						return __list;

					foreach(JsonElement __item in __document.RootElement.EnumerateArray())
					{
						if(__item.ValueKind == JsonValueKind.Object)
							__list.Add(ToDictionary(__item));
					}
				}
			}
			catch(JsonException)
			{
				__list.Clear();
			}

			return __list;
		}

		private static Dictionary<string, object> ToDictionary(JsonElement __element)
		{
			Dictionary<string, object> __dictionary = new Dictionary<string, object>();
			foreach(JsonProperty __property in __element.EnumerateObject())
				__dictionary[__property.Name] = ToValue(__property.Value);
			return __dictionary;
		}

		private static object ToValue(JsonElement __element)
		{
			switch(__element.ValueKind)
			{
				case JsonValueKind.Object:
					return ToDictionary(__element);
				case JsonValueKind.Array:
					List<object> __list = new List<object>();
					foreach(JsonElement __item in __element.EnumerateArray())
						__list.Add(ToValue(__item));
					return __list;
				case JsonValueKind.String:
					return __element.GetString();
				case JsonValueKind.Number:
					long __long;
					if(__element.TryGetInt64(out __long))
						return __long;
					return __element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
