using UnityEngine;

/// <summary>Fades the SplitImage of a GameObject in (+1) or out (-1): see FadeBase.</summary>
public class FadeSplitImage : FadeBase
{
	public static void AddFade(GameObject __go, int __direction, bool __deactivateWhenDone)
	{
		AddFade<FadeSplitImage>(__go, __direction, __deactivateWhenDone);
	}
	
	protected override void ApplyAlpha()
	{
		SplitImage image = GetComponent<SplitImage>();
		if(image != null)
		{
			Color c = image.color;
			c.a = alpha;
			image.color = c;
		}
	}
}
