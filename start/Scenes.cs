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
		Host.RegisterScene("Choose_Level", SetupChooseLevel);
		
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

	/// <summary>The main menu: a pixel camera, MenuLogic and the BTN_Start button (it loads Choose_Level).</summary>
	static void SetupMainMenu()
	{
		Transform cam = MenuCamera();
		AddMenuLogic(new string[0], new BitmapText[0]);
		MenuButton(cam, "BTN_Start", "Start", 360, 288, Prefabs.Font(), Prefabs.SpriteSet());
		// the menu's music, and the intro voice line the Splash asks for when it is done
		AudioController.SetMusicState(AudioController.musicStates.mainmenu);
		AudioEventsController.EventGroup intro = new AudioEventsController.EventGroup();
		intro.audioEvent = "PlayIntroVocalEvent";
		AudioCollectionEntry line = new AudioCollectionEntry();
		line.audioClip = (AudioClip)Resources.Load("Audio/Voice_Intro", typeof(AudioClip));
		intro.audioList.Add(line);
		new GameObject("AudioEvents").AddComponent<AudioEventsController>().audioEventGroups.Add(intro);
	}

	// ---- menus
	
	/// <summary>The level scenes Choose_Level lists (BTN_0, BTN_1...); an empty name is a slot that loads nothing.</summary>
	public static readonly string[] LevelScenes = { "level_Forest", "level_Cave", "" };
	
	/// <summary>The level chooser: a button a slot of LevelScenes, labelled by MenuLogic, one under another from
	/// the top (BTN_n at y 448 - 96n), and BTN_GotoMenu at the top right.</summary>
	static void SetupChooseLevel()
	{
		Transform cam = MenuCamera();
		BitmapFont font = Prefabs.Font();
		SpriteSet sprites = Prefabs.SpriteSet();
		BitmapText[] labels = new BitmapText[LevelScenes.Length];
		for (int i = 0; i < labels.Length; i++)
			labels[i] = MenuButton(cam, "BTN_" + i, "", 360, 448 - 96 * i, font, sprites);
		AddMenuLogic(LevelScenes, labels);
		MenuButton(cam, "BTN_GotoMenu", "Menu", 700, 560, font, sprites);
	}
	
	/// <summary>The way back from a level: a pixel camera, MenuLogic and BTN_GotoMenu at the top right, as in Choose_Level.</summary>
	public static void AddMenuReturn()
	{
		Transform cam = MenuCamera();
		AddMenuLogic(new string[0], new BitmapText[0]);
		MenuButton(cam, "BTN_GotoMenu", "Menu", 700, 560, Prefabs.Font(), Prefabs.SpriteSet());
	}
	
	/// <summary>An orthographic camera at the origin with a SpriteCamera: a child's x, y are its screen pixels.</summary>
	static Transform MenuCamera()
	{
		GameObject go = new GameObject("MenuCamera");
		go.AddComponent<Camera>().orthographic = true;
		go.AddComponent<SpriteCamera>();
		return go.transform;
	}
	
	static void AddMenuLogic(string[] __scenes, BitmapText[] __labels)
	{
		MenuLogic menu = new GameObject("MenuLogic").AddComponent<MenuLogic>();
		menu.scenes = __scenes;
		menu.labels = __labels;
	}
	
	/// <summary>A 240x64 button at (x, y) in the camera: the panel sprite, an OneShot InputButton sending BTNAction
	/// and a centred label, which it gives back.</summary>
	static BitmapText MenuButton(Transform __cam, string __name, string __text, float __x, float __y, BitmapFont __font, SpriteSet __sprites)
	{
		GameObject go = new GameObject(__name);
		go.transform.parent = __cam;
		go.transform.localPosition = new Vector3(__x, __y, 10);
		SplitImage image = go.AddComponent<SplitImage>();
		image.spriteSet = __sprites;
		image.spriteGUID = "menu.button";
		image.horizontalAlignment = SplitImage.HorizontalAlignment.Left;
		image.width = 240;
		image.height = 64;
		InputButton button = go.AddComponent<InputButton>();
		button.type = InputButton.ButtonType.OneShot;
		button._size = new Vector2(240, 64);
		button.eventHandler = "BTNAction";
		GameObject label = new GameObject("Label");
		label.transform.parent = go.transform;
		label.transform.localPosition = new Vector3(120, 32, -1);
		BitmapText text = label.AddComponent<BitmapText>();
		text.font = __font;
		text.horizontalAlignment = HorizontalAlignment.Center;
		text.verticalAlignment = VerticalAlignment.Center;
		text.text = __text;
		return text;
	}
	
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
