/*
 * A screen button registers HandleInput with InputController while enabled, keyed by its depth in
 * camera space. Start binds the handler string to a delegate through reflection. Each input event
 * is routed by type to one of four state machines, which change _down, call LaunchHandler and
 * refresh visuals through UpdateState. Hit tests project the _offset/_size rectangle to screen
 * space, cached once per InputController frame.
 */
using UnityEngine;
using System;
using System.Reflection;

[ExcludeFromHandlerList]
public class InputButton : MonoBehaviour
{
	/// <summary>
	/// Toggle flips _down on a release inside; OneShot fires on a release inside unless the press
	/// was cancelled; OneShotImmediate fires on the press itself; Repeat fires on press, on release
	/// and on every held event.
	/// </summary>
	public enum ButtonType { Toggle, Repeat, OneShot, OneShotImmediate };
	
	/// <summary>
	/// The format "GameObject.Script.Member" binds an instance member and "Script.Member" binds a
	/// static one; the member must be a parameterless method or a bool property with a setter.
	/// </summary>
	public string handler = string.Empty;
	public string eventHandler = string.Empty;
	public GameObject activeUp; // internal use
	public GameObject activeDown; // internal use
	[SerializeField]
	public Vector2 _size = new Vector2(100.0f, 40.0f);
	[SerializeField]
	public Vector2 _offset = Vector2.zero;
	/// <summary>
	/// Press position divided by Screen.width, so drag distance is measured as a fraction of screen
	/// width on both axes.
	/// </summary>
	Vector2 _cancelOnDragReference = Vector2.zero;

	Camera __cam;

	public object data;

	/// <summary>
	/// InputController frame at which _screenBounds was last computed.
	/// </summary>
	int _boundsFrame = 0;
	
	public delegate void BoolPropertyDelegate(bool _value);
	public delegate void FunctionDelegate();
	
	public ButtonType type = ButtonType.Toggle;
		
	bool _down = false;
	int _downFrames = 0;
	public int downFrames { get { return _downFrames; }} // does not reset on toggle buttons
	
	bool _ignoreInput = false;
	public bool ignoreInput { get { return _ignoreInput; } set { _ignoreInput = value; }}
	
	bool _isPressing = false;
	
	/// <summary>
	/// 0 turns drag cancelling off. With Screen.width 1000 and a threshold of 0.05, moving more
	/// than 50 pixels on either axis cancels the press.
	/// </summary>
	public float cancelOnDragThreshold = 0.0f; 
		
	Rect _screenBounds;

	SpriteImage _spriteImage = null;
	SplitImage _splitImage = null;
	/// <summary>
	/// Captured on enable, used as the up colour and restored on disable; if both image kinds are
	/// present, the SplitImage colour wins.
	/// </summary>
	Color _imageClrUp;
	public Color imageClrDown = new Color(1,1,1,0.5f);
	public bool tintImage = true;
	
	public bool eatInput = true;
	
	public bool repeatRequiresDownInButtonArea = false;
	/// <summary>
	/// Index of the input event that owns a Repeat press, or -1 when none does, so a second touch
	/// cannot take over.
	/// </summary>
	int _inputIndex = -1;
	
	BoolPropertyDelegate _propertyHandler = null;
	FunctionDelegate _functionHandler = null;
	
	protected void OnEnable()
	{
		_spriteImage = gameObject.GetComponent<SpriteImage>();
		_splitImage = gameObject.GetComponent<SplitImage>();
		
		if (_spriteImage != null && tintImage)
			_imageClrUp = _spriteImage.color;
		
		if (_splitImage != null && tintImage)
			_imageClrUp = _splitImage.color;
		
		// The camera from the nearest SpriteCamera in the parents, or else the main camera, is
		// later used to project the button bounds to the screen.
		SpriteCamera sprCam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		
		if (sprCam != null)
			__cam = sprCam.camera;
		else
			__cam = Camera.main;
		
		if (__cam == null)
			Debug.LogWarning("No camera to calculate screenrect: " + gameObject.name);
		
		// Registration depth is z in the camera's local space, or world z when there is no camera.
		Vector3 pos = transform.position;
		if ( __cam != null )
			pos = __cam.transform.InverseTransformPoint(transform.position);
		
		InputController.Instance.Register(HandleInput, pos.z);
		// Drops any Repeat ownership left over from before the button was disabled.
		_inputIndex = -1;
	}
	
	protected void OnDisable()
	{
		if (_spriteImage != null && tintImage)
			_spriteImage.color = _imageClrUp;
		
		if (_splitImage != null && tintImage)
			_splitImage.color = _imageClrUp;
		
		InputController.Instance.Deregister(HandleInput);
	}
	
	protected void Start()
	{
		if (!string.IsNullOrEmpty(handler))
		{
			// RemoveEmptyEntries makes "A..B" count as two parts.
			string[] parts = handler.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 3)
			{
				string goName = parts[0].Trim();
				string scriptType = parts[1].Trim();
				string member = parts[2].Trim();

				SetupInstanceHandler(goName, scriptType, member);
			}
			else if (parts.Length == 2)
			{
				string scriptType = parts[0].Trim();
				string member = parts[1].Trim();

				SetupStaticHandler(scriptType, member);
			}
			else
				Debug.LogWarning("Handler on " + gameObject.name + " has invalid format.");
		}
		
		// Applies the starting visuals, including a _down read from a bound property getter.
		UpdateState();
	}

	void SetupStaticHandler(string __scriptType, string __member)
	{
		Type t = Type.GetType(__scriptType);
		if (t == null)
		{
			Debug.LogWarning("Unable to find script " + __scriptType + " - cannot use handler");
			return;
		}
					
		// GetMember returns every overload; the loop keeps the last one that binds.
		MemberInfo[] members = t.GetMember(__member, BindingFlags.Public | BindingFlags.Static);
		if (members.Length == 0)
		{
			Debug.LogWarning("Unable to find member " + __member + " on " + t + " - cannot use handler.");
			return;
		}

		for (int i = 0; i < members.Length; i++)
		{
			MemberInfo m = members[i];
			if (m.MemberType == MemberTypes.Property)
			{
				PropertyInfo p = t.GetProperty(__member);
						
					MethodInfo mi = p.GetSetMethod();
					ParameterInfo[] pi = mi != null ? mi.GetParameters() : new ParameterInfo[0];
					if (pi.Length != 1)
						continue;
						
					if (pi[0].ParameterType != typeof(bool))
						continue;

					// Static method, so the delegate is created with a null target.
					_propertyHandler = (BoolPropertyDelegate)Delegate.CreateDelegate(typeof(BoolPropertyDelegate), null, mi);

					mi = p.GetGetMethod();
					// Reads the current property value so the button starts in that state; it is
					// then written back just below.
					if (mi != null)
						_down = (bool)mi.Invoke(null, null);
			}
			else if (m.MemberType == MemberTypes.Method)
			{
				// The empty Type array selects the parameterless overload.
				MethodInfo mi = t.GetMethod(__member, new Type[0]);
				if (mi == null)
					continue;
				
				_functionHandler = (FunctionDelegate)Delegate.CreateDelegate(typeof(FunctionDelegate), null, mi);
			}
		}
				
		if (_functionHandler == null && _propertyHandler == null)
			Debug.LogWarning("Could not find static method or property of type bool with name: " + __member);

		if (_propertyHandler != null)
			_propertyHandler(_down);
	}

	void SetupInstanceHandler(string __goName, string __scriptType, string __member)
	{
		GameObject go = GameObject.Find(__goName);
		if (go == null)
		{
			Debug.LogWarning("Unable to find GameObject: " + __goName + " - cannot use handler.");
			return;
		}
				
		// Finds the component by its type name.
		Component script = go.GetComponent(__scriptType);
		if (script == null)
		{
			Debug.LogWarning("Unable to find script on " + __goName +  ": " + __scriptType + " - cannot use handler");
			return;
		}
		
		// Without binding flags this finds public instance and static members.
		MemberInfo[] members = script.GetType().GetMember(__member);
		if (members.Length == 0)
		{
			Debug.LogWarning("Unable to find member " + handler + " - cannot use handler.");
			return;
		}

		for (int i = 0; i < members.Length; i++)
		{
			MemberInfo m = members[i];
			if (m.MemberType == MemberTypes.Property)
			{
				PropertyInfo p = script.GetType().GetProperty(__member);
				
				MethodInfo mi = p.GetSetMethod();
				ParameterInfo[] pi = mi != null ? mi.GetParameters() : new ParameterInfo[0];
				if (pi.Length != 1)
					continue;
				
				if (pi[0].ParameterType != typeof(bool))
					continue;
				
				_propertyHandler = (BoolPropertyDelegate)Delegate.CreateDelegate(typeof(BoolPropertyDelegate), script, mi);

				mi = p.GetGetMethod();
				if (mi != null)
					_down = (bool)mi.Invoke(script, null);
			}
			else if (m.MemberType == MemberTypes.Method)
			{
				MethodInfo mi = script.GetType().GetMethod(__member, new Type[0]);
				if (mi == null)
					continue;
				
				_functionHandler = (FunctionDelegate)Delegate.CreateDelegate(typeof(FunctionDelegate), script, mi);
			}
		}

		if (_functionHandler == null && _propertyHandler == null)
			Debug.LogWarning("Could not find instance method or property of type bool with name: " + __member);

		if (_propertyHandler != null)
			_propertyHandler(_down);
	}
	
	/// <summary>
	/// With tinting, the image colour follows _down; otherwise the SpriteImage plays the "down" or
	/// "up" animation. activeUp is shown while up and activeDown while down, switched only when
	/// their state differs.
	/// </summary>
	void UpdateState()
	{
		if (_spriteImage != null)
		{
			if (tintImage)
				_spriteImage.color = _down ? imageClrDown : _imageClrUp;
			else
			{
				if (_down)
					_spriteImage.currentAnimationByName = "down";
				else
					_spriteImage.currentAnimationByName = "up";
			}
		}

		if (_splitImage != null && tintImage)
			_splitImage.color = _down ? imageClrDown : _imageClrUp;
		
		if (activeUp != null && activeUp.active != !_down)
			activeUp.SetActiveRecursively(!_down);
		
		if (activeDown != null && activeDown.active != _down)
			activeDown.SetActiveRecursively(_down);
	}
	
	/// <summary>
	/// Only Toggle buttons read _isPressing, so this stops a pending release from flipping them.
	/// </summary>
	public void Cancel()
	{
		_isPressing = false;
	}
	
	/// <summary>
	/// True tells the controller the event was consumed; with eatInput off, the handlers still run
	/// but the result is always false.
	/// </summary>
	public bool HandleInput(InputEvent __event, Vector2 __pos)
	{
		if (_ignoreInput)
			return false;
	
		bool consumed = false;
		
		switch(type)
		{
			case ButtonType.Toggle: 
				consumed = HandleToggleButton(__event, __pos); 
				break;
			
			case ButtonType.OneShot:
				consumed = HandleOneShotButton(__event, __pos);
				break;
				
			case ButtonType.OneShotImmediate:
				consumed = HandleOneShotImmediateButton(__event, __pos);
				break;
			
			case ButtonType.Repeat: 
				consumed = HandleRepeatButton(__event, __pos);
				break;
			
			default: 
				Debug.LogWarning("Unhandled button type: " + type); 
				break;
		}

		if (!eatInput)
			return false;

		return consumed;
	}
	
	/// <summary>
	/// A Down inside starts a press and a Hold keeps consuming while pressing. An Up inside after a
	/// press flips _down and fires. Any event outside ends the press without firing.
	/// </summary>
	bool HandleToggleButton(InputEvent __event, Vector2 __pos)
	{
		bool consumed = false;
		bool fire = false;
		
		if (IsInsideButton(__pos))
		{
			if (__event == InputEvent.Down)
			{
				_isPressing = true;
				consumed = true;
				
				_cancelOnDragReference = __pos / Screen.width;
			}
			else if (__event == InputEvent.Hold)
			{
				if (cancelOnDragThreshold > 0.0f)
				{
					Vector2 drag = __pos / Screen.width - _cancelOnDragReference;
					
					if (Mathf.Abs(drag.x) > cancelOnDragThreshold || 
						Mathf.Abs(drag.y) > cancelOnDragThreshold)
						_isPressing = false;
				}
				
				consumed = _isPressing;
			}
			else if (__event == InputEvent.Up && _isPressing)
			{
				_isPressing = false;
				fire = true;
				consumed = true;
			}
		}
		else
			_isPressing = false;
		
		if (!fire)
			return consumed;
		
		_down = !_down;
		LaunchHandler();
		UpdateState();
		
		return consumed;
	}

	/// <summary>
	/// While down, only a Hold inside that has not dragged past the threshold keeps the button
	/// down. An Up inside releases and fires, while an Up outside, a Hold outside, a drag or a
	/// second touch's Down releases with cancel set.
	/// </summary>
	bool HandleOneShotButton(InputEvent __event, Vector2 __pos)
	{
		bool consumed = false;
		bool down = false;
		bool cancel = false;
		
		if (_down)
    {
			if (__event == InputEvent.Hold)
			{
				Vector2 drag = __pos / Screen.width - _cancelOnDragReference;
				
				if (cancelOnDragThreshold > 0.0f && 
					(Mathf.Abs(drag.x) > cancelOnDragThreshold || 
					Mathf.Abs(drag.y) > cancelOnDragThreshold))
					cancel = true;
				else if ( IsInsideButton(__pos) )
				{
					consumed = true;
					down = true;
				}
				else
					cancel = true;
			}
			else if (__event == InputEvent.Up)
    	{
				if ( !IsInsideButton(__pos) )
					cancel = true;
			}
			else
				cancel = true; // another touch came down
    }
		else if (__event == InputEvent.Down && IsInsideButton(__pos))
		{
			down = true;
			consumed = true;
			
			_cancelOnDragReference = __pos / Screen.width;
		}
	
		// The handler runs only on the down-to-up transition when it was not cancelled.
		if (down != _down)
		{
			if (_down && !down && !cancel)
				LaunchHandler();
				
			_down = down;
			UpdateState();
		}

		return consumed;
	}
	
	/// <summary>
	/// Fires once on the Down inside; a Hold inside keeps it down and any other event releases it
	/// without another call.
	/// </summary>
	bool HandleOneShotImmediateButton(InputEvent __event, Vector2 __pos)
	{
		bool consumed = false;
		bool down = false;
		
		if (_down)
		{
			if (__event == InputEvent.Hold)
			{
				if (IsInsideButton(__pos))
				{
					consumed = true;
					down = true;
				}
			}
		}
		else if (__event == InputEvent.Down && IsInsideButton(__pos))
		{
			down = true;
			consumed = true;
		}
		
		if (_down != down)
		{
			if (!_down && down)
				LaunchHandler();
				
			_down = down;
			UpdateState();
		}

		return consumed;
	}
	
	bool HandleRepeatButton(InputEvent __event, Vector2 __pos)
	{
		// Index of the event being dispatched, used to tie a press to one touch.
		int currIndex = InputController.Instance.currentEvent.index;

		if (_inputIndex >= 0 && _inputIndex != currIndex)
			return false;
		
		bool consumed = false;
		bool down = false;
		
		// With this option, a touch that starts outside and slides in never presses the button.
		if (repeatRequiresDownInButtonArea && _inputIndex < 0 )
		{
			if (__event == InputEvent.Down && IsInsideButton(__pos))
			{
				down = true;
				consumed = true;
				_inputIndex = currIndex;
			}
			
			if (_inputIndex < 0)
				return false;
		}
		
		if ((__event == InputEvent.Hold || __event == InputEvent.Down))
		{
			if (IsInsideButton(__pos))
			{
				down = true;
				consumed = true;
				_inputIndex = currIndex;
			}
			else
				_inputIndex = -1;
		}
		else
			_inputIndex = -1;

		// Both transitions call the handler, the release with _down false. downFrames restarts at
		// the press: a press followed by three Holds leaves it at 3.
		if (_down != down)
		{
			_down = down;
			
			if (_down)
				_downFrames = 0;
			
			UpdateState();
			LaunchHandler();
		}
		else if (_down)
		{
			_downFrames++;
			LaunchHandler();
		}
			
		return consumed;
	}
	
	/// <summary>
	/// Set only while LaunchHandler runs, so handlers can read which button called them.
	/// </summary>
	static InputButton _current = null;
	public static InputButton current { get { return _current; }}
	
	/// <summary>
	/// Calls the function handler, then the property handler with _down, then sends eventHandler
	/// through EventDispatcher with this button as payload.
	/// </summary>
	public void LaunchHandler()
	{
		_current = this;
		
		if (_functionHandler != null)
			_functionHandler();
		
		if (_propertyHandler != null)
			_propertyHandler(_down);
		
		if (!string.IsNullOrEmpty(eventHandler))
		{
			EventDispatcher.SendEvent(eventHandler, this);
		}
		
		_current = null;
	}
	
	bool IsInsideButton(Vector2 __coord)
	{
		if (__cam == null)
			return false;
		
		// Bounds are recomputed at most once per InputController frame.
		if (_boundsFrame != InputController.Instance.frame)
		{
			// The four transformed corners give, after min/max, a screen rectangle aligned to the
			// axes even when the button is rotated. With zero offset, size 100x40, identity
			// transform and a camera mapping units 1:1, the result is (0, 0, 100, 40).
			Vector3 bottomLeft = transform.TransformPoint(_offset);
			Vector3 bottomRight = transform.TransformPoint(_offset + Vector2.right * _size.x);
			Vector3 topLeft = transform.TransformPoint(_offset + Vector2.up * _size.y);
			Vector3 topRight = transform.TransformPoint(_offset + _size);
			
			bottomLeft = __cam.WorldToScreenPoint(bottomLeft);
			bottomRight = __cam.WorldToScreenPoint(bottomRight);
			topLeft = __cam.WorldToScreenPoint(topLeft);
			topRight = __cam.WorldToScreenPoint(topRight);
			
			_screenBounds.x = Mathf.Min(bottomLeft.x, Mathf.Min(bottomRight.x, Mathf.Min(topLeft.x, topRight.x))); 
			_screenBounds.y = Mathf.Min(bottomLeft.y, Mathf.Min(bottomRight.y, Mathf.Min(topLeft.y, topRight.y))); 
			_screenBounds.width = Mathf.Max(bottomLeft.x, Mathf.Max(bottomRight.x, Mathf.Max(topLeft.x, topRight.x))) - _screenBounds.x; 
			_screenBounds.height = Mathf.Max(bottomLeft.y, Mathf.Max(bottomRight.y, Mathf.Max(topLeft.y, topRight.y))) - _screenBounds.y; 
		
			_boundsFrame = InputController.Instance.frame;
		}
			
		if (_screenBounds.Contains(__coord))
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Draws the same rectangle that IsInsideButton tests, in world space.
	/// </summary>
	protected void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		
		Vector3 bottomLeft = transform.TransformPoint(_offset);
		Vector3 bottomRight = transform.TransformPoint(_offset + Vector2.right * _size.x);
		Vector3 topLeft = transform.TransformPoint(_offset + Vector2.up * _size.y);
		Vector3 topRight = transform.TransformPoint(_offset + _size);
		
		Gizmos.DrawLine(bottomLeft, bottomRight);
		Gizmos.DrawLine(bottomLeft, topLeft);
		Gizmos.DrawLine(topLeft, topRight);
		Gizmos.DrawLine(topRight, bottomRight);
	}
	
	/// <summary>
	/// Replaces only the function handler; a bound property and eventHandler still fire.
	/// </summary>
	public void SetHandler(FunctionDelegate __functionHandler)
	{
		_functionHandler = __functionHandler;
	}
	
	/// <summary>
	/// Setting this changes the visuals without calling any handler.
	/// </summary>
	public bool down
	{
		get { return _down; }
		set 
		{
			if (_down != value)
			{
				_down = value;
				UpdateState();
			}
		}
	}
	
	public struct ButtonState
	{
		public string name;
		public bool state;
	}
}
