using UnityEngine;

/// <summary>
/// Shows the selected track's data (its parts) on the track selection: fades them in once while enabled, and out again.
/// </summary>
public class ShowTrackData : MonoBehaviour
{
	public GameObject[] parts;
	
	private bool _shown = false;
	
	public void ChechIfWeChouldFadeIn()
	{
		if(!enabled || _shown)
			return;
		
		_shown = true;
		for(int i = 0; i < parts.Length; i++)
			FadeSpriteImage.AddFade(parts[i], 1, false);
	}
	
	public void FadeOut()
	{
		if(!_shown)
			return;
		
		_shown = false;
		for(int i = 0; i < parts.Length; i++)
			FadeSpriteImage.AddFade(parts[i], -1, true);
	}
}
