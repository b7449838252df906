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
		// race
		Host.RegisterAsset("Game/particle_pickup_effect", () => Host.BuildPrefab(BuildPickupEffect));
		
		// audio
		Host.RegisterAsset("_AudioController", () => Host.BuildPrefab(BuildAudioController));
		for (int i = 0; i < AudioClipNames.Length; i++)
		{
			string name = AudioClipNames[i];
			float length = AudioClipLengths[i];
			Host.RegisterAsset("Audio/" + name, () => AudioClip.Create(name, length));
		}
		Host.RegisterAsset("Audio/Intro", BuildIntroSync);
		
		// screens
		Host.RegisterAsset("GUI/GUI_Achievements", () => Host.BuildPrefab(BuildAchievementsView));
		Host.RegisterAsset("GUI/ScoreFlash", () => Host.BuildPrefab(BuildScoreFlash));
		
		// services
		Host.RegisterAsset("GUI/GUI_HighscoreListFB", () => Host.BuildPrefab(BuildHighscoreListFB));
		Host.RegisterAsset("GUI/GUI_Highscore", () => Host.BuildPrefab(BuildHighscore));
		Host.RegisterAsset("Lobby", () => Host.BuildPrefab(BuildLobby));
		
	}
	
	// ---- sprites and text
	
	/// <summary>The menu font: Resources/Fonts/Menu.fnt (BMFont text) read onto its sheet Fonts/Menu.png. Each call builds a new one.</summary>
	public static BitmapFont Font()
	{
		BitmapFont font = ScriptableObject.CreateInstance<BitmapFont>();
		font.name = "Menu";
		font.sheetPath = "Fonts/Menu";
		TextAsset definition = Resources.Load(font.sheetPath, typeof(TextAsset)) as TextAsset;
		font.BuildCharacters(definition.text, Resources.Load(font.sheetPath, typeof(Texture2D)) as Texture2D);
		return font;
	}
	
	/// <summary>
	/// The menu sprites on the placeholder sheet Sprites/Menu.png (Sprites/Menu_Low.png for low-res players): "button"
	/// (first: what a SpriteImage without animations shows), "button_down", "panel", the digits "0".."9", "minus" and
	/// the check box's "checkbox" (off) and "checkbox_on";
	/// each guid is "menu." + id. Each call builds a new one.
	/// </summary>
	public static SpriteSet SpriteSet()
	{
		SpriteSet set = ScriptableObject.CreateInstance<SpriteSet>();
		set.name = "Menu";
		set.sheetPath = "Sprites/Menu";
		set.lowResSheetPath = "Sprites/Menu_Low";
		set.sheetWidth = set.sheetHeight = 128;
		set.translucentShader = Shader.Find("Unlit/Transparent");
		set.opaqueShader = Shader.Find("Unlit/Texture");
		AddSprite(set, "button", 0, 96, 64, 32);
		AddSprite(set, "button_down", 0, 64, 64, 32);
		AddSprite(set, "panel", 64, 96, 32, 32);
		for (int i = 0; i < 10; i++)
			AddSprite(set, i.ToString(), i * 10, 0, 10, 16);
		AddSprite(set, "minus", 100, 0, 10, 16);
		AddSprite(set, "checkbox", 96, 96, 16, 16);
		AddSprite(set, "checkbox_on", 112, 96, 16, 16);
		return set;
	}
	
	static void AddSprite(SpriteSet __set, string __id, int __x, int __y, int __width, int __height)
	{
		SpriteSet.Sprite sprite = new SpriteSet.Sprite();
		sprite.id = __id;
		sprite.guid = "menu." + __id;
		sprite.source = new Rect(__x / (float)__set.sheetWidth, __y / (float)__set.sheetHeight, __width / (float)__set.sheetWidth, __height / (float)__set.sheetHeight);
		sprite.sourcePixelSize = sprite.pixelSize = new Vector2(__width, __height);
		__set.sprites.Add(sprite);
	}
	
	// ---- race
	
	/// <summary>The pickup burst: a PickupEffect with its large-particle (main) and small-particle (support) emitters.</summary>
	static GameObject BuildPickupEffect()
	{
		GameObject go = new GameObject("particle_pickup_effect");
		PickupEffect effect = go.AddComponent<PickupEffect>();
		effect.main = BuildEmitter("main", go.transform);
		effect.support = BuildEmitter("support", go.transform);
		return go;
	}
	
	static ParticleEmitter BuildEmitter(string __name, Transform __parent)
	{
		GameObject go = new GameObject(__name);
		go.transform.parent = __parent;
		return go.AddComponent<ParticleEmitter>();
	}
	
	// ---- audio
	
	/// <summary>Placeholder clips, Resources "Audio/NAME": a name and a length in seconds (no samples).</summary>
	static readonly string[] AudioClipNames = { "Music_MainMenu", "Music_Race", "Music_Action", "Voice_Intro", "Voice_SelectTrack", "SFX_Pickup_Boost", "SFX_Pickup_Score", "SFX_ShowTrackImage" };
	static readonly float[] AudioClipLengths = { 60f, 90f, 90f, 2.5f, 1.5f, 0.5f, 0.3f, 0.8f };
	
	static AudioClip LoadClip(string __name)
	{
		return (AudioClip)Resources.Load("Audio/" + __name, typeof(AudioClip));
	}
	
	/// <summary>The music player: an AudioSource and the tracks of the music states mainmenu, race, action2.</summary>
	static GameObject BuildAudioController()
	{
		GameObject go = new GameObject("_AudioController");
		AudioSource source = go.AddComponent<AudioSource>();
		source.loop = true;
		source.playOnAwake = false;
		go.AddComponent<AudioController>().musicTracks = new AudioClip[] { LoadClip("Music_MainMenu"), LoadClip("Music_Race"), LoadClip("Music_Action") };
		return go;
	}
	
	/// <summary>Resources "Audio/Intro": the intro voice line with its lip-sync (Audio/Intro_Sync.txt) and its frames.</summary>
	static Object BuildIntroSync()
	{
		SpriteSet set = ScriptableObject.CreateInstance<SpriteSet>();
		set.name = "Intro_Sprites";
		set.sheetPath = "Audio/Intro_Sheet";
		string[] frames = { "head", "mouth_closed", "mouth_open" };
		for (int i = 0; i < frames.Length; i++)
		{
			SpriteSet.Sprite frame = new SpriteSet.Sprite();
			frame.id = frame.guid = frames[i];
			frame.source = new Rect(i * 0.25f, 0, 0.25f, 1);
			frame.sourcePixelSize = frame.pixelSize = new Vector2(64, 64);
			set.sprites.Add(frame);
		}
		AudioSyncContainer container = ScriptableObject.CreateInstance<AudioSyncContainer>();
		container.name = "Intro";
		container.animationDesc = (TextAsset)Resources.Load("Audio/Intro_Sync", typeof(TextAsset));
		container.spriteSet = set;
		container.audioClips.Add(LoadClip("Voice_Intro"));
		return container;
	}
	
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
	
	/// <summary>The highscore list of rows: the frame, the debug text, the spinner, the rows' holder and the row.</summary>
	static GameObject BuildHighscoreListFB()
	{
		GameObject go = new GameObject("GUI_HighscoreListFB");
		HighscoreListFB view = go.AddComponent<HighscoreListFB>();
		GameObject[] parts = BuildHighscoreFrame(go);
		view.scoreHead = parts[0]; view.scoreBTN = parts[1]; view.timeHead = parts[2]; view.timeBTN = parts[3];
		view.head_main = parts[4]; view.head_track = parts[5]; view._friendsCheckBox = parts[6].GetComponent<SpriteImage>();
		view.txtDebug = ScreenChild(go, "txtDebug", new Vector3(10, 630, 10)).AddComponent<BitmapText>();
		view.spinner = ScreenChild(go, "Spinner", new Vector3(480, 320, 10));
		view.rowsHolder = ScreenChild(go, "Rows", new Vector3(80, 500, 10));
		view.rowsHolder.AddComponent<ScrollingContainerVertical>();
		view.rowArt = BuildHighscoreRow();
		return go;
	}
	
	/// <summary>One row: the place, name and score texts and the player's picture.</summary>
	static GameObject BuildHighscoreRow()
	{
		GameObject go = new GameObject("HighscoreRow");
		HighscoreListRow row = go.AddComponent<HighscoreListRow>();
		row.image = ScreenChild(go, "Picture", new Vector3(0, 0, 10)).AddComponent<RemoteImage>();
		row.image.renderer.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		row.title = ScreenChild(go, "Title", new Vector3(110, 90, 10)).AddComponent<BitmapText>();
		row.description = ScreenChild(go, "Description", new Vector3(110, 40, 10)).AddComponent<BitmapText>();
		return go;
	}
	
	/// <summary>The highscore page in the web view: the frame and the web view's corners.</summary>
	static GameObject BuildHighscore()
	{
		GameObject go = new GameObject("GUI_Highscore");
		HighScoreLogic view = go.AddComponent<HighScoreLogic>();
		GameObject[] parts = BuildHighscoreFrame(go);
		view.scoreHead = parts[0]; view.scoreBTN = parts[1]; view.timeHead = parts[2]; view.timeBTN = parts[3];
		view.head_main = parts[4]; view.head_track = parts[5]; view._friendsCheckBox = parts[6].GetComponent<SpriteImage>();
		BuildWebCorners(go);
		return go;
	}
	
	/// <summary>The lobby: the web view's corners.</summary>
	static GameObject BuildLobby()
	{
		GameObject go = new GameObject("Lobby");
		go.AddComponent<LobbyLogic>();
		BuildWebCorners(go);
		return go;
	}
	
	/// <summary>Center/web1 (top left) and Center/web2 (bottom right) at screen pixels.</summary>
	static void BuildWebCorners(GameObject go)
	{
		GameObject center = ScreenChild(go, "Center", new Vector3(0, 0, 10));
		ScreenChild(center, "web1", new Vector3(40, 560, 10));
		ScreenChild(center, "web2", new Vector3(920, 80, 10));
	}
	
	/// <summary>The highscore views' frame: a sprite camera at pixels and the buttons sending BTNAction; gives the
	/// score head, BTN_Poeng, the time head, BTN_Time, the main and track heads and the friends check box.</summary>
	static GameObject[] BuildHighscoreFrame(GameObject go)
	{
		go.AddComponent<Camera>().orthographic = true;
		go.AddComponent<SpriteCamera>();
		GameObject venner = ServicesButton(go, "BTN_Venner", 430, 10);
		GameObject checkBox = ScreenChild(venner, "CheckBox", new Vector3(0, 0, 10));
		SpriteImage box = checkBox.AddComponent<SpriteImage>();
		// its frames off and on, set by the view (not played)
		SpriteImage.Animation states = new SpriteImage.Animation();
		states.frames.Add(new SpriteImage.Frame { guid = "menu.checkbox" });
		states.frames.Add(new SpriteImage.Frame { guid = "menu.checkbox_on" });
		box.animations.Add(states);
		box.enabled = false;
		box.spriteSet = SpriteSet();
		ServicesButton(go, "BTN_Prev", 10, 10);
		ServicesButton(go, "BTN_Next", 850, 10);
		ServicesButton(go, "BTN_CloseHS", 850, 570);
		return new GameObject[] {
			ScreenChild(go, "ScoreHead", new Vector3(600, 520, 10)), ServicesButton(go, "BTN_Poeng", 600, 570),
			ScreenChild(go, "TimeHead", new Vector3(720, 520, 10)), ServicesButton(go, "BTN_Time", 720, 570),
			ScreenChild(go, "Head_Main", new Vector3(10, 570, 10)), ScreenChild(go, "Head_Track", new Vector3(10, 570, 10)), checkBox };
	}
	
	static GameObject ServicesButton(GameObject parent, string name, float x, float y)
	{
		GameObject go = ScreenChild(parent, name, new Vector3(x, y, 10));
		InputButton button = go.AddComponent<InputButton>();
		button.type = InputButton.ButtonType.OneShot;
		button.eventHandler = "BTNAction";
		return go;
	}
	
	
	// ---- levels

	/// <summary>The tile set of the level scenes: one 16-pixel piece of each Tile.Type (the fill too) on the
	/// placeholder sheet Resources/Levels/Tiles.</summary>
	public static Tile LevelTile()
	{
		Tile tile = ScriptableObject.CreateInstance<Tile>();
		tile.name = "LevelTile";
		tile.spriteSheet = Resources.Load("Levels/Tiles", typeof(Texture2D)) as Texture2D;
		tile.opaqueMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = tile.spriteSheet };
		tile.translucentMaterial = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = tile.spriteSheet, renderQueue = 3000 };
		foreach (Tile.Type type in System.Enum.GetValues(typeof(Tile.Type)))
		{
			TileTypeRect piece = new TileTypeRect();
			piece.type = type;
			piece.guid = type.ToString();
			piece.source.packedRect = new Rect((int)type % 4 * 0.25f, (int)type / 4 * 0.25f, 0.25f, 0.25f);
			piece.source.width = piece.source.height = piece.source.sourceWidth = piece.source.sourceHeight = 16;
			tile.typeRects.Add(piece);
		}
		return tile;
	}

	/// <summary>The sprite set of the level scenes (Resources/Levels/Sprites, 32-pixel cells): scenery for the
	/// free layers, and the player's frames. Each sprite has its one-quad translucent mesh, 0..1 as FreeLayer
	/// scales it.</summary>
	public static SpriteSet LevelSprites()
	{
		SpriteSet set = ScriptableObject.CreateInstance<SpriteSet>();
		set.name = "LevelSprites";
		set.sheetPath = "Levels/Sprites";
		set.sheetWidth = set.sheetHeight = 128;
		set.translucentShader = Shader.Find("Unlit/Transparent");
		set.opaqueShader = Shader.Find("Unlit/Texture");
		string[] ids = { "tree", "bush", "cloud", "rock", "player_idle", "player_walk1", "player_walk2", "player_run1",
			"player_run2", "player_jump", "player_doublejump" };
		for (int i = 0; i < ids.Length; i++)
		{
			SpriteSet.Sprite sprite = new SpriteSet.Sprite();
			sprite.id = sprite.guid = ids[i];
			sprite.source = new Rect(i % 4 * 0.25f, i / 4 * 0.25f, 0.25f, 0.25f);
			sprite.sourcePixelSize = sprite.pixelSize = new Vector2(32, 32);
			sprite.opaqueMeshData = new MeshData();
			sprite.translucentMeshData = new MeshData();
			sprite.translucentMeshData.vertices.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) });
			sprite.translucentMeshData.uvs.AddRange(new[] { new Vector2(sprite.source.xMin, sprite.source.yMin), new Vector2(sprite.source.xMin, sprite.source.yMax),
				new Vector2(sprite.source.xMax, sprite.source.yMax), new Vector2(sprite.source.xMax, sprite.source.yMin) });
			sprite.translucentMeshData.triangles.AddRange(new[] { 0, 1, 2, 2, 3, 0 });
			sprite.translucentMesh = new Mesh();
			sprite.translucentMesh.vertices = sprite.translucentMeshData.vertices.ToArray();
			sprite.translucentMesh.uv = sprite.translucentMeshData.uvs.ToArray();
			sprite.translucentMesh.triangles = sprite.translucentMeshData.triangles.ToArray();
			set.sprites.Add(sprite);
		}
		return set;
	}
}
