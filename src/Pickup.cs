/*
 * Collectible trigger that hides itself when a character accepts it and comes back on a level
 * reset. A disabled collider marks a pickup as collected. Enabled Score pickups are kept in a
 * shared static set, so DidCollectAllScorePickups can check all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour 
{
	public enum Type
	{
		Boost,
		Score,
		Star
	}

	static HashSet<Pickup> _scorePickups = new HashSet<Pickup>();

	public Type type;
	public GameObject graphic;

	void OnEnable()
	{
		if(type==Type.Score)
			_scorePickups.Add(this);

		EventDispatcher.AddHandler("ResetLevel",OnResetLevel);
	}

	void OnDisable()
	{
		if(type==Type.Score)
			_scorePickups.Remove(this);

		EventDispatcher.RemoveHandler("ResetLevel",OnResetLevel);
	}

	public static bool DidCollectAllScorePickups()
	{
		// With no Score pickups enabled, the answer is false rather than true.
		if(_scorePickups.Count==0)
			return(false);

		int numCollected = 0;
		foreach(Pickup pickup in _scorePickups)
		{
			if(pickup.collider.enabled==false)
				numCollected++;
		}
		return(numCollected==_scorePickups.Count);
	}

	void OnTriggerEnter(Collider __intruder)
	{
		CharacterCollider characterCollider = Support.GetComponentInParents<CharacterCollider>(__intruder.gameObject);
		if(characterCollider!=null)
		{
			// Let character controller decide if it will pick up me or not
			if(characterCollider.OnPickup(this)==true)
			{
				if(type==Type.Boost)
				{
					EventDispatcher.SendEvent("SFX_Pickup_Boost", null);
				}
				else
				{
					// Score and Star pickups both use this sound.
					EventDispatcher.SendEvent("SFX_Pickup_Score", null);
				}
				graphic.SetActiveRecursively(false);
				// This also stops further triggers until OnResetLevel enables the collider again.
				collider.enabled = false;
			}
		}
	}

	void OnResetLevel(string __event, object __param)
	{
		graphic.SetActiveRecursively(true);
		collider.enabled = true;
	}
}
