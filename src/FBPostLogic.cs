using UnityEngine;

/// <summary>
/// The view that posts to the player's Facebook wall: it shows the post's text and sub text with a Post and a Cancel
/// button. Post logs in to Facebook when there is no session yet and posts through FacebookBase; either button closes
/// the view and calls the close handler with its param. One view at a time: CreatePostView gives null while one is open.
/// </summary>
public class FBPostLogic : MonoBehaviour
{
	public enum postType { Achievements }
	
	public delegate void OnCloseDelegate(object __param);
	
	private const string POST_LINK = "http://www.studio.example";
	
	private static FBPostLogic _instance;
	
	public postType type;
	public string message;
	public string subText;
	
	private OnCloseDelegate _closeHandler;
	private object _param;
	private bool _isBusy = false;
	
	public static FBPostLogic CreatePostView(postType __type, string __message, string __subText, OnCloseDelegate __closeHandler, object __param)
	{
		if(_instance != null)
			return null;
		
		_instance = Support.CreateObject<FBPostLogic>("FBPostView");
		_instance.type = __type;
		_instance.message = __message;
		_instance.subText = __subText;
		_instance._closeHandler = __closeHandler;
		_instance._param = __param;
		
		return _instance;
	}
	
	void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
	}
	
	void OnGUI()
	{
		float x = Screen.width * 0.5f - 200;
		float y = Screen.height * 0.5f - 100;
		
		GUI.Label(new Rect(x, y, 400, 40), message);
		GUI.Label(new Rect(x, y + 50, 400, 40), subText);
		
		if(_isBusy)
			return;
		
		if(GUI.Button(new Rect(x, y + 120, 190, 60), "Post"))
			Post();
		else if(GUI.Button(new Rect(x + 210, y + 120, 190, 60), "Cancel"))
			Close();
	}
	
	void Post()
	{
		_isBusy = true;
		
		if(FacebookBase.Instance.IsAuthorized())
			OnLoggedIn();
		else
			FacebookBase.Instance.LogIn(OnLoggedIn);
	}
	
	void OnLoggedIn()
	{
		if(FacebookBase.Instance.IsAuthorized())
			FacebookBase.Instance.PostMessage("me", message, POST_LINK, subText, string.Empty, string.Empty, string.Empty);
		
		Close();
	}
	
	void Close()
	{
		_isBusy = true;
		
		if(_closeHandler != null)
			_closeHandler(_param);
		
		Destroy(gameObject);
	}
}
