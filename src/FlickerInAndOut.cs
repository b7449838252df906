using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// flickers in and out track title
/// </summary>
public class FlickerInAndOut : MonoBehaviour {
	
	public bool isEnabled = false;
	void Awake()
	{
		renderer.enabled = false;
	}
	
	public void FlickerIn()
	{
		isEnabled = true;
		StopAllCoroutines();
		StartCoroutine(_FlickerIn(true));
	}
	
	public void FlickerOut(bool __flicker)
	{
		isEnabled = false;
		StopAllCoroutines();
		if(__flicker)
		{
			StartCoroutine(_FlickerIn(false));
		}
		else
		{
			renderer.enabled = false;
		}
	}
	
	private IEnumerator _FlickerIn(bool __fadeIn){
		
		
		// wait for game camera to get into position before title appears on screen....so it's not so confusing for the viewer#
		yield return new WaitForSeconds(0.3f);
		
		if(__fadeIn)
		{
			// plays sound for showing track name and map - pulp fiction 
			EventDispatcher.SendEvent("SFX_ShowTrackImage", null);					
		}																			
		
		renderer.enabled = __fadeIn;										
	}
}
