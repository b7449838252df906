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
	
}
