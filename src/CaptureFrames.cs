/*
 * Saves a PNG screenshot every frame, named by frame count, with game time stepped at
 * captureFramerate.
 */
using UnityEngine;

public class CaptureFrames : MonoBehaviour {
	
	public string fileName = "Capture_";
	
	public int captureFramerate = 25;
	
	void Start () {
		Time.captureFramerate = captureFramerate;
	}

	void Update () {
		Application.CaptureScreenshot(fileName+Time.frameCount+".png");
	}
}
