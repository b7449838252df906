/*
 * Calls OnGoal on the CharacterCollider found above any collider that enters this trigger; other
 * colliders are ignored.
 */
using UnityEngine;

public class GoalTrigger : MonoBehaviour {
	void OnTriggerEnter(Collider __intruder)
	{
		CharacterCollider characterCollider = Support.GetComponentInParents<CharacterCollider>(__intruder.gameObject);
		if(characterCollider!=null)
			characterCollider.OnGoal();
	}
}
