/*
 * Builds race tracks from plain game objects placed along +z and runs a character through them
 * frame by frame, checking pickups, loop triggers, the half-time record, event senders, the goal,
 * respawn resets, cameras, culling, recording saves, and several rig, trail, keyframe and math
 * helpers. MakeCharacter and Trigger create their objects inactive, attach and configure
 * components, then activate them, so each component wakes with its fields already set as a loaded
 * scene would give them. Tests move the character by setting its velocity and calling RunUntilZ,
 * and read results from fields, from EventDispatcher handlers, and from private view fields
 * through reflection. Dispatcher handlers a test adds are removed again within that test.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests
{
	// ---- a race track built as a level scene holds it: the character and its collision proxy, boxes along +z

	/// <summary>The character as its prefab holds it: pelvis, and a collision proxy (rigidbody) with a Player-tagged box.</summary>
	static Character MakeCharacter()
	{
		GameObject go = new GameObject("Character");
		// Kept inactive while parts and references are attached; activating at the end wakes
		// Character with collisionProxy and pelvis already set.
		go.SetActive(false);
		GameObject pelvis = new GameObject("Pelvis");
		pelvis.transform.parent = go.transform;
		GameObject proxy = new GameObject("CollisionProxy");
		proxy.transform.parent = go.transform;
		// Kinematic, so physics does not move the proxy on its own.
		proxy.AddComponent<Rigidbody>().isKinematic = true;
		GameObject box = new GameObject("Box", typeof(BoxCollider));
		// The tag matters: a trigger touched only by an untagged collider sends nothing (see the
		// Stranger check in PickupLoopAndHalfTimeRules).
		box.tag = "Player";
		box.transform.parent = proxy.transform;
		Character c = go.AddComponent<Character>();
		c.collisionProxy = proxy.AddComponent<CharacterCollider>();
		c.pelvis = pelvis.transform;
		go.SetActive(true);
		return c;
	}

	/// <summary>A trigger box across the track at z, its component set up before it wakes (as a scene holds it).</summary>
	static T Trigger<T>(float z, System.Action<T> set = null) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name, typeof(BoxCollider));
		go.SetActive(false);
		go.transform.position = new Vector3(0, 0, z);
		go.GetComponent<BoxCollider>().isTrigger = true;
		// 4 by 4 across x and y and 1 deep along z, so a character running along +z near x 0
		// crosses it.
		go.GetComponent<BoxCollider>().size = new Vector3(4, 4, 1);
		T t = go.AddComponent<T>();
		// set runs while the object is inactive, so the component's wake-up already sees the
		// configured fields.
		if (set != null) set(t);
		go.SetActive(true);
		return t;
	}

	static Pickup MakePickup(Pickup.Type type, float z)
	{
		return Trigger<Pickup>(z, p =>
		{
			p.type = type;
			p.graphic = new GameObject("Graphic");
			p.graphic.transform.parent = p.transform;
		});
	}

	static BitmapText MakeText(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		BitmapFont font = ScriptableObject.CreateInstance<BitmapFont>();
		// A minimal font descriptor and texture, enough for BitmapText to hold the text the
		// assertions read.
		font.BuildCharacters("common lineHeight=10", new Texture2D(8, 8));
		BitmapText t = go.AddComponent<BitmapText>();
		t.font = font;
		t.Setup();
		return t;
	}

	/// <summary>The view's serialized (private) text fields, as the editor sets them.</summary>
	static FieldInfo Field(string name)
	{
		return typeof(HalfTimeGUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
	}

	static void RunUntilZ(Character c, float z)
	{
		// Capped at 2000 frames so a character that stalls cannot hang the test; the assertions
		// then report the shortfall.
		for (int i = 0; i < 2000 && c.transform.position.z < z; i++) Host.RunFrames(1);
	}

	// ---- 5.1: pickups, loop, half-time, event senders, goal, reset

	[Fact]
	public void CharacterRunsThroughPickupsLoopHalfTimeEventsAndGoal()
	{
		Host.Reset();
		Prefabs.Register();
		// With an opponent, crossing half-time sends HalfTime; without one it is only recorded
		// (see PickupLoopAndHalfTimeRules).
		GameLogic.useOpponent = true;
		Character c = null;
		Pickup score = null;
		HalfTimeGUI gui = null;
		Host.RegisterScene("RaceA", () =>
		{
			c = MakeCharacter();
			score = MakePickup(Pickup.Type.Score, 5);
			MakePickup(Pickup.Type.Boost, 10);
			LoopSequenceTrigger first = Trigger<LoopSequenceTrigger>(15);
			LoopSequenceTrigger last = Trigger<LoopSequenceTrigger>(20);
			// last points back at first, so passing first and then last in order counts one loop.
			last.previous = first;
			last.isLast = true;
			Trigger<HalfTimeTrigger>(25);
			// Two senders at the same z; the expected event list puts TutorialStep1 before
			// Voice_Halfway.
			Trigger<TriggerEventOnTriggerEnter>(30).triggerEvent = "TutorialStep1";
			Trigger<TriggerAudioEvent>(30).eventName = "Voice_Halfway";
			Trigger<GoalTrigger>(40);
			gui = new GameObject("HalfTimeGUI").AddComponent<HalfTimeGUI>();
			// The view's text fields are private, so each gets a new BitmapText by reflection
			// before the view is hidden.
			foreach (string f in new[] { "_numScore", "_numScoreDelta", "_numTime", "_txtName" })
				Field(f).SetValue(gui, MakeText(f, gui.transform));
			// Hidden here; the HalfTime handler's call to Set must show it again, as the later
			// activeSelf check expects.
			gui.gameObject.SetActive(false);
		});
		List<string> events = new List<string>();
		EventDispatcher.EventHandler log = (e, p) => events.Add(e);
		// Set gets a name, a time of 61.5 seconds and the score carried by the event's
		// CharacterHalfTime; 61.5 s is 1 minute 1.5 seconds, which the time text must show as
		// 01:01:50.
		EventDispatcher.EventHandler halfTime = (e, p) => gui.Set("Opponent", 61.5f, ((CharacterHalfTime)p).score);
		foreach (string e in new[] { "HalfTime", "TutorialStep1", "Voice_Halfway", "SFX_Pickup_Score", "SFX_Pickup_Boost" }) EventDispatcher.AddHandler(e, log);
		EventDispatcher.AddHandler("HalfTime", halfTime);
		Host.LoadFirst("RaceA");
		Host.RunFrames(1);
		// Created at the origin, then moved and given a velocity, so the respawn checks can show
		// it returns to zero position and zero velocity.
		ResettableRigidbody crate = new GameObject("Crate", typeof(Rigidbody)).AddComponent<ResettableRigidbody>();
		crate.transform.position = new Vector3(3, 0, 0);
		crate.rigidbody.velocity = Vector3.one;
		// 20 along +z carries the character through every trigger from 5 to 40; RunUntilZ stops
		// once it passes 45.
		c.velocity = new Vector3(0, 0, 20);
		RunUntilZ(c, 45);
		// Sent directly, so TutorialStep1 appears twice in the log: once from the trigger at 30
		// and once from here.
		new GameObject("Anim").AddComponent<TriggerAnimEvent>().TriggerEvent("TutorialStep1");	// an animation event
		EventDispatcher.RemoveHandler("HalfTime", halfTime);
		foreach (string e in new[] { "HalfTime", "TutorialStep1", "Voice_Halfway", "SFX_Pickup_Score", "SFX_Pickup_Boost" }) EventDispatcher.RemoveHandler(e, log);

		Assert.Equal(100, c.score);
		Assert.False(score.graphic.activeSelf);
		Assert.False(score.collider.enabled);
		Assert.True(Pickup.DidCollectAllScorePickups());
		// Fuel after the one boost pickup on the way.
		Assert.Equal(0.25f, c.boostFuel);
		Assert.Equal(1, c.loopsCompleted);
		Assert.True(c.recording.halfTimeFrame > 0);
		Assert.Equal(100, c.recording.halfTimeScore);
		// The expected order is the track order: the score pickup at 5, the boost at 10, half-time
		// at 25, the two senders at 30, then the direct animation event.
		Assert.Equal(new[] { "SFX_Pickup_Score", "SFX_Pickup_Boost", "HalfTime", "TutorialStep1", "Voice_Halfway", "TutorialStep1" }, events);
		Assert.True(gui.gameObject.activeSelf);
		Assert.Equal("Opponent", ((BitmapText)Field("_txtName").GetValue(gui)).text);
		Assert.Equal("01:01:50", ((BitmapText)Field("_numTime").GetValue(gui)).text);
		Assert.Equal("100", ((BitmapText)Field("_numScore").GetValue(gui)).text);
		Assert.True(c.goalReached);
		Assert.Equal(6, Object.FindObjectOfType<PickupEffect>().main.particleCount);
		Assert.Equal(12, Object.FindObjectOfType<PickupEffect>().support.particleCount);

		// The checks below run without another frame, so the crate, the pickup and the character
		// must all be reset during this one send.
		EventDispatcher.SendEvent("RespawnCharacter");
		Assert.Equal(Vector3.zero, crate.transform.position);
		Assert.Equal(Vector3.zero, crate.rigidbody.velocity);
		Assert.True(score.graphic.activeSelf);
		Assert.True(score.collider.enabled);
		Assert.Equal(0, c.score);
		Assert.Equal(Vector3.zero, c.transform.position);
	}

	[Fact]
	public void HalfTimeIsRecordedAgainAfterARespawn()
	{
		Host.Reset();
		Prefabs.Register();
		GameLogic.useOpponent = false;
		Character c = MakeCharacter();
		Trigger<HalfTimeTrigger>(10);
		Host.RunFrames(1);
		c.velocity = new Vector3(0, 0, 20);
		RunUntilZ(c, 15);
		// After a respawn the half-time trigger records again, so the second pass's score of 300
		// replaces the first pass's record.
		EventDispatcher.SendEvent("RespawnCharacter");
		c.score = 300;
		c.velocity = new Vector3(0, 0, 20);
		RunUntilZ(c, 15);
		Assert.True(c.recording.halfTimeFrame > 0);
		Assert.Equal(300, c.recording.halfTimeScore);
	}

	// ---- 5.2: chase camera, replay cameras, culling

	[Fact]
	public void CamerasFollowTakeOverAndCullAlongTheTrack()
	{
		Host.Reset();
		Prefabs.Register();
		GameObject main = new GameObject("Main Camera", typeof(Camera));
		main.tag = "MainCamera";
		GameCamera gameCam = main.AddComponent<GameCamera>();
		gameCam.skydome = new GameObject("Skydome").transform;
		// The volume starts at z 30 with a length of 40; the checks below expect the tree's
		// renderer off with the character at 0 and at 80 and on at 50.
		main.AddComponent<CullingCamera>();
		new GameObject("CullingVolumeManager").AddComponent<CullingVolumeManager>();
		GameObject tree = new GameObject("Tree", typeof(MeshRenderer));
		tree.transform.position = new Vector3(0, 0, 50);
		tree.transform.parent = new GameObject("Track").transform;
		GameObject volume = new GameObject("Volume");
		volume.SetActive(false);
		volume.transform.position = new Vector3(0, 0, 30);
		volume.AddComponent<CullingVolume>().length = 40;
		// Activated only after length is set, so its wake-up uses the configured volume.
		volume.SetActive(true);		// Awake: finds the tree
		ReplayCamera[] replays = new ReplayCamera[2];
		for (int i = 0; i < 2; i++)
		{
			// Replay triggers at z 20 and 60, each with a camera placed 20 units to the side.
			replays[i] = Trigger<ReplayCamera>(20 + 40 * i);
			GameObject cam = new GameObject("Cam", typeof(Camera));
			cam.transform.parent = replays[i].transform;
			cam.transform.localPosition = new Vector3(20, 5, 0);
		}
		Character c = MakeCharacter();
		Host.RunFrames(1);
		Assert.False(tree.GetComponent<MeshRenderer>().enabled);

		gameCam.SetTarget(c);
		// Runs with the character standing still before it is given any speed.
		Host.RunFrames(130);
		// 150 km/h as units per second: 150 / 3.6 ≈ 41.7.
		c.velocity = new Vector3(0, 0, 150 / 3.6f);
		RunUntilZ(c, 30);
		// Past the trigger at 20 its camera is on; past the one at 60 the first is off and the
		// second on.
		Assert.True(replays[0].GetComponentInChildren<Camera>().enabled);
		RunUntilZ(c, 50);
		// At this speed the chase camera widens past 85 degrees while keeping within 5 units of
		// the character.
		Assert.True(main.camera.fieldOfView > 85);
		Assert.True(Vector3.Distance(main.transform.position, c.transform.position) < 5);
		Assert.True(tree.GetComponent<MeshRenderer>().enabled);
		RunUntilZ(c, 80);
		Assert.False(replays[0].GetComponentInChildren<Camera>().enabled);
		Assert.True(replays[1].GetComponentInChildren<Camera>().enabled);
		Assert.False(tree.GetComponent<MeshRenderer>().enabled);

		EventDispatcher.SendEvent("RespawnCharacter");
		// Checked without running a frame, so the respawn places the camera during the send.
		Assert.Equal(new Vector3(0, 2, -1), main.transform.position);

		c.transform.position = new Vector3(0, 0, -20);
		c.transform.rotation = Quaternion.Euler(0, 0, -30);	// banked: its up leans right
		gameCam.SnapToTarget();
		Host.RunFrames(1);
		Assert.True(main.transform.right.y < -0.05f);	// the camera rolls with it, away from the origin too
	}

	[Fact]
	public void ChaseCameraBlendsFromTheCutsceneViewToItsStartFieldOfView()
	{
		Host.Reset();
		Prefabs.Register();
		GameObject main = new GameObject("Main Camera", typeof(Camera));
		GameCamera gameCam = main.AddComponent<GameCamera>();
		gameCam.skydome = new GameObject("Skydome").transform;
		Character c = MakeCharacter();
		Host.RunFrames(1);
		gameCam.SetTarget(c);
		Host.RunFrames(30);
		// After 30 frames the field of view must lie between 34.5 and 60 degrees.
		Assert.InRange(main.camera.fieldOfView, 34.5f, 60);
	}

	// ---- 5.3: recording frames and saves per scene

	[Fact]
	public void RecordingFramesRoundTripAndSavesPerScene()
	{
		Host.Reset();
		Prefabs.Register();
		Character c = null;
		Host.RegisterScene("RaceB", () => { c = MakeCharacter(); Trigger<GoalTrigger>(8); });
		Host.LoadFirst("RaceB");
		Host.RunFrames(1);
		c.transform.rotation = Quaternion.Euler(0, 90, 0);
		c.velocity = new Vector3(0, 0, 10);
		Host.RunFrames(60);
		// Reaching the goal at z 8 at 10 units per second within 60 frames saves a recording under
		// this scene's name and not under another.
		Assert.True(CharacterRecording.SaveExists("RaceB"));
		Assert.False(CharacterRecording.SaveExists("RaceC"));

		CharacterRecordingFrame frame = c.recording.frames[10];
		// Non-zero flags and a negative steer, so the round trip covers values that a zero frame
		// would not show.
		frame.inputFlags = 0x0102;
		frame.steerDirection = -3;
		MemoryStream stream = new MemoryStream();
		frame.Serialize(new BinaryWriter(stream));
		// A frame serializes to 22 bytes; the stream is rewound before reading it back.
		Assert.Equal(22, stream.Length);
		stream.Position = 0;
		CharacterRecordingFrame back = new CharacterRecordingFrame();
		back.Deserialize(new BinaryReader(stream));
		Assert.Equal(frame, back);
		Assert.Equal(218, back.rotY);
	}

	// ---- 5.4: rig and animation helpers

	[Fact]
	public void RigAndAnimationHelpersDoTheirPart()
	{
		Host.Reset();
		Transform upper = new GameObject("Upper").transform, lower = new GameObject("Lower").transform, foot = new GameObject("Foot").transform;
		Transform target = new GameObject("Target").transform;
		upper.position = new Vector3(0, 2, 0);
		lower.parent = upper; lower.position = new Vector3(0, 1, 0);
		// A two-segment leg: upper at y 2, lower at y 1, foot at 0, each segment 1 unit long.
		foot.parent = lower; foot.position = Vector3.zero;
		GameObject rig = new GameObject("Rig");
		// Inactive while every helper is configured, so each one wakes with its fields set.
		rig.SetActive(false);
		LegAdjuster leg = rig.AddComponent<LegAdjuster>();
		leg.upperLeg = upper; leg.lowerLeg = lower; leg.foot = foot; leg.target = target;
		TransformOverride hold = rig.AddComponent<TransformOverride>();
		hold.target = new GameObject("Held").transform;
		hold.target.position = Vector3.one;
		Reparent reparent = rig.AddComponent<Reparent>();
		reparent.parentMapping = new[] { new Reparent.ParentMapping { child = new GameObject("Child").transform, parent = upper } };
		rig.AddComponent<AnimationClipFixer>().clips.Add(new AnimationClip { name = "fixed" });
		AnimationPlayback playback = rig.AddComponent<AnimationPlayback>();
		playback.clips = new[] { new AnimationClip { name = "a", length = 0.5f }, new AnimationClip { name = "b", length = 0.5f } };
		rig.AddComponent<Animation>();
		rig.AddComponent<RotateGameobject>();
		UpdatePosToTarget follow = new GameObject("Follow").AddComponent<UpdatePosToTarget>();
		follow.target = target;
		follow.scaleFactor = new Vector3(2, 1, 0);
		rig.SetActive(true);
		// Checked before any frame runs, so Reparent and AnimationClipFixer do their work on
		// activation.
		Assert.Equal(upper, reparent.parentMapping[0].child.parent);
		Assert.NotNull(rig.animation.GetClip("fixed"));

		Host.RunFrames(1);
		target.position = new Vector3(0.5f, 0.3f, 0.2f);
		hold.target.position = new Vector3(5, 5, 5);
		Host.RunFrames(1);
		// The target is reachable: its distance from the upper leg at (0, 2, 0) is √(0.25 + 2.89 +
		// 0.04) ≈ 1.78, under the two 1-unit segments, and the foot must still sit about 1 unit
		// along lower's local -y.
		Assert.Equal(target.position, foot.position);
		Assert.True(Vector3.Distance(lower.TransformPoint(new Vector3(0, -1, 0)), foot.position) < 0.05f);
		// The override held its target at Vector3.one although it was moved to (5, 5, 5).
		Assert.Equal(Vector3.one, hold.target.position);
		// The target (0.5, 0.3, 0.2) scaled by (2, 1, 0) component by component gives (1, 0.3, 0).
		Assert.Equal(new Vector3(1, 0.3f, 0), follow.transform.localPosition);
		// Both clips are 0.5 s long; a plays first and b is playing 35 frames later.
		Assert.True(rig.animation.IsPlaying("a"));
		Host.RunFrames(35);
		Assert.True(rig.animation.IsPlaying("b"));
		Assert.InRange(Quaternion.Angle(Quaternion.identity, rig.transform.rotation), 105, 107);	// 3 rad/s for 37 frames

		GameObject ground = new GameObject("Ground", typeof(BoxCollider));
		ground.transform.position = new Vector3(0, -0.5f, 0);
		// The ground box is centred at y -0.5 and 1 high, so its top is at y 0.
		ground.GetComponent<BoxCollider>().size = new Vector3(20, 1, 20);
		Trail trail = new GameObject("Trail").AddComponent<Trail>();
		trail.renderer.sharedMaterial = new Material(Shader.Find("Trail"));
		Host.RunFrames(1);
		for (int i = 1; i <= 6; i++)
			trail.Plot(new Vector3(0, 0.3f, i * 0.5f), new Vector3(-0.5f, 0.3f, i * 0.5f), new Vector3(0.5f, 0.3f, i * 0.5f), Vector3.up, 1);
		Mesh mesh = trail.GetComponent<MeshFilter>().sharedMesh;
		// The trail vertices sit at y 0.01, just above the ground top, not at the plotted 0.3; two
		// vertices per plot, left then right, so index 3 is the right point of the second plot at
		// z 1.0.
		Assert.Equal(new Vector3(-0.5f, 0.01f, 0.5f), mesh.vertices[0]);
		Assert.Equal(new Vector3(0.5f, 0.01f, 1.0f), mesh.vertices[3]);
		Assert.Equal(Vector3.up, mesh.normals[0]);

		KeyFrameCollection<BaseTimeKey> keys = new KeyFrameCollection<BaseTimeKey>();
		foreach (float t in new[] { 2f, 0f, 1f }) keys.keyFrames.Add(new BaseTimeKey { time = t });
		// Added as 2, 0, 1, so Sort must order them 0, 1, 2 before the searches.
		keys.Sort();
		int found;
		keys.FindKeys(0.5f, 2.5f, out found);
		// 1.5 falls between the keys at 1 and 2, and FindKey returns the one at 1.
		Assert.Equal(1f, keys.FindKey(1.5f).time);
		// Two keys, at 1 and 2, lie between 0.5 and 2.5.
		Assert.Equal(2, found);
		// The key at 2 is within 0.2 of 1.9, so its index, 2, is returned.
		Assert.Equal(2, keys.FindKeyIndexNearby(1.9f, 0.2f));
		Assert.Equal(1, keys.FindNextEvent(0, 1.5f));

		Host.RegisterScene("Intro", () => new GameObject("Video").AddComponent<PlayVideoThenLoadScene>().loadScene = "Next");
		Host.RegisterScene("Next", () => { });
		Application.LoadLevel("Intro");
		// Five frames are enough for the video scene to hand over to Next.
		Host.RunFrames(5);
		Assert.Equal("Next", Application.loadedLevelName);
	}

	// ---- track helpers (Support): curves, placing on the ground, segment crossings, vectors as text

	[Fact]
	public void TrackHelpersBuildCurvesGroundTransformsCrossSegmentsAndRoundTripVectors()
	{
		Host.Reset();
		Vector3[] points = new Vector3[7];
		// A zigzag of 7 points alternating y between 0 and 1.
		for (int i = 0; i < 7; i++) points[i] = new Vector3(i, i % 2, 0);
		Vector3[] one = Support.BuildBezier(new[] { points[0], points[1], points[2], points[3] }), two = Support.BuildBezier(points);
		Assert.NotEmpty(one);
		// With all 7 points the curve must end at the last one.
		Assert.True(Vector3.Distance(points[6], two[two.Length - 1]) < 0.01f);

		new GameObject("Ground", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(4, 1, 4);
		Transform on = new GameObject("On").transform, off = new GameObject("Off").transform;
		on.position = new Vector3(0, 2, 0);
		off.position = new Vector3(20, 2, 0);
		// The ground box is 1 high and centred at the origin, so its top is at y 0.5; on lies over
		// it and is set to 0.5, while off, at x 20, has no ground below and keeps y 2.
		Support.RelaxXZ(new[] { on, off }, 1, 1);
		Assert.Equal(0.5f, on.position.y);
		Assert.Equal(2f, off.position.y);

		// Both segments lie on the x axis, from 0 to 1 and from 2 to 3, and do not overlap.
		Assert.False(Support.LineIntersection(Vector2.zero, Vector2.right, new Vector2(2, 0), new Vector2(3, 0)));

		CultureInfo was = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		// A culture with a comma decimal separator; the round trips must not depend on the current
		// culture, and finally restores the previous one.
		CultureInfo.CurrentCulture = comma;
		try
		{
			Vector3 v = new Vector3(1.5f, -2.25f, 3);
			Quaternion q = new Quaternion(0.5f, -0.5f, 0.5f, 0.5f);
			Assert.Equal(v, Support.StringToVector3(Support.Vector3ToString(v)));
			// 1.5, -2.25 and 3 need at most two decimals, so the 2-digit form still round-trips
			// exactly.
			Assert.Equal(v, Support.StringToVector3(Support.Vector3ToString(v, 2)));
			Assert.Equal(q, Support.StringToQuaternion(Support.QuaternionToString(q)));
		}
		finally { CultureInfo.CurrentCulture = was; }
	}

	// ---- the rules the jobs rest on

	[Fact]
	public void PickupLoopAndHalfTimeRules()
	{
		Host.Reset();
		Prefabs.Register();
		GameLogic.useOpponent = false;
		Character c = MakeCharacter();
		Pickup boost = MakePickup(Pickup.Type.Boost, 5);
		// Loop triggers placed in reverse: last at 10 is reached before first at 15, so this run
		// counts no loop.
		LoopSequenceTrigger last = Trigger<LoopSequenceTrigger>(10);
		LoopSequenceTrigger first = Trigger<LoopSequenceTrigger>(15);
		last.previous = first;
		last.isLast = true;
		Trigger<HalfTimeTrigger>(20);
		// The landing box at 22, with airborne set below, is where the character lands.
		new GameObject("Landing", typeof(BoxCollider)).transform.position = new Vector3(0, 0, 22);
		int halfTimes = 0, sent = 0, landings = 0;
		EventDispatcher.EventHandler count = (e, p) => halfTimes++;
		EventDispatcher.EventHandler land = (e, p) => landings++;
		EventDispatcher.AddHandler("CharacterHardLand", land);
		EventDispatcher.EventHandler senders = (e, p) => sent++;
		EventDispatcher.AddHandler("HalfTime", count);
		EventDispatcher.AddHandler("Sent", senders);
		// An untagged body placed on the audio trigger at x 50, which must not make it send.
		GameObject stranger = new GameObject("Stranger", typeof(BoxCollider), typeof(Rigidbody));
		stranger.transform.position = new Vector3(50, 0, 0);
		TriggerAudioEvent audio = Trigger<TriggerAudioEvent>(0);
		audio.transform.position = new Vector3(50, 0, 0);
		audio.eventName = "Sent";
		Host.RunFrames(1);
		// A full tank, so the boost pickup at 5 is left in place.
		c.boostFuel = 1;
		c.airborne = true;
		c.velocity = new Vector3(0, 0, 20);
		RunUntilZ(c, 25);
		int frame = c.recording.halfTimeFrame;

		Assert.True(boost.graphic.activeSelf);			// full tank: not taken
		Assert.Equal(1, c.boostFuel);
		Assert.Equal(0, c.loopsCompleted);				// passed out of order
		Assert.Equal(0, halfTimes);						// no opponent: recorded, not sent
		Assert.True(frame > 0);
		Assert.Equal(0, sent);							// not Player-tagged
		Assert.Equal(1, landings);						// landed from the air
		Assert.False(c.airborne);

		GameLogic.useOpponent = true;
		// Moved back to z 6 and run on at the speed it already has: it passes last at 10, then
		// half-time at 20 a second time.
		c.transform.position = new Vector3(0, 0, 6);
		Host.RunFrames(60);
		EventDispatcher.RemoveHandler("HalfTime", count);
		EventDispatcher.RemoveHandler("Sent", senders);
		EventDispatcher.RemoveHandler("CharacterHardLand", land);
		GameLogic.useOpponent = false;
		Assert.Equal(1, c.loopsCompleted);				// the first was visited on the run before: the last completes
		Assert.Equal(frame, c.recording.halfTimeFrame);	// once
		Assert.Equal(0, halfTimes);
	}
}
