/*
 * Sends the named event through EventDispatcher whenever a collider tagged Player enters this
 * object's trigger.
 */
using UnityEngine;
 
public class TriggerEventOnTriggerEnter : MonoBehaviour
{
    public string triggerEvent;
	
    void OnTriggerEnter(Collider __intruder)
    {
        if(__intruder.gameObject.tag == "Player")
        {
            Debug.Log("Trigger : " + triggerEvent);
            EventDispatcher.SendEvent(triggerEvent, null);
        }
    }
}
