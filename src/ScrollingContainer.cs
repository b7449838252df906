/*
 * Scrolls its transform horizontally by a displacement that comes from drag input, inertia and,
 * when snapTargets is positive, snapping to evenly spaced stops. OnInput is registered with
 * InputController at the camera-relative depth; it follows one touch and writes displacement and
 * velocity. LateUpdate applies displacement to the position saved in Start, then integrates
 * velocity and either springs back inside [0, maxDisplacement] or accelerates toward the nearest
 * stop.
 */
using UnityEngine;
using System;

public class ScrollingContainer : MonoBehaviour
{
	/// <summary>
	/// Below this speed a free scroll is handed to the snap logic, and the acceleration sets how
	/// fast it then closes on the stop.
	/// </summary>
	private const float SNAP_VELOCITY = 500.0f;
	private const float SNAP_ACCELERATION = 5000.0f;
	
	public float snapIntervals = 710.0f;
	public int snapTargets = 5;
	
	public event Action<ScrollingContainer> scrollHandler;
	
	private float velocity;
	
	/// <summary>
	/// Index of the touch being followed, or -1 when no drag is active; inertia and snapping run
	/// only at -1.
	/// </summary>
	private int swipeID = -1;
	
	public float displacement;
	public float maxDisplacement;
	
	public float bottomSpacing = 64.0f;
		
	private Material txtUpMaterial;
	private Material txtDownMaterial;
	
	private Vector3 startPos;
	
	private float lastPos;
		
	private float _inputScale = 1.0f;
	
	private GameObject _textDesc;
	
	public float inputscale = 1.0f;
	
	private SpriteCamera __cam;
	
	private float __currentOffset;
	
	private bool _didRegisterInput = false;
	
	private bool _isSnapping = false;
	
	private float _snapTarget = 0.0f;
	
	private float _snapDirection = 1.0f;
	
	void Awake()
	{
		__cam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		
		int svw = Screen.width;
		int svh = Screen.height;
		
		PlayerInfo.screenToVirtual(ref svw, ref svh);
		
		// Converts input deltas into virtual units. For example, a virtual width of 960 over 1920
		// pixels gives 0.5, which a low-res camera doubles to 1.0.
		_inputScale = (float)svw / (float)Screen.width;
		
		if(__cam.isLowRes)
		{
			_inputScale *= 2;
		}
		
		RegisterInputHandler();
		
		if (snapTargets > 0)
		{
			// With the default 5 stops spaced 710 apart, the last stop sits at 2840.
			maxDisplacement = (snapTargets-1) * snapIntervals;
		}
	}
	
	void RegisterInputHandler()
	{
		// Awake and OnEnable both call this, so the flag keeps the handler from being registered
		// twice.
		if(_didRegisterInput)
			return;
		float z = __cam.transform.InverseTransformPoint(base.transform.position).z;
		InputController.Instance.Register(OnInput, z);
		_didRegisterInput = true;
	}
	
	void OnEnable()
	{
		velocity = 0.0f;
		swipeID = -1;
		_isSnapping = false;
		
		if(__cam != null)
		{
			RegisterInputHandler();
		}
	}
	
	void OnDisable()
	{
		if(_didRegisterInput)
		{
			InputController.Instance.Deregister(OnInput);
			_didRegisterInput = false;
		}
	}
	
	void OnScrollUp( string __event, object __param )
	{
		if( velocity < 3000.0f )
		{
			velocity +=1000.0f;
		}
	}
	
	void OnScrollDown( string __event, object __param )
	{	
		if( velocity > -3000.0f )
		{
			velocity -=1000.0f;
		}
	}

	public Transform AddEntry( Transform __template, string __name )
	{
		Transform result = Instantiate( __template, __template.position, __template.rotation ) as Transform;
		result.parent = this.transform;
		// Each clone is shifted by the running offset, which then grows by the template's own x.
		// maxDisplacement is overwritten with the negated offset, replacing the value set in
		// Awake.
		result.localPosition = __template.localPosition + ( Vector3.left * __currentOffset );
		result.localScale = __template.localScale;
		
		result.name = "BTN_" + __name;
			
		__currentOffset += __template.localPosition.x;	
		
		maxDisplacement = -__currentOffset;
		
		return result;
	}
	
	// Use this for initialization
	void Start ()
	{		
		startPos = transform.localPosition; 
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		Vector3 newPos = startPos + ( Vector3.left * displacement );
		
		transform.localPosition = newPos;
		
		if( swipeID < 0 )
		{			
			displacement += velocity * Time.deltaTime;
			
			if (_isSnapping)
			{
				// set snap to target!
				if (_snapDirection < 0.0f)
				{
					velocity -= SNAP_ACCELERATION*Time.deltaTime;
					
					if (displacement < _snapTarget)
					{
						// stop!
						velocity = 0.0f;
						displacement = _snapTarget;
					}
				}
				else
				{
					velocity += SNAP_ACCELERATION*Time.deltaTime;
					
					if (displacement > _snapTarget)
					{
						// stop!
						velocity = 0.0f;
						displacement = _snapTarget;
					}
				}
			}
			else
			{
				// Free scrolling loses 10 percent of its speed every frame.
				velocity *= 0.9f;
			
				if (snapTargets <= 0)
				{
					if( displacement < 0.0f )
					{
						velocity = 0.0f;
						displacement = Mathf.Lerp( displacement, 0.0f, Time.deltaTime*20.0f );
					}
					
					else if( displacement > maxDisplacement )
					{
						velocity = 0.0f;
						displacement = Mathf.Lerp( displacement, maxDisplacement, Time.deltaTime*20.0f );
					}
				}
				else
				{
					if( displacement < 0.0f )
					{
						// Past either end, displacement is pinned to the boundary and velocity is
						// zeroed, so the nearest-stop check below also runs in the same frame.
						_isSnapping = true;
						_snapDirection = 1.0f;
						_snapTarget = 0.0f;
						
						
						displacement = 0.0f;
						velocity = 0.0f;
					}
					else if( displacement > maxDisplacement )
					{
						_isSnapping = true;
						_snapDirection = -1.0f;
						_snapTarget = (snapTargets-1)*snapIntervals;
						
						displacement = maxDisplacement;
						velocity = 0.0f;
					}
					
					if (Mathf.Abs(velocity) < SNAP_VELOCITY)
					{
						_isSnapping = true;
						// For displacement 1000 with stops 710 apart, index 1 and upperIndex 2
						// give distances 290 and 420, so the target becomes 710 with direction -1.
						int index = Mathf.FloorToInt(displacement/snapIntervals);
						int upperIndex = index + 1;
						
						if (index < 0)
						{
							index = 0;
						}
						
						if (upperIndex >= snapTargets)
						{
							upperIndex = snapTargets - 1;
						}
						
						float d0 = Mathf.Abs(index*snapIntervals - displacement);
						float d1 = Mathf.Abs(upperIndex*snapIntervals - displacement);
						
						if (d0 < d1)
						{
							_snapTarget = index*snapIntervals;
							_snapDirection = -1.0f;
						}
						else
						{
							_snapTarget = upperIndex*snapIntervals;
							_snapDirection = 1.0f;
						}
					}
				}
			}		
		}
	}
	
	bool OnInput( InputEvent __event, Vector2 __position )
	{
		if(swipeID<0)
		{
			if (__event == InputEvent.Down)
			{
				swipeID = InputController.Instance.currentEvent.index;
				lastPos = __position.x;
			}
			return false;
		}
		if(swipeID!=InputController.Instance.currentEvent.index)
			return false;
	    if(__event == InputEvent.Hold)
		{	
			float delta_x = __position.x - lastPos;
			// Negated so that dragging left increases displacement and moves the content left.
			delta_x *= -1.0f;
			
			lastPos = __position.x;
			
			displacement += delta_x * (_inputScale * inputscale);
			
			// velocity uses the unscaled delta, and LateUpdate coasts on it after release.
			velocity = delta_x / Time.deltaTime;
			
			if (snapTargets > 0)
			{
				// cap it!
				if (displacement < 0.0f)
				{
					displacement = 0.0f;
					velocity = 0.0f;
				}
				else if( displacement > maxDisplacement )
				{
					displacement = maxDisplacement;
					velocity = 0.0f;
				}
			}
			
			// Any drag cancels a snap in progress; a new target is chosen after release, once
			// speed falls below SNAP_VELOCITY.
			_isSnapping = false;
		}
		else if(__event == InputEvent.Up)
		{
			swipeID = -1;
		}
		return false;
	}
}
