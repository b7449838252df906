/*
 * Shows a paged leaderboard fetched as JSON from a score server, optionally limited to the user's
 * Facebook friends and sorted by score or time. CreateHighscoreView instantiates the prefab and
 * sets type, track name, close handler and param before Start reads them. Start picks the headers,
 * registers dispatcher handlers, pauses game time and launches ShowList. ShowList destroys old
 * rows, requests one page, reads paging info from the first JSON element and builds one row per
 * remaining element. Button events change page, sort or friends filter and rerun ShowList;
 * OnCloseView calls the close handler and destroys the object, whose OnDestroy unpauses and
 * unregisters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/*
 * Handles Facebook Highscores
 */
public class HighscoreListFB : MonoBehaviour {
	
	private const int PAGE_LIMIT = 25;
	public delegate void OnCloseDelegate(object __param);
	public OnCloseDelegate closeHandler;

	public GameObject scoreHead;
	public GameObject scoreBTN;
	public GameObject timeHead;
	public GameObject timeBTN;
	public GameObject head_main;
	public GameObject head_track;
	public SpriteImage _friendsCheckBox;
	
	public BitmapText _trackNameTextField;

	public object param;
	
	public GameObject achievementsView;
	public GameObject rowArt;
	public GameObject rowsHolder;
	
	private ScrollingContainerVertical _scrollingContainer;
	
	public Camera rowCamera;
	
	public GameObject spinner;
	
	
	public bool debug;
	public BitmapText txtDebug;
	
	private Type _type = Type.main;
	
	private SortType _listType = SortType.score;
	
	private string _trackName;
	
	private bool _onlyFriends = false;
	
	/// <summary>
	/// _isBusy blocks all button input once closing has started; _isLoading blocks paging and sort
	/// changes while ShowList runs, though the friends toggle still flips and is picked up when the
	/// load ends.
	/// </summary>
	private bool _isBusy = false;
	private bool _isLoading = false;
	
	private List<GameObject> _itemList = new List<GameObject>();
	/// <summary>
	/// 1-based page being shown and the server-reported page count; -1 means unknown, is sent as
	/// such until a reply arrives, and is set again whenever the friends filter changes.
	/// </summary>
	private int _pageIndex = 1;
	private int _totalPages = -1;
	
	private float _rowScaleFactor = 1.0f;
	
	public enum Type{
		main,
		track
	}
	private enum SortType{
		score,
		time
	}
	
	/// <summary>
	/// The fields are assigned right after Instantiate, before this view's Start runs and reads
	/// _type.
	/// </summary>
	public static HighscoreListFB CreateHighscoreView(Type __type, string __trackName, OnCloseDelegate __closeHandler, object __param)
	{
		GameObject go = GameObject.Instantiate(Resources.Load("GUI/GUI_HighscoreListFB")) as GameObject;
	
		HighscoreListFB view = go.GetComponent<HighscoreListFB>();
		view._trackName = __trackName;
			
		view.closeHandler = __closeHandler;
		
		view._type = __type;
		
		view.param = __param;
		
		return view;
	}
	
	void Awake()
	{
		if(!debug)
		{
			txtDebug.renderer.enabled = false;	
		}
		
		
		// Halves row size on screens at least 640 high with dpi at most 163, or at least 1200 high
		// with dpi at least 200; e.g. 1280 high at 320 dpi gives 0.5, while 480 high at 163 dpi
		// keeps 1.
		if( (Screen.height >= 640 && Screen.dpi <= 163f) || (Screen.height >= 1200 && Screen.dpi >= 200f) ) // iPhone 4/4s || Galaxy S2 - Retina
		{
			_rowScaleFactor = 0.5f;
		}
		
		rowsHolder.transform.localScale *= _rowScaleFactor;
		
		txtDebug.text = Screen.height + " - " + Screen.dpi + " - " + _rowScaleFactor;
	}
	
	
	// Update is called once per frame
	void Update () 
	{
		// The inner if is the body of the key check, so Escape closes the view only when no close
		// is already underway.
		if(Input.GetKeyDown(KeyCode.Escape))
		if(!_isBusy)		// if were not busy closing down the window, then escape the escape.
		{
			OnCloseView();	// and close the damn thing!
		}	
	}
	
	void Start()
	{
		if(_type == Type.main)
		{
			head_main.SetActiveRecursively(true);
			head_track.SetActiveRecursively(false);
			
			// In the main list the score button and time header are hidden; other headers keep
			// their prefab state.
			scoreBTN.SetActiveRecursively(false);
			timeHead.SetActiveRecursively(false);
		}
		else
		{
			head_main.SetActiveRecursively(false);
			head_track.SetActiveRecursively(true);
		}
		
		EventDispatcher.AddHandler("gotoRP", OnGotoRP);
		EventDispatcher.AddHandler("BTNAction", OnBTNAction);
		
		// Game time stays stopped while the list is open; OnDestroy sets it back to 1.
		Support.timeScale = 0f; // Pause Game!
		StartCoroutine(ShowList());
	}
	
	private IEnumerator ShowList()
	{
		_isLoading = true;
		
		// Remembered so a friends toggle pressed during the request can be detected at the end and
		// trigger a fresh load.
		bool __onlyFriendsStatusOnStartLoading = _onlyFriends;
		
		for(int i = 0; i < _itemList.Count; i++)
		{
			Destroy(_itemList[i]);
		}
		_itemList = new List<GameObject>();
		
		yield return Resources.UnloadUnusedAssets();
		
		_scrollingContainer = rowsHolder.GetComponent<ScrollingContainerVertical>();
		
		_scrollingContainer.displacement = 0;
		_scrollingContainer.maxDisplacement = 0;
		
		#region Get Score
		StringBuilder __url = new StringBuilder();
			
		string __friends = _onlyFriends == true ? FacebookBase.Instance.GetUserListIDs() : string.Empty;
		
		__url.Append("http://scores.example/scoreJSON.php?friends=" + __friends + "&key=" + (_listType == SortType.score ? "score" : "time") + "&page=" + _pageIndex + "&limit=" + PAGE_LIMIT + "&totalPages=" + _totalPages + "&uid=" + FacebookBase.Instance.GetUID());
	
		
		string __strURL = __url.ToString();
		
		Debug.Log("URL: " + __strURL);
		
		spinner.SetActiveRecursively(true);
		WWW __request = new WWW(__strURL);
		yield return __request;
		
		Debug.Log("Done loading <-----------------------------------------------");
		
		int __listlength = 0;
		List<Dictionary<string, object>> __jsonList = new List<Dictionary<string, object>>();
		// On a failed or empty reply the list stays empty, so no rows are built and the scroll
		// range becomes 0.
		if (string.IsNullOrEmpty(__request.error) && __request.text != string.Empty)
		{
			string __serverScoreReply = __request.text;
			Debug.Log(__serverScoreReply);
			
			__jsonList = ValneZo.JSON.JSONSerializer.DeserializeObjectArray(__serverScoreReply);
			// The first element carries paging data, so the row count is one less; e.g. 11
			// elements give 10 rows.
			__listlength = __jsonList.Count - 1;
						
		} else {
			
			Debug.LogError("Facebook score request failed: " + __request.error);
		}
		#endregion		                 
		
		#region Highscore for user (first element in array) PAGING INFO (AND TOTAL NUMBER OF PAGES!!!!!)
		if(__jsonList.Count > 0)
		{
			SetupData(__jsonList[0]);
		}
		#endregion
		
		#region Highscore list for all other players
		if( __listlength > 0 )
		{
			Vector3 __offset = new Vector3(0, -125, 0);
			
			for(int i = 1; i < __jsonList.Count; i++) 
			{
				GameObject __go = (GameObject)Instantiate(rowArt);
				__go.transform.parent = rowsHolder.transform;
				__go.transform.localScale = Vector3.one;
				// Rows step 125 units down in rowsHolder's local space: i=1 sits at 0 and i=3 at
				// -250; rowsHolder's scale applies _rowScaleFactor.
				__go.transform.localPosition = __offset * (i - 1); 
							
				HighscoreListRow __row = __go.GetComponent<HighscoreListRow>();
				__row.SetupData(__jsonList[i]);
				__row.achievemntWindow = this;
				
				_itemList.Add(__go);
			}
		}
		#endregion
		
		spinner.SetActiveRecursively(false);
		
		// Scroll range is total row height minus the 464-unit visible area, floored at 0; e.g. 10
		// rows at scale 1 give 1250-464=786, at 0.5 give 625-464=161, and 3 rows give 0.
		_scrollingContainer.maxDisplacement = 125 * __listlength * _rowScaleFactor;
		
		if(_scrollingContainer.maxDisplacement - 464 > 0)
		{
			_scrollingContainer.maxDisplacement -= 464;
		}
		else
		{
			_scrollingContainer.maxDisplacement = 0;
		}
		
		_isLoading = false;
		
		// If the friends filter flipped during the load, restart from page 1 with the new filter.
		if(__onlyFriendsStatusOnStartLoading != _onlyFriends)
		{
			_pageIndex = 1;
			_totalPages = -1;
			
			StartCoroutine(ShowList());
		}
		
	}
	
	private void SetupData(Dictionary<string, object> __entry)
	{
		_pageIndex = int.Parse(__entry["pageNum"].ToString());
		_totalPages = int.Parse(__entry["totalPages"].ToString());
		
		Debug.Log(_pageIndex + " - " + _totalPages);
	}
	
	void OnDestroy()
	{
		Support.timeScale = 1; // Unpause game!
		EventDispatcher.RemoveHandler("gotoRP", OnGotoRP);
		EventDispatcher.RemoveHandler("BTNAction", OnBTNAction);
		Resources.UnloadUnusedAssets();
	}
	
	void OnGotoRP(string __event, object __param)
	{
		Application.OpenURL("http://www.studio.example");
	}
	
	void OnBTNAction(string __event, object __params)
	{
		if(_isBusy)return;
		
		// The dispatcher param is taken as the pressed InputButton, and buttons are told apart by
		// GameObject name.
		string __buttonName = (__params as InputButton).gameObject.name;

		switch(__buttonName)
		{
			case "BTN_Next":
				if(_isLoading) return;
				
				// Next wraps around: with 4 pages, page 4 goes to 1.
				if(_totalPages > _pageIndex)
				{
					_pageIndex++;	
				}
				else
				{
					_pageIndex = 1;
				}
			
				StartCoroutine(ShowList());
				break;	
			case "BTN_Prev":
				if(_isLoading) return;
				
				if(_pageIndex > 1)
				{
					_pageIndex--;	
				}
				else
				{
					// Prev wraps to the last page; while the count is still -1 it stays on 1.
					_pageIndex = Mathf.Max(_totalPages, 1);
				}
				StartCoroutine(ShowList());
				break;	
			case "BTN_Venner":
				
				if(_onlyFriends == true)
				{
					_onlyFriends = false;
				}
				else
				{
					_onlyFriends = true;
				}
				
				_friendsCheckBox.SetFrame(_onlyFriends == true ? 1 : 0);
				
				// While loading, only the flag and checkbox change here; ShowList reloads from
				// page 1 when it finishes.
				if(!_isLoading)
				{
					_pageIndex = 1;
					_totalPages = -1;
					
					StartCoroutine(ShowList());
				}
				
				break;
			
			case "BTN_CloseHS":
				
				
				OnCloseView();
				
				break;
				
			case "BTN_Time":
			
				if(_isLoading) return;
				
				scoreHead.SetActiveRecursively(false);
				scoreBTN.SetActiveRecursively(true);
				timeHead.SetActiveRecursively(true);
				timeBTN.SetActiveRecursively(false);
				
				_listType = SortType.time;
				
				_pageIndex = 1;
				StartCoroutine(ShowList());
				break;	
			case "BTN_Poeng":
			
				if(_isLoading) return;
				
				scoreHead.SetActiveRecursively(true);
				scoreBTN.SetActiveRecursively(false);
				timeHead.SetActiveRecursively(false);
				timeBTN.SetActiveRecursively(true);
				
				_listType = SortType.score;
				
				_pageIndex = 1;
				StartCoroutine(ShowList());
				break;	
					
		}
	}
	
	private void OnCloseView()
	{
		Debug.Log("CLOSE HIGHSCORE!");
		
		_isBusy = true;
		
		// The handler runs before destruction and receives the param given to CreateHighscoreView.
		if(closeHandler != null) closeHandler(param);
		
		if(gameObject != null)Destroy(gameObject);
	}
}
