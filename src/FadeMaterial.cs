using UnityEngine;

/// <summary>
/// Fades the material colour of a GameObject's renderer in (+1: from clear to opaque, the object made active first) or
/// out (-1: from opaque to clear); with deactivateWhenDone the object is made inactive when the fade ends.
/// </summary>
public class FadeMaterial : MonoBehaviour
{
	public const float FADE_SPEED = 4.0f;
	
	public int direction;
	public bool deactivateWhenDone;
	public float alpha;
	
	public static void AddFade(GameObject __go, int __direction, bool __deactivateWhenDone)
	{
		FadeMaterial fade = __go.GetComponent<FadeMaterial>();
		if(fade == null)
			fade = __go.AddComponent<FadeMaterial>();
		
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
		if(renderer != null)
		{
			Color c = renderer.material.color;
			c.a = alpha;
			renderer.material.color = c;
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
