using System;
using UnityEngine;
 

public class Player : MonoBehaviour
{
	private const float WALK_VELOCITY = 4f;
	private const float RUN_VELOCITY = 12f;
	
	public GameObject hurtFX;
	
	[NonSerialized]
	private float gravityForce = 40f;
	
	[NonSerialized]
	private float jumpVelocity = 10f;
	
	[NonSerialized]
	private float doubleJumpVelocity = 14f;
	
	[NonSerialized]
	private int doubleJumpWindow = 14;
	
	public bool smoothSpeed = false;

	public bool allowDoubleJump = false;

	//double jump window in fixed updates
	private int _doubleJumpWindow;

	private CharacterController _characterController;
	
	//instantaneous value set to this .walkVelocity
	private float _walkVelocity = 0;
	private float _currentWalkVelocity = 0;

	private Vector3 _velocity = Vector3.zero;

	private bool _grounded = false;

	private bool _didDoubleJump = false;

	private bool _inDoubleJump = false;

	private float _didJump = -1;

	private float _didLand = -10;

	private float _groundedTimeout = 0.1f;
	
	private Vector3 _groundNormal = Vector3.up;

	//render interpolation values
	private Vector3 _prevPos = Vector3.zero;
	public bool interpolateRender = true;
	public GameObject renderedObject;
	
	//public sprite used for manipulating figure animations
	public SpriteImage Sprite;

	//rendered object position offset
	private Vector3 _renderedObjectOffset = Vector3.zero;

	private bool _alive = true;
	
	private float _walkDir = 1f;
	
	protected void Awake()
	{
		_characterController = gameObject.AddComponent<CharacterController>();
		_characterController.radius = 0.38f;
		_characterController.height = 1.5f;
		_characterController.center = new Vector3(0, 0, 0);
		
		if(renderedObject != null)
		{
			//prior to Respawn() to initialize _prevPos prior to possible use in Update()
			_renderedObjectOffset = renderedObject.transform.position - transform.position;
		}
		
		Respawn(transform.position);
	}
	
	protected void FixedUpdate()
	{
		_prevPos = transform.position;
		
		//time to jump
		_didJump -= Time.deltaTime;
		
		//x component
		Vector3 xMovementAxis = _grounded ? Vector3.Cross(_groundNormal, Vector3.forward) : Vector3.right;
		
		//store current walk velocity
		if(smoothSpeed)	
		{
			_currentWalkVelocity = Mathf.Lerp(_currentWalkVelocity, _walkVelocity, Time.deltaTime * 5f);
		}
		else
		{
			_currentWalkVelocity = _walkVelocity;
		}
		//we compute _velocity so that we never compute (_velocity.y += jumpVelocity), which would cause us to
		//jump very high when within the grounded jump window on fast updates
		if(_grounded)
		{
			_velocity.y = Mathf.Max(_velocity.y, 0);
		}
		
		//modify y movement value with gravity
		_velocity += Vector3.down * gravityForce * Time.deltaTime;
		
		//jump logic
		if(_didJump > 0)
		{
			if(_grounded || Time.time < _didLand + _groundedTimeout && _didLand > _didJump)
			{
				_didLand = -10;
				_didJump = 0;
				_velocity.y = jumpVelocity;
				_doubleJumpWindow = doubleJumpWindow;
				_didDoubleJump = false;
			}
			else if(_doubleJumpWindow > 0 && !_didDoubleJump)
			{
				_didDoubleJump = true;
			}
		}
		
		_grounded = false;
		
		//character controller move
		_characterController.Move((_velocity + xMovementAxis * _currentWalkVelocity) * Time.deltaTime);
		
		//actual application of double jump logic, and sanitization of double jump state when on ground
		if(_grounded)
		{
			_didLand = Time.time;
			_doubleJumpWindow = 0;
			_inDoubleJump = false;
		}
		else if(_doubleJumpWindow > 0)
		{
			_doubleJumpWindow --;
			
			//we enter this scope one update after _didDoubleJump becomes true
			if(!_inDoubleJump && allowDoubleJump && _didDoubleJump)
			{
				_inDoubleJump = true;
				Sprite.currentAnimationByName = "doublejump";
				_velocity.y = doubleJumpVelocity;
				_didDoubleJump = false;
			}
		}
	}
	
	protected void OnControllerColliderHit(ControllerColliderHit __hit)
	{
		if(__hit.point.y > transform.position.y + (_characterController.height / 2 - _characterController.radius))	//_characterController.top
		{
			if(__hit.normal.y < -0.01f)
			{
				_doubleJumpWindow = 0;
				_velocity.y = Mathf.Min(0, _velocity.y);
			}
		}
		
		if(__hit.point.y < transform.position.y - (_characterController.height / 2 - _characterController.radius))	//_characterController.bottom
		{
			if(__hit.normal.y > 0.01f)
			{
				_groundNormal = __hit.normal;
				_grounded = true;
			}
		}
	}
	
	protected void Update()
	{
		//idle animation on no jump and no motion
		bool hasJumped = _didJump < - 0.3f;
		if(Mathf.Abs(_walkVelocity) < 0.1f && hasJumped)
		{
			Sprite.currentAnimationByName = "idle";
		}

		//render object update
		if(renderedObject != null)
		{
			//position
			if(interpolateRender)
			{	
				//interpolation depends on FixedUpdate() having occurred
				float alpha = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
				
				//update position
				Vector3 updatedPos = Vector3.Lerp(_prevPos, transform.position, alpha);
				renderedObject.transform.position = updatedPos + _renderedObjectOffset;
			}
			
			//direction
			Vector3 renderedObjectScale = renderedObject.transform.localScale;
			renderedObjectScale.x = _walkDir;
			renderedObject.transform.localScale = renderedObjectScale;
		}
		
		//handle input
		if(alive)
		{
			_walkVelocity = 0;

			if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.UpArrow))
			{
				Jump();
			}
			
			if(Input.GetKey(KeyCode.LeftArrow))
			{
				MoveLeft();
			}

			if(Input.GetKey(KeyCode.RightArrow))
			{
				MoveRight();
			}
		}
		else
		{
			_walkVelocity = 0;
		}
	}
	
	public void Jump()
	{
		Sprite.currentAnimationByName = "jump";
		
		//do not allow player input to produce motion when the player is dead
		if(!alive)
		{
			return;
		}

		_didJump = 0.3f;
	}

	public void MoveRight()
	{
		//do not allow player input to produce motion when the player is dead
		if(!alive)
		{
			return;
		}
		
		 _walkDir = 1f;
		
		Transform attackHitBox = Sprite.transform.parent;
		attackHitBox.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		//find out if they are running
		if(Input.GetKey(KeyCode.LeftShift))
		{
			_walkVelocity = RUN_VELOCITY;
			
			if(_grounded)
			{
				Sprite.currentAnimationByName = "run";
			}
		}
		else
		{
			_walkVelocity = WALK_VELOCITY;
			
			if(_grounded)
			{
				Sprite.currentAnimationByName = "walk";
			}
		}
	}

	public void MoveLeft()
	{
		//do not allow player input to produce motion when the player is dead
		if(!alive)
		{
			return;
		}
		
		 _walkDir = -1f;
		
		Transform attackHitBox = Sprite.transform.parent;
		attackHitBox.localScale = new Vector3(-1.0f, 1.0f, 1.0f);

		//find out if they are running
		if(Input.GetKey(KeyCode.LeftShift))
		{
			_walkVelocity = -RUN_VELOCITY;
			
			if(_grounded)
			{
				Sprite.currentAnimationByName = "run";
			}
		}
		else
		{
			_walkVelocity = -WALK_VELOCITY;
			
			if(_grounded)
			{
				Sprite.currentAnimationByName = "walk";
			}
		}
	}

	public void Respawn(Vector3 __position)
	{
		_velocity = Vector3.zero;
		_alive = true;
		_currentWalkVelocity = 0;
		transform.position = _prevPos = __position;
	}

	public bool alive
	{
		get
		{
			return _alive;
		}
	}

	public Vector3 velocity
	{
		get
		{
			return _velocity;
		}
	}
	
	public float walkDir
	{
		get
		{
			return _walkDir;
		}
	}
}
