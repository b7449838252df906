/*
 * Builds the track selection screen in stages: the top-left element, the arrow fades, the track
 * buttons, then the track shot and ShowTrackData, then the mode buttons, with EVENT_SHOW_COMPLETE
 * at the end. OnEnable first disables ShowTrackData and deactivates the pieces so ShowIt can bring
 * them back in order. HideIt removes them in one step, waits 0.3 s, sends EVENT_HIDE_COMPLETE and
 * destroys the object. OnDestroy then unloads unused assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_SelectTrack : MonoBehaviour
{
	public const string EVENT_HIDE_COMPLETE = "Transition_SelectTrack_EVENT_HIDE_COMPLETE";
	public const string EVENT_SHOW_COMPLETE = "Transition_SelectTrack_EVENT_SHOW_COMPLETE";
	
	public GameObject scorePod;
	public GameObject scoreTxt;
	public GameObject timeTxt;
	public ShowTrackData showTrackData;
	public GameObject backPlane;
	public GameObject trackShot;
	public GameObject trackModes;
	public GameObject trackButtons;
	public GameObject[] fades;
	public GameObject[] arrows;
	public GameObject lockIcon;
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
		// ShowTrackData stays disabled until ShowIt activates the track shot.
		showTrackData.enabled = false;
		trackShot.SetActiveRecursively( false );
		trackModes.SetActiveRecursively( false );
		
		backPlane.SetActiveRecursively( false );
		
		scorePod.SetActiveRecursively( false );
		scoreTxt.SetActiveRecursively( false );
		timeTxt.SetActiveRecursively( false );
		for(int i = 0; i < fades.Length; i++)
			fades[i].SetActiveRecursively( false );
		
		for(int i = 0; i < arrows.Length; i++)
			arrows[i].SetActiveRecursively( false );
		
		trackButtons.SetActiveRecursively( false );
		
		animations[0].Play( "Top_Left_Pos" );
		
		if(showOnEnable)
			Show();
	}
	
	public void Show()
	{
		StopCoroutine("ShowIt");
		StartCoroutine("ShowIt");
	}
	
	IEnumerator ShowIt()
	{
		yield return null;
		
		animations[0].Play( "Top_Left_In" );
		
		yield return new WaitForSeconds(0.1f);
		
		for(int i = 0; i < arrows.Length; i++)
		{
			// The arrows use FadeMaterial, not the split fades used for the panels.
			FadeMaterial.AddFade( arrows[i], 1, false );
		}
		
		yield return new WaitForSeconds(0.3f);
		
		trackButtons.SetActiveRecursively( true );
		fades[0].SetActiveRecursively( true );
		FadeSplitImage.AddFade( fades[0], -1, true );
		
		yield return new WaitForSeconds(0.3f);
		
		trackShot.SetActiveRecursively( true );
		showTrackData.enabled = true;
		
		fades[1].SetActiveRecursively( true );
		FadeSplitImage.AddFade( fades[1], -1, true );
		
		yield return new WaitForSeconds(0.1f);
		// Runs 0.1 s after ShowTrackData is re-enabled and the second panel starts fading.
		showTrackData.ChechIfWeChouldFadeIn();
		
		EventDispatcher.SendEvent("Voice_SelectTrack", null);
		trackModes.SetActiveRecursively( true );
		
		EventDispatcher.SendEvent(EVENT_SHOW_COMPLETE, null);
	}
	
	public void Hide()
	{
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		yield return null;
		
		animations[0].Play( "Top_Left_Out" );
		
		for(int i = 0; i < arrows.Length; i++)
		{
			FadeMaterial.AddFade( arrows[i], -1, true );
		}
		
		trackButtons.SetActiveRecursively( false );
		trackShot.SetActiveRecursively( false );
		
		lockIcon.SetActiveRecursively(false);
		
		scorePod.SetActiveRecursively( false );
		scoreTxt.SetActiveRecursively( false );
		timeTxt.SetActiveRecursively( false );
		
		showTrackData.FadeOut();
		
		// Only the first two fades are used, matching the two panels ShowIt reveals, so fades
		// needs at least two entries.
		for(int i = 0; i < 2; i++)
		{
			fades[i].SetActiveRecursively( true );
			FadeSplitImage.AddFade( fades[i], -1, true );
		}
		
		yield return new WaitForSeconds(0.3f);
		
		EventDispatcher.SendEvent(EVENT_HIDE_COMPLETE, null);

		Destroy(this.gameObject);
	}//end HideIt()
	
	void OnDestroy()
	{
		// Runs after HideIt's Destroy, so assets the screen no longer references can be released.
		Resources.UnloadUnusedAssets();
	}
}//end class
