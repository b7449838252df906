/*
 * Waits one frame after start, then loads the scene named by loadScene.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PlayVideoThenLoadScene : MonoBehaviour
{
	public string video;
	public string loadScene;
	
	IEnumerator Start()
	{
		yield return null;
		
		Application.LoadLevel(loadScene);
	}
}
