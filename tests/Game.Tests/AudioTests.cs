/*
 * Exercises the audio code: music states that fade between tracks and keep a stored mute flag,
 * voice lines and effects started by dispatched events, and the audio-sync files and players that
 * time sprite animation to a voice clip. Every test begins with Host.Reset and Scenes.Register and
 * builds its controllers with the helpers below. It then steps the game loop with Host.RunFrames
 * and reads what the AudioSources recorded, mostly the oneShots list of clip and volume pairs.
 * Clips and sync containers load by name from Resources under Audio/.
 */
using System.Globalization;
using System.Threading;
using UnityEngine;
using Xunit;

public class AudioTests
{
	static AudioClip Clip(string __name) { return (AudioClip)Resources.Load("Audio/" + __name, typeof(AudioClip)); }

	static AudioCollectionEntry Entry(string __clip)
	{
		AudioCollectionEntry e = new AudioCollectionEntry();
		e.audioClip = Clip(__clip);
		// 0.8 is the volume an effect one-shot gets when its event carries no volume, as
		// EventsPlayVoiceLinesAndEffects checks.
		e.volume = 0.8f;
		return e;
	}

	static AudioEventsController.EventGroup VoiceGroup(string __event, string __clip)
	{
		AudioEventsController.EventGroup g = new AudioEventsController.EventGroup();
		g.audioEvent = __event;
		g.audioList.Add(Entry(__clip));
		return g;
	}

	/// <summary>A scene object holding the voice events and one holding the effects, as a scene set-up makes them.</summary>
	static AudioEventsController Events(params AudioEventsController.EventGroup[] __groups)
	{
		AudioEventsController c = new GameObject("AudioEvents").AddComponent<AudioEventsController>();
		c.audioEventGroups.AddRange(__groups);
		return c;
	}

	static AudioEffectsController Effects(string __event, string __clip)
	{
		AudioEffectsController c = new GameObject("AudioEffects").AddComponent<AudioEffectsController>();
		AudioEffectsController.EffectsGroup g = new AudioEffectsController.EffectsGroup();
		g.audioEvent = __event;
		g.effectClips.Add(Entry(__clip));
		c.audioEffectsGroups.Add(g);
		return c;
	}

	/// <summary>
	/// Voices counts every one-shot the VoiceAudioManager singleton has started, so a change in the
	/// count is the number of lines played; LastVoice needs at least one of them.
	/// </summary>
	static int Voices() { return VoiceAudioManager.Instance.audio.oneShots.Count; }
	static string LastVoice() { var s = VoiceAudioManager.Instance.audio.oneShots; return s[s.Count - 1].Key.name; }

	/// <summary>
	/// Gives one AudioSyncPlayer the Audio/Intro container under the id "intro". With playOnStart
	/// true the tests see Voice_Intro start within 20 frames; with false it stays silent until an
	/// event asks for it.
	/// </summary>
	static AudioSyncPlayer IntroPlayer(bool __playOnStart)
	{
		AudioSyncPlayer.Entry entry = new AudioSyncPlayer.Entry();
		entry.id = "intro";
		entry.playOnStart = __playOnStart;
		entry.desc = (AudioSyncContainer)Resources.Load("Audio/Intro");
		AudioSyncPlayer p = new GameObject("Mascot").AddComponent<AudioSyncPlayer>();
		p.audioSyncDesc = new AudioSyncPlayer.Entry[] { entry };
		return p;
	}

	/// <summary>A sync group: PlayIntroVocalEvent plays the player's "intro" animation.</summary>
	static AudioEventsController.EventGroup IntroSyncGroup(AudioSyncPlayer __player)
	{
		AudioEventsController.EventGroup g = new AudioEventsController.EventGroup();
		g.audioEvent = "PlayIntroVocalEvent";
		g.toggleSyncPlayer = true;
		g.syncPlayers = new AudioSyncPlayer[] { __player };
		AudioEventsController.StringList names = new AudioEventsController.StringList();
		names.Add("intro");
		g.syncAnimations.Add(names);
		return g;
	}

	[Fact]
	public void MusicStateFadesToItsTrackAndMuteIsKept()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_music = true;
		AudioController.SetMusicState(AudioController.musicStates.mainmenu);
		Host.RunFrames(30);
		AudioSource music = AudioController.Instance.audio;
		Assert.Equal("Music_MainMenu", music.clip.name);
		Assert.True(music.isPlaying);
		// Thirty frames into the fade-in the volume is near halfway to the 0.4 the main-menu track
		// holds after ninety.
		Assert.InRange(music.volume, 0.15f, 0.25f);
		Host.RunFrames(60);
		Assert.Equal(0.4f, music.volume, 3);

		AudioController.SetMusicState(AudioController.musicStates.race);
		// The main-menu track keeps playing while it fades out; only later does the race track
		// replace it, settling at 0.1 rather than 0.4.
		Host.RunFrames(30);
		Assert.Equal("Music_MainMenu", music.clip.name);
		Host.RunFrames(60);
		Assert.Equal("Music_Race", music.clip.name);
		Assert.Equal(0.1f, music.volume, 3);

		AudioController.Mute = true;
		Host.RunFrames(30);
		Assert.Equal(1, PlayerPrefs.GetInt("_mute", 0));
		Assert.Equal(0f, AudioListener.volume);
		Assert.False(music.isPlaying);
	}

	[Fact]
	public void EventsPlayVoiceLinesAndEffects()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_sfx = true;
		Events(VoiceGroup("Voice_SelectTrack", "Voice_SelectTrack"));
		AudioEffectsController effects = Effects("SFX_Pickup_Score", "SFX_Pickup_Score");
		Host.RunFrames(1);
		EventDispatcher.SendEvent("Voice_SelectTrack", null);
		// The float sent with an effect event becomes the one-shot's volume; sent with null, the
		// effect falls back to its entry's 0.8.
		EventDispatcher.SendEvent("SFX_Pickup_Score", 0.5f);
		Assert.Equal("Voice_SelectTrack", LastVoice());
		Assert.True(VoiceAudioManager.isPlaying);
		Assert.Equal("SFX_Pickup_Score", effects.audio.oneShots[0].Key.name);
		Assert.Equal(0.5f, effects.audio.oneShots[0].Value);
		EventDispatcher.SendEvent("SFX_Pickup_Score", null);
		Assert.Equal(0.8f, effects.audio.oneShots[1].Value);
	}

	[Fact]
	public void AudioSyncReadsAndWritesItsFileAndPlaysOntoSprites()
	{
		Host.Reset();
		Scenes.Register();
		string text = ((AudioSyncContainer)Resources.Load("Audio/Intro")).animationDesc.text;
		// Serialize must give back exactly the text it was loaded from.
		Assert.Equal(text, AudioSync.LoadFromString(text).Serialize());
		AudioSync blank = AudioSync.LoadFromString(text);
		// An emptied frameGUID survives a save and reload as empty, and the key keeps its time of
		// 0.2.
		blank.timeLines[0].timeLines[0].timeLine[1].frameGUID = string.Empty;
		AudioSync.SpriteKey key = AudioSync.LoadFromString(blank.Serialize()).timeLines[0].timeLines[0].timeLine[1];
		Assert.Equal(string.Empty, key.frameGUID);
		Assert.Equal(0.2f, key.time);

		AudioSyncPlayer player = IntroPlayer(true);
		Host.RunFrames(6);
		Assert.False(player.audio.isPlaying);
		Host.RunFrames(14);
		Assert.Equal("Voice_Intro", player.audio.clip.name);
		Assert.True(player.audio.isPlaying);

		// SetTime applies the animation at a time in seconds to the SpriteStaticImage and its
		// mesh. At 1 second the sprites sit at (50, 0) and (10, -20) and the mesh uses the frame
		// with uv (0.5, 1); at 0.5 the frame with uv (0.75, 1) shows instead.
		player.SetTime(1f);
		SpriteStaticImage ssi = player.GetComponent<SpriteStaticImage>();
		Mesh mesh = player.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new Vector2(50, 0), ssi.sprites[0].position);
		Assert.Equal(new Vector2(10, -20), ssi.sprites[1].position);
		Assert.Contains(new Vector3(60, -20, 0), mesh.vertices);
		Assert.Contains(new Vector2(0.5f, 1), mesh.uv);
		Assert.DoesNotContain(new Vector2(0.75f, 1), mesh.uv);
		player.SetTime(0.5f);
		Assert.Contains(new Vector2(0.75f, 1), player.GetComponent<MeshFilter>().sharedMesh.uv);
	}

	[Fact]
	public void MusicRespectsTheMusicSettingAndAMuteKeptFromBefore()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_music = false;
		// With the music setting off, asking for a state creates no AudioController, and turning
		// the setting on afterwards does not create one either.
		AudioController.SetMusicState(AudioController.musicStates.race);
		Host.RunFrames(5);
		SettingsLogic.Settings_music = true;
		Assert.True(AudioController.Instance == null);

		// A mute stored earlier is honoured: the controller comes up muted, with the listener and
		// the track at volume 0.
		PlayerPrefs.SetInt("_mute", 1);
		AudioController.SetMusicState(AudioController.musicStates.mainmenu);
		Host.RunFrames(90);
		AudioSource music = AudioController.Instance.audio;
		Assert.True(AudioController.Mute);
		Assert.Equal(0f, AudioListener.volume);
		Assert.Equal(0f, music.volume);

		// Clearing Mute writes 0 back, restores the listener to 1 and lets the track fade up to
		// 0.4.
		AudioController.Mute = false;
		Host.RunFrames(90);
		Assert.Equal(0, PlayerPrefs.GetInt("_mute", 1));
		Assert.Equal(1f, AudioListener.volume);
		Assert.True(music.isPlaying);
		Assert.Equal(0.4f, music.volume, 3);
	}

	[Fact]
	public void VoiceGroupsCheckTheirConditionPlayOnceAndRearm()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_sfx = true;
		AudioEventsController.EventGroup more = VoiceGroup("Score", "Voice_SelectTrack");
		// Greater with parameter 2 plays only for a number above 2: 2, 1.5 and the string "many"
		// are all passed over, and 2.5 plays.
		more.equation = AudioEventsController.EventGroup.Equation.Greater;
		more.equationParameter = 2;
		AudioEventsController.EventGroup rearm = VoiceGroup("Lap", "Voice_Intro");
		// Lap re-arms itself resetTime 5 after playing: a second Lap at once and a third 200
		// frames later are passed over, while one sent 320 frames after the first plays.
		rearm.reset = true;
		rearm.resetTime = 5;
		AudioEventsController events = Events(more, rearm);
		Host.RunFrames(1);

		EventDispatcher.SendEvent("Score", 2);
		EventDispatcher.SendEvent("Score", 1.5f);
		EventDispatcher.SendEvent("Score", "many");
		Assert.Equal(0, Voices());
		EventDispatcher.SendEvent("Score", 2.5f);
		Assert.Equal(1, Voices());
		Host.RunFrames(120);
		// Having played once, the group passes over 3 even 120 frames later, until ResetPlayOnce
		// re-arms it.
		EventDispatcher.SendEvent("Score", 3);
		Assert.Equal(1, Voices());
		events.ResetPlayOnce("Score");
		EventDispatcher.SendEvent("Score", 3);
		Assert.Equal(2, Voices());

		Host.RunFrames(120);
		EventDispatcher.SendEvent("Lap", null);
		EventDispatcher.SendEvent("Lap", null);
		Host.RunFrames(200);
		EventDispatcher.SendEvent("Lap", null);
		Assert.Equal(3, Voices());
		Host.RunFrames(120);
		EventDispatcher.SendEvent("Lap", null);
		Assert.Equal(4, Voices());
		Assert.Equal("Voice_Intro", LastVoice());
	}

	[Fact]
	public void NothingPlaysWithSoundEffectsOff()
	{
		Host.Reset();
		Scenes.Register();
		Events(VoiceGroup("Voice_SelectTrack", "Voice_SelectTrack"));
		AudioEffectsController effects = Effects("SFX_Pickup_Boost", "SFX_Pickup_Boost");
		Host.RunFrames(1);
		SettingsLogic.Settings_sfx = false;
		EventDispatcher.SendEvent("Voice_SelectTrack", null);
		EventDispatcher.SendEvent("SFX_Pickup_Boost", null);
		SettingsLogic.Settings_sfx = true;
		Assert.False(VoiceAudioManager.isPlaying);
		Assert.Empty(effects.audio.oneShots);
	}

	[Fact]
	public void VoicesPlayOneAtATimeAndTheQueueEndsWithTheScene()
	{
		Host.Reset();
		Scenes.Register();
		GameObject go = new GameObject("Clips");
		AudioCollectionComponent clips = go.AddComponent<AudioCollectionComponent>();
		AudioCollectionComponent.NameClipMap success = new AudioCollectionComponent.NameClipMap();
		success.name = "success";
		success.audio = Entry("Voice_SelectTrack");
		clips.namedClips.Add(success);
		go.AddComponent<AudioCollectionPlaybackTest>();
		Host.RunFrames(1);
		Assert.Equal("Voice_SelectTrack", LastVoice());
		// A name the collection does not hold plays nothing and returns 0.
		Assert.Equal(0f, clips.Play("failure"));

		// While the first line still plays, Play returns 1.5 and PlayVoice with false as second
		// argument returns false, and neither adds a one-shot at once; the count only rises
		// between 100 and 110 frames later.
		Assert.Equal(1.5f, clips.Play("success"));
		Assert.False(VoiceAudioManager.PlayVoice(Clip("Voice_Intro"), false, false));
		Assert.Equal(1, Voices());
		Host.RunFrames(100);
		Assert.Equal(1, Voices());
		Host.RunFrames(10);
		Assert.Equal(2, Voices());

		// With true as second argument PlayVoice returns true and Voice_Intro is the last one-shot
		// at once.
		Assert.True(VoiceAudioManager.PlayVoice(Clip("Voice_Intro"), true, false));
		Assert.Equal("Voice_Intro", LastVoice());
		VoiceAudioManager.PlayVoice(Clip("Voice_SelectTrack"), false, true);
		// A voice handed over just before the scene changes is not playing two frames after
		// MainMenu loads.
		Application.LoadLevel("MainMenu");
		Host.RunFrames(2);
		Assert.False(VoiceAudioManager.isPlaying);
	}

	[Fact]
	public void SyncGroupHandsItsAnimationToThePlayer()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_sfx = true;
		AudioSyncPlayer player = IntroPlayer(false);
		Events(IntroSyncGroup(player));
		Host.RunFrames(20);
		Assert.False(player.audio.isPlaying);

		// The group makes "intro" the player's current sync, and the voice goes through
		// VoiceAudioManager, ending within a further 180 frames.
		EventDispatcher.SendEvent("PlayIntroVocalEvent", null);
		Assert.Equal("intro", player.GetCurrentAudioSync().id);
		Host.RunFrames(20);
		Assert.Equal("Voice_Intro", player.audio.clip.name);
		Assert.True(VoiceAudioManager.isPlaying);
		Host.RunFrames(180);
		Assert.False(VoiceAudioManager.isPlaying);
	}

	[Fact]
	public void ADroppedSyncVoiceLinePlaysWhenSentAgain()
	{
		Host.Reset();
		Scenes.Register();
		SettingsLogic.Settings_sfx = true;
		AudioSyncPlayer player = IntroPlayer(false);
		AudioEventsController.EventGroup g = IntroSyncGroup(player);
		// With queue off, an intro sent while another voice plays is dropped: 120 frames later
		// nothing is playing, and only sending it again starts Voice_Intro.
		g.queue = false;
		Events(g);
		Host.RunFrames(20);
		VoiceAudioManager.PlayVoice(Clip("Voice_SelectTrack"), false, false);
		EventDispatcher.SendEvent("PlayIntroVocalEvent", null);
		Host.RunFrames(120);
		Assert.False(VoiceAudioManager.isPlaying);
		EventDispatcher.SendEvent("PlayIntroVocalEvent", null);
		Host.RunFrames(20);
		Assert.Equal("Voice_Intro", player.audio.clip.name);
	}

	[Fact]
	public void AudioSyncFileRoundTripsUnderACommaCulture()
	{
		Host.Reset();
		Scenes.Register();
		string text = ((AudioSyncContainer)Resources.Load("Audio/Intro")).animationDesc.text;
		CultureInfo was = Thread.CurrentThread.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		// An invariant-culture clone with a comma decimal separator becomes current, so parsing or
		// writing that followed the thread's culture would misread 0.2 or write it back
		// differently. The finally block restores the culture for the tests that follow.
		Thread.CurrentThread.CurrentCulture = comma;
		try
		{
			AudioSync sync = AudioSync.LoadFromString(text);
			Assert.Equal(0.2f, sync.audioClips.keyFrames[0].time);
			Assert.Equal(text, sync.Serialize());
		}
		finally { Thread.CurrentThread.CurrentCulture = was; }
	}
}
