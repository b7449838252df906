/*
 * Fires at most once until ResetState: on the first entry whose rigidbody carries a
 * CharacterCollider, it stamps the character's recording with the current frame and score, and it
 * dispatches a HalfTime event only when an opponent is in play.
 */
using UnityEngine;

/// <summary>
/// Send character half-time event when sensor trigger is entered.
/// </summary>
public class HalfTimeTrigger : MonoBehaviour
{
	private bool _triggered = false;
	private int _score;
	
	public void OnTriggerEnter(Collider __intruder)
	{
		if (!_triggered)
		{
			// The flag is set before any checks, so even an intruder without a rigidbody or
			// CharacterCollider uses up the single firing.
			_triggered = true;
			Rigidbody body = __intruder.attachedRigidbody;
			
			if (body != null)
			{
				CharacterCollider collider =
					body.GetComponent<CharacterCollider>();
				
				if (collider != null)
				{
					_score = collider.character.score;
					
					CharacterRecording recording =
						collider.character.recording;
					
					if (recording != null)
					{
						recording.halfTimeFrame = recording.currentFrame;
						recording.halfTimeScore = _score;
					}
					
					CharacterHalfTime htEvt = new CharacterHalfTime();
					htEvt.character = collider.character;
					htEvt.score = _score;
					
					if (GameLogic.useOpponent)
					{
						EventDispatcher.SendEvent("HalfTime", htEvt);
					}
				}
			}
		}
	}
	
	public void ResetState()
	{
		_triggered = false;
	}
}
