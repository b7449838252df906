using UnityEngine;
using System.Collections;

public class FadeInMainMenuStuff : MonoBehaviour {
	
	public delegate void OnCloseDelegate(object __param);
	private OnCloseDelegate closeHandler;
	
	private string sendEventWhenDone = string.Empty;
	public bool showOnEnable = true;
	
	public SpriteImage logo;
	public Animation bottomBarAnim;
	public Animation topPodAnim;
	
	public GameObject scoreTint;
	public GameObject scoreBtn;
	
	public GameObject playTint;
	public GameObject playBtn;
	
	public GameObject facebookTint;
	public GameObject facebookBtn;

	public GameObject playShadow;

	public GameObject _BTN_Achievements;		// used to turn off the trophy pages
	public GameObject _BTN_facebook_login;		// used to turn off the FB login - becoz it's "disconnected" fro the GameController
	public GameObject _BTN_Highscore;
	public BitmapText versionText;
	
	
	void OnEnable()
	{
	
		EventDispatcher.AddHandler("Event_Show_Buttons", OnEvent);	// Allows this widgets bottom bar to be turned on from anywhere
		EventDispatcher.AddHandler("Event_Hide_Main", OnEvent);		// Allows this widgets bottom bar to be turned OFF from anywhere
		// Setup defaults
		{
			_BTN_facebook_login.SetActiveRecursively(false);
			_BTN_Achievements.SetActiveRecursively(false);
			_BTN_Highscore.SetActiveRecursively(false);
			
	
			logo.gameObject.SetActiveRecursively(false);
			bottomBarAnim.gameObject.SetActiveRecursively(false);
			
			scoreTint.SetActiveRecursively(false);
			scoreBtn.SetActiveRecursively(false);
			
			playTint.SetActiveRecursively(false);
			playBtn.SetActiveRecursively(false);
			
			facebookTint.SetActiveRecursively(false);
			facebookBtn.SetActiveRecursively(false);
		}
		
		if(showOnEnable){
			Show();
		}
		
	}
	
	void OnDisable()
	{
		EventDispatcher.RemoveHandler("Event_Show_Buttons", OnEvent);
		EventDispatcher.RemoveHandler("Event_Hide_Main", OnEvent);
	}
	
	public void OnEvent(string __event, object _params)
	{
		switch(__event)
		{
			case "Event_Show_Buttons":
				StartCoroutine(ShowBTNBar());
				break;
			case "Event_Hide_Main":
				Hide();
				break;
		};
	}

	
	private void Start()
	{
		versionText.text = "2.0";
	}
	
	void OnDestroy()
	{

	}
	
	public void Show()
	{
		Show(string.Empty);
	}
	
	public void Show(string __sendEventWhenDone)
	{
		// Can only start one show at a time, obviously.
		sendEventWhenDone = __sendEventWhenDone;
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	private IEnumerator ShowIt()
	{
		topPodAnim.Play("PosTopPod");
		
		yield return new WaitForSeconds(0.5f);		// Pause before attemptin to Show pod off screen
		
		logo.gameObject.SetActiveRecursively(true);
		FadeSpriteImage.AddFade(logo.gameObject, 1, false);
		
		bottomBarAnim.gameObject.SetActiveRecursively(true);
		bottomBarAnim.Play("ShowBottomFrame");
		topPodAnim.Play("ShowTopPod");		// grab pod and show
		
		yield return new WaitForSeconds(0.3f);		// wait a bit to allow ophaque splitscreens to get some color.
		
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent("CommandsFromUI", sendEventWhenDone);
		}
	}
	
	public void Hide()
	{
		Hide(string.Empty);
	}
	
	public void Hide(OnCloseDelegate __closeHandler)
	{
		closeHandler = __closeHandler;
		sendEventWhenDone = string.Empty;
			
		// Can only start one show at a time, obviously.
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	public void Hide(string __sendEventWhenDone)
	{
		// Can only start one show at a time, obviously.
		sendEventWhenDone = __sendEventWhenDone;
		closeHandler = null;
		StopCoroutine("ShowIt");
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	
	private IEnumerator HideIt()
	{
		_BTN_facebook_login.SetActiveRecursively(false);
		_BTN_Achievements.SetActiveRecursively(false);
		_BTN_Highscore.SetActiveRecursively(false);
		
		FadeSpriteImage.AddFade(logo.gameObject, -1, true);
		
		scoreTint.SetActiveRecursively(true);
		playTint.SetActiveRecursively(true);
		facebookTint.SetActiveRecursively(true);
		
		scoreBtn.SetActiveRecursively(false);
		playBtn.SetActiveRecursively(false);
		facebookBtn.SetActiveRecursively(false);
		
		FadeSplitImage.AddFade(scoreTint, -1, true);
		FadeSplitImage.AddFade(playTint, -1, true);
		FadeSplitImage.AddFade(facebookTint, -1, true);
		
		yield return new WaitForSeconds(0.1f);	// wait a bit to allow ophaque splitscreens to get some color.
		
		bottomBarAnim.Play("HideBottomFrame");
		topPodAnim.Play("HideTopPod");		// grab pod and hide
		
		yield return new WaitForSeconds(0.3f);
		
		gameObject.SetActiveRecursively(false);
		
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent("CommandsFromUI", sendEventWhenDone);
		}
		
		if(closeHandler != null)
		{
			closeHandler(null);
		}
	}
	
	private IEnumerator ShowBTNBar()
	{
		scoreBtn.SetActiveRecursively(true);
		scoreTint.SetActiveRecursively(true);
		FadeSplitImage.AddFade(scoreTint, -1, true);
		
		yield return new WaitForSeconds(0.1f);
		
		playBtn.SetActiveRecursively(true);
		playTint.SetActiveRecursively(true);
		FadeSplitImage.AddFade(playTint, -1, true);
		FadeSplitImage.AddFade(playShadow, 1, false);	// throw play button shadow in (made visible - first frame)
		
		yield return new WaitForSeconds(0.1f);
		
		facebookBtn.SetActiveRecursively(true);
		facebookTint.SetActiveRecursively(true);
		FadeSplitImage.AddFade(facebookTint, -1, true);
		
		yield return new WaitForSeconds(0.1f);
	}
	
}
