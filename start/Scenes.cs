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
		Host.RegisterScene("level_Forest", SetupForest);
		Host.RegisterScene("level_Cave", SetupCave);
		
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
	/// playerX.</summary>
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
	}

	static SpriteImage.Animation Animation(string name, params string[] guids)
	{
		SpriteImage.Animation anim = new SpriteImage.Animation();
		anim.name = name;
		foreach (string guid in guids) anim.frames.Add(new SpriteImage.Frame { guid = guid });
		return anim;
	}
	
	// ---- screens
	
}
