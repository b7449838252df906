/*
 * Tracks a player passing through a chain of triggers in order, where each trigger links to its
 * previous one. Entering a trigger counts only when the previous one is marked visited, and
 * counting hands the visited flag forward. When the last link is reached, the character is told
 * that a loop is complete. A level reset or a respawn clears every flag.
 */
using UnityEngine;

public class LoopSequenceTrigger : MonoBehaviour 
{
	public LoopSequenceTrigger previous;
	public bool visited;
	public bool isLast;

	void OnEnable()
	{
		EventDispatcher.AddHandler("ResetLevel",OnResetVisited);
		EventDispatcher.AddHandler("CharacterRespawned",OnResetVisited);
	}

	void OnDisable()
	{
		EventDispatcher.RemoveHandler("ResetLevel",OnResetVisited);
		EventDispatcher.RemoveHandler("CharacterRespawned",OnResetVisited);
	}

	void OnResetVisited(string __event, object __param)
	{
		visited = false;
	}

	void OnTriggerEnter(Collider __intruder)
	{
		bool claim = false;
		if(__intruder.CompareTag("Player"))
		{
			// IF we are the first for the loop, the previous is the same as the last, so it can close itself out immediately
			if(previous==null)
			{
				visited = true;
				if(isLast == true)
					claim = true;
			}
			else
			{
				// Entering out of order does nothing; for example, skipping the previous trigger
				// leaves this one unvisited.
				if(previous.visited == true)
				{
					previous.visited = false;
					visited = true;
					if(isLast == true)
						claim = true;
				}
			}

			if(claim == true)
			{
				CharacterCollider characterCollider = Support.GetComponentInParents<CharacterCollider>(__intruder.gameObject);
				if(characterCollider!=null)
					characterCollider.character.OnLoopComplete();
				else
					Debug.LogError("LoopSequence trigger intruder has tag 'Player', but no character collider present?",__intruder.gameObject);
			}
		}
	}
}
