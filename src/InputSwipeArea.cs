/*
 * Detects one swipe per touch inside a rectangle and reports it by name. A Down inside the
 * rectangle records the start point and the touch index. Each Hold then compares the drag along
 * the dominant axis with a pixel threshold and, once it is exceeded, sends "left", "right", "up"
 * or "down" through EventDispatcher and stops tracking. An Up also stops tracking. While a touch
 * is tracked, the return value follows eatInput.
 */
using UnityEngine;
using System;

[ExcludeFromHandlerList]
public class InputSwipeArea : MonoBehaviour {
	#region private noninspector
	
	Camera __cam;
	
	int _boundsFrame;
	Rect _screenBounds;
	
	Vector2 _dragStart;
	#endregion
	
	public string eventHandler = string.Empty;
	public Vector2 _size = new Vector2(100.0f, 40.0f);
	
	public Vector2 _offset = Vector2.zero;
	
	/// <summary>
	/// Returned for the Down that starts tracking and for each Hold of the tracked touch.
	/// </summary>
	public bool eatInput = true;
	
	/// <summary>
	/// Screen-pixel distances a drag must exceed along its dominant axis.
	/// </summary>
	public float verticalSwipePixels = 150;
	public float horizontalSwipePixels = 150;
	
	/// <summary>
	/// Index of the touch being followed, or -1 when none.
	/// </summary>
	int _inputIndex = -1;
	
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
		InputController.Instance.Register(HandleInput, screenPos.z);
		
		_inputIndex = -1;
	}
	
	protected void OnDisable () {
		InputController.Instance.Deregister(HandleInput);
	}
	
	
	// Use this for initialization
	protected void Start () {
	}
	
	private bool HandleInput(InputEvent __event, Vector2 __pos) {
		int index = InputController.Instance.currentEvent.index;
		
		// If we dont have an index assigned we want to start tracking a touch that starts inside the swipe button
		if ( _inputIndex < 0 ) {
			// Only a Down can start tracking; a Hold that slides in is ignored.
			if ( __event == InputEvent.Down && IsInsideButton(__pos) ) {
				_dragStart = __pos;
				_inputIndex = index;
				return eatInput;
			}
			return false;
		}
		
		// If the index doesnt match we want to discard the input
		if ( _inputIndex != index ) {
			return false;
		}
		
		if ( __event == InputEvent.Hold ) {
			Vector2 direction = (__pos - _dragStart);
			float pixelDistanceX = Mathf.Abs(direction.x);
			float pixelDistanceY = Mathf.Abs(direction.y);
			
			// The larger axis picks the direction. For example, a drag from (100,100) to (260,140)
			// has dx 160 and dy 40; 160 exceeds 150, so "right" is sent.
			if ( pixelDistanceX > pixelDistanceY )
			{
				if ( pixelDistanceX > horizontalSwipePixels ) {
					EventDispatcher.SendEvent(eventHandler, direction.x > 0 ? "right" : "left");
					// Clearing the index ends this touch's swipe. Its later Holds are not Down
					// events, so no second swipe fires until a new touch begins.
					_inputIndex = -1;
					return eatInput;
				}
				
			}
			else
			{
				if ( pixelDistanceY > verticalSwipePixels ) {
					EventDispatcher.SendEvent(eventHandler, direction.y > 0 ? "up" : "down");
					_inputIndex = -1;
					return eatInput;
				}
			}
			
			return eatInput;
		}		
		else if ( __event == InputEvent.Up ) {
			// Unlock
			_inputIndex = -1;
			// Up is never claimed.
			return false;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Sends the component itself, not a direction, to the same handler name.
	/// </summary>
	public void LaunchHandler () {
		if ( !string.IsNullOrEmpty(eventHandler) ) {
			EventDispatcher.SendEvent(eventHandler, this);
		}
	}
			
	private bool IsInsideButton(Vector2 __coord) { 
		if (__cam == null) {
			return false;
		}
		// Projects the rectangle's four corners and keeps their screen bounding box, rebuilding it
		// at most once per InputController frame.
		if ( _boundsFrame != InputController.Instance.frame ) {		
			Vector3 p = transform.TransformPoint (_offset);
			Vector3 p2 = transform.TransformPoint (_offset + Vector2.right * _size.x);
			Vector3 p3 = transform.TransformPoint (_offset + Vector2.up * _size.y);
			Vector3 p4 = transform.TransformPoint (_offset + _size);
			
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
	
	protected void OnDrawGizmos () {
		Gizmos.color = Color.yellow;
		
		Vector3 p = transform.TransformPoint (_offset);
		Vector3 p2 = transform.TransformPoint (_offset + Vector2.right * _size.x);
		Vector3 p3 = transform.TransformPoint (_offset + Vector2.up * _size.y);
		Vector3 p4 = transform.TransformPoint (_offset + _size);
		
		Gizmos.DrawLine(p, p2); // Bottom
		Gizmos.DrawLine(p, p3);
		Gizmos.DrawLine(p3, p4);
		Gizmos.DrawLine(p4, p2);
	}
}
