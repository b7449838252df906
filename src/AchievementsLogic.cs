using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class AchievementsLogic : MonoBehaviour
{
    public delegate void OnCloseDelegate(object __param);
    public OnCloseDelegate closeHandler;

    public object param;

    public GameObject achievementsView;
    public GameObject rowArt;
    public GameObject rowsHolder;

    ScrollingContainerVertical _scrollingContainer;
    public Camera rowCamera;

    private bool _isBusy = false;

    /// <summary>
    /// Handler and argument are assigned right after instantiation, before Start runs, so they are
    /// in place for any later close.
    /// </summary>
    public static AchievementsLogic CreateAchievementsView(OnCloseDelegate __closeHandler, object __param)
    {
        GameObject go = Instantiate(Resources.Load("GUI/GUI_Achievements")) as GameObject;

        AchievementsLogic logic = go.GetComponent<AchievementsLogic>();
        logic.closeHandler = __closeHandler;
        logic.param = __param;

        return (logic);
    }

    void Awake()
    {
        PlatformInterfaceManager.webLinkClicked += OnWebLinkClicked;
    }

    void Update()
    {
        // _isBusy is set by OnCloseView, so repeated Escape presses before the deferred Destroy
        // completes don't call the close handler again.
        if (Input.GetKeyDown(KeyCode.Escape) == true && _isBusy == false)
        {
            OnCloseView(null, null);
        }
    }

    IEnumerator Start()
    {
        Support.timeScale = 0f;

        EventDispatcher.AddHandler("gotoRP", OnGotoRP);
        EventDispatcher.AddHandler("BTNAction", OnCloseView);

        AnalyticsManager.SendEvent("Open Achievements View", false);

        // create rows
        Vector3 textureOffset = new Vector3(0, -144, 0);
        // Each row sits 144 units below the one before it, so the row at index 3 is placed at y =
        // -432.
        for(int i = 0; i < AchievementsData.Instance.achievements.Length; i++)
        {
            GameObject currentGO = Instantiate(rowArt) as GameObject;
            currentGO.transform.parent = rowsHolder.transform;
            currentGO.transform.localScale = Vector3.one;
            currentGO.transform.localPosition = textureOffset * i;
            AchievementRow achievementRow = currentGO.GetComponent<AchievementRow>();
            achievementRow.achievement = AchievementsData.Instance.achievements[i];
            achievementRow.achievemntWindow = this;
        }
		
        rowsHolder.SetActiveRecursively(false); // Nice hack to get scrolling options to refresh
        // Waiting one frame keeps the holder inactive for a full frame before it is reactivated.
        yield return null;
        rowsHolder.SetActiveRecursively(true);

        // calc max displacement
        _scrollingContainer = rowsHolder.GetComponent<ScrollingContainerVertical>();
        // With 10 achievements the limit is 144 * 10 - 550 = 890 units of scrolling.
        _scrollingContainer.maxDisplacement = 144 * AchievementsData.Instance.achievements.Length - 550; //550 = viewport height
    }

    void OnDestroy()
    {
        PlatformInterfaceManager.webLinkClicked -= OnWebLinkClicked;

        EventDispatcher.RemoveHandler("BTNAction", OnCloseView);
        EventDispatcher.RemoveHandler("gotoRP", OnGotoRP);

        // Undoes the zero time scale set in Start.
        Support.timeScale = 1f;

        Resources.UnloadUnusedAssets();
    }

    private void OnWebLinkClicked(string __link)
    {
        Debug.Log("AchievementsLogic::OnWebLinkClicked(string)  string = '" + __link + "'");

        // Unescaping comes first so encoded characters, including the '|' separator, are decoded
        // before the prefix check and the split.
        __link = WWW.UnEscapeURL(__link);

        if (__link.IndexOf("callback://") == -1)
        {
            return;
        }
        __link = __link.Substring(11);

        var args = __link.Split('|');

        if (args.Length < 2)
        {
            return;
        }

        if (args[0] != "Post_Achievement")
        {
            return;
        }

        var achievementTitle = args[1];

        PostAchievement(achievementTitle);
    }

    /// <summary>
    /// Hides the web view for about one second of real time, measured with realtimeSinceStartup so
    /// the zero time scale doesn't stop the wait, then shows it again.
    /// </summary>
    private IEnumerator WebViewHideShowTest()
    {
        PlatformInterface.HideWebView();
        var startTime = Time.realtimeSinceStartup;
        while (startTime + 1 > Time.realtimeSinceStartup)
        {
            yield return null;
        }
        PlatformInterface.ShowWebView();
        yield break;
    }

    /// <summary>
    /// Close callback for the post view; it re-shows what PostAchievement hid.
    /// </summary>
    private void OnClosePostView(object __param)
    {
        achievementsView.SetActiveRecursively(true);
        PlatformInterface.ShowWebView();
    }

    private void PostAchievement(string __achievementTitle)
    {
        var fbPostLogic = FBPostLogic.CreatePostView
        (
            FBPostLogic.postType.Achievements,
            DialogStrings.GetPostAchievementsString(__achievementTitle),
            DialogStrings.GetBestScoreString(),
            OnClosePostView,
            null
        );
 
        // Show FB post view
        if (fbPostLogic != null)
        {
            // The list is hidden only when a post view was created, so a null result leaves it
            // visible.
            achievementsView.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Both Escape and the "BTNAction" event end here, so any button raising that event closes the
    /// view.
    /// </summary>
    private void OnCloseView(string __event, object __param)
    {
		_isBusy=true;

        if (closeHandler != null)
        {
            closeHandler(param);
        }

        PlatformInterface.CloseWebView();
        if (this.gameObject != null)
        {
            Destroy(this.gameObject);
        }

    }

    private void OnGotoRP(string __event, object __param)
    {
        Application.OpenURL("http://www.minolin.example");
    }
}
