using UnityEngine;

/// <summary>
/// Marks a loading screen (a poster scene loaded over the game during a screen fade); DestroyLoadingScreen removes
/// every one shown.
/// </summary>
public class LoadScreenLogic : MonoBehaviour
{
	public static void DestroyLoadingScreen()
	{
		Object[] screens = FindObjectsOfType(typeof(LoadScreenLogic));
		for(int i = 0; i < screens.Length; i++)
			Destroy((screens[i] as LoadScreenLogic).gameObject);
	}
}
