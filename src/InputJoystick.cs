/*
 * Drives an on-screen joystick from touch events delivered by InputController. OnEnable registers
 * HandleInput, which latches onto the first touch that begins inside the configured rectangle and
 * ignores every other touch index until that one lifts. While the touch is held, its position is
 * mapped to -1..1 per axis within the active area, shaped by responseCurve, stored in input and
 * announced through EventDispatcher, and the hat sprite follows the finger. On release, input is
 * zeroed and the sprites are recentred or restored.
 */
using UnityEngine;
using System;

public class InputJoystick : MonoBehaviour {
	public enum Direction 
	{
		Horizontal,
		Vertical,
		Both
	}
	
	public SpriteImage background;
	public SpriteImage hat;
	/// <summary>
	/// Evaluated on the absolute deflection of each axis, 0..1. The result is clamped to 0..1 and
	/// the sign is put back afterwards, so one curve shapes both directions.
	/// </summary>
	public AnimationCurve responseCurve;
	
	/// <summary>
	/// When true, only a Down event can start tracking. When false, a Hold that slides into the
	/// rectangle can also start it.
	/// </summary>
	public bool requireTouchDown = false;
	public bool moveToInitialTouch = false;
	public bool keepPos = false;
	public bool resetOnRelease = false;
	
	int _boundsFrame;
	Rect _screenBounds;
	
	Vector2 _centerPos;
	/// <summary>
	/// Screen rectangle the touch is normalised against: either the whole button bounds, or a
	/// square of ±distance pixels around the moved centre.
	/// </summary>
	Rect _joystickArea;
	
	public string eventHandler = string.Empty;
	
	public Direction direction = Direction.Both;
	
	public float distance = 100.0f;
	
	int _inputIndex = -1;
	
	#region unity reference
	public Vector2 _size = new Vector2(100, 40.0f);
	public Vector2 _offset = Vector2.zero;

	#endregion
	/// <summary>
	/// Lowest screen x and y the moved centre may take, multiplied by __scale. For example, 150
	/// becomes 75 under a low-res SpriteCamera.
	/// </summary>
	public Vector2 _minEdgeDistance = new Vector2(150.0f, 150.0f);

	Vector2 _input = Vector2.zero;	
	public Vector2 input { get { return _input; } }
	
	Camera __cam;
	Vector3 _backgroundStartPos;
	Vector3 _hatStartPos;
	
	
	float __scale = 1.0f;
	void OnEnable () {
		SpriteCamera sprite_cam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		
		if (sprite_cam != null) 
		{
			__cam = sprite_cam.camera;
			__scale = sprite_cam.isLowRes ? 0.5f : 1.0f;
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
		// Registers with the object's depth along the camera's local z, or with its world z when
		// no camera was found.
		InputController.Instance.Register(HandleInput, screenPos.z);
		
		// Drops any touch that was tracked before the component was disabled.
		_inputIndex = -1;
	}
	
	void OnDisable () {
		InputController.Instance.Deregister(HandleInput);
	}

	// Use this for initialization
	void Start () {
		// Cached so that a release with resetOnRelease can put both sprites back.
		_backgroundStartPos = background.transform.localPosition;
		_hatStartPos = hat.transform.localPosition;
	}
	
	private bool HandleInput(InputEvent __event, Vector2 __pos) {
		int index = InputController.Instance.currentEvent.index;
		
		// If the index doesnt match we want to discard the input
		if ( _inputIndex >= 0 && _inputIndex != index ) {
			return false;
		}		
		
		// If we dont have an index assigned we want to start tracking a touch that starts inside the joystick			
		if ( _inputIndex < 0 ) {
			bool shouldBegin = __event == InputEvent.Down;
			if (!requireTouchDown) {
				shouldBegin |= __event == InputEvent.Hold;
			}
			
			if ( shouldBegin && IsInsideButton(__pos) ) {
				_inputIndex = index;
				
				if ( moveToInitialTouch ) {
					if (!keepPos) {
						// Centres the joystick on the touch, pushed in from the left and bottom
						// edges. For example, a touch at (40, 300) with edge distance 150 and
						// scale 1 gives centre (150, 300), and an area of 50..250 by 200..400 when
						// distance is 100.
						_centerPos = __pos;
						_centerPos.x = Mathf.Max(_minEdgeDistance.x * __scale, __pos.x);
						_centerPos.y = Mathf.Max(_minEdgeDistance.y * __scale, __pos.y);
						
						_joystickArea.xMin = _centerPos.x - distance;
						_joystickArea.xMax = _centerPos.x + distance;
						_joystickArea.yMin = _centerPos.y - distance;
						_joystickArea.yMax = _centerPos.y + distance;
						
						// Converts the screen centre into the background's parent space and keeps
						// the background's own z.
						Vector3 world_center = __cam.ScreenToWorldPoint(_centerPos);
						Vector3 local_center = background.transform.parent.InverseTransformPoint(world_center);
						
						local_center.z = background.transform.localPosition.z;
						background.transform.localPosition = local_center;
					} else {
						// Kept in place: the area is ±distance around the background's screen position.
						_centerPos = __cam.WorldToScreenPoint(background.transform.position);
						_joystickArea = CalculateArea(_centerPos);
					}
				} else {
					// Without moving, the whole button rectangle is the area and its middle is the
					// centre.
					_joystickArea = _screenBounds;
					_centerPos = new Vector2(_joystickArea.xMin + _joystickArea.width/2.0f, _joystickArea.yMin + _joystickArea.height/2.0f);
				}
				return true;
			}
			return false;
		} else {
			if ( __event == InputEvent.Hold ) {
				// Maps the position into -1..1 across the area. For example, xMin 100, xMax 300
				// and x 250 give InverseLerp 0.75, so x is 0.5. InverseLerp clamps, so a finger
				// outside the area reads as ±1.
				float x = (Mathf.InverseLerp(_joystickArea.xMin, _joystickArea.xMax, __pos.x)) * 2.0f - 1.0f;
				float y = (Mathf.InverseLerp(_joystickArea.yMin, _joystickArea.yMax, __pos.y)) * 2.0f - 1.0f;
				
				// Locking an axis zeroes its value and pins the hat to the centre on that axis.
				if ( direction  == Direction.Vertical ) {
					x = 0.0f;
					__pos.x = _centerPos.x;
				}
				
				if ( direction == Direction.Horizontal ) {
					y = 0.0f;
					__pos.y = _centerPos.y;
				}
				
				if ( !moveToInitialTouch ) {
					__pos.x = Mathf.Clamp(__pos.x, _joystickArea.xMin, _joystickArea.xMax);
					__pos.y = Mathf.Clamp(__pos.y, _joystickArea.yMin, _joystickArea.yMax);
				}
				
				float valueX = Mathf.Clamp01(responseCurve.Evaluate(Mathf.Abs(x)));
				float valueY = Mathf.Clamp01(responseCurve.Evaluate(Mathf.Abs(y)));
				
				_input = new Vector2(valueX * Mathf.Sign(x), valueY * Mathf.Sign(y));
				if ( !string.IsNullOrEmpty(eventHandler) ) {
					// Listeners receive the joystick itself and read input from it.
					EventDispatcher.SendEvent(eventHandler, this);
				}
				
				Vector3 world_pos = __cam.ScreenToWorldPoint(__pos);
				Vector3 local_pos = hat.transform.parent.InverseTransformPoint(world_pos);
				
				// When moving, the hat is limited to ±distance local units around the background.
				if ( moveToInitialTouch ) {
					Vector3 center = background.transform.localPosition;
					
					local_pos.x = Mathf.Clamp(local_pos.x, center.x-distance, center.x+distance);
					local_pos.y = Mathf.Clamp(local_pos.y, center.y-distance, center.y+distance);
				}
				
				local_pos.z = hat.transform.localPosition.z;
				hat.transform.localPosition = local_pos;
			} else if ( __event == InputEvent.Up ) {
				_inputIndex = -1;
				if ( resetOnRelease ) {
					background.transform.localPosition = _backgroundStartPos;
					hat.transform.localPosition = _hatStartPos;
				} else {
					// The background stays where it is, and the hat snaps onto it at the hat's
					// original z.
					Vector3 centerPos = background.transform.localPosition;
					centerPos.z = _hatStartPos.z;
					hat.transform.localPosition = centerPos;
				}
				_input = Vector2.zero;
			}
		}
		
		return true;
	}
	
	private Rect CalculateArea(Vector2 __centerScreenPos) {
		Vector3 worldPos = __cam.ScreenToWorldPoint(__centerScreenPos);
		Vector2 localPos = transform.InverseTransformPoint(worldPos);
		
		Vector3 minWorld = transform.TransformPoint(localPos + new Vector2(-distance, -distance));
		Vector3 maxWorld = transform.TransformPoint(localPos + new Vector2(distance, distance));
		
		minWorld = __cam.WorldToScreenPoint(minWorld);
		maxWorld = __cam.WorldToScreenPoint(maxWorld);
		
		return new Rect(minWorld.x, minWorld.y, maxWorld.x-minWorld.x, maxWorld.y-minWorld.y);
	}
		
	private bool IsInsideButton(Vector2 __coord) { 
		if (__cam == null) {
			return false;
		}
		// Projects the four corners of the offset/size rectangle, so rotation and scale are taken
		// into account, and keeps their axis-aligned screen bounding box. This is rebuilt at most
		// once per InputController frame.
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
