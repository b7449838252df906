// Stand-in for the Unity engine: WWW does its HTTP request for real (System.Net.Http). No request leaves this machine:
// GAME_SERVER (host:port) sends every request for another host to that server (the server stand-in on 127.0.0.1),
// keeping the path, the query and the asked host in the Host header; unset, such requests fail with an error.
using System;
using System.Net.Http;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly string _url;
		byte[] _bytes = new byte[0];
		string _error;

		/// <summary>Runs the request to its end before it returns, so that isDone holds at once.</summary>
		public WWW(string url)
		{
			_url = url;
			try
			{
				Uri u = new Uri(url);
				HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, Route(u));
				req.Headers.Host = u.Authority;
				using (HttpResponseMessage res = _client.Send(req))
				{
					_bytes = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { _error = e.InnerException != null ? e.InnerException.Message : e.Message; }
		}
		static Uri Route(Uri u)
		{
			if (u.IsLoopback) return u;
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server)) throw new InvalidOperationException("no route to " + u.Host + " (GAME_SERVER is not set)");
			UriBuilder b = new UriBuilder(u) { Scheme = "http" };
			string[] hp = server.Split(':');
			b.Host = hp[0]; b.Port = hp.Length > 1 ? int.Parse(hp[1]) : 80;
			return b.Uri;
		}

		public string url { get { return _url; } }
		public bool isDone { get { return true; } }
		public float progress { get { return 1; } }
		public string error { get { return _error; } }
		public byte[] bytes { get { return _bytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
		/// <summary>The answer as a picture (a blank 8x8 one when it is no PNG, as Unity gives a placeholder).</summary>
		public Texture2D texture { get { return Texture2D.FromPNG(_bytes) ?? new Texture2D(8, 8); } }
		public void LoadImageIntoTexture(Texture2D t) { t.LoadImage(_bytes); }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
		public void Dispose() { }
	}
}
