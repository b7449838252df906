/*
 * Adds a kinematic rigidbody and a trigger box collider so that trigger volumes can detect this
 * object.
 */
using UnityEngine;

public class CullingCamera : MonoBehaviour
{
	void Start()
	{
		gameObject.AddComponent<Rigidbody>();
		rigidbody.isKinematic = true;
		
		gameObject.AddComponent<BoxCollider>();
		collider.isTrigger = true;
	}
}
