/*
 * Shows a paged leaderboard inside a platform web view placed over an area marked by two child
 * anchors. The static factory sets the list type, track name, close handler and its argument;
 * Start sets up the headings, works out the web view rectangle, registers event handlers, pauses
 * the game and loads the first page a frame later. Each button event changes the page, friends
 * filter or sort key and reloads through ShowList, which builds the request query and opens the
 * web view. The close button calls the handler, destroys the object, lifts the pause and closes
 * the web view.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HighScoreLogic : MonoBehaviour
{
    public enum Type
    {
        main,
        track
    };

    public delegate void OnCloseDelegate(object __param);
    public OnCloseDelegate closeHandler;

    public GameObject scoreHead;
    public GameObject scoreBTN;
    public GameObject timeHead;
    public GameObject timeBTN;
    public GameObject head_main, head_track;
    public SpriteImage _friendsCheckBox;
    public BitmapText _trackNameTextField;

    public object param;

    /// <summary>
    /// Web view rectangle in screen pixels with y counted from the top, filled in Start and read by
    /// ShowList.
    /// </summary>
    private Vector2 __topLeft, __bottomRight, __size;

    /// <summary>
    /// Sent as the limit parameter, so each page holds two entries.
    /// </summary>
    private const int PAGE_SIZE = 2;

    /// <summary>
    /// Page numbers start at 1; BTN_Prev clamps the lower end, while BTN_Next has no upper bound
    /// here.
    /// </summary>
    private int _pageIndex = 1;

    private enum SortType
    {
        score,
        time
    };
    private SortType _listType = SortType.score;
    private Type _type;

    private string _trackName;
    private bool _onlyFriends = false;

    /// <summary>
    /// Type, track name and handler are set right after instantiation, before Start reads _type.
    /// </summary>
    public static HighScoreLogic CreateHigscoreView(Type __type, string __trackName, OnCloseDelegate __closeHandler, object __param)
    {
        GameObject go = Instantiate(Resources.Load("GUI/GUI_Highscore")) as GameObject;

        HighScoreLogic logic = go.GetComponent<HighScoreLogic>();
        logic._type = __type;
        logic._trackName = __trackName;
        logic.closeHandler = __closeHandler;
        logic.param = __param;

        return logic;
    }

    private IEnumerator Start()
    {
        AnalyticsManager.SendEvent("Open Highscore Main View", false);

        // Main lists open sorted by score, so the track heading, score button and time heading are
        // hidden.
        if (_type == Type.main)
        {
            head_main.SetActiveRecursively(true);
            head_track.SetActiveRecursively(false);
            scoreBTN.SetActiveRecursively(false);
            timeHead.SetActiveRecursively(false);
        }
        else
        {
            head_main.SetActiveRecursively(false);
            head_track.SetActiveRecursively(true);
        }

        GameObject web1 = transform.Find("Center/web1").gameObject;
        GameObject web2 = transform.Find("Center/web2").gameObject;

        // Screen y runs upward from the bottom, so it is flipped: with a screen height of 640, an
        // anchor at y = 500 gives 140.
        __topLeft = new Vector2(web1.transform.position.x, Screen.height - web1.transform.position.y);
        __bottomRight = new Vector2(web2.transform.position.x, Screen.height - web2.transform.position.y);
        __size = new Vector2(__bottomRight.x - __topLeft.x, __bottomRight.y - __topLeft.y);

        // At a width of 960 the size and top-left corner are halved, so a 600 x 400 area at (100,
        // 80) becomes 300 x 200 at (50, 40).
        if (Screen.width == 960)
        {
            __size /= 2;
            __topLeft /= 2;
        }

        EventDispatcher.AddHandler("gotoRP", OnGotoRP);
        EventDispatcher.AddHandler("BTNAction", OnBTNAction);

        // Cleared again when BTN_CloseHS is handled.
        GameLogic.gamePause = true;

        // The first list is requested one frame after setup.
        yield return null;

        ShowList();
    }

    private void OnDestroy()
    {
        EventDispatcher.RemoveHandler("BTNAction", OnBTNAction);
        EventDispatcher.RemoveHandler("gotoRP", OnGotoRP);
    }

    private void OnBTNAction(string __event, object __params)
    {
        Debug.Log("OnBTNAction event");

        // The event argument is taken as an InputButton, and its GameObject name selects the
        // action.
        GameObject go = (__params as InputButton).gameObject;

        switch (go.name)
        {
            case "BTN_Next":
                {
                    _pageIndex++;
                    ShowList();

                }
                break;

            case "BTN_Prev":
                {
                    _pageIndex--;

                    if (_pageIndex < 1)
                    {
                        _pageIndex = 1;
                    }

                    ShowList();
                }
                break;

            case "BTN_Venner":
                {
                    // Flips the friends filter; checkbox frame 1 shows it on and frame 0 off.
                    _onlyFriends = _onlyFriends == true ? false : true;
                    _friendsCheckBox.SetFrame(_onlyFriends == true ? 1 : 0);
                    ShowList();
                }
                break;

            case "BTN_CloseHS":
                {
                    Debug.Log("CLOSE HIGHSCORE!");
                    if (closeHandler != null)
                    {
                        closeHandler(param);
                    }

                    if (this.gameObject != null)
                    {
                        Destroy(this.gameObject);
                    }

                    GameLogic.gamePause = false; // as the lobby does on close
                    PlatformInterface.CloseWebView();
                }
                break;

            case "BTN_Time":
                {
                    scoreHead.SetActiveRecursively(false);
                    scoreBTN.SetActiveRecursively(true);

                    timeHead.SetActiveRecursively(true);
                    timeBTN.SetActiveRecursively(false);

                    // Changing the sort key returns to page 1, since page positions differ between
                    // orderings.
                    _listType = SortType.time;
                    _pageIndex = 1;
                    ShowList();
                }
                break;

            case "BTN_Poeng":
                {
                    scoreHead.SetActiveRecursively(true);
                    scoreBTN.SetActiveRecursively(false);

                    timeHead.SetActiveRecursively(false);
                    timeBTN.SetActiveRecursively(true);

                    _listType = SortType.score;

                    _pageIndex = 1;
                    ShowList();
                }
                break;

            default:
                break;
        }
    }

    private void ShowList()
    {
        string type = "score";

        if (_listType != SortType.score)
        {
            type = "time";
        }

        // The friend ID list is sent only while the filter is on; otherwise the friends parameter
        // is left empty.
        string friends = _onlyFriends == true ? FacebookBase.Instance.GetUserListIDs() : string.Empty;

        // For time sorting on page 2 without the filter, the query reads
        // friends=&key=time&page=2&limit=2&uid= followed by the user ID.
        var url = "http://galvavia.example/score.php?friends=" + friends + "&key=" + type + "&page=" + _pageIndex + "&limit=" + PAGE_SIZE + "&uid=" + FacebookBase.Instance.GetUID();

        Debug.Log(url);

        // Size and position are cast to int, which truncates any fractional pixels.
        PlatformInterface.OpenWebView(url, (int)__size.x, (int)__size.y, (int)__topLeft.x, (int)__topLeft.y);
    }

    private void OnCloseView(string __event, object __param)
    {

    }

    private void OnGotoRP(string __event, object __param)
    {
        Application.OpenURL("http://www.minolin.example");
    }
}
