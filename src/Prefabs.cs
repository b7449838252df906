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
