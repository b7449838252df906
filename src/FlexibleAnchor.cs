/*
 * Places the object at a weighted blend of two anchor positions and writes only the enabled axes,
 * each passed through Support.Snap with 1.0, leaving z untouched.
 */
using UnityEngine;

public class FlexibleAnchor : MonoBehaviour
{
	public Transform anchor1;
	public Transform anchor2;
	public float weight = 0.5f;
	public bool updateX = true;
	public bool updateY = true;
	public int priority = 1;

	public void UpdatePosition()
	{
		if (anchor1 == null || anchor2 == null)
			return;
	
		transform.hideFlags = HideFlags.DontSave;
		
		// With weight 0 this gives anchor1, with 1 it gives anchor2, and with 0.5 and anchors at x
		// 0 and 100 it gives x 50.
		Vector3 wantedPos = 
			anchor1.position * (1.0f - weight) +
			anchor2.position * weight;
		
		Vector3 pos = transform.position;
		
		if (updateX)
			pos.x = Support.Snap(wantedPos.x, 1.0f);
		if (updateY)
			pos.y = Support.Snap(wantedPos.y, 1.0f);
		
		transform.position = pos;
		
		transform.hideFlags = HideFlags.None;
	}
}
