/*
 * Fills a half-time panel with a name, time and score; each setter first activates the panel, so
 * calling any one of them is enough to show it.
 */
using UnityEngine;

public class HalfTimeGUI : MonoBehaviour
{
	[SerializeField]
	private BitmapText _numScore;
	
	[SerializeField]
	private BitmapText _numScoreDelta;

	[SerializeField]
	private BitmapText _numTime;
	
	[SerializeField]
	private BitmapText _txtName;
	
	public void Set(string __name, float __time, int __score)
	{
		gameObject.SetActive(true);
		
		_txtName.UpdateTextBuffer(__name);
		// The time is written only while its field's object is active, so a layout can hide the
		// time by deactivating that object.
		if (_numTime.gameObject.activeSelf)
		{
			_numTime.UpdateTextBuffer(Support.FormatTime(__time));
		}
		_numScore.text = __score.ToString();
	}
	
	public void SetDelta(string __name, float __time, int __score)
	{
		gameObject.SetActive(true);
		
		_txtName.UpdateTextBuffer(__name);
		if (_numTime.gameObject.activeSelf)
		{
			_numTime.UpdateTextBuffer("+" + Support.FormatTime(__time));
		}
		// Only positive deltas get a plus sign: 5 shows "+5", 0 shows "0", and -3 keeps its own
		// minus as "-3".
		if (__score > 0)
		{
			_numScore.UpdateTextBuffer("+" + __score.ToString());
		}
		else
		{
			_numScore.UpdateTextBuffer(__score.ToString());
		}
	}

	public void SetScoreAndDelta(string __name, int __score, string __delta)
	{
		gameObject.SetActive(true);
		_txtName.UpdateTextBuffer(__name);
		_numScore.UpdateTextBuffer(__score.ToString());
		// The delta field is optional and is skipped when unassigned.
		if (_numScoreDelta != null)
			_numScoreDelta.UpdateTextBuffer(__delta);
	}
}
