/*
 * Every frame sets this object's local position to the target's local position scaled per axis,
 * e.g. x of 3 with a scale of 2 gives 6.
 */
using UnityEngine;

public class UpdatePosToTarget : MonoBehaviour {
	
	public Transform target;
	public Vector3 scaleFactor = new Vector3(1f, 1f, 1f);
	

	void Update () {
		var pos = target.localPosition;
		transform.localPosition = new Vector3(pos.x * scaleFactor.x, pos.y *scaleFactor.y, pos.z *scaleFactor.z);;
	}
}
