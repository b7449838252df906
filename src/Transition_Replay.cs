/*
 * Slides the replay overlay's top-left element in on enable, and out when the stop-replay button
 * is pressed or playback completes, then destroys itself. Its handlers are registered in Start
 * after a 0.2 s delay and removed in OnDestroy, which HideIt triggers by destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_Replay : MonoBehaviour
{
	public const string EVENT_HIDE_COMPLETE = "Transition_Template_EVENT_HIDE_COMPLETE";
	public const string EVENT_SHOW_COMPLETE = "Transition_Template_EVENT_SHOW_COMPLETE";
	
	public Animation[] animations;
	
	public bool showOnEnable = true;
	
	string sendEventWhenDone = string.Empty;
	
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		if(!showOnEnable)
			Show();
		
		EventDispatcher.AddHandler( "BTN_OnStopReplay", OnStopReplay );
		EventDispatcher.AddHandler( "PlaybackComplete", OnPlaybackComplete );
	}
	
	void OnDestroy()
	{
		EventDispatcher.RemoveHandler( "BTN_OnStopReplay", OnStopReplay );
		EventDispatcher.RemoveHandler( "PlaybackComplete", OnPlaybackComplete );
	}
	
	void OnPlaybackComplete(string __event, object __param)
	{
		Hide ();
	}
	
	void OnStopReplay(string __event, object __param)
	{
		// Set before Hide so HideIt sends StopReplay after the exit animation, ahead of
		// EVENT_HIDE_COMPLETE. Playback completion does not set it.
		sendEventWhenDone = "StopReplay";
		Hide ();
	}
	
	void OnEnable()
	{
		animations[0].Play( "Top_Left_Pos" );
		
		if(showOnEnable)
			Show();
	}
	
	void OnDisable(){}
	
	/// <summary>
	/// Unlike Show(string), this keeps whatever event name is already stored.
	/// </summary>
	public void Show()
	{
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	public void Show(string __sendEventWhenDone)
	{
		sendEventWhenDone = __sendEventWhenDone;
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	IEnumerator ShowIt()
	{
		yield return null;
		
		animations[0].Play( "Top_Left_In" );
		
		EventDispatcher.SendEvent(EVENT_SHOW_COMPLETE, null);
	}
	
	public void Hide()
	{
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		animations[0].Play( "Top_Left_Out" );
		
		yield return new WaitForSeconds(0.3f);
		
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent( sendEventWhenDone, null );
		}
		
		EventDispatcher.SendEvent(EVENT_HIDE_COMPLETE, null);

		Destroy(this.gameObject);
	}//end HideIt()
}//end class
