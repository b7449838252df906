using UnityEngine;

public class RotateGameobject : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		transform.RotateAround(Vector3.up, Time.deltaTime * 3);
	}
}
