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
		Host.RegisterAsset("_AudioController", () => Host.BuildPrefab(BuildAudioController));
		for (int i = 0; i < AudioClipNames.Length; i++)
		{
			string name = AudioClipNames[i];
			float length = AudioClipLengths[i];
			Host.RegisterAsset("Audio/" + name, () => AudioClip.Create(name, length));
		}
		Host.RegisterAsset("Audio/Intro", BuildIntroSync);
		
		// screens
		
		// services
		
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
	/// (first: what a SpriteImage without animations shows), "button_down", "panel", the digits "0".."9" and "minus";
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
	
	// ---- services
	
}
