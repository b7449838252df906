/*
 * Simulates Twitter for the editor path. Login succeeds at once with a fixed user name, so the
 * LogIn handler runs inside the LogIn call itself, and posting only writes the message to the log.
 */
using UnityEngine;

/// <summary>
///	Default Twitter implementation that "posts" to a dummy user.
/// </summary> 
public class TwitterDefault : TwitterBase
{
	private bool _initialized;

	// Simulate login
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
		_isLoggedIn = true;
		_userName = "Default User";

		OnLoginComplete(true);
	}

	protected override void PerformLogOut()
	{
		_isLoggedIn = false;
		_userName = string.Empty;
	}

	protected override void PerformPostMessage(string __message)
	{
		Debug.Log("Simulated message to Twitter: " + __message);
	}

	public override bool IsLoggedIn()
	{
		return _isLoggedIn;
	}

	public override string GetUserName()
	{
		return _userName;
	}

}
