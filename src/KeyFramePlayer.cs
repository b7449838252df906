/*
 * Create makes a new game object named "__KeyFramePlayer" and attaches this component.
 */
using UnityEngine;

public class KeyFramePlayer : MonoBehaviour {

	public KeyFramePlayer ()
	{}

	public static void Create (AudioSync __source)
	{
		GameObject player = new GameObject("__KeyFramePlayer");
		player.AddComponent<KeyFramePlayer>();
	}
	
	void Awake ()
	{
	
	}
}
