using UnityEngine;

/// <summary>
/// The racing character. Its collision proxy (a CharacterCollider, unparented) follows it and meets the triggers:
/// pickups add to score or boost, the goal and completed loops are counted, a landing from the air sends
/// "CharacterHardLand". It starts, and respawns on "RespawnCharacter", at its start pose: it re-arms the half-time
/// triggers, sends "ResetLevel" and then "CharacterRespawned" with itself. Each physics step it moves by its
/// velocity and records a frame.
/// </summary>
public class Character : MonoBehaviour
{
	public delegate void TrickHandler(int __score);
	
	const int PICKUP_SCORE = 100;
	const int STAR_SCORE = 1000;
	const float PICKUP_BOOST = 0.25f;
	const float MAX_BOOST_FUEL = 1.0f;
	
	public CharacterCollider collisionProxy;
	public Transform pelvis;
	
	public Vector3 velocity;
	public Vector3 up = Vector3.up;
	public float trackSpeed;
	public bool airborne;
	public bool alive = true;
	public bool paused;
	public bool isInTutorial;
	public int score;
	public float boostFuel;
	public int loopsCompleted;
	public bool goalReached;
	public CharacterRecording recording;
	
	public TrickHandler flipHandler;
	public TrickHandler grabHandler;
	
	Vector3 _startPos;
	Quaternion _startRot;
	
	void Awake()
	{
		_startPos = transform.position;
		_startRot = transform.rotation;
		collisionProxy.SetHandler(this);
	}
	
	void OnEnable()
	{
		EventDispatcher.AddHandler("RespawnCharacter", OnRespawnCharacter);
	}
	
	void OnDisable()
	{
		EventDispatcher.RemoveHandler("RespawnCharacter", OnRespawnCharacter);
	}
	
	void Start()
	{
		PickupEffect.Init();
		Respawn();
	}
	
	void OnRespawnCharacter(string __event, object __param)
	{
		Respawn();
	}
	
	public void Respawn()
	{
		transform.position = _startPos;
		transform.rotation = _startRot;
		velocity = Vector3.zero;
		trackSpeed = 0.0f;
		up = transform.up;
		airborne = false;
		alive = true;
		score = 0;
		boostFuel = 0.0f;
		loopsCompleted = 0;
		goalReached = false;
		recording = new CharacterRecording();
		MoveProxy();
		
		foreach (HalfTimeTrigger trigger in Support.FindObjectsOfType<HalfTimeTrigger>())
			trigger.ResetState();
		EventDispatcher.SendEvent("ResetLevel", this);
		EventDispatcher.SendEvent("CharacterRespawned", this);
	}
	
	void MoveProxy()
	{
		collisionProxy.transform.position = transform.position;
		collisionProxy.transform.rotation = transform.rotation;
	}
	
	void FixedUpdate()
	{
		if (alive == false || paused == true) return;
		
		transform.position += velocity * Time.deltaTime;
		trackSpeed = velocity.magnitude;
		up = transform.up;
		MoveProxy();
		
		if (!goalReached)
			recording.Record(transform);
	}
	
	public void OnCollisionEnter(Collision __collision)
	{
		if (airborne)
		{
			airborne = false;
			EventDispatcher.SendEvent("CharacterHardLand", this);
		}
	}
	
	public void OnPickupBoost()
	{
		boostFuel = Mathf.Min(boostFuel + PICKUP_BOOST, MAX_BOOST_FUEL);
	}
	
	/// <summary>Takes the pickup unless dead, or a boost with the tank full.</summary>
	public bool OnPickup(Pickup __pickup)
	{
		if (!alive) return false;
		
		if (__pickup.type == Pickup.Type.Boost)
		{
			if (boostFuel >= MAX_BOOST_FUEL) return false;
			OnPickupBoost();
		}
		else
		{
			score += __pickup.type == Pickup.Type.Star ? STAR_SCORE : PICKUP_SCORE;
		}
		PickupEffect.Spawn(__pickup.transform.position, transform.right, transform.up, velocity);
		return true;
	}
	
	public void OnGoal()
	{
		if (goalReached) return;
		goalReached = true;
		recording.Save(Application.loadedLevelName);
	}
	
	public void OnLoopComplete()
	{
		loopsCompleted++;
	}
}
