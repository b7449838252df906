// Stand-in for the Android Twitter plug-in (its TwitterAndroid calls): a sign-in service kept in this process.
// init(key, secret) readies it and raises twitterInitializedEvent; showLoginDialog() signs in the account of the
// person at this machine (Environment.UserName) and raises loginDidSucceedEvent; the session is kept until logout().
// postUpdate(status) keeps the status in the session's record and answers requestSucceededEvent with the posted status
// as JSON ({"id":n,"text":status,"user":{"screen_name":name}}), or requestFailedEvent when it cannot be posted.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class TwitterAndroid
{
	private static bool _isInitialized;
	private static string _username;
	private static List<string> _statuses = new List<string>();
	private static JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	// The session's record, for the game's tests.
	internal static List<string> statuses
	{
		get { return _statuses; }
	}

	public static void init(string __consumerKey, string __consumerSecret)
	{
		// the consumer key and secret would sign requests to the service; nothing here is signed
		_isInitialized = true;

		TwitterAndroidManager.RaiseTwitterInitialized();
	}

	public static void showLoginDialog()
	{
		if(!_isInitialized)
		{
			TwitterAndroidManager.RaiseLoginDidFail("TwitterAndroid.init() was not called");
			return;
		}

		_username = Environment.UserName;
		TwitterAndroidManager.RaiseLoginDidSucceed(_username);
	}

	public static void logout()
	{
		_username = null;
	}

	public static bool isLoggedIn()
	{
		return _username != null;
	}

	public static string getUsername()
	{
		return _username != null ? _username : string.Empty;
	}

	public static void postUpdate(string __status)
	{
		if(_username == null)
		{
			TwitterAndroidManager.RaiseRequestFailed("not logged in");
			return;
		}

		if(string.IsNullOrEmpty(__status))
		{
			TwitterAndroidManager.RaiseRequestFailed("empty status");
			return;
		}

		_statuses.Add(__status);

		JsonObject __user = new JsonObject();
		__user["screen_name"] = _username;

		JsonObject __result = new JsonObject();
		__result["id"] = _statuses.Count;
		__result["text"] = __status;
		__result["user"] = __user;

		TwitterAndroidManager.RaiseRequestSucceeded(__result.ToJsonString(_jsonOptions));
	}
}
