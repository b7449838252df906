using UnityEngine;

/// <summary>
/// The views and assets the game loads by path with Resources.Load (prefabs in the engine's editor): each builder
/// makes just the objects, components and children that their code looks up, with the values it reads.
/// </summary>
public static class Prefabs
{
	/// <summary>Registers every builder under its Resources path.</summary>
	public static void Register()
	{
		// sprites and text
		
		// race
		
		// audio
		
		// screens
		Host.RegisterAsset("GUI/GUI_Achievements", () => Host.BuildPrefab(BuildAchievementsView));
		Host.RegisterAsset("GUI/ScoreFlash", () => Host.BuildPrefab(BuildScoreFlash));
		
		// services
		
	}
	
	// ---- sprites and text
	
	// ---- race
	
	// ---- audio
	
	// ---- screens
	
	static GameObject ScreenChild(GameObject __parent, string __name, Vector3 __localPosition)
	{
		GameObject go = new GameObject(__name);
		go.transform.parent = __parent.transform;
		go.transform.localPosition = __localPosition;
		return go;
	}
	
	/// <summary>
	/// The achievements view: a pixel camera with AchievementsLogic, the view with its scrolling rows holder and a close
	/// button (sends BTNAction), and the row art (an inactive AchievementRow with its title) copied once per achievement.
	/// </summary>
	static GameObject BuildAchievementsView()
	{
		GameObject root = new GameObject("GUI_Achievements");
		root.AddComponent<Camera>().orthographic = true;
		root.AddComponent<SpriteCamera>();
		AchievementsLogic logic = root.AddComponent<AchievementsLogic>();
		
		logic.achievementsView = ScreenChild(root, "AchievementsView", new Vector3(0, 0, 10));
		logic.rowsHolder = ScreenChild(logic.achievementsView, "Rows", new Vector3(480, 560, 0));
		logic.rowsHolder.AddComponent<ScrollingContainerVertical>();
		
		InputButton close = ScreenChild(logic.achievementsView, "BTN_Close", new Vector3(840, 540, 0)).AddComponent<InputButton>();
		close.type = InputButton.ButtonType.OneShot;
		close.eventHandler = "BTNAction";
		close._size = new Vector2(100, 80);
		
		logic.rowArt = ScreenChild(root, "AchievementRow", Vector3.zero);
		logic.rowArt.AddComponent<AchievementRow>().title = ScreenChild(logic.rowArt, "Title", Vector3.zero).AddComponent<BitmapText>();
		logic.rowArt.SetActiveRecursively(false);
		return root;
	}
	
	/// <summary>
	/// The score flash: Score_01 holding TheScore (its animation, played on show) and the NUM_Score number.
	/// </summary>
	static GameObject BuildScoreFlash()
	{
		GameObject root = new GameObject("ScoreFlash");
		root.AddComponent<ScoreFlash>();
		GameObject theScore = ScreenChild(ScreenChild(root, "Score_01", Vector3.zero), "TheScore", Vector3.zero);
		AnimationClip clip = new AnimationClip();
		clip.name = "ScoreFlash";
		theScore.AddComponent<Animation>().clip = clip;
		ScreenChild(theScore, "NUM_Score", Vector3.zero).AddComponent<SpriteNumber>();
		return root;
	}
	
	// ---- services
	
}
