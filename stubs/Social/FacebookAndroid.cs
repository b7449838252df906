// Stand-in for the Android Facebook plug-in (its FacebookAndroid calls): a sign-in service kept in this process.
// init() readies it; login() opens a session with a fresh access token and raises FacebookManager.sessionOpenedEvent;
// the session is kept until logout(). Permissions are granted as they are requested (reauthorizeWithPublishPermissions,
// then dialogCompletedEvent). A graph request is checked against the session (open; a publish permission for a POST)
// and kept in the session's record with the id it is answered with; the game reads no answer from it.
// The friends list is not fetched here: the game asks the social graph host for it itself, with getAccessToken().
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FacebookAndroid
{
	internal class GraphRequest
	{
		public string id;
		public string path;
		public string method;
		public Dictionary<string, string> parameters;
	}

	private static bool _isInitialized;
	private static string _accessToken;
	private static List<string> _permissions = new List<string>();
	private static FacebookSessionDefaultAudience _defaultAudience = FacebookSessionDefaultAudience.Friends;
	private static List<GraphRequest> _graphRequests = new List<GraphRequest>();

	// The session's record, for the game's tests.
	internal static List<GraphRequest> graphRequests
	{
		get { return _graphRequests; }
	}

	internal static FacebookSessionDefaultAudience defaultAudience
	{
		get { return _defaultAudience; }
	}

	public static void init()
	{
		_isInitialized = true;
	}

	public static bool isSessionValid()
	{
		return _accessToken != null;
	}

	public static void login()
	{
		if(!_isInitialized)
		{
			FacebookManager.RaiseLoginFailed("FacebookAndroid.init() was not called");
			return;
		}

		if(_accessToken == null)
		{
			_accessToken = Guid.NewGuid().ToString("N");
			_permissions.Clear();
		}

		FacebookManager.RaiseSessionOpened();
	}

	public static void logout()
	{
		_accessToken = null;
		_permissions.Clear();
	}

	public static List<string> getSessionPermissions()
	{
		return new List<string>(_permissions);
	}

	public static void reauthorizeWithPublishPermissions(string[] __permissions, FacebookSessionDefaultAudience __defaultAudience)
	{
		if(_accessToken == null)
		{
			FacebookManager.RaiseDialogFailed("no open session to reauthorize");
			return;
		}

		if(__permissions != null)
		{
			foreach(string __permission in __permissions)
			{
				if(!string.IsNullOrEmpty(__permission) && !_permissions.Contains(__permission))
					_permissions.Add(__permission);
			}
		}
		_defaultAudience = __defaultAudience;

		FacebookManager.RaiseDialogCompleted();
	}

	public static void graphRequest(string __graphPath, string __httpMethod, Dictionary<string, string> __parameters)
	{
		if(_accessToken == null)
		{
			Debug.LogWarning("FacebookAndroid: graph request " + __graphPath + " failed: no open session");
			return;
		}

		string __method = string.IsNullOrEmpty(__httpMethod) ? "GET" : __httpMethod.ToUpperInvariant();
		if(__method != "GET" && !HasPublishPermission())
		{
			Debug.LogWarning("FacebookAndroid: graph request " + __method + " " + __graphPath + " failed: no publish permission");
			return;
		}

		GraphRequest __request = new GraphRequest();
		__request.id = (_graphRequests.Count + 1).ToString();
		__request.path = __graphPath;
		__request.method = __method;
		__request.parameters = __parameters != null ? new Dictionary<string, string>(__parameters) : new Dictionary<string, string>();
		_graphRequests.Add(__request);

		Debug.Log("FacebookAndroid: graph request " + __method + " " + __graphPath + " done, id " + __request.id);
	}

	public static string getAccessToken()
	{
		return _accessToken != null ? _accessToken : string.Empty;
	}

	private static bool HasPublishPermission()
	{
		foreach(string __permission in _permissions)
		{
			if(__permission.StartsWith("publish_", StringComparison.Ordinal))
				return true;
		}
		return false;
	}
}
