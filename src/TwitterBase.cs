using UnityEngine;

public abstract class TwitterBase : MonoBehaviour
{
	// Singleton instance
	private static TwitterBase _instance;

	// Delegate for what to do when a login attempt completes
	public delegate void TwitterDelegate();
	private TwitterDelegate _loginHandler;


	public abstract void Init();

	protected abstract void PerformLogIn();
	protected abstract void PerformLogOut();
	protected abstract void PerformPostMessage(string __message);
	public abstract bool IsLoggedIn();
	public abstract string GetUserName();


	public static TwitterBase Instance
	{
		get
		{
			if (_instance == null)
			{
                if (Application.isEditor)
                {
                    _instance = Support.CreateObject<TwitterDefault>();
                }
                else
                {
                    _instance = Support.CreateObject<TwitterAndroidDevice>();
                }

				_instance.Init();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}

	/// <summary>
	/// Post a message to Twitter if we are logged in.
	/// </summary>
	/// <param name="__message">The message to include.</param>
	/// <returns>Whether we could post to Twitter.</returns>
	public bool PostMessage(string __message)
	{
		if (!IsLoggedIn())
			return false;

		PerformPostMessage(__message);

		return true;
	}

	/// <summary>
	/// Log in to Twitter with the given delegate called when done, or immediately if already logged in.
	/// </summary>
	/// <param name="__handler">, the delegate to call when done.</param>
	public void LogIn(TwitterDelegate __handler)
	{
		if (IsLoggedIn())
		{
			if (__handler != null)
				__handler();
			_loginHandler = null;
		}
		else
		{
			_loginHandler = __handler;
			PerformLogIn();
		}
	}

	// Force logout.
	public void LogOut()
	{
		PerformLogOut();
	}

	/// <summary>
	/// Called when we have completed a login attempt, either successful or not.
	/// </summary>
	/// <param name="__success">Whether login succeeded.</param>
	protected void OnLoginComplete(bool __success)
	{
		if (_loginHandler != null)
			_loginHandler();
		_loginHandler = null;
	}

}
