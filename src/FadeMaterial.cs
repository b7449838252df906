using UnityEngine;

/// <summary>Fades the material colour of a GameObject's renderer in (+1) or out (-1): see FadeBase.</summary>
public class FadeMaterial : FadeBase
{
	public static void AddFade(GameObject __go, int __direction, bool __deactivateWhenDone)
	{
		AddFade<FadeMaterial>(__go, __direction, __deactivateWhenDone);
	}
	
	protected override void ApplyAlpha()
	{
		if(renderer != null)
		{
			Color c = renderer.material.color;
			c.a = alpha;
			renderer.material.color = c;
		}
	}
}
