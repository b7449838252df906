/*
 * Scrolls its transform vertically by a displacement that follows one drag started inside a band
 * of the screen, then coasts with damping and eases back inside [0, maxDisplacement]. Frame time
 * is measured from real time in LateUpdate and shared with OnInput, so the motion ignores the
 * game's time scale. maxDisplacement comes from AddEntry, from the children's positions or from
 * the inspector, and can be reduced by the screen height.
 */
using UnityEngine;
using System;

public class ScrollingContainerVertical : MonoBehaviour
{
	
	public event Action<ScrollingContainer> scrollHandler;
		
	private float velocity;
	
	private int swipeID = -1;
	
	public float displacement;
	public float maxDisplacement;
	public float areaWidth = 300;
	public float bottomSpacing = 64.0f;
	public float areaHeight = 680.0f;
	public bool adjustMaxDisplacementToScreenHeight = false;
	private Material txtUpMaterial;
	private Material txtDownMaterial;
	
	private Vector3 startPos;
	
	private float lastPos;
		
	private float _inputScale = 1.0f;
	
	private GameObject _textDesc;
	
	private SpriteCamera __cam;
	
	private float __currentOffset;
	
	private bool _didRegisterInput = false;
	
	private float _scaledTotalHeight;
	
	private float _theTime;
	private float _deltaTime;
	
	void Awake()
	{
		__cam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		
		int svw = Screen.width;
		int svh = Screen.height;
		
		PlayerInfo.screenToVirtual(ref svw, ref svh);
		// The screen's height in the container's units (doubled under a low-res camera, as the input is).
		_scaledTotalHeight = __cam.isLowRes ? svh * 2 : svh;
		
		UpdateMaxDisplacement();
		
		_inputScale = (float)svh / (float)Screen.height;
		
		if(__cam.isLowRes)
		{
			_inputScale *= 2;
		}
		
		// Both sizes are set for a 640-pixel-high screen; at 1280 pixels, areaHeight becomes 1360
		// and bottomSpacing 128.
		areaHeight *= ((float)Screen.height/640.0f);
		bottomSpacing *= ((float)Screen.height/640.0f);
	
		
		RegisterInputHandler();
		// Seeds the clock so the first LateUpdate measures a real frame interval.
		_theTime = Time.realtimeSinceStartup;
	}
	
	void RegisterInputHandler()
	{
		if(_didRegisterInput)
			return;
		float z = __cam.transform.InverseTransformPoint(base.transform.position).z;
		InputController.Instance.Register(OnInput, z);
		_didRegisterInput = true;
	}
	
	void OnEnable()
	{
		// Re-enabling also resets the scroll to its start position.
		displacement = 0.0f;
		velocity = 0.0f;
		swipeID = -1;
		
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
	
	public void UpdateMaxDisplacement() 
	{
		if (adjustMaxDisplacementToScreenHeight)
		{
			// Each call subtracts the height again from the current value, never going below zero.
			maxDisplacement -= _scaledTotalHeight;
			maxDisplacement = Mathf.Max(maxDisplacement, 0.0f);
		}	
	}

	public void UpdateMaxDisplacementBasedOnChildren()
	{
		maxDisplacement = 0.0f;
		foreach(Transform child in transform)
		{
			// The lowest child sets the range: children at y -100 and -900 give 900, and children
			// above the origin add nothing.
			maxDisplacement = Mathf.Max(maxDisplacement, -child.localPosition.y);
		}
		if (adjustMaxDisplacementToScreenHeight)
		{
			maxDisplacement -= _scaledTotalHeight;
			maxDisplacement = Mathf.Max(maxDisplacement, 0.0f);
		}
	}

	public Transform AddEntry( Transform __template, string __name )
	{
		Transform result = Instantiate( __template, __template.position, __template.rotation ) as Transform;
		result.parent = this.transform;
		result.localPosition = __template.localPosition + ( Vector3.up * __currentOffset );
		result.localScale = __template.localScale;
		
		result.name = "BTN_" + __name;
			
		__currentOffset += __template.localPosition.y;	

		maxDisplacement = -__currentOffset;
		// Only content beyond the visible areaHeight needs scrolling, so the range shrinks by that
		// amount and stops at zero.
		maxDisplacement = Mathf.Max(maxDisplacement - areaHeight, 0.0f);
		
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
		// Used both by the integration below and by OnInput's velocity, so OnInput sees the
		// interval of the last frame.
		_deltaTime = Time.realtimeSinceStartup - _theTime;
		_theTime = Time.realtimeSinceStartup;
		Vector3 newPos = startPos + ( Vector3.up * displacement );
		
		transform.localPosition = newPos;
		
		if( swipeID < 0 )
		{			
			displacement += velocity * _deltaTime;
			velocity *= 0.9f;
			
			if( displacement < 0.0f )
			{
				velocity = 0.0f;
				// Lerp clamps its factor to 1; at 60 frames a second, 20*dt closes about a third
				// of the gap each frame.
				displacement = Mathf.Lerp( displacement, 0.0f, _deltaTime*20.0f );
			}
			
			else if( displacement > maxDisplacement )
			{
				velocity = 0.0f;
				displacement = Mathf.Lerp( displacement, maxDisplacement, _deltaTime*20.0f );
			}
		}
	}
	
	bool OnInput( InputEvent __event, Vector2 __position )
	{
		if(swipeID<0)
		{
			if(__event == InputEvent.Down)
			{
				// A drag only starts inside the band above bottomSpacing and below
				// areaHeight+bottomSpacing, which is 64 to 744 at the default sizes.
				if (__position.y > bottomSpacing && __position.y < (areaHeight+bottomSpacing))
				{
					swipeID = InputController.Instance.currentEvent.index;
					lastPos = __position.y;
				}
			}
			return false;
		}
		if(swipeID!=InputController.Instance.currentEvent.index)
			return false;
	    if(__event == InputEvent.Hold)
		{	
			float delta_y = __position.y - lastPos;
			
			lastPos = __position.y;
			
			// This delta is not negated, so a rise in y raises displacement.
			displacement += delta_y * (_inputScale);
			velocity = delta_y / _deltaTime;
		}
		else if(__event == InputEvent.Up)
		{
			swipeID = -1;
		}
		return false;
	}
	
	protected void OnDrawGizmosSelected()
	{
		// Draws the scroll range as a translucent box hanging down from the origin in local space,
		// areaWidth wide and maxDisplacement tall.
		Gizmos.matrix = this.transform.localToWorldMatrix;
		Gizmos.color = new Color(1, 0, 0, .2f);
		Gizmos.DrawCube(new Vector3(areaWidth*0.5f, -maxDisplacement*0.5f, 0), new Vector3(areaWidth, (maxDisplacement), 1.0f));
	}
	
}
