/*
 * Forwards the given event name to EventDispatcher with a null payload.
 */
using UnityEngine;

public class TriggerAnimEvent : MonoBehaviour
{

	public void TriggerEvent (string __event)
	{
		EventDispatcher.SendEvent(__event, null);
	}
}
