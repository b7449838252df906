/*
 * Exercises the UI screens: transition panels, fades, the screen fade with its posters, flicker,
 * the score flash, the achievements and post views, the statistics graph, character selection and
 * the tutorial. Panels are built inactive, their object fields filled with bare game objects
 * (often by reflection over every public GameObject field), then activated so the component starts
 * with its references set. Tests then run frames and check which parts are active and which events
 * a Heard logged. Heard subscribes one handler to a list of event names and removes it on Dispose,
 * so a using declaration limits each test's subscriptions to that test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class ScreenTests
{
	// Records the events named while a test runs.
	sealed class Heard : IDisposable
	{
		public readonly List<string> names = new List<string>();
		readonly string[] _events;
		public Heard(params string[] __events)
		{
			_events = __events;
			foreach (string e in _events) EventDispatcher.AddHandler(e, OnEvent);
		}
		/// <summary>
		/// A string parameter is logged after a colon, so CommandsFromUI sent with "Play" becomes
		/// "CommandsFromUI:Play"; any other parameter is left out.
		/// </summary>
		void OnEvent(string __event, object __param) { names.Add(__param is string ? __event + ":" + __param : __event); }
		public void Dispose() { foreach (string e in _events) EventDispatcher.RemoveHandler(e, OnEvent); }
	}

	static GameObject Part(string __name) { return new GameObject(__name); }
	static Animation Anim(string __name) { return new GameObject(__name).AddComponent<Animation>(); }
	// A panel object whose component is set up before it is enabled, as a scene gives it.
	static GameObject Panel(string __name) { GameObject go = new GameObject(__name); go.active = false; return go; }

	[Fact]
	public void SettingsPanelShowsItsButtonsThenHidesThemAndAnnouncesBoth()
	{
		Host.Reset();
		using Heard heard = new Heard(Transition_Settings.EVENT_SHOW_COMPLETE, Transition_Settings.EVENT_HIDE_COMPLETE);
		GameObject go = Panel("Settings");
		Transition_Settings panel = go.AddComponent<Transition_Settings>();
		panel.topBlack = Part("TopBlack");
		panel.fades = new[] { Part("Fade_Music"), Part("Fade_Sfx") };
		panel.btns = new[] { Part("BTN_Music"), Part("BTN_Sfx") };
		panel.animations = new[] { Anim("Frame"), Anim("TopLeft") };
		// The buttons are still hidden right after activation, before any frame runs.
		go.active = true;
		Assert.False(panel.btns[0].active);

		Host.RunFrames(60);
		Assert.True(panel.topBlack.active);
		Assert.True(panel.btns[0].active && panel.btns[1].active);
		Assert.False(panel.fades[1].active);
		// Only show-complete has been heard after the panel has shown itself.
		Assert.Equal(new[] { Transition_Settings.EVENT_SHOW_COMPLETE }, heard.names);

		panel.Hide();
		Host.RunFrames(60);
		Assert.False(panel.topBlack.active);
		Assert.False(panel.btns[0].active || panel.btns[1].active);
		Assert.Equal(Transition_Settings.EVENT_HIDE_COMPLETE, heard.names[1]);
	}

	[Fact]
	public void SelectTrackFadesItsArrowsAndTrackDataInAndDestroysItselfOnHide()
	{
		Host.Reset();
		using Heard heard = new Heard("Voice_SelectTrack", Transition_SelectTrack.EVENT_HIDE_COMPLETE);
		GameObject go = Panel("SelectTrack");
		Transition_SelectTrack panel = go.AddComponent<Transition_SelectTrack>();
		foreach (string f in new[] { "scorePod", "scoreTxt", "timeTxt", "backPlane", "trackShot", "trackModes", "trackButtons", "lockIcon" })
			typeof(Transition_SelectTrack).GetField(f).SetValue(panel, Part(f));
		panel.fades = new[] { Part("Fade0"), Part("Fade1") };
		GameObject arrow = Part("Arrow");
		// The arrow gets its own material so the test can read the alpha it fades to.
		arrow.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Arrow"));
		panel.arrows = new[] { arrow };
		panel.animations = new[] { Anim("TopLeft") };
		GameObject trackName = Part("TrackName");
		panel.showTrackData = Part("TrackData").AddComponent<ShowTrackData>();
		panel.showTrackData.parts = new[] { trackName };
		// Starts hidden; the panel's ShowTrackData must show it.
		trackName.active = false;
		go.active = true;

		Host.RunFrames(60);
		Assert.True(arrow.active);
		Assert.Equal(1f, arrow.renderer.material.color.a);
		Assert.True(trackName.active && panel.trackButtons.active);
		Assert.Contains("Voice_SelectTrack", heard.names);

		panel.Hide();
		Host.RunFrames(40);
		Assert.False(arrow.active);
		Assert.False(trackName.active);
		Assert.Contains(Transition_SelectTrack.EVENT_HIDE_COMPLETE, heard.names);
		// A destroyed UnityEngine.Object converts to false, so this checks that hiding destroyed
		// the panel's own object.
		Assert.False(go);
	}

	[Fact]
	public void ReplayPanelHidesOnStopSendingStopReplayAndGoes()
	{
		Host.Reset();
		using Heard heard = new Heard("StopReplay", Transition_Replay.EVENT_SHOW_COMPLETE, Transition_Replay.EVENT_HIDE_COMPLETE);
		GameObject go = Panel("Replay");
		Transition_Replay panel = go.AddComponent<Transition_Replay>();
		AnimationClip clip = new AnimationClip();
		clip.name = "Top_Left_In";
		panel.animations = new[] { Anim("TopLeft") };
		// Added under its own name so IsPlaying can find it.
		panel.animations[0].AddClip(clip, clip.name);
		go.active = true;
		Host.RunFrames(20);
		Assert.True(panel.animations[0].IsPlaying("Top_Left_In"));
		EventDispatcher.SendEvent("BTN_OnStopReplay");
		Host.RunFrames(25);
		// StopReplay comes between show-complete and hide-complete, after the stop button event
		// starts the hide.
		Assert.Equal(new[] { Transition_Replay.EVENT_SHOW_COMPLETE, "StopReplay", Transition_Replay.EVENT_HIDE_COMPLETE }, heard.names);
		Assert.False(go);
	}

	[Fact]
	public void GameOverHideHidesItsButtonsAndSendsItsCommand()
	{
		Host.Reset();
		using Heard heard = new Heard("Restart");
		GameObject go = Panel("GameOver");
		Transition_GameOver panel = go.AddComponent<Transition_GameOver>();
		foreach (var f in typeof(Transition_GameOver).GetFields())
			if (f.FieldType == typeof(GameObject)) f.SetValue(panel, Part(f.Name));
		panel.frameAnimation = Anim("Frame");
		panel.frameTopAnimation = Anim("FrameTop");
		go.active = true;
		Host.RunFrames(60);
		Assert.True(panel.btn_restart.active && panel.pod_score.active);

		// The command passed to Hide is sent as an event once the panel has hidden.
		panel.Hide("Restart");
		Host.RunFrames(60);
		Assert.False(panel.btn_restart.active || panel.btn_post.active || panel.pod_score.active);
		Assert.False(panel.fade_restart.active || panel.topBlack.active);
		Assert.Equal(new[] { "Restart" }, heard.names);
	}

	[Fact]
	public void MainMenuStuffShowsItsLogoAndButtonsAndHidesWithItsCommand()
	{
		Host.Reset();
		using Heard heard = new Heard("CommandsFromUI");
		GameObject go = Panel("MainMenuStuff");
		FadeInMainMenuStuff menu = go.AddComponent<FadeInMainMenuStuff>();
		foreach (var f in typeof(FadeInMainMenuStuff).GetFields())
			if (f.FieldType == typeof(GameObject)) f.SetValue(menu, Part(f.Name));
		menu.logo = Part("Logo").AddComponent<SpriteImage>();
		menu.bottomBarAnim = Anim("BottomBar");
		menu.topPodAnim = Anim("TopPod");
		menu.versionText = Part("Version").AddComponent<BitmapText>();
		go.active = true;
		// Show's parameter goes out as CommandsFromUI, the first entry in the log.
		menu.Show("Shown");
		Host.RunFrames(60);
		Assert.True(menu.logo.gameObject.active);
		Assert.Equal(1f, menu.logo.color.a);
		Assert.Equal("2.0", menu.versionText.text);

		EventDispatcher.SendEvent("Event_Show_Buttons");
		Host.RunFrames(30);
		Assert.True(menu.playBtn.active && menu.scoreBtn.active && menu.facebookBtn.active);
		// The buttons appear only after Event_Show_Buttons, while playTint stays hidden.
		Assert.False(menu.playTint.active);

		menu.Hide("Play");
		Host.RunFrames(40);
		// Hiding deactivates the whole panel object.
		Assert.False(go.active);
		Assert.False(menu.playBtn.active || menu.logo.gameObject.active);
		Assert.Equal(new[] { "CommandsFromUI:Shown", "CommandsFromUI:Play" }, heard.names);

		int closed = 0;
		go.active = true;
		menu.Show("Shown");
		Host.RunFrames(60);
		// Hiding with a callback calls it once and sends no CommandsFromUI.
		menu.Hide(__p => closed++);
		Host.RunFrames(40);
		// Reactivated without Show, so no new Shown is logged; the final Hide("Play") still sends
		// Play and leaves closed at 1.
		go.active = true;
		Host.RunFrames(30);
		menu.Hide("Play");
		Host.RunFrames(40);
		Assert.Equal(1, closed);
		Assert.Equal(new[] { "CommandsFromUI:Shown", "CommandsFromUI:Play", "CommandsFromUI:Shown", "CommandsFromUI:Play" }, heard.names);
	}

	[Fact]
	public void FadesRunTheirAlphaBetweenClearAndOpaqueAndDeactivateWhenAsked()
	{
		Host.Reset();
		GameObject split = Part("Split");
		SplitImage image = split.AddComponent<SplitImage>();
		split.active = false;
		// Direction 1 fades in: the object is activated at once with alpha 0, is partway after 8
		// frames and fully opaque by 28.
		FadeSplitImage.AddFade(split, 1, false);
		Assert.True(split.active);
		Assert.Equal(0f, image.color.a);
		Host.RunFrames(8);
		Assert.InRange(image.color.a, 0.2f, 0.8f);
		Host.RunFrames(20);
		Assert.Equal(1f, image.color.a);
		Assert.True(split.active);

		// Direction -1 with true fades out and then deactivates; with false, as on kept below, the
		// object stays active.
		FadeSplitImage.AddFade(split, -1, true);
		Host.RunFrames(20);
		Assert.Equal(0f, image.color.a, 3);
		Assert.False(split.active);

		GameObject kept = Part("Kept");
		FadeSpriteImage.AddFade(kept, -1, false);
		Host.RunFrames(20);
		Assert.True(kept.active);
	}

	[Fact]
	public void ScreenFadeLoadsTheNextPosterUnderWhiteThenFadesBackAndRemovesIt()
	{
		Host.Reset();
		Scenes.Register();
		int done = 0;
		// With "auto" the next poster is chosen from PosterIndex: the first fade loads
		// poster_unlock and sets the index to 1.
		ScreenFade.Instance.FadeIn(() => done++, true, "auto");
		Host.RunFrames(12);
		// While fading, the GUI draws a textured quad across the full screen width with some
		// alpha.
		Assert.Contains(GUI.lastFrame, d => d.texture != null && d.color.a > 0 && d.rect.width == Screen.width);
		Host.RunFrames(50);
		Assert.Equal(1, done);
		Assert.NotNull(GameObject.Find("poster_unlock"));
		Assert.Equal(1, PlayerPrefs.GetInt("PosterIndex", 0));
		// Nothing is drawn once the fade is over.
		Assert.Empty(GUI.lastFrame);

		// Fading out with a poster's name removes that poster.
		ScreenFade.Instance.FadeOut2(() => done++, "poster_unlock");
		Host.RunFrames(60);
		Assert.Equal(2, done);
		Assert.Null(GameObject.Find("poster_unlock"));

		// a plain fade afterwards loads nothing
		ScreenFade.Instance.FadeIn(() => done++);
		Host.RunFrames(40);
		Assert.Equal(3, done);
		// A fade without the load flag creates no LoadScreenLogic.
		Assert.Null(Object.FindObjectOfType(typeof(LoadScreenLogic)));
	}

	[Fact]
	public void ScreenFadeSkipsTheUnlockPosterOnceTheTrackIsOpenAndLoadsANamedScene()
	{
		Host.Reset();
		Scenes.Register();
		// With the track unlocked, "auto" passes over poster_unlock and loads poster_pickupMilk,
		// leaving the index at 2.
		PlayerPrefs.SetInt("TrackUnlocked_SCHOOL", 1);
		ScreenFade.Instance.FadeIn(null, true, "auto");
		Host.RunFrames(60);
		Assert.Null(GameObject.Find("poster_unlock"));
		Assert.NotNull(GameObject.Find("poster_pickupMilk"));
		Assert.Equal(2, PlayerPrefs.GetInt("PosterIndex", 0));

		// A named poster is loaded directly and leaves PosterIndex unchanged.
		ScreenFade.Instance.FadeIn(null, true, "poster_FB");
		Host.RunFrames(60);
		Assert.NotNull(GameObject.Find("poster_FB"));
		Assert.Equal(2, PlayerPrefs.GetInt("PosterIndex", 0));
	}

	[Fact]
	public void FlickerTurnsItsRendererOnWithItsSoundAndOff()
	{
		Host.Reset();
		using Heard heard = new Heard("SFX_ShowTrackImage");
		GameObject title = Part("TrackTitle");
		title.AddComponent<MeshRenderer>();
		FlickerInAndOut flicker = title.AddComponent<FlickerInAndOut>();
		// The renderer is off as soon as the component is added, before any frame.
		Assert.False(title.renderer.enabled);
		flicker.FlickerIn();
		Host.RunFrames(25);
		Assert.True(title.renderer.enabled);
		Assert.Equal(new[] { "SFX_ShowTrackImage" }, heard.names);
		// Flickering out with true hides the renderer and sends no second sound.
		flicker.FlickerOut(true);
		Host.RunFrames(25);
		Assert.False(title.renderer.enabled);
		Assert.Single(heard.names);
	}

	[Fact]
	public void ScoreFlashShowsWhileItsAnimationPlays()
	{
		Host.Reset();
		Prefabs.Register();
		// Instance builds the flash from the registered prefabs on first use and must return the
		// same object later.
		ScoreFlash flash = ScoreFlash.Instance;
		GameObject score = flash.transform.Find("Score_01").gameObject;
		Host.RunFrames(2);
		Assert.True(score.active);
		Assert.True(score.transform.Find("TheScore").animation.isPlaying);
		Host.RunFrames(70);
		Assert.False(score.active);
		Assert.Same(flash, ScoreFlash.Instance);
	}

	[Fact]
	public void FlashScoreShowsEachScoreThenHides()
	{
		Host.Reset();
		Prefabs.Register();
		ScoreFlash.FlashScore(1250);
		GameObject score = ScoreFlash.Instance.transform.Find("Score_01").gameObject;
		SpriteNumber number = score.transform.Find("TheScore/NUM_Score").GetComponent<SpriteNumber>();
		Host.RunFrames(70);
		Assert.Equal(1250, number.number);
		Assert.False(score.active);
		// 75.4 is shown as 75.
		ScoreFlash.FlashScore(75.4f);
		Host.RunFrames(2);
		Assert.True(score.active);
		Assert.Equal(75, number.number);
		Host.RunFrames(70);
		Assert.False(score.active);
	}

	[Fact]
	public void AchievementsViewListsEachAchievementAndClosesOnItsButton()
	{
		Host.Reset();
		Prefabs.Register();
		InputControllerUpdater.Init();
		object closedWith = null;
		AchievementsLogic view = AchievementsLogic.CreateAchievementsView(p => closedWith = p, "menu");
		Host.RunFrames(3);
		// The view pauses the game while open; closing it puts timeScale back to 1.
		Assert.Equal(0f, Time.timeScale);
		AchievementRow[] rows = view.rowsHolder.GetComponentsInChildren<AchievementRow>();
		AchievementsData.Achievement[] all = AchievementsData.Instance.achievements;
		Assert.Equal(all.Length, rows.Length);
		Assert.Equal(all[1].title, rows[1].title.text);
		// The second row sits at y -144.
		Assert.Equal(-144f, rows[1].transform.localPosition.y);

		// The tap at (890, 580) closes the view, whose callback receives the "menu" passed at
		// creation.
		Input.Tap(new Vector2(890, 580));
		Host.RunFrames(4);
		Assert.Equal("menu", closedWith);
		Assert.False(view);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void PostingAnAchievementGoesThroughThePostViewToFacebook()
	{
		Host.Reset();
		Prefabs.Register();
		FacebookAndroid.init();
		FacebookAndroid.login();
		int posts = FacebookAndroid.graphRequests.Count;
		AchievementsLogic view = AchievementsLogic.CreateAchievementsView(null, null);
		Host.RunFrames(2);
		// The link's %7C and %20 are the URL encodings of '|' and a space, giving
		// Post_Achievement|First Flip.
		PlatformInterfaceManager.ClickLink("callback://Post_Achievement%7CFirst%20Flip");
		FBPostLogic post = (FBPostLogic)Object.FindObjectOfType(typeof(FBPostLogic));
		Assert.Equal(DialogStrings.GetPostAchievementsString("First Flip"), post.message);
		Assert.Equal(DialogStrings.GetBestScoreString(), post.subText);
		Assert.False(view.achievementsView.active);
		// While one post view is open, asking for another returns null.
		Assert.Null(FBPostLogic.CreatePostView(FBPostLogic.postType.Achievements, "again", "", null, null));

		Host.RunFrames(1);
		// Clicked just below and left of the screen centre; afterwards the post view is gone and
		// the achievements view shown again.
		GUI.Click(new Vector2(Screen.width * 0.5f - 100, Screen.height * 0.5f + 50));
		Host.RunFrames(2);
		Assert.False(post);
		Assert.True(view.achievementsView.active);
		Object.Destroy(view.gameObject);
		// After the achievements view is destroyed and 70 frames run, exactly one new POST request
		// must exist, carrying the post's message as its name.
		Host.RunFrames(70);
		var request = FacebookAndroid.graphRequests[FacebookAndroid.graphRequests.Count - 1];
		Assert.Equal(posts + 1, FacebookAndroid.graphRequests.Count);
		Assert.Equal("POST", request.method);
		Assert.Equal(post.message, request.parameters["name"]);
		FacebookAndroid.logout();
	}

	[Fact]
	public void RaceAchievementsPanelListsTheRaceTitlesAndClearsThemOnHide()
	{
		Host.Reset();
		using Heard heard = new Heard(Transition_GameAchievements.EVENT_SHOW_COMPLETE, Transition_GameAchievements.EVENT_HIDE_COMPLETE);
		AchievementsData.GetRaceAchievements().Clear();
		AchievementsData.AddRaceAchievement(2);
		AchievementsData.AddRaceAchievement(0);
		// Added as 2, 0, 2; the repeated 2 yields no third row, so titles 0 and 1 are filled and
		// the third row stays hidden.
		AchievementsData.AddRaceAchievement(2);
		GameObject go = Panel("RaceAchievements");
		Transition_GameAchievements panel = go.AddComponent<Transition_GameAchievements>();
		panel.fades = new[] { Part("Fade0"), Part("Fade1"), Part("Fade2") };
		panel.btns = new[] { Part("Row0"), Part("Row1"), Part("Row2") };
		panel.titles = new[] { Part("T0").AddComponent<BitmapText>(), Part("T1").AddComponent<BitmapText>(), Part("T2").AddComponent<BitmapText>(), Part("T3").AddComponent<BitmapText>() };
		panel.headlinePod = Part("Headline");
		go.active = true;
		Host.RunFrames(110);
		Assert.Equal(AchievementsData.GetAchievementTitle(2), panel.titles[0].text);
		Assert.Equal(AchievementsData.GetAchievementTitle(0), panel.titles[1].text);
		Assert.True(panel.btns[1].active && panel.headlinePod.active);
		Assert.False(panel.btns[2].active);
		Assert.Single(heard.names);

		panel.Hide();
		Host.RunFrames(20);
		Assert.False(panel.btns[0].active || panel.btns[1].active);
		// Hiding also clears the race achievement list.
		Assert.Empty(AchievementsData.GetRaceAchievements());
		Assert.Equal(Transition_GameAchievements.EVENT_HIDE_COMPLETE, heard.names[1]);
	}

	[Fact]
	public void StatisticsDrawsTheFrameTimeBarsAndTheTargetLine()
	{
		Host.Reset();
		GameObject cam = new GameObject("StatsCamera");
		cam.AddComponent<Camera>();
		Statistics stats = cam.AddComponent<Statistics>();
		Host.RunFrames(3);
		Mesh graph = Assert.Single(Graphics.drawnMeshes);
		// Two vertices per recorded frame plus four for the target line.
		Assert.Equal(stats.frames * 2 + 4, graph.vertices.Length);
		// Bars rise to the host's fixed frame step times heightScale.
		Assert.Equal(Host.FrameStep * stats.heightScale, graph.vertices[1].y, 3);
		Assert.Equal(Host.FrameStep * stats.heightScale, graph.vertices[3].y, 3);
		Assert.Equal(1f, graph.vertices[7].y);
		// The target line sits at 0.033333 s times heightScale, about 1/30 of a second, and is
		// coloured green.
		Assert.Equal(0.033333f * stats.heightScale, graph.vertices[stats.frames * 2 + 1].y, 3);
		Assert.Equal(Color.green, graph.colors[stats.frames * 2]);
	}

	[Fact]
	public void CharacterSelectionSendsTheChoiceOfItsButtonsAfterHiding()
	{
		Host.Reset();
		using Heard heard = new Heard("SelectSki", "SelectSnowboard", "StartReplay");
		GameObject go = Panel("CharacterSelection");
		Transition_CharacterSelectionGUI panel = go.AddComponent<Transition_CharacterSelectionGUI>();
		foreach (var f in typeof(Transition_CharacterSelectionGUI).GetFields())
			if (f.FieldType == typeof(GameObject)) f.SetValue(panel, Part(f.Name));
		panel.frameAnimation = Anim("Frame");
		panel.topLeft = Anim("TopLeft");
		panel.replayButtonAnimation = Anim("Replay");
		go.active = true;
		Host.RunFrames(90);
		Assert.True(panel.btn_Ski.active && panel.btn_Snowboard.active && panel.black.active);
		Assert.False(panel.fade_Ski.active);

		foreach (string choice in new[] { "Ski", "Snowboard" })
		{
			// Each choice hides the panel and then sends its Select event; the panel is
			// reactivated and given 80 frames to show again before the next choice.
			EventDispatcher.SendEvent("Event_Select" + choice);
			Host.RunFrames(70);
			Assert.False(go.active || panel.btn_Ski.active || panel.black.active);
			Assert.Equal("Select" + choice, heard.names[heard.names.Count - 1]);
			go.active = true;
			Host.RunFrames(80);
		}
		EventDispatcher.SendEvent("BTN_Replay");
		Host.RunFrames(70);
		// The replay button ends the list with StartReplay.
		Assert.Equal(new[] { "SelectSki", "SelectSnowboard", "StartReplay" }, heard.names);
	}

	[Fact]
	public void TutorialStepsShowTheirHintsRespawnOnAFailedStepAndAwardTheTutorialAchievement()
	{
		Host.Reset();
		Prefabs.Register();
		// The accelerometer is turned off for this test and turned back on at its end.
		SettingsLogic.Settings_accelerometer = false;
		AchievementsData.GetRaceAchievements().Clear();
		using Heard heard = new Heard("RespawnCharacter");
		GameObject go = Panel("Tutorial");
		TutorialLogic tutorial = go.AddComponent<TutorialLogic>();
		foreach (var f in typeof(TutorialLogic).GetFields())
			if (f.FieldType == typeof(GameObject)) f.SetValue(tutorial, Part(f.Name));
		tutorial.tutorialText = Part("Text").AddComponent<BitmapText>();
		tutorial.tutorialTextLeft = Part("TextLeft").AddComponent<BitmapText>();
		GameObject cams = Part("Cameras");
		cams.AddComponent<Camera>().orthographic = true;
		// Both sprite camera fields share one SpriteCamera on an orthographic camera.
		tutorial.spriteCam = tutorial.spriteCam2 = cams.AddComponent<SpriteCamera>();
		GameLogic game = Part("Game").AddComponent<GameLogic>();
		go.active = true;
		GameObject proxy = Part("Proxy");
		proxy.active = false;
		proxy.AddComponent<CharacterCollider>();
		new GameObject("Box").AddComponent<BoxCollider>().transform.parent = proxy.transform;
		GameObject rider = Panel("Rider");
		Character player = rider.AddComponent<Character>();
		player.collisionProxy = proxy.GetComponent<CharacterCollider>();
		rider.active = proxy.active = true;
		// Created bare, with only these names.
		Part("Controls_Right_inAir");
		Part("Controls_Right_onGround");
		Host.RunFrames(2);
		// The first respawn puts the game and the player into tutorial mode with no hint shown
		// yet.
		EventDispatcher.SendEvent("RespawnCharacter");
		Assert.True(game.tutorialMode && player.isInTutorial);
		Assert.False(tutorial.tutorialText.gameObject.active || tutorial.arrow01.active);

		EventDispatcher.SendEvent("TutorialStep1");
		Assert.Equal(DialogStrings.GetTutorialText1a(), tutorial.tutorialText.text);
		Assert.True(tutorial.tutorialText.gameObject.active && tutorial.backPlane.active && tutorial.arrow01.active);
		EventDispatcher.SendEvent("TutorialStep2");
		Assert.False(tutorial.tutorialText.gameObject.active || tutorial.arrow01.active);

		EventDispatcher.SendEvent("TutorialStep3");
		Assert.Equal(DialogStrings.GetTutorialText3(), tutorial.tutorialText.text);
		Assert.True(tutorial.arrow02.active);
		// Step 3 also slows time to half speed.
		Assert.Equal(0.5f, Time.timeScale);
		EventDispatcher.SendEvent("TutorialStep4");
		Assert.False(tutorial.arrow02.active);
		int respawns = heard.names.Count;
		// Step 5 at this point shows the retry text and sends exactly one more RespawnCharacter.
		EventDispatcher.SendEvent("TutorialStep5");
		Assert.Equal(DialogStrings.GetRetryText(), tutorial.tutorialText.text);
		Assert.Equal(respawns + 1, heard.names.Count);

		// After a flip and a grab are reported, step 7 shows its text with no further respawn.
		player.flipHandler(200);
		player.grabHandler(300);
		EventDispatcher.SendEvent("TutorialStep7");
		Assert.Equal(DialogStrings.GetTutorialText7(), tutorial.tutorialText.text);
		Assert.Equal(respawns + 1, heard.names.Count);
		// Step 8 before any boost pickup fails: retry text and another respawn; after
		// OnPickupBoost it shows its own text.
		EventDispatcher.SendEvent("TutorialStep8");
		Assert.Equal(DialogStrings.GetRetryText(), tutorial.tutorialText.text);
		Assert.Equal(respawns + 2, heard.names.Count);

		player.OnPickupBoost();
		EventDispatcher.SendEvent("TutorialStep8");
		Assert.Equal(DialogStrings.GetTutorialText8(), tutorial.tutorialText.text);
		Assert.True(tutorial.arrow04.active);
		EventDispatcher.SendEvent("TutorialStep9");
		Assert.False(tutorial.arrow04.active || tutorial.tutorialText.gameObject.active);
		// Finishing step 9 awards race achievement 0 and hides the hint.
		Assert.Equal(new ArrayList { 0 }, AchievementsData.GetRaceAchievements());
		SettingsLogic.Settings_accelerometer = true;
	}
}
