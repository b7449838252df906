using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script used by main2.unity to control the motion the camera
/// </summary>
public class Camera_SlideToPlay : MonoBehaviour {
		
	public static Camera_SlideToPlay Instance = null;
	
	/// <summary>
	/// Speed at which animation is controled
	/// </summary>
	public float moveSpeed = 1.0f;
	/// <summary>
	/// How fast the camera slows down after released
	/// </summary>
	public float stopLerp = 4.0f;
	// How far from the end the "wayback" will kick into gear and play smaller and smaller until it returns from whence it came...
	public float rubberBandSize = 0.04f;
	
	// Store the last frames camera position so that we can restore it when switching from one level to another.
	private static Dictionary<int, float> camPos = new Dictionary<int, float>();
	
	public bool savePosition = false;
	public float startTime;
	private float currentPos = 0.0f;
	
	private bool _active = true;
	public bool Active{
		get{return _active;}
		set{
			_active = value;
			if(!_active) _inputIndex = -1;
		}
	}
	
	private int _inputIndex = -1;
	private Vector2 _prevInputPos;
	
	void OnEnable()
	{
		// I want to get input events last, so that occational GUI stuff can deactivate this script.
		// This is first so that any GUI's can set the .Active property to false.
		const float ORDER = 0.0f;
		
		InputController.Instance.Register(OnInput, ORDER);
		
		Start();
	}
	
	private void OnDisable()
	{
		InputController.Instance.Deregister(OnInput);
	}
	
	private bool OnInput(InputEvent __event, Vector2 __pos)
	{
		if(!_active) return false;
		
		InputController.InputEventData data = InputController.Instance.currentEvent;
		
		
		if(_inputIndex < 0) // Input start
		{
			if(__event == InputEvent.Down || __event == InputEvent.Hold)
			{
				_inputIndex = data.index;
				_prevInputPos = __pos;
				
				return true;
			}
			
			return false;
		}
		
		if(_inputIndex != data.index) return false;
		
		// Input end
		if(__event == InputEvent.Hold)
		{
			Vector2 __move = __pos - _prevInputPos;
			_prevInputPos = __pos;
			
			_animState.speed -=  ((__move.x / Screen.width) * moveSpeed);
			
			return true;
			
		} else {
	
			if(__event == InputEvent.Up)
			{
				_inputIndex = -1;
				return true;
			}
			
		}
		
		return false;
		
		
		
	}
	
	private float _maxDistanceFromStart;
	public float maxDistanceFromStart{
		get{ return _maxDistanceFromStart; }
	}
	
	private Vector3 _startPos;
	
	private void Awake()
	{
		Instance = this;
	}
	
    private void Start()
	{
		// plays the only anim on cam - the pan across the mt
		animation.Play();
		
		// get local reference to animation
		_animState = animation[animation.clip.name];
		
		// stops animation from playing - it's "controlled" by play/stop and move based
		// values by below code
		_animState.speed = 0.0f;
		
		// Load current stored position... or to the original ones...
		if(camPos.ContainsKey(Application.loadedLevel))
		{
			_animState.normalizedTime = camPos[Application.loadedLevel];	
		}
		else
		{
			_animState.time = startTime;
		}
	}
	
	/// <summary>
	/// Update position on next frame to unload it from all touch inputs and the extra animation updates
	/// </summary>
	private bool _firstFrame = true;
	private AnimationState _animState;
	
    private void LateUpdate()
	{
		// if it's the first frame to update, then store "start pos"
		if(_firstFrame)
		{
			_startPos = transform.position;
			_firstFrame = false;
		}else{
		
			// calc max distance from "start pos" cam has traveled then slowely lerp back to stop speed == 0
			// that way it's always a "relitive" value 
			_maxDistanceFromStart = Mathf.Max(Vector3.Distance(transform.position, _startPos), _maxDistanceFromStart);
			
		}
		
			
		// controls the camera movement:
		{
			_animState.speed = Mathf.Lerp(_animState.speed, 0, Time.deltaTime * stopLerp);        // slow down mtn camera
			
			// "last known normalizedTime" variable
			float __newTime = _animState.normalizedTime;
			
			// at start of cam movement( 0% ) stop animation clip if it plays backwards
			if(__newTime < 0.001f)
			{
				_animState.normalizedTime = 0.001f;
				if(_animState.speed < 0)
				{
					_animState.speed = 0;
				}
			}
			
			// if reverse close to start - ease back within rubberBandSize of the start
			if(__newTime < 0 + rubberBandSize)
			{
				_animState.normalizedTime = Mathf.Lerp(_animState.normalizedTime, 0 + rubberBandSize, Time.deltaTime * stopLerp);
			}
			
			// if clicking on screen at end of cam movement - put a clamp on playing anim any farther
			if(__newTime > .999f)
			{
				_animState.normalizedTime = .999f;
				if(_animState.speed > 0)
				{
					_animState.speed = 0;
				}
			}
			
			// if close to end - ease back within rubberBandSize of the end
			if(__newTime > 1 - rubberBandSize)
			{
				_animState.normalizedTime = Mathf.Lerp(_animState.normalizedTime, 1 - rubberBandSize, Time.deltaTime * stopLerp);
			}
		}
		
		// store current camera "pos" which is not in translated world space
		currentPos = _animState.normalizedTime;
	}
	
	void OnDestroy()
	{
		if(savePosition)
		{
			if(camPos.ContainsKey(Application.loadedLevel))
			{
				camPos.Remove(Application.loadedLevel);
			}
			camPos.Add(Application.loadedLevel, currentPos);
		}
		
		Instance = null;
	}
		
}
