using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Security.Cryptography;

 
public class FacebookWeb : FacebookBase
{
	public class ScoreEntry
	{
		public string uid;
		public string name;
		public int score;
		public string pictureURL;
		
		public bool highLight;
	}
	
	private bool _isInitialized;
	
	public FacebookWeb ()
	{
	}
	
	public override bool IsAuthorized()
	{
		return true;
	}
	
	public override void Init(string __appID)
	{
	}
	
	protected override void FetchApplicationUsersFromServer(FacebookBase.FacebookDelegate __handler)
	{
		StartCoroutine(ExecuteFriendRequest(__handler));
		
		Debug.Log("XXXXXXXXXXXXXXXX");
	}
	
	protected override void PerformLogIn(bool __allowAutoLogin)
	{
		OnAuthorized(true);
	}
	
	protected override void PerformLogOut()
	{
		OnAuthorized(false);
	}
	
	protected override void PerformGraphRequest(string __feed, string __httpMethod, Dictionary<string, string> __params)
	{
		Hashtable __paramArray = new Hashtable();
		if(__params != null)
		{
			foreach(KeyValuePair<string,string> __pair in __params)
			{
				__paramArray.Add( __pair.Key, __pair.Value);
			}
		}
		
		StartCoroutine(PerformGraphRequestAsync(__feed, __httpMethod, __paramArray));
	}
	
	private IEnumerator PerformGraphRequestAsync(string __feed, string __httpMethod, Hashtable __params)
	{
		if(__params == null || __params.Count == 0)
		{
			Debug.LogError("FacebookWeb: Tried to perform graph request with no parameters!");
			yield break;
		}
		
		string __jsonDict = MiniJSON.JsonEncode(__params);
		
		if(__jsonDict==null)
		{
			Debug.LogError("Invalid JSON generated from parameters!");
			yield break;
		}
		
		string __url = "http://wintergames.example//api_facebook/facebook_performGraphRequest.php" + "?graphPath=" + WWW.EscapeURL(__feed) + "&httpMethod=" + WWW.EscapeURL(__httpMethod) + "&params=" + WWW.EscapeURL(__jsonDict);
		
		WWW __request = new WWW(__url);
		
		yield return __request;
		
		if(string.IsNullOrEmpty(__request.error))
		{	
			#if GO_CONTENT_PROD

			#else
			Debug.Log("FacebookWeb: Graph request result: " + __request.text);
			#endif
		}
		else
		{
        	#if GO_CONTENT_PROD

        	#else
			Debug.LogError("FacebookWeb: Graph request failed: " + __request.error);
			#endif
		}
	}
	
	private IEnumerator ExecuteFriendRequest(FacebookBase.FacebookDelegate __handler)
	{
        string __url = "http://wintergames.example//api_facebook/facebook_getFriends.php";
        
        
		WWW __request = new WWW(__url);
		
		yield return __request;
		
		ClearUsers();
		
		if(string.IsNullOrEmpty(__request.error))
		{
            #if GO_CONTENT_PROD

            #else
			Debug.Log("FQL result: " + __request.text);
            #endif
            
            
			BuildUserList(__request.text);
		
			if(__handler != null)
			{
				Debug.Log("handler is not null");
				__handler();
			}
			else
				Debug.Log("handler is null");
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
		#if GO_CONTENT_PROD

        #else
		Debug.Log("BuildUserListt: " + __source);
		#endif
		
		
		object __decode = MiniJSON.JsonDecode(__source);
		ArrayList __result = __decode as ArrayList;
        
		if(__result!=null)
		{
            #if GO_CONTENT_PROD

            #else
			Debug.Log("__result.Count: " + __result.Count);
            #endif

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
				else
					Debug.Log("__entry is not Hashtable");
			}
		}
		else
		{
            #if GO_CONTENT_PROD

            #else
			Debug.LogError("FQL result not an ArrayList");
			#endif

		}
	}
}
