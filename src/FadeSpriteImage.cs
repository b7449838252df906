using UnityEngine;

/// <summary>Fades the SpriteImage of a GameObject in (+1) or out (-1): see FadeBase.</summary>
public class FadeSpriteImage : FadeBase
{
	public static void AddFade(GameObject __go, int __direction, bool __deactivateWhenDone)
	{
		AddFade<FadeSpriteImage>(__go, __direction, __deactivateWhenDone);
	}
	
	protected override void ApplyAlpha()
	{
		SpriteImage image = GetComponent<SpriteImage>();
		if(image != null)
		{
			Color c = image.color;
			c.a = alpha;
			image.color = c;
		}
	}
}
