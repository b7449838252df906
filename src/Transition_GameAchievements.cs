/*
 * Fills up to three achievement rows from AchievementsData, fades them in one after another and
 * sends EVENT_SHOW_COMPLETE. On hide it fades the same rows out and sends EVENT_HIDE_COMPLETE.
 * __guiIndex carries the number of rows shown from ShowIt to HideIt, and HideIt resets it and
 * clears the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Transition_GameAchievements : MonoBehaviour
{
	public const string EVENT_HIDE_COMPLETE = "Transition_GameAchievements_EVENT_HIDE_COMPLETE";
	public const string EVENT_SHOW_COMPLETE = "Transition_GameAchievements_EVENT_SHOW_COMPLETE";

	public GameObject[] fades;
	public GameObject[] btns;
	public BitmapText[] titles;
	public GameObject headlinePod;

	public bool showOnEnable = true;
	
	int __guiIndex;
	ArrayList __raceAchievements = new ArrayList();
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		if(!showOnEnable)
			Show();
	}
	
	void OnDestroy(){}
	
	void OnEnable()
	{
		for(int i = 0; i < fades.Length; i++)
			fades[i].SetActiveRecursively(false);
		
		for(int i = 0; i < btns.Length; i++)
			btns[i].SetActiveRecursively(false);
		
		headlinePod.SetActiveRecursively(false);
		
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
		__raceAchievements = AchievementsData.GetRaceAchievements();
		__guiIndex = 0;

		yield return new WaitForSeconds(1);
		
		if(__raceAchievements != null && __raceAchievements.Count > 0)
		{
			for(int i = 0; i < __raceAchievements.Count; i++)
			{
				// __guiIndex ends at the achievement count, capped at 3. With two achievements it
				// ends at 2. With five, titles 0 to 3 receive text and the loop breaks at 3.
				titles[__guiIndex].text = AchievementsData.GetAchievementTitle((int)__raceAchievements[i]);
				if(__guiIndex > 2)
					break;
				__guiIndex++;
			}
			
			// Places the headline pod 78 units above the first button for each row, so two rows
			// put it 156 units higher.
			headlinePod.transform.localPosition = new Vector3(0.0f, btns[0].transform.localPosition.y + (78 * __guiIndex), btns[0].transform.localPosition.z);
		}
		
		yield return new WaitForSeconds(0.35f);
		
		// With no achievements no row is faded in, but the show-complete event is still sent.
		if(__guiIndex > 0)
		{
			headlinePod.SetActiveRecursively(true);
			
			for(int i = 0; i < __guiIndex; i++)
			{
				fades[i].SetActiveRecursively(true);
				btns[i].SetActiveRecursively(true);
				FadeSplitImage.AddFade( fades[i], -1, true );
				yield return new WaitForSeconds(0.1f);
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		
		EventDispatcher.SendEvent(EVENT_SHOW_COMPLETE, null);
	}
	
	public void Hide()
	{
		StopCoroutine("ShowIt");
		StopCoroutine("HideIt");
		StartCoroutine("HideIt");
	}
	
	IEnumerator HideIt()
	{
		for(int i = 0; i < __guiIndex; i++)
		{
			fades[i].SetActiveRecursively(true);
			btns[i].SetActiveRecursively(false);
			FadeSplitImage.AddFade( fades[i], -1, true );
			yield return new WaitForSeconds(0.1f);
		}
		
		__guiIndex = 0;
		__raceAchievements.Clear();
		
		EventDispatcher.SendEvent( EVENT_HIDE_COMPLETE, null );
	}//end HideIt()
}//end class
