/*
 * Runs the game-over panel's entrance and exit. The top frame and black backdrop come first, then
 * the score and time pods, then the exit, restart and post buttons, each revealed with a split
 * fade 0.1 to 0.25 s apart. OnEnable deactivates the pods, texts, buttons and fades and places the
 * main frame, so ShowIt can switch them back on in order. Show and Hide store an optional event
 * name that the finishing coroutine sends. HideIt switches the visible parts off, plays the
 * outgoing fades and waits 0.3 s before sending that event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_GameOver : MonoBehaviour
{
	public GameObject topBlack;
	public GameObject fade_exit;
	public GameObject fade_post;
	public GameObject fade_restart;
	public GameObject fade_score;
	public GameObject fade_time;
	public GameObject btne_exit;
	public GameObject btn_post;
	public GameObject btn_restart;
	public GameObject pod_score;
	public GameObject pod_time;
	public GameObject txt_score;
	public GameObject txt_time;
	public GameObject txt_scorelabel;
	public GameObject shadow_restart;
	public Animation frameAnimation;
	public Animation frameTopAnimation;
	
	public bool showOnEnable = true;
	
	/// <summary>
	/// An empty value means no event is sent when ShowIt or HideIt ends. The latest Show or Hide
	/// call sets it.
	/// </summary>
	string sendEventWhenDone = string.Empty;
	
	
	/// <summary>
	/// When showOnEnable is false, OnEnable does not show the panel, and this shows it 0.2 s after
	/// the first frame instead.
	/// </summary>
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		if(!showOnEnable)
			Show();
	}
	
	void OnEnable()
	{
		topBlack.SetActiveRecursively( false );
		fade_exit.SetActiveRecursively( false );
		fade_post.SetActiveRecursively( false );
		fade_restart.SetActiveRecursively( false );
		
		btne_exit.SetActiveRecursively( false );
		btn_restart.SetActiveRecursively( false );
		btn_post.SetActiveRecursively( false );
		fade_score.SetActiveRecursively( false );
		fade_time.SetActiveRecursively( false );
		
		pod_score.SetActiveRecursively( false );
		pod_time.SetActiveRecursively( false );
		txt_scorelabel.SetActiveRecursively( false );
		txt_score.SetActiveRecursively( false );
		txt_time.SetActiveRecursively( false );
		
		frameAnimation.Play( "PosFrame" );
		
		if(showOnEnable)
			Show();
	}
	
	void OnDisable()
	{
	}
	
	public void OnEvent( string __event, object _params )
	{
		switch ( __event )
		{
		case "Event_Show_Buttons":
			break;
		}
	}
	
	public void Show()
	{
		Show(string.Empty);
	}
	
	public void Show(string __sendEventWhenDone)
	{
		sendEventWhenDone = __sendEventWhenDone;
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	IEnumerator ShowIt()
	{
		frameTopAnimation.Play("ShowTopFrame");
		
		FadeSpriteImage.AddFade( topBlack, 1, false );
		
		yield return new WaitForSeconds(0.25f);
		
		// The score row enters first and the time row 0.1 s later. txt_scorelabel waits until the
		// score row's fade has started.
		fade_score.SetActiveRecursively( true );
		pod_score.SetActiveRecursively( true );
		txt_score.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_score, -1, true );
		yield return new WaitForSeconds(0.1f);
		txt_scorelabel.SetActiveRecursively( true );
		fade_time.SetActiveRecursively( true );
		pod_time.SetActiveRecursively( true );
		txt_time.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_time, -1, true );
		yield return new WaitForSeconds(0.1f);
		
		frameAnimation.Play( "ShowFrame" );
		
		yield return new WaitForSeconds(0.25f);
		btne_exit.SetActiveRecursively( true );
		fade_exit.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_exit, -1, true );
		yield return new WaitForSeconds(0.1f);
		btn_restart.SetActiveRecursively( true );
		fade_restart.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_restart, -1, true );
		FadeSplitImage.AddFade( shadow_restart, 1, false );
		yield return new WaitForSeconds(0.1f);
		
		btn_post.SetActiveRecursively( true );
		fade_post.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_post, -1, true );
		
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent( sendEventWhenDone, null );
		}
	}
	
	public void Hide()
	{
		Hide(string.Empty);
	}
	
	public void Hide(string __sendEventWhenDone)
	{
		sendEventWhenDone = __sendEventWhenDone;
		// Restarting HideIt by name means a second Hide call starts the exit over instead of
		// running two exits at once.
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		yield return null;
		
		FadeSpriteImage.AddFade( topBlack, -1, true );
		// Every visible part is switched off in one step, while the five fade objects are switched
		// back on so their fades can run.
		foreach(GameObject part in new GameObject[] { btne_exit, btn_restart, btn_post, pod_score, pod_time, txt_scorelabel, txt_score, txt_time, shadow_restart })
			part.SetActiveRecursively( false );
		foreach(GameObject fade in new GameObject[] { fade_score, fade_time, fade_exit, fade_restart, fade_post })
		{
			fade.SetActiveRecursively( true );
			FadeSplitImage.AddFade( fade, -1, true );
		}
		// The 0.3 s wait gives those fades time to play before the follow-up event is sent.
		yield return new WaitForSeconds(0.3f);
		
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent( sendEventWhenDone, null );
		}
	}//end HideIt()
}//end class
