/*
 * Keeps a single updater object that ticks InputController once per Unity frame. Init creates it
 * lazily, and OnDestroy stores enableRandomInput in a static so the next Init restores it.
 */
using UnityEngine;

// Drives the InputController each frame and passes on the random input setting
[ExcludeFromHandlerList]
public class InputControllerUpdater : MonoBehaviour
{
	public bool enableRandomInput = false;
	static bool restoreRandomInput = false;
	
	private static InputControllerUpdater _instance = null;
	public static void Init()
	{
		if (_instance == null)
		{
			_instance = Support.CreateObject<InputControllerUpdater>();
			_instance.enableRandomInput = restoreRandomInput;
		}
	}
	
	protected void Update()
	{
		InputController.Instance.enableRandomInput = enableRandomInput;
		InputController.Instance.Update();
	}
	
	protected void OnDestroy()
	{
		restoreRandomInput = enableRandomInput;
		_instance = null;
	}
}
