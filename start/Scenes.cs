// The scenes the game loads by name: each set-up builds what the scene holds (engine scenes are not written;
// these set-ups make the same objects in code). The order of registration is the build index.
using UnityEngine;

public static class Scenes
{
	public const string Boot = "Boot";

	public static void Register()
	{
		Prefabs.Register();
		Host.RegisterScene(Boot, SetupBoot);
		Host.RegisterScene("MainMenu", SetupMainMenu);
		// menus
		
		// levels
		
		// screens
		foreach (string poster in PosterScenes)
		{
			string name = poster;
			Host.RegisterScene(name, () => SetupPoster(name));
		}
		
	}

	/// <summary>The boot scene: the Splash object with the placeholder logos of Resources/Splash.</summary>
	static void SetupBoot()
	{
		GameObject go = new GameObject("Splash");
		go.AddComponent<Splash>().logos = new string[] { "Studio", "Publisher" };
	}

	static void SetupMainMenu()
	{
		new GameObject("MainMenu");
	}

	// ---- menus
	
	// ---- levels
	
	// ---- screens
	
	/// <summary>The loading posters ScreenFade loads over the game during a fade.</summary>
	public static readonly string[] PosterScenes = { "poster_unlock", "poster_pickupMilk", "poster_pickupScore", "poster_boost",
		"poster_multiplier", "poster_triks", "poster_star", "poster_replay", "poster_FB" };
	
	/// <summary>A poster scene: one loading screen object named after the poster, which ScreenFade removes again.</summary>
	static void SetupPoster(string __name)
	{
		new GameObject(__name).AddComponent<LoadScreenLogic>();
	}
	
}
