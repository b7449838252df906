using UnityEngine;

/// <summary>
/// The race's game state: whether the game is paused (an overlay such as the lobby or the score page is open),
/// whether an opponent races along, and whether the race is the tutorial.
/// </summary>
public class GameLogic : MonoBehaviour
{
	public static bool gamePause = false;
	public static bool useOpponent = false;
	
	public bool tutorialMode = false;
}
