using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FacebookAndroidDevice : FacebookBase
{
	private bool _isInitialized;
	
	public FacebookAndroidDevice ()
	{
	}
	
	public override bool IsAuthorized()
	{
		return FacebookAndroid.isSessionValid();
	}
	
	public override void Init(string __appID)
	{
		if(_isInitialized)
		{
			return;
		}
		FacebookManager.sessionOpenedEvent += OnAuthSuccess;
        FacebookManager.loginFailedEvent += OnAuthFail;
        FacebookManager.dialogFailedEvent += OnDialogFail;
        FacebookManager.dialogDidNotCompleteEvent += OnDialogCancel;
        FacebookManager.dialogCompletedEvent += OnDialogCompleted;
		
        FacebookAndroid.init();
		
		_isInitialized = true;
	}
	
	protected override void FetchApplicationUsersFromServer(FacebookBase.FacebookDelegate __handler)
	{
		StartCoroutine(ExecuteFriendRequest(__handler));
	}
	
	protected override void PerformLogIn(bool __allowAutoLogin)
	{
        if(__allowAutoLogin && FacebookAndroid.isSessionValid())
        {
            OnAuthorized(true);
        }
        else
        {
        	FacebookAndroid.login();
		}
	}
	
	protected override void PerformLogOut()
	{
		OnAuthorized(false);
        FacebookAndroid.logout();
    }
	
	protected override void PerformGraphRequest(string __feed, string __httpMethod, Dictionary<string, string> __params)
    {
        bool __haveShare = false;
		
        foreach (string __perm in FacebookAndroid.getSessionPermissions())
        {
            if (__perm == "publish_stream")
            {
                __haveShare = true;
                break;
            }
        }

        if(!__haveShare)
    	{
        	FacebookAndroid.reauthorizeWithPublishPermissions(new string[] { "publish_stream" }, FacebookSessionDefaultAudience.Friends);
    	}
        
		StartCoroutine(PerformPostMessage(__feed, __httpMethod, __params));
    }
	
	private static IEnumerator PerformPostMessage(string __feed, string __httpMethod, Dictionary<string, string> __params)
	{
		// hack to avoid the "double post message" android bug
		yield return new WaitForSeconds(1.0f);
        FacebookAndroid.graphRequest(__feed, __httpMethod, __params);
	}
	
	private void OnAuthSuccess()
	{
		#if GO_CONTENT_PROD

        #else
		Debug.Log("FACEBOOK LOGGED IN");
		#endif
		
		OnAuthorized(true);
	}
	
	 private void OnAuthFail(string error)
    {
        #if GO_CONTENT_PROD

        #else
			Debug.Log("FACEBOOK LOGIN ERROR! : " + error);
		#endif
		
		OnAuthorized(false);
    }
    
	private void OnDialogFail(string error)
	{
        #if GO_CONTENT_PROD

        #else
		Debug.Log("FACEBOOK LOGIN DIALOG FAIL: " + error);
		#endif
		
		OnAuthorized(false);
	}
	
	private void OnDialogCancel()
	{
        #if GO_CONTENT_PROD

        #else
		// User canceled login dialog
		Debug.Log("FACEBOOK LOGIN DIALOG CANCELLED");
		#endif
		
		OnAuthorized(false);
	}
	
	private void OnDialogCompleted()
	{
        #if GO_CONTENT_PROD

        #else
		Debug.Log("FACEBOOK DIALOG SUCCESS!");
		#endif
	}
		
	private IEnumerator ExecuteFriendRequest(FacebookBase.FacebookDelegate __handler)
	{
		string __fql = "SELECT me(), uid, name, first_name, middle_name, last_name, is_app_user, pic_square FROM user WHERE (uid = me() OR uid IN (SELECT uid2 FROM friend WHERE uid1 = me())) AND is_app_user = 1";
		
        __fql = WWW.EscapeURL(__fql);

        string __sessionToken = FacebookAndroid.getAccessToken();
        __sessionToken = Uri.EscapeUriString(__sessionToken);
        string __url = "https://api.facebook.com/method/fql.query?access_token=" + __sessionToken + "&query=" + __fql + "&format=json";
        		
        
		WWW __request = new WWW(__url);
        
		yield return __request;
		
		ClearUsers();
		
		if(string.IsNullOrEmpty(__request.error))
		{
			BuildUserList(__request.text);
			
			if(__handler != null)
				__handler();
		}
		else
		{
            #if GO_CONTENT_PROD

            #else
			Debug.Log("FQL error: " + __request.error);
            #endif

			if(__handler != null)
				__handler();
		}
	}
	
	private void BuildUserList(string __source)
	{
		object __decode = MiniJSON.JsonDecode(__source);
		ArrayList __result = __decode as ArrayList;
        
		if(__result!=null)
		{
			for(int i=0; i<__result.Count; i++)
			{
				Hashtable __entry = __result[i] as Hashtable;
				if(__entry != null)
				{
					string __me = __entry.ContainsKey("me") ? __entry["me"].ToString() : string.Empty;
					string __uid = __entry.ContainsKey("uid") ? __entry["uid"].ToString() : string.Empty;
					string __name = __entry.ContainsKey("name") ? __entry["name"].ToString() : string.Empty;
					string __pic = __entry.ContainsKey("pic_square") ? __entry["pic_square"].ToString() : string.Empty;
					
					AddUser(__me == __uid, __uid, __name, __pic);
				}
			}
		}
		else
		{
            #if GO_CONTENT_PROD

            #else
			Debug.LogError("FQL result not an ArrayList: " + __source);
			#endif

		}
	}
}
