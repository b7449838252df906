using System.Collections.Generic;
using UnityEngine;

public abstract class FacebookBase : MonoBehaviour
{
	public delegate void FacebookDelegate();
	
	public class User
	{
	    public string uid;
	    public string name;
	    public string first_name;
	    public string middle_name;
	    public string last_name;
	    public string pictureURL;
	    public int score;
		public bool isMe;
		
		public User() {}
		
		public User(string __uid, string __name, string __first_name, string __middle_name, string __last_name, string __pictureURL)
		{
			uid = __uid;
			name = __name;
			first_name = __first_name;
			last_name = __last_name;
			middle_name = __middle_name;
			pictureURL = __pictureURL;
		}
	}
	
	private static FacebookBase _instance;
	public static FacebookBase Instance
	{
		get
		{
			if(_instance == null)
			{
				if(Application.isEditor)
				{
			    	_instance = Support.CreateObject<FacebookDefault>("_FacebookDefault");
				}	
				else
				{
			    	_instance = Support.CreateObject<FacebookAndroidDevice>("_FacebookAndroidDevice");
				}
			    _instance.Init("YOUR_FACEBOOK_APP_ID");
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	
	public abstract bool IsAuthorized();
	public abstract void Init(string __appID);
	
	protected int _self = -1;
	protected FacebookBase.User[] _emptyUserList = new FacebookBase.User[0];
	protected List<FacebookBase.User> _users;
	
	protected abstract void FetchApplicationUsersFromServer(FacebookBase.FacebookDelegate __handler);
	protected abstract void PerformLogIn(bool __allowAutoLogin);
	protected abstract void PerformLogOut();
	protected abstract void PerformGraphRequest(string __feed, string __httpMethod, Dictionary<string, string> __params);
	
	

	protected void ClearUsers()
	{
		_self = -1;
		_users = null;	
	}
	
	protected void AddUser(bool __authorizedUser, string __uid, string __name, string __pictureURL)
	{
		if(_users==null)
			_users = new List<User>();

		User __user = new User();
		__user.uid = __uid;
		__user.name = __name;
		__user.pictureURL = __pictureURL;
		
		if(__authorizedUser)
		{
			if(_self != -1)
				Debug.LogError("Tried to set multiple users as authorized!");
			else
			{
				__user.isMe = true;
				_self = _users.Count;
			}
		}

		_users.Add(__user);
	}
	
	private FacebookBase.FacebookDelegate _loginHandler;
	
	public void AutoLogin()
	{
		bool __autologin = PlayerPrefs.GetInt("facebookautologin", 0) != 0;
        if(__autologin)
        {
			PerformLogIn(true);
        }
	}
	
	public void LogIn(FacebookBase.FacebookDelegate __handler)
	{
		_loginHandler = __handler;
		PerformLogIn(false);
	}
	
	public void LogInAutomatically(FacebookBase.FacebookDelegate __handler)
	{
		_loginHandler = __handler;
		
		if(IsLoggedIn())
		{
			if(_loginHandler != null)
				_loginHandler();
			
			_loginHandler = null;
		}
		else
		{
			PerformLogIn(true);
		}
	}
	
	public void LogOut()
	{
		PlayerPrefs.SetInt("facebookautologin", 0);
		PerformLogOut();
		ClearUsers();
		
		EventDispatcher.SendEvent("FacebookLoggedOut", null);
	}
	
	protected void OnAuthorized(bool __success)
	{
		if(__success)
		{
			#if GO_CONTENT_PROD

			#else
			Debug.Log("Facebook authorization succeded, fetching friends");
			#endif

			FetchApplicationUsersFromServer(new FacebookBase.FacebookDelegate(OnLoginComplete));
		}
		else
		{
			if(_loginHandler != null)
				_loginHandler();
			
			_loginHandler = null;

			
			PlayerPrefs.SetInt("facebookautologin", 0);
		}
    }
	
	protected void OnLoginComplete()
	{
		#if GO_CONTENT_PROD

	    #else
		Debug.Log("OnLoginComplete " + IsUserListAvailable());
		#endif
		
		if(IsUserListAvailable())
		{
			PlayerPrefs.SetInt("facebookautologin", 1);
			

			EventDispatcher.SendEvent("FacebookLoggedIn", null);
		}
		else
		{
			PerformLogOut();
		}
	
		if(_loginHandler != null)
			_loginHandler();
		
		_loginHandler = null;
	}
	
	public bool FetchApplicationUsers(FacebookBase.FacebookDelegate __handler, bool __forceUpdate)
	{
		if(!IsAuthorized())
			return false;
		
		if(!__forceUpdate && IsUserListAvailable())
		{
			if(__handler != null)
			{
				__handler();
				return true;
			}
		}
		else
		{
			FetchApplicationUsersFromServer(__handler);
		}
		
		return true;
	}
	
	public FacebookBase.User GetSelf()
	{
		if(IsAuthorized() && _users!=null && _self < _users.Count && _self >= 0)
			return _users[_self];
		
		return null;
	}
	
	public FacebookBase.User[] GetUserList()
	{
		if(_users==null || !IsAuthorized())
			return _emptyUserList;
		
		return _users.ToArray();
	}
	
	public string GetUserListIDs()
	{
		string __ret = string.Empty;
		
		if(!IsAuthorized())
			return __ret;
		
		if(_users==null || _users.Count == 0)
			return __ret;
		
		if(_users.Count > 0)
		{
			__ret = _users[0].uid.ToString();

			for(int i=1; i<_users.Count; i++)
			{
				__ret += "," + _users[i].uid.ToString();
			}
		}
		
		return __ret;
	}

	
	public bool IsUserListAvailable()
	{
		if(!IsAuthorized())
			return false;
		
		if(_users==null || _users.Count == 0)
			return false;
		
		return true;
	}
	
	public string GetUID()
	{
		if(!IsAuthorized())
			return string.Empty;
	
		FacebookBase.User __user = GetSelf();
		if(__user != null)
			return __user.uid;
		else
			return string.Empty;
	}
	
	public bool IsLoggedIn()
	{
		return IsAuthorized() && IsUserListAvailable();
	}
	
	public bool IsWorking()
	{
		return IsAuthorized() && !IsUserListAvailable();
	}
	

	
	public void PostMessage(string __user, string __name, string __link, string __caption, string __description, string __userMessage, string __image)
	{
		#if GO_PROD

		#else
		Debug.Log("Post to Facebook: " + __userMessage);
		#endif
		
		string __feed = "/" + __user + "/feed/";

		Dictionary<string, string> __params = new Dictionary<string, string>();
		Debug.Log("----> " + __link);
		__params.Add("name", __name);
		__params.Add("link", __link);
        __params.Add("caption", __caption);

		if(!string.IsNullOrEmpty(__description))
			__params.Add("description", __description);  
		
		if(!string.IsNullOrEmpty(__userMessage))
			__params.Add("message", __userMessage);  
		
		if(!string.IsNullOrEmpty(__image))
			__params.Add("picture", __image);  
		
		PerformGraphRequest(__feed, "POST", __params);
	}
}
