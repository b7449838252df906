/*
 * Shows the settings panel by sliding in the frame and top-left element, fading in the black
 * backdrop, then revealing each button behind its split fade 0.1 s apart. It hides the panel in
 * reverse before sending EVENT_HIDE_COMPLETE, and the object itself stays active. animations[0]
 * drives the frame and animations[1] the top-left element.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_Settings : MonoBehaviour
{
	public const string EVENT_HIDE_COMPLETE = "Transition_Settings_EVENT_HIDE_COMPLETE";
	public const string EVENT_SHOW_COMPLETE = "Transition_Settings_EVENT_SHOW_COMPLETE";
	
	public GameObject topBlack;
	public GameObject[] fades;
	public GameObject[] btns;
	public Animation[] animations;
	
	public bool showOnEnable = true;
	
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		if(!showOnEnable)
			Show();
	}
	
	void OnEnable()
	{
		topBlack.SetActiveRecursively( false );
		for(int i = 0; i < fades.Length; i++)
			fades[i].SetActiveRecursively( false );
		
		for(int i = 0; i < btns.Length; i++)
			btns[i].SetActiveRecursively( false );

		animations[0].Play( "FramePos" );
		animations[1].Play( "Top_Left_Pos" );
		
		if(showOnEnable)
			Show();
	}
	
	void OnDisable(){}
	
	public void Show()
	{
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	IEnumerator ShowIt()
	{
		animations[0].Play( "FrameIn" );
		animations[1].Play( "Top_Left_In" );
		FadeSpriteImage.AddFade( topBlack, 1, false );
		yield return new WaitForSeconds(0.35f);
		
		// btns is indexed with the fade's index, so it needs at least as many entries as fades.
		// With three fades, the last button appears 0.35 + 0.2 = 0.55 s after the show starts.
		for(int i = 0; i < fades.Length; i++)
		{
			fades[i].SetActiveRecursively( true );
			btns[i].SetActiveRecursively( true );
			FadeSplitImage.AddFade( fades[i], -1, true );
			yield return new WaitForSeconds(0.1f);
		}
		
		EventDispatcher.SendEvent(EVENT_SHOW_COMPLETE, null);
	}
	
	public void Hide()
	{
		// Stopping ShowIt keeps a late step of the entrance from reactivating buttons the exit has
		// just hidden.
		StopCoroutine("ShowIt");
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		animations[0].Play( "FrameOut" );
		animations[1].Play( "Top_Left_Out" );
		FadeSpriteImage.AddFade( topBlack, -1, true );
		
		for(int i = 0; i < fades.Length; i++)
		{
			fades[i].SetActiveRecursively( true );
			btns[i].SetActiveRecursively( false );
			FadeSplitImage.AddFade( fades[i], -1, true );
			yield return new WaitForSeconds(0.1f);
		}
		
		EventDispatcher.SendEvent(EVENT_HIDE_COMPLETE, null);
		
	}//end HideIt()
}//end class
