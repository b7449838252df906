// Stand-in for the game's servers (the score service, the score pages, the studio's lobby, the web social api and the
// social graph's friend query and pictures): one plain HTTP server on 127.0.0.1 that answers each page the game asks
// for from what it was sent and stored (in memory). Start() takes a free port and sets GAME_SERVER in this process,
// so that WWW sends the requests for the game's hosts here; Stop() closes the port (the server is down).
// Ids are made as the game checks them: "rp_<body>_<check>", check = characters 5-9 of md5(salt + "rp_" + body);
// score and event reports are kept only when their hash is md5 of the salt and the values, as the game makes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

public class GameServer
{
	/// <summary>A person of the social graph: signed in with a token (the device plug-in's, or "web" for the web api).</summary>
	public class User
	{
		public string uid;
		public string name;
		public string token;
	}

	// what was sent and stored
	public readonly List<string> ids = new List<string>();
	public readonly List<Dictionary<string, string>> scores = new List<Dictionary<string, string>>();
	public readonly List<Dictionary<string, string>> events = new List<Dictionary<string, string>>();
	public readonly List<Dictionary<string, string>> achievements = new List<Dictionary<string, string>>();
	public readonly List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();
	public readonly List<User> users = new List<User>();

	/// <summary>
	/// Any path ending in /picture, whatever user id or type it names, gets these same bytes in
	/// this stub, unlike the Facebook Graph API, which gives that user's own profile picture.
	/// </summary>
	private static readonly byte[] _picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII=");
	private readonly string _salt;
	private readonly string _oldSalt;
	private readonly TcpListener _listener;
	private readonly object _lock = new object();

	public int port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

	private GameServer(string __salt, string __oldSalt)
	{
		_salt = __salt;
		_oldSalt = __oldSalt;
		_listener = new TcpListener(IPAddress.Loopback, 0);
	}

	/// <summary>Starts a server on a free port of 127.0.0.1 with the game's salts and points GAME_SERVER at it.</summary>
	public static GameServer Start(string __salt, string __oldSalt)
	{
		GameServer __server = new GameServer(__salt, __oldSalt);
		__server._listener.Start();
		Thread __thread = new Thread(__server.Serve);
		__thread.IsBackground = true;
		__thread.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + __server.port);
		return __server;
	}

	/// <summary>Closes the port; GAME_SERVER still points at it, so the game's requests fail.</summary>
	public void Stop()
	{
		_listener.Stop();
	}

	private void Serve()
	{
		while (true)
		{
			TcpClient __client;
			try { __client = _listener.AcceptTcpClient(); }
			catch (SocketException) { return; }
			catch (ObjectDisposedException) { return; }
			catch (InvalidOperationException) { return; }
			using (__client)
			{
				try { Answer(__client.GetStream()); }
				catch (IOException) { }
			}
		}
	}

	private void Answer(NetworkStream __stream)
	{
		StreamReader __reader = new StreamReader(__stream, Encoding.ASCII);
		string[] __line = (__reader.ReadLine() ?? string.Empty).Split(' ');
		string __host = string.Empty;
		string __header;
		while (!string.IsNullOrEmpty(__header = __reader.ReadLine()))
		{
			if (__header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
				__host = __header.Substring(5).Trim();
		}

		string __target = __line.Length > 1 ? __line[1] : "/";
		int __q = __target.IndexOf('?');
		string __path = "/" + (__q < 0 ? __target : __target.Substring(0, __q)).Trim('/');
		Dictionary<string, string> __query = Query(__q < 0 ? string.Empty : __target.Substring(__q + 1));

		int __status = 200;
		string __type = "text/plain; charset=utf-8";
		byte[] __body;
		lock (_lock)
		{
			string __text = Page(__path, __query, ref __status, ref __type);
			__body = __text != null ? Encoding.UTF8.GetBytes(__text) : _picture;
		}

		string __head = "HTTP/1.1 " + __status + (__status == 200 ? " OK" : __status == 404 ? " Not Found" : " Bad Request") + "\r\n" +
			"Content-Type: " + __type + "\r\nContent-Length: " + __body.Length + "\r\nConnection: close\r\n\r\n";
		byte[] __headBytes = Encoding.ASCII.GetBytes(__head);
		__stream.Write(__headBytes, 0, __headBytes.Length);
		__stream.Write(__body, 0, __body.Length);
		Console.Error.WriteLine("server: " + __host + __path + " " + __status);
	}

	private static Dictionary<string, string> Query(string __query)
	{
		Dictionary<string, string> __values = new Dictionary<string, string>();
		foreach (string __pair in __query.Split('&'))
		{
			if (__pair.Length == 0)
				continue;
			int __eq = __pair.IndexOf('=');
			string __key = __eq < 0 ? __pair : __pair.Substring(0, __eq);
			__values[Unescape(__key)] = __eq < 0 ? string.Empty : Unescape(__pair.Substring(__eq + 1));
		}
		return __values;
	}

	private static string Unescape(string __s)
	{
		return Uri.UnescapeDataString(__s.Replace('+', ' '));
	}

	private static string Get(Dictionary<string, string> __query, string __key)
	{
		string __value;
		return __query.TryGetValue(__key, out __value) ? __value : string.Empty;
	}

	private static string MD5Hex(string __source)
	{
		return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(__source)));
	}

	/// <summary>The page's text (null for a picture); status and content type are set when not 200 and plain text.</summary>
	private string Page(string __path, Dictionary<string, string> __query, ref int __status, ref string __type)
	{
		string[] __report = { "id_facebook", "id_twitter", "id_gamecenter", "id_ios", "id_android", "id_supplied", "devicetype", "deviceinfo" };

		switch (__path)
		{
			case "/generate_id.php":
				string __body = Guid.NewGuid().ToString("N");
				string __id = "rp_" + __body + "_" + MD5Hex(_salt + "rp_" + __body).Substring(5, 5);
				ids.Add(__id);
				return __id;

			case "/score_register.php":
				return Keep(scores, __query, MD5Hex(_salt + Join(__query, new[] { "score", "time", "levelindex" }.Concat(__report).Append("duplicate"))), ref __status);

			case "/event_register.php":
				return Keep(events, __query, MD5Hex(_salt + Join(__query, new[] { "type", "data1", "data2", "data3" }.Concat(__report))), ref __status);

			case "/insert.php":
				if (Get(__query, "key") == "achievement")
					return Keep(achievements, __query, MD5Hex(_oldSalt + "achievement" + Join(__query, new[] { "value", "uid" })), ref __status);
				string __result = Keep(scores, __query, MD5Hex(_oldSalt + Join(__query, new[] { "score", "time", "key2", "uid" })), ref __status);
				if (__status == 200)
				{
					scores[scores.Count - 1]["levelindex"] = Get(__query, "key2");
					scores[scores.Count - 1]["id_facebook"] = Get(__query, "uid");
				}
				return __result;

			case "/scoreJSON.php":
				__type = "application/json";
				int __page, __pages;
				List<Dictionary<string, object>> __rows = ScorePage(__query, out __page, out __pages);
				__rows.Insert(0, new Dictionary<string, object> { { "pageNum", __page }, { "totalPages", __pages } });
				return JsonSerializer.Serialize(__rows);

			case "/score.php":
				__type = "text/html; charset=utf-8";
				StringBuilder __html = new StringBuilder("<html><body><table>");
				foreach (Dictionary<string, object> __row in ScorePage(__query, out __page, out __pages))
					__html.Append("<tr><td>" + __row["num"] + "</td><td>" + WebUtility.HtmlEncode((string)__row["name"]) + "</td><td>" + __row[Get(__query, "key") == "time" ? "time" : "score"] + "</td></tr>");
				return __html.Append("</table><p>" + __page + "/" + __pages + "</p></body></html>").ToString();

			case "/inGameLobby.php":
				__type = "text/html; charset=utf-8";
				return "<html><body><h1>" + WebUtility.HtmlEncode(Get(__query, "game")) + "</h1><p>" + WebUtility.HtmlEncode(Get(__query, "category") + " " + Get(__query, "platform") + " " + Get(__query, "language")) +
					"</p><a href=\"callback://gotoRP\">studio</a> <a href=\"callback://closelobby\">close</a></body></html>";

			case "/method/fql.query":
				__type = "application/json";
				if (Get(__query, "access_token").Length == 0)
				{
					__status = 400;
					return "{\"error_code\":190,\"error_msg\":\"no access token\"}";
				}
				return Friends(UserFor(Get(__query, "access_token")));

			case "/api_facebook/facebook_getFriends.php":
				__type = "application/json";
				return Friends(UserFor("web"));

			case "/api_facebook/facebook_performGraphRequest.php":
				posts.Add(__query);
				return "{\"id\":\"" + posts.Count + "\"}";

			case "/api_twitter/twitter_userinfo.php":
				User __user = users.Find(u => u.uid == Get(__query, "user"));
				return __user != null ? "username=" + __user.name.Replace(" ", "") : "FAILURE: unknown user";

			case "/api_twitter/twitter_post.php":
				if (!users.Exists(u => u.uid == Get(__query, "user")))
					return "FAILURE: unknown user";
				posts.Add(__query);
				return "OK";
		}

		if (__path.EndsWith("/picture"))
		{
			__type = "image/png";
			return null;
		}

		__status = 404;
		return "not found";
	}

	private static string Join(Dictionary<string, string> __query, IEnumerable<string> __keys)
	{
		StringBuilder __s = new StringBuilder();
		foreach (string __key in __keys)
			__s.Append(Get(__query, __key));
		return __s.ToString();
	}

	private static string Keep(List<Dictionary<string, string>> __list, Dictionary<string, string> __query, string __hash, ref int __status)
	{
		if (Get(__query, "hash") != __hash && Get(__query, "security") != __hash)
		{
			__status = 400;
			return "FAILURE: bad hash";
		}
		__list.Add(__query);
		return "OK";
	}

	private User UserFor(string __token)
	{
		User __user = users.Find(u => u.token == __token);
		if (__user == null)
		{
			__user = new User();
			__user.uid = (100000000000001L + users.Count).ToString();
			__user.name = "User " + (users.Count + 1);
			__user.token = __token;
			users.Add(__user);
		}
		return __user;
	}

	/// <summary>The friend query's answer: the user and every other user of the game (all are friends here).</summary>
	private string Friends(User __me)
	{
		List<Dictionary<string, object>> __list = new List<Dictionary<string, object>>();
		foreach (User __user in users)
		{
			__list.Add(new Dictionary<string, object> {
				{ "me", __me.uid }, { "uid", __user.uid }, { "name", __user.name }, { "is_app_user", 1 },
				{ "pic_square", "https://graph.facebook.com/" + __user.uid + "/picture?type=square" } });
		}
		return JsonSerializer.Serialize(__list);
	}

	/// <summary>One page of the best score (or time) of each player, best first, of the friends when asked.</summary>
	private List<Dictionary<string, object>> ScorePage(Dictionary<string, string> __query, out int __page, out int __pages)
	{
		bool __byTime = Get(__query, "key") == "time";
		string[] __friends = Get(__query, "friends").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		int __limit;
		if (!int.TryParse(Get(__query, "limit"), out __limit) || __limit < 1)
			__limit = 25;

		List<Dictionary<string, string>> __best = new List<Dictionary<string, string>>();
		foreach (IGrouping<string, Dictionary<string, string>> __player in scores.GroupBy(s => Get(s, "id_facebook").Length > 0 ? Get(s, "id_facebook") : Get(s, "id_supplied")))
		{
			if (__friends.Length > 0 && !__friends.Contains(Get(__player.First(), "id_facebook")))
				continue;
			__best.Add(__byTime ? __player.OrderBy(s => Number(s, "time")).First() : __player.OrderByDescending(s => Number(s, "score")).First());
		}
		__best = __byTime ? __best.OrderBy(s => Number(s, "time")).ToList() : __best.OrderByDescending(s => Number(s, "score")).ToList();

		__pages = Math.Max(1, (__best.Count + __limit - 1) / __limit);
		if (!int.TryParse(Get(__query, "page"), out __page))
			__page = 1;
		__page = Math.Min(Math.Max(__page, 1), __pages);

		List<Dictionary<string, object>> __rows = new List<Dictionary<string, object>>();
		for (int i = (__page - 1) * __limit; i < Math.Min(__best.Count, __page * __limit); i++)
		{
			string __facebookID = Get(__best[i], "id_facebook");
			User __user = users.Find(u => u.uid == __facebookID);
			string __name = __user != null ? __user.name : Get(__best[i], "id_twitter").Length > 0 ? Get(__best[i], "id_twitter") : "Player";
			__rows.Add(new Dictionary<string, object> {
				{ "num", i + 1 }, { "name", __name }, { "facebook_id", __facebookID },
				{ "score", (int)Number(__best[i], "score") }, { "time", Number(__best[i], "time") } });
		}
		return __rows;
	}

	private static double Number(Dictionary<string, string> __values, string __key)
	{
		double __number;
		return double.TryParse(Get(__values, __key).Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out __number) ? __number : 0;
	}
}
