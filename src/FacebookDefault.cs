using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
public class FacebookDefault : FacebookBase
{
	private bool _isAuthorized;
	
	public FacebookDefault ()
	{
	}
	
	public override bool IsAuthorized()
	{
		return _isAuthorized;
	}
	
	public override void Init(string __appID)
	{
	}
	
	protected override void FetchApplicationUsersFromServer(FacebookBase.FacebookDelegate __handler)
	{
		StartCoroutine(SimulateFriendRequest(__handler));
	}
	
	protected override void PerformLogIn(bool __allowAutoLogin)
	{
		_isAuthorized = true;
		OnAuthorized(true);
	}
	
	protected override void PerformLogOut()
	{
		_isAuthorized = false;
		OnAuthorized(false);
	}
	
	protected override void PerformGraphRequest(string __feed, string __httpMethod, Dictionary<string, string> __params)
	{
		Debug.Log("Facebook Graph request: " + __feed);
	}
	
	private IEnumerator SimulateFriendRequest(FacebookBase.FacebookDelegate __handler)
	{
		yield return new WaitForSeconds(1);
		
		#if GO_CONTENT_PROD

        #else
		
		string __type = "q";
		
		ClearUsers();
		
		AddUser(true, "100000000000001", "Demo Self", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10001_100000000000001_1_"+__type+".jpg");
		AddUser(false, "100000000000002", "Demo Friend Two", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10002_100000000000002_2_"+__type+".jpg");
		AddUser(false, "100000000000003", "Demo Friend Three", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10003_100000000000003_3_"+__type+".jpg");
		AddUser(false, "100000000000004", "Demo Friend Four", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10004_100000000000004_4_"+__type+".jpg");
		AddUser(false, "100000000000005", "Demo Friend Five", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10005_100000000000005_5_"+__type+".jpg");
		AddUser(false, "100000000000006", "Demo Friend Six", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10006_100000000000006_6_"+__type+".jpg");
		AddUser(false, "100000000000007", "Demo Friend Seven", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10007_100000000000007_7_"+__type+".jpg");
		AddUser(false, "100000000000008", "Demo Friend Eight", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10008_100000000000008_8_"+__type+".jpg");
		AddUser(false, "100000000000009", "Demo Studio Page", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10009_100000000000009_9_"+__type+".jpg");
		AddUser(false, "100000000000010", "Demo Friend Ten", "http://profile.ak.fbcdn.net/hprofile-ak-snc4/10010_100000000000010_10_"+__type+".jpg");
		
		#endif
		
		if(__handler != null)
			__handler();
	}
}
