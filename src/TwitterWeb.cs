/*
 * Implements the shared Twitter interface through HTTP requests keyed by the Facebook user ID.
 * Login asks the server for the user's name, and posting sends the message as a query parameter.
 * Both run as coroutines, so LogIn returns before the result arrives, and OnLoginComplete is
 * called once the login response is parsed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
///	Twitter implementation that logs in and posts through a web server.
/// </summary> 
public class TwitterWeb : TwitterBase
{
	private bool _initialized;

	private bool _isLoggedIn;
	private string _userName = string.Empty;


	public override void Init()
	{
		if (_initialized)
			return;

		_initialized = true;
	}

	protected override void PerformLogIn()
	{
		_userName = string.Empty;

		// Fetch user information through server so we can LogIn
		StartCoroutine(LoginAsync());
	}

	protected override void PerformLogOut()
	{
		_isLoggedIn = false;
		_userName = string.Empty;
	}


	protected override void PerformPostMessage(string __message)
	{
		Debug.Log("TwitterWeb: Posting message to Twitter: " + __message);

		StartCoroutine(PostMessageAsync(__message));
	}

	public override bool IsLoggedIn()
	{
		return _isLoggedIn;
	}

	public override string GetUserName()
	{
		return _userName;
	}


	private IEnumerator LoginAsync()
	{
		Debug.Log("TwitterWeb: Logging in...");

        // Login starts with a fixed 1 s delay before the Facebook ID is read.
        yield return new WaitForSeconds(1);

		string __userID = FacebookBase.Instance.GetUID();
		string __url = "http://wintergames.example//api_twitter/twitter_userinfo.php?user=" + __userID;

		WWW __request = new WWW(__url);
		yield return __request;

		// Reset before parsing so every failure path below reports logged out.
		_isLoggedIn = false;
		_userName = string.Empty;

		// Extract user name from result
		if (string.IsNullOrEmpty(__request.error))
		{
			// Check for failures
			if (__request.text.StartsWith("FAILURE"))
			{
				Debug.LogError("TwitterWeb: Failure fetching user info: " + __request.text);
			}
			else
			{
				// The body must be exactly one key and value. For example, username=rider logs in
				// as rider, while a body with no '=' or with two gives the wrong part count and
				// fails.
				string[] __keyValue = __request.text.Split(new char[] { '=' });

				if (__keyValue.Length != 2)
				{
					Debug.LogError("TwitterWeb: Bad userinfo response format (" + __keyValue.Length + " parts): " + __request.text);
				}
				else if (__keyValue[0] == "username")
				{
					_isLoggedIn = true;
					_userName = __keyValue[1];
					Debug.Log("TwitterWeb: Logged in user: " + _userName);
				}
				else
				{
					Debug.LogError("TwitterWeb: Bad userinfo key/value: " + __request.text);
				}
			}
		}
		else
		{
			Debug.LogError("TwitterWeb: Failed to fetch user info webpage: " + __request.error);
		}

		OnLoginComplete(_isLoggedIn);
	}

	private IEnumerator PostMessageAsync(string __message)
	{
		string __userID = FacebookBase.Instance.GetUID();
		// EscapeURL keeps spaces, ampersands and similar characters in the message from breaking
		// the query string.
		string __url = "http://wintergames.example//api_twitter/twitter_post.php?user=" + __userID + "&message=" + WWW.EscapeURL(__message);

		WWW __request = new WWW(__url);
		yield return __request;

		if (string.IsNullOrEmpty(__request.error))
		{
			// The result is only logged, because PostMessage has already returned true to its
			// caller.
			Debug.Log("TwitterWeb: Post message result: " + __request.text);
		}
		else
		{
			Debug.LogError("TwitterWeb: Post message failed: " + __request.error);
		}
	}

}
