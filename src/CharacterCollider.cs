/*
 * Detaches from its parent, sizes its child box collider, and passes collisions, pickups and goal
 * hits on to the Character given by SetHandler, which must be called first. A collision with a
 * LightObstacle instead sets that obstacle's velocity to the character's velocity.
 */
using UnityEngine;

public class CharacterCollider : MonoBehaviour
{
	Character _character;
	
	void Awake()
	{
		transform.parent = null;
		var boxCollider = GetComponentInChildren<BoxCollider>();
		boxCollider.center = new Vector3(0f, 0f, -1f);
		boxCollider.size   = new Vector3(1f, 1f, 3f);
	}
	
	public void SetHandler(Character __character)
	{
		_character = __character;
	}
	
	void OnCollisionEnter(Collision __collision)
	{
		if (__collision.collider.gameObject.CompareTag("LightObstacle"))
		{
			__collision.collider.rigidbody.velocity = _character.velocity;
		}
		else
		{
			_character.OnCollisionEnter(__collision);
		}
	}
	
	public void OnPickupBoost()
	{
		_character.OnPickupBoost();
	}
	
	public bool OnPickup(Pickup __pickup)
	{
		return _character.OnPickup(__pickup);
	}
	
	public void OnGoal()
	{
		_character.OnGoal();
	}
	
	public Character character
	{
		get { return _character; }
	}
}
