using UnityEngine;

// For building the ragdoll stuff at runtime
public class ResettableRigidbody : MonoBehaviour
{
	private Vector3 _pos;
    private Quaternion _rotation;

	void OnEnable()
	{
		EventDispatcher.AddHandler("ResetLevel",OnResetLevel);

		_pos = transform.position;
		_rotation = transform.rotation;
	}

	void OnDisable()
	{
		EventDispatcher.RemoveHandler("ResetLevel",OnResetLevel);
	}

	void OnResetLevel(string __event, object __param)
	{
		transform.position = _pos;
		transform.rotation = _rotation;

		// The build method might have removed this collider, so be safe
		if(rigidbody!=null)
		{
			// Needed to reset the velocity on rigidbodies
			rigidbody.position = _pos;
			rigidbody.rotation = _rotation;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;
		}
	}
}
