/*
 * Claims touches that fall inside the object's local unit square, from (0,0) to (1,1), projected
 * to the screen, so the transform's scale sets its size. It registers HandleInput with
 * InputController on enable and deregisters it on disable. The projected bounds are cached for
 * each input frame.
 */
using UnityEngine;
using System;

[ExcludeFromHandlerList]
public class InputSink : MonoBehaviour {	
	/// <summary>
	/// When false, Up events are never claimed, even inside the square.
	/// </summary>
	public bool eatUpEvents = true;
	#region private noninspector
	
	Camera __cam;
	
	int _boundsFrame;
	Rect _screenBounds;
	#endregion
	
	protected void OnEnable () {
		SpriteCamera sprite_cam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		
		if (sprite_cam != null) 
		{
			__cam = sprite_cam.camera;
		} 
		else
		{
			__cam = Camera.main;
		}
		
		if (__cam == null) {
			Debug.LogWarning("No camera to calculate screenrect: " + gameObject.name);
		}
		
		Vector3 screenPos = transform.position;
		if (__cam != null) {
			screenPos = __cam.transform.InverseTransformPoint(transform.position);
		}
		// The registration value is the object's depth along the camera's local z, or its world z
		// if no camera was found.
		InputController.Instance.Register(HandleInput, screenPos.z);
	}
	
	protected void OnDisable () {
		InputController.Instance.Deregister(HandleInput);
	}
	
	public bool HandleInput(InputEvent __event, Vector2 __pos) {
		if (!eatUpEvents && InputEvent.Up == __event) {
			return false;
		}
		// All other events, Down and Hold included, are claimed by position alone. No touch index
		// is tracked.
		return IsInsideButton(__pos); 
	}
	
	bool IsInsideButton(Vector2 __coord) { 
		if (__cam == null) {
			return false;
		}
		// Bounds are rebuilt only when InputController's frame changes and are reused within a
		// frame.
		if ( _boundsFrame != InputController.Instance.frame ) {		
			Vector3 p = transform.TransformPoint (new Vector2(0.0f,0.0f));
			Vector3 p2 = transform.TransformPoint (new Vector2(1.0f,0.0f));
			Vector3 p3 = transform.TransformPoint (new Vector2(0.0f,1.0f));
			Vector3 p4 = transform.TransformPoint (new Vector2(1.0f,1.0f));
			
			p = __cam.WorldToScreenPoint(p);
			p2 = __cam.WorldToScreenPoint(p2);
			p3 = __cam.WorldToScreenPoint(p3);
			p4 = __cam.WorldToScreenPoint(p4);
			
			_screenBounds.x = Mathf.Min (p.x, Mathf.Min (p2.x, Mathf.Min (p3.x, p4.x)));
			_screenBounds.y = Mathf.Min (p.y, Mathf.Min (p2.y, Mathf.Min (p3.y, p4.y)));
			
			_screenBounds.width = Mathf.Max (p.x, Mathf.Max (p2.x, Mathf.Max (p3.x, p4.x))) - _screenBounds.x;
			_screenBounds.height = Mathf.Max (p.y, Mathf.Max (p2.y, Mathf.Max (p3.y, p4.y))) - _screenBounds.y;
			
			_boundsFrame = InputController.Instance.frame;
		}
		
		if ( _screenBounds.Contains(__coord) ) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Draws the unit square the sink covers.
	/// </summary>
	protected void OnDrawGizmos () {
		Gizmos.color = Color.yellow;
		
		Vector3 p = transform.TransformPoint (new Vector2(0.0f,0.0f));
		Vector3 p2 = transform.TransformPoint (new Vector2(1.0f,0.0f));
		Vector3 p3 = transform.TransformPoint (new Vector2(0.0f,1.0f));
		Vector3 p4 = transform.TransformPoint (new Vector2(1.0f,1.0f));
		
		Gizmos.DrawLine(p, p2); // Bottom
		Gizmos.DrawLine(p, p3);
		Gizmos.DrawLine(p3, p4);
		Gizmos.DrawLine(p4, p2);
	}
}
