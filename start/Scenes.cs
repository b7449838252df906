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
		Host.RegisterScene("level_Forest", SetupForest);
		Host.RegisterScene("level_Cave", SetupCave);
		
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
		// the 64x32 sprite's 8-pixel borders round its centre, the whole panel 240x64
		image.offsetMin = new Vector2(8, 8);
		image.offsetMax = new Vector2(56, 24);
		image.defineInnerArea = false;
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

	static void SetupForest()
	{
		SetupLevel(new[] {
			"....................",
			"....................",
			"....................",
			"....................",
			"............./######",
			"............/#######",
			"####################",
			"####################" }, 2, "cloud", 4f, 6f, "tree", 6f, 2f, "bush", 9f, 2f, "tree", 16f, 4f);
	}

	static void SetupCave()
	{
		SetupLevel(new[] {
			"####################",
			"####################",
			"........###.........",
			"....................",
			"....................",
			"##########\\.........",
			"####################",
			"####################" }, 2, "rock", 3f, 3f, "rock", 8f, 3f, "rock", 15f, 2f);
	}

	/// <summary>A level scene: a camera; the PlatformLevel holding its TileLayer, built with Setup, Fill and
	/// SetTileType from rows of cells seen from the top ('#' fill, '/' steep slope up, '\' steep slope down), and
	/// a FreeLayer of scenery (sprite id, x, y in cells); the Player with its SpriteImage on the ground of column
	/// playerX; the way back to the menu.</summary>
	static void SetupLevel(string[] rows, int playerX, params object[] scenery)
	{
		int w = rows[0].Length, h = rows.Length;
		Tile tile = Prefabs.LevelTile();
		SpriteSet sprites = Prefabs.LevelSprites();

		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(w * 0.5f, h * 0.5f, -14f);

		GameObject level = new GameObject("Level");
		level.AddComponent<PlatformLevel>();

		GameObject tiles = new GameObject("Tiles");
		tiles.SetActive(false);
		tiles.transform.parent = level.transform;
		TileLayer layer = tiles.AddComponent<TileLayer>();
		layer.Setup(tile, w, h);
		for (int j = 0; j < h; j++)
			for (int i = 0; i < w; i++)
			{
				if (rows[j][i] == '.') continue;
				layer.Fill(i, j);
				if (rows[j][i] != '#') layer.SetTileType(i, j, rows[j][i] == '/' ? TileLayer.FillType.SLOPE_STEEP_UP : TileLayer.FillType.SLOPE_STEEP_DOWN);
			}
		layer.BuildMesh();
		layer.BuildColliders();
		tiles.SetActive(true);

		GameObject back = new GameObject("Scenery");
		back.transform.parent = level.transform;
		back.transform.position = new Vector3(0, 0, 2f);
		FreeLayer free = back.AddComponent<FreeLayer>();
		free.Initialize(sprites);
		for (int i = 0; i + 2 < scenery.Length; i += 3)
			free.AddSprite(sprites.FindByID((string)scenery[i]), new Vector2((float)scenery[i + 1], (float)scenery[i + 2]));

		int ground = h - 1;
		while (ground > 0 && rows[ground - 1][playerX] != '.') ground--;
		GameObject player = new GameObject("Player");
		player.SetActive(false);
		player.transform.position = new Vector3(playerX + 0.5f, h - ground + 0.8f, 0);
		GameObject body = new GameObject("Body");
		body.transform.parent = player.transform;
		body.transform.localPosition = Vector3.zero;
		GameObject look = new GameObject("PlayerSprite", typeof(MeshRenderer), typeof(MeshFilter));
		look.transform.parent = body.transform;
		look.transform.localPosition = Vector3.zero;
		look.transform.localScale = Vector3.one * (1.5f / 32f);
		SpriteImage image = look.AddComponent<SpriteImage>();
		image.animations = new System.Collections.Generic.List<SpriteImage.Animation> { Animation("idle", "player_idle"), Animation("walk", "player_walk1", "player_walk2"),
			Animation("run", "player_run1", "player_run2"), Animation("jump", "player_jump"), Animation("doublejump", "player_doublejump") };
		image.spriteSet = sprites;
		Player control = player.AddComponent<Player>();
		control.renderedObject = body;
		control.Sprite = image;
		control.allowDoubleJump = true;
		player.SetActive(true);
		image.horizontalAlignment = SpriteImage.HorizontalAlignment.Center;
		image.verticalAlignment = SpriteImage.VerticalAlignment.Center;
		AddMenuReturn();
	}

	static SpriteImage.Animation Animation(string name, params string[] guids)
	{
		SpriteImage.Animation anim = new SpriteImage.Animation();
		anim.name = name;
		foreach (string guid in guids) anim.frames.Add(new SpriteImage.Frame { guid = guid });
		return anim;
	}
	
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
