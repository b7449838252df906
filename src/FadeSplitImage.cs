using UnityEngine;

/// <summary>
/// Fades the SplitImage of a GameObject in (+1: from clear to opaque, the object made active first) or out (-1: from
/// opaque to clear); with deactivateWhenDone the object is made inactive when the fade ends.
/// </summary>
public class FadeSplitImage : MonoBehaviour
{
	public const float FADE_SPEED = 4.0f;
	
	public int direction;
	public bool deactivateWhenDone;
	public float alpha;
	
	public static void AddFade(GameObject __go, int __direction, bool __deactivateWhenDone)
	{
		FadeSplitImage fade = __go.GetComponent<FadeSplitImage>();
		if(fade == null)
			fade = __go.AddComponent<FadeSplitImage>();
		
		if(__direction > 0)
			__go.SetActiveRecursively(true);
		
		fade.direction = __direction;
		fade.deactivateWhenDone = __deactivateWhenDone;
		fade.alpha = __direction > 0 ? 0.0f : 1.0f;
		fade.enabled = true;
		fade.ApplyAlpha();
	}
	
	void ApplyAlpha()
	{
		SplitImage image = GetComponent<SplitImage>();
		if(image != null)
		{
			Color c = image.color;
			c.a = alpha;
			image.color = c;
		}
	}
	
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
