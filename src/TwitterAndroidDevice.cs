/*
 * Connects the shared Twitter interface to the Android plugin. Init creates the plugin's manager
 * object once and subscribes to its login, init and request events. Login waits until the plugin
 * reports initialization, and both login results end in OnLoginComplete, which runs the handler
 * passed to LogIn.
 */
using UnityEngine;

public class TwitterAndroidDevice : TwitterBase
{
	private bool _initialized;
	private bool _twitterInitialized;
	private bool _doLogInOnInit;

	public override void Init()
	{
		if (_initialized)
			return;

		Support.CreateObject<TwitterAndroidManager>();	// Instantiate me!

		TwitterAndroidManager.loginDidFailEvent += OnLoginFail;
		TwitterAndroidManager.loginDidSucceedEvent += OnLoginSuccess;
		TwitterAndroidManager.twitterInitializedEvent += OnInitialized;
		TwitterAndroidManager.requestFailedEvent += OnRequestFailed;
		TwitterAndroidManager.requestSucceededEvent += OnRequestSuccess;
		
		_initialized = true;
	}

	protected override void PerformLogIn()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.Log("Twitter: Cannot log in, no internet!");
			OnLoginComplete(false);
			return;
		}
	
		if (!_twitterInitialized)
		{
			Debug.Log("Twitter not initialized, delaying Login automatically");
			// The flag makes OnInitialized retry this login once the plugin reports it is ready.
			_doLogInOnInit = true;

			TwitterAndroid.init("nn", "nn");
			return;
		}

		TwitterAndroid.showLoginDialog();
	}

	protected override void PerformLogOut()
	{
		if (!_twitterInitialized)
		{
			Debug.LogError("Twitter not initialized, cannot log out!");
			return;
		}

		TwitterAndroid.logout();
		// Clearing this makes the next login initialize the plugin again first.
		_twitterInitialized = false;
	}

	protected override void PerformPostMessage(string __message)
	{
		Debug.Log("Twitter: Posting message: " + __message);
		TwitterAndroid.postUpdate(__message);
	}

	public override bool IsLoggedIn()
	{
		return TwitterAndroid.isLoggedIn();
	}

	public override string GetUserName()
	{
		// Returns empty before Init and whenever no user is logged in.
		if (!_initialized)
			return string.Empty;

		if (TwitterAndroid.isLoggedIn())
			return TwitterAndroid.getUsername();
		else
			return string.Empty;
	}


	void OnLoginFail(string __error)
	{
		Debug.LogError("Twitter failed to log in: " + __error);
		OnLoginComplete(false);
	}

	void OnLoginSuccess(string __username)
	{
		Debug.Log("Logged in to Twitter: " + __username);
		OnLoginComplete(true);
	}

	void OnInitialized()
	{
		Debug.Log("Twitter initialized!");
		_twitterInitialized = true;

		// PerformLogIn runs before the flag is cleared. Because _twitterInitialized is already
		// true, it goes straight to the dialog unless the internet check fails.
		if (_doLogInOnInit)
		{
			PerformLogIn();
			_doLogInOnInit = false;
		}
	}

	void OnRequestFailed(string __error)
	{
		Debug.LogError("Twitter request failed: " + __error);
	}

	void OnRequestSuccess(object __result)
	{
		Debug.Log("Twitter request success: " + __result.ToString());
	}
}
