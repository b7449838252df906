/*
 * While enabled, registers an input handler at priority -1000 that sends Event_EndCutScene on
 * every Up event and returns false.
 */
using UnityEngine;

public class CutsceneSetup : MonoBehaviour
{
	public Camera cam;
	
	public Transform shadowCasterTarget;
	
	public Animation anim;
	
	void OnEnable()
	{
		InputController.Instance.Register(OnInput, -1000);
	}
	
	void OnDisable()
	{
		InputController.Instance.Deregister(OnInput);
	}
	
	bool OnInput(InputEvent __event, Vector2 __pos)
	{
		if (__event == InputEvent.Up)
		{
			EventDispatcher.SendEvent("Event_EndCutScene");
		}
		return false;
	}
}
