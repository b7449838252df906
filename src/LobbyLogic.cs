/*
 * CreateLobby pushes an input layer and instantiates the Lobby prefab; Start measures a rectangle
 * between two marker children, pauses the game, waits one frame and opens a platform web view
 * there. A closelobby event unpauses, closes the view and destroys the object, whose OnDestroy
 * pops the input layer CreateLobby pushed.
 */
using System.Collections;
using UnityEngine;

public class LobbyLogic : MonoBehaviour {
	
	public static void CreateLobby()
	{
		InputController.Instance.Push();
		
		GameObject.Instantiate(Resources.Load("Lobby"));
	}
	
	private IEnumerator Start()
	{
		GameObject __web1 = transform.Find("Center/web1").gameObject;
		GameObject __web2 = transform.Find("Center/web2").gameObject;
		
		// Marker y values are flipped with Screen.height - y to a top-left origin; e.g. height 640
		// with web1 at (100,600) and web2 at (860,100) gives top-left (100,40) and size (760,500).
		Vector2 __topLeft = new Vector2(__web1.transform.position.x, Screen.height - __web1.transform.position.y);
		Vector2 __bottomRight = new Vector2(__web2.transform.position.x, Screen.height - __web2.transform.position.y);
		
		Vector2 __size = new Vector2(__bottomRight.x - __topLeft.x, __bottomRight.y - __topLeft.y); 
		
		// At width 960 size and top-left are both halved, e.g. size (760,500) becomes (380,250).
		if (Screen.width == 960)
		{
			__size /= 2f;
			__topLeft /= 2f;
		}
		
		
		
		EventDispatcher.AddHandler("gotoRP", OnGotoRP);
		EventDispatcher.AddHandler("closelobby", OnCloseLobby);
		
		GameLogic.gamePause = true;
		
		// Wait 1 frame for the inputcontroller or what it is that locks access to u know what.
		yield return null;
		
		string __game = "ElfridJul";
		string __platform = "iOS";
		string __lang = "NO";
		string __category = "kids,games";
		
		string __id = "APP_ID"; // Menu_ElfridsJulefest_iOS_NO
		
		string __url = "http://www.studio.example/inGameLobby.php?id=" + __id + "&game=" + __game + "&platform=" + __platform + "&language=" + __lang + "&category=" + __category;
		
		PlatformInterface.OpenWebView(__url, (int)(__size.x), (int)(__size.y), (int)(__topLeft.x) , (int)(__topLeft.y));
	}
	
	private void OnDestroy()
	{
		EventDispatcher.RemoveHandler("closelobby", OnCloseLobby);
		EventDispatcher.RemoveHandler("gotoRP", OnGotoRP);
		InputController.Instance.Pop();
	}
	
	private void OnCloseLobby(string __event, object __param)
	{
		GameLogic.gamePause = false;
		PlatformInterface.CloseWebView();
		
		if(gameObject != null)Destroy(gameObject);
	}
	
	void OnGotoRP(string __event, object __param)
	{
		Application.OpenURL("http://www.studio.example");
	}
}
