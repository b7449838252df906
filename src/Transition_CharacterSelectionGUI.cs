/*
 * Animates the snowboard or ski choice panel in and out, and turns the two selection events and
 * the replay button event into a hide followed by a named event. OnEnable hides every piece and
 * registers the handlers. Show and Hide store an optional follow-up event in sendEventWhenDone and
 * restart their coroutine by name, so only one ShowIt or HideIt runs at a time. Hide also stops
 * ShowIt, so a hide during the entrance drops its remaining steps and its follow-up event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_CharacterSelectionGUI : MonoBehaviour
{
	public GameObject black;
	public GameObject fade_Snowboard;
	public GameObject fade_Ski;
	public GameObject btn_Snowboard;
	public GameObject btn_Ski;
	public Animation frameAnimation;
	public Animation topLeft;
	public Animation replayButtonAnimation;
	
	public bool showOnEnable = true;
	
	/// <summary>
	/// Shared by ShowIt and HideIt. An empty value means nothing is sent when the sequence ends,
	/// and each Show or Hide call overwrites it.
	/// </summary>
	string sendEventWhenDone = string.Empty;
	
	
	/// <summary>
	/// When showOnEnable is false, OnEnable skips Show, and this shows the panel 0.2 s after the
	/// first frame instead.
	/// </summary>
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		if(!showOnEnable)
			Show();
	}
	
	void OnEnable()
	{
		EventDispatcher.AddHandler( "Event_SelectSnowboard", OnEvent );
		EventDispatcher.AddHandler( "Event_SelectSki", OnEvent );
		EventDispatcher.AddHandler( "BTN_Replay", OnEvent );
		
		black.SetActiveRecursively( false );
		fade_Snowboard.SetActiveRecursively( false );
		fade_Ski.SetActiveRecursively( false );
		btn_Snowboard.SetActiveRecursively( false );
		btn_Ski.SetActiveRecursively( false );
		
		frameAnimation.Play( "FramePos" );
		topLeft.Play( "Top_Left_Pos" );
		replayButtonAnimation.Play( "Bottom_Right_Pos" );
		
		if(showOnEnable)
			Show();
	}
	
	void OnDisable()
	{
		EventDispatcher.RemoveHandler( "Event_SelectSnowboard", OnEvent );
		EventDispatcher.RemoveHandler( "Event_SelectSki", OnEvent );
		EventDispatcher.RemoveHandler( "BTN_Replay", OnEvent );
	}
	
	/// <summary>
	/// Maps each registered event to a hide that ends by sending a follow-up event. For example,
	/// Event_SelectSki hides the panel and then sends SelectSki. Other names are ignored.
	/// </summary>
	public void OnEvent( string __event, object _params )
	{
		switch ( __event )
		{
		case "BTN_Replay":
			Hide ("StartReplay");
			break;
		case "Event_SelectSnowboard":
			Hide ("SelectSnowboard");
			break;
		case "Event_SelectSki":
			Hide ("SelectSki");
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
		yield return new WaitForSeconds(0.5f);
		
		
		frameAnimation.Play( "FrameIn" );
		topLeft.Play( "Top_Left_In" );
		// The replay button animates in only when a recording exists for the loaded scene and that
		// scene's track index is above 0. HideIt uses the same test before animating it out.
		if(CharacterRecording.SaveExists(Application.loadedLevelName)
			&& TrackData.GetTrackIndexBySceneName(Application.loadedLevelName) > 0)
		{
			replayButtonAnimation.Play( "Bottom_Right_In" );
		}
		FadeSpriteImage.AddFade( black, 1, false );
		yield return new WaitForSeconds(0.5f);
		fade_Snowboard.SetActiveRecursively( true );
		btn_Snowboard.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_Snowboard, -1, true );
		yield return new WaitForSeconds(0.1f);
		
		btn_Ski.SetActiveRecursively( true );
		fade_Ski.SetActiveRecursively( true );
		FadeSplitImage.AddFade( fade_Ski, -1, true );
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
		StopCoroutine("ShowIt");
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		frameAnimation.Play( "FrameOut" );
		topLeft.Play( "Top_Left_Out" );
		if(CharacterRecording.SaveExists(Application.loadedLevelName)
			&& TrackData.GetTrackIndexBySceneName(Application.loadedLevelName) > 0)
		{
			replayButtonAnimation.Play( "Bottom_Right_Out" );
		}
		
		FadeSpriteImage.AddFade( black, -1, true );
		fade_Snowboard.SetActiveRecursively( true );
		fade_Ski.SetActiveRecursively( true );
		
		btn_Snowboard.SetActiveRecursively( false );
		btn_Ski.SetActiveRecursively( false );
		FadeSplitImage.AddFade( fade_Snowboard, -1, true );
		FadeSplitImage.AddFade( fade_Ski, -1, true );
		
		yield return new WaitForSeconds(1);
		// Deactivating here runs OnDisable, which removes the event handlers before the follow-up
		// event goes out.
		gameObject.SetActiveRecursively( false );
		if(sendEventWhenDone != string.Empty)
		{
			EventDispatcher.SendEvent( sendEventWhenDone, null );
		}
	}//end HideIt()
}//end class
