/*
 * When a collider tagged Player enters this trigger, sends eventName through EventDispatcher.
 */
using UnityEngine;

public class TriggerAudioEvent : MonoBehaviour {
	
	public string eventName;
	
	public TriggerAudioEvent ()
	{}
	
	void OnTriggerEnter (Collider __collider)
	{
		if (__collider.gameObject.CompareTag ("Player")) {
			EventDispatcher.SendEvent (eventName, this);
		}
	}
}
