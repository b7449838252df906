using UnityEngine;

/// <summary>
/// Fades something of a GameObject in (+1: from clear to opaque, the object made active first) or out (-1: from
/// opaque to clear); with deactivateWhenDone the object is made inactive when the fade ends.
/// FadeSpriteImage, FadeSplitImage and FadeMaterial say what takes the alpha.
/// </summary>
public abstract class FadeBase : MonoBehaviour
{
	public const float FADE_SPEED = 4.0f;
	
	public int direction;
	public bool deactivateWhenDone;
	public float alpha;
	
	protected static void AddFade<T>(GameObject __go, int __direction, bool __deactivateWhenDone) where T : FadeBase
	{
		T fade = __go.GetComponent<T>();
		if(fade == null)
			fade = __go.AddComponent<T>();
		
		if(__direction > 0)
			__go.SetActiveRecursively(true);
		
		fade.direction = __direction;
		fade.deactivateWhenDone = __deactivateWhenDone;
		fade.alpha = __direction > 0 ? 0.0f : 1.0f;
		fade.enabled = true;
		fade.ApplyAlpha();
	}
	
	protected abstract void ApplyAlpha();
	
	void Update()
	{
		alpha = Mathf.Clamp01(alpha + direction * FADE_SPEED * Time.deltaTime);
		ApplyAlpha();
		
		if(alpha > 0.0f && alpha < 1.0f)
			return;
		
		enabled = false;
		if(deactivateWhenDone)
			gameObject.SetActiveRecursively(false);
	}
}
