/*
 * Drives the input code through scripted touches: button types, handler order and the handler
 * stack, joystick, swipe, sink, scrolling containers, swipe rotation, the camera slide, cutscene
 * end, the remote touch and accelerometer sockets, and tilt. Cam builds an orthographic
 * SpriteCamera, and Under parents objects to it so that a child's local x, y is its screen pixel.
 * Button places a button there, and Listen collects every parameter dispatched for an event name.
 * Input.Plan schedules a touch phase for a frame and finger, Input.Tap a whole tap, and
 * Host.RunFrames plays them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class InputTests
{
	// A pixel camera (SpriteCamera) and a child at a local position: the screen pixel of the child is its x, y.
	static Transform Cam()
	{
		GameObject go = new GameObject("SpriteCamera");
		go.AddComponent<Camera>().orthographic = true;
		go.AddComponent<SpriteCamera>();
		return go.transform;
	}
	static T Under<T>(Transform cam, string name, Vector3 pos) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = cam;
		go.transform.localPosition = pos;
		return go.AddComponent<T>();
	}
	static InputButton Button(Transform cam, string name, InputButton.ButtonType type, float z = 10)
	{
		InputButton b = Under<InputButton>(cam, name, new Vector3(100, 100, z));
		b.type = type;
		b._size = new Vector2(200, 100);
		b.eventHandler = "Test_" + name;
		return b;
	}
	static List<object> Listen(string evt)
	{
		List<object> got = new List<object>();
		EventDispatcher.AddHandler(evt, (e, p) => got.Add(p));
		return got;
	}
	/// <summary>
	/// Button sets local position 100, 100 and size 200 by 100; Inside (200, 150) is a point on it,
	/// and Outside (600, 500) lies clear of it.
	/// </summary>
	static readonly Vector2 Inside = new Vector2(200, 150), Outside = new Vector2(600, 500);

	// ---- 2.1 dispatch, 2.2 buttons

	[Fact]
	public void ToggleFlipsOnEachTapInside()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "Toggle", InputButton.ButtonType.Toggle);
		List<object> got = Listen("Test_Toggle");
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.True(b.down);
		// Each tap flips down and sends the button itself as the parameter.
		Assert.Same(b, Assert.Single(got));
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.False(b.down);
		Assert.Equal(2, got.Count);
	}

	[Fact]
	public void RepeatFiresOnPressEachHoldAndRelease()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "Repeat", InputButton.ButtonType.Repeat);
		List<object> got = Listen("Test_Repeat");
		Input.Tap(Inside, 4);
		Host.RunFrames(6);
		// The four-frame tap gives five Repeat events and leaves three down frames counted with
		// the button up.
		Assert.Equal(5, got.Count);
		Assert.Equal(3, b.downFrames);
		Assert.False(b.down);
	}

	[Fact]
	public void OneShotFiresOnReleaseInside()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "OneShot", InputButton.ButtonType.OneShot);
		List<object> got = Listen("Test_OneShot");
		Input.Plan(1, 0, Inside, TouchPhase.Began);
		Host.RunFrames(1);
		Assert.True(b.down);
		// Pressing marks the button down but sends nothing; the event only comes with the release
		// inside.
		Assert.Empty(got);
		Input.Plan(1, 0, Inside, TouchPhase.Ended);
		Host.RunFrames(1);
		Assert.Single(got);
		Assert.False(b.down);
	}

	[Fact]
	public void OneShotImmediateFiresOnPress()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "Immediate", InputButton.ButtonType.OneShotImmediate);
		List<object> got = Listen("Test_Immediate");
		Input.Tap(Inside, 3);
		Host.RunFrames(1);
		// OneShotImmediate fires on the press frame and not again for the rest of the tap.
		Assert.Single(got);
		Host.RunFrames(4);
		Assert.Single(got);
		Assert.False(b.down);
	}

	[Fact]
	public void SpriteButtonDrawsItsDownSpriteAndFires()
	{
		Host.Reset();
		SpriteButton b = Under<SpriteButton>(Cam(), "SpriteButton", new Vector3(100, 100, 10));
		b.spriteSet = Prefabs.SpriteSet();
		b.defaultGUID = "menu.button";
		b.downGUID = "menu.button_down";
		b.type = SpriteButton.ButtonType.OneShot;
		int fired = 0;
		b.SetHandler(() => fired++);
		Input.Tap(new Vector2(130, 110), 2);
		Host.RunFrames(2);
		Mesh mesh = b.GetComponent<MeshFilter>().sharedMesh;
		// While pressed, the mesh's uv comes from the button_down sprite; after the release the
		// handler has run once and the button sprite is back.
		Assert.Equal(b.spriteSet.FindByID("button_down").source.y, mesh.uv[0].y, 4);
		Host.RunFrames(1);
		Assert.Equal(1, fired);
		Assert.Equal(b.spriteSet.FindByID("button").source.y, mesh.uv[0].y, 4);
	}

	[Fact]
	public void SpriteButtonSetsUpBesideAHandlerItCannotBind()
	{
		Host.Reset();
		Transform cam = Cam();
		// Each string is a handler the button cannot bind to; it must still set up and build its
		// mesh.
		foreach (string handler in new[] { "VoiceAudioManager.isPlaying", "EventDispatcher.SendEvent", "SpriteCamera.SpriteCamera.isLowRes" })
		{
			SpriteButton b = Under<SpriteButton>(cam, "SpriteButton", new Vector3(100, 100, 10));
			b.spriteSet = Prefabs.SpriteSet();
			b.handler = handler;
			Host.RunFrames(1);
			Assert.NotNull(b.GetComponent<MeshFilter>().sharedMesh);
		}
	}

	[Fact]
	public void OneShotReleasedOutsideOrAfterADragDoesNotFire()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "Cancel", InputButton.ButtonType.OneShot);
		b.cancelOnDragThreshold = 0.05f;
		List<object> got = Listen("Test_Cancel");
		// Three gestures, none of which may fire: a release outside, a press moved 160 pixels
		// before its release, and a release inside after another finger came down while the button
		// was held.
		Input.Plan(1, 0, Inside, TouchPhase.Began);
		Input.Plan(2, 0, Outside, TouchPhase.Ended);
		Input.Plan(4, 0, new Vector2(110, 110), TouchPhase.Began);
		Input.Plan(5, 0, new Vector2(270, 110), TouchPhase.Moved);
		Input.Plan(6, 0, new Vector2(270, 110), TouchPhase.Ended);
		// A second touch coming down while the button is held.
		Input.Plan(8, 0, Inside, TouchPhase.Began);
		Input.Plan(9, 0, Inside, TouchPhase.Stationary);
		Input.Plan(9, 1, Outside, TouchPhase.Began);
		Input.Plan(10, 0, Inside, TouchPhase.Ended);
		Input.Plan(10, 1, Outside, TouchPhase.Ended);
		Host.RunFrames(11);
		Assert.Empty(got);
		Assert.False(b.down);
	}

	[Fact]
	public void RepeatKeepsToTheTouchThatPressedIt()
	{
		Host.Reset();
		InputButton b = Button(Cam(), "Owned", InputButton.ButtonType.Repeat);
		List<object> got = Listen("Test_Owned");
		// Finger 1 begins and ends outside while finger 0 holds: the button stays down and sends
		// one Repeat event in each of the three frames.
		Input.Plan(1, 0, Inside, TouchPhase.Began);
		Input.Plan(2, 0, Inside, TouchPhase.Stationary);
		Input.Plan(2, 1, Outside, TouchPhase.Began);
		Input.Plan(3, 0, Inside, TouchPhase.Stationary);
		Input.Plan(3, 1, Outside, TouchPhase.Ended);
		Host.RunFrames(3);
		Assert.True(b.down);
		Assert.Equal(3, got.Count);
	}

	[Fact]
	public void HandlerDeregisteredDuringAnEventIsNotCalled()
	{
		Host.Reset();
		new GameObject("Camera").AddComponent<Camera>();
		int second = 0;
		InputController.InputHandler later = (e, p) => { second++; return false; };
		InputController.InputHandler first = null;
		// first, registered at order 1, removes later (order 2) while the tap is being dispatched,
		// and later must never be called.
		first = (e, p) => { InputController.Instance.Deregister(later); return false; };
		InputController.Instance.Register(first, 1);
		InputController.Instance.Register(later, 2);
		Input.Tap(Inside);
		Host.RunFrames(3);
		InputController.Instance.Deregister(first);
		Assert.Equal(0, second);
	}

	[Fact]
	public void LowerOrderHandlerConsumesFirst()
	{
		Host.Reset();
		Transform cam = Cam();
		// The buttons overlap and differ only in z; the one at 5 takes the tap, and the one at 20
		// gets nothing.
		InputButton far = Button(cam, "Far", InputButton.ButtonType.OneShot, 20);
		InputButton near = Button(cam, "Near", InputButton.ButtonType.OneShot, 5);
		List<object> gotFar = Listen("Test_Far"), gotNear = Listen("Test_Near");
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.Single(gotNear);
		Assert.Empty(gotFar);
	}

	[Fact]
	public void PushHidesTheHandlersAndPopRestoresThem()
	{
		Host.Reset();
		Button(Cam(), "Modal", InputButton.ButtonType.OneShot);
		List<object> got = Listen("Test_Modal");
		InputController.Instance.Push();
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.Empty(got);
		InputController.Instance.Pop();
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.Single(got);
	}

	// ---- 2.3 joystick, swipe, sink, containers, rotation, slide, cutscene

	[Fact]
	public void JoystickGivesTheFingerOffsetAsValue()
	{
		Host.Reset();
		Transform cam = Cam();
		InputJoystick j = Under<InputJoystick>(cam, "Joystick", new Vector3(100, 100, 10));
		j._size = new Vector2(200, 200);
		// A linear curve passes the plain ratio through: the finger at (250, 150) is (50, -50)
		// from the background centre at (200, 200), over the half size 100, giving (0.5, -0.5).
		j.responseCurve = AnimationCurve.Linear(0, 0, 1, 1);
		j.background = Under<SpriteImage>(cam, "Background", new Vector3(200, 200, 10));
		j.hat = Under<SpriteImage>(cam, "Hat", new Vector3(200, 200, 9));
		j.eventHandler = "Test_Joystick";
		List<object> got = Listen("Test_Joystick");
		Input.Plan(1, 0, new Vector2(200, 200), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(250, 150), TouchPhase.Moved);
		Host.RunFrames(2);
		Assert.Equal(0.5f, j.input.x, 3);
		Assert.Equal(-0.5f, j.input.y, 3);
		Assert.Same(j, Assert.Single(got));
		// The hat follows the finger to x 250.
		Assert.Equal(250, j.hat.transform.localPosition.x, 2);
		// Plan frame numbers count from the next RunFrames call, so frame 1 here is the coming
		// frame, and the release sets the value back to zero.
		Input.Plan(1, 0, new Vector2(250, 150), TouchPhase.Ended);
		Host.RunFrames(1);
		Assert.Equal(Vector2.zero, j.input);
		// Kept in place: the area is the distance about the background.
		j.moveToInitialTouch = j.keepPos = true;
		j.background.transform.localPosition = new Vector3(300, 300, 10);
		// The touch moves to (350, 250), which is (50, -50) from the moved background at (300,
		// 300), so the value is again (0.5, -0.5); measured from the first touch it would be (1,
		// 0).
		Input.Plan(1, 0, new Vector2(250, 250), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(350, 250), TouchPhase.Moved);
		Host.RunFrames(2);
		Assert.Equal(0.5f, j.input.x, 3);
		Assert.Equal(-0.5f, j.input.y, 3);
	}

	[Fact]
	public void SwipeAreaSendsTheDirection()
	{
		Host.Reset();
		InputSwipeArea s = Under<InputSwipeArea>(Cam(), "Swipe", new Vector3(0, 0, 10));
		s._size = new Vector2(960, 640);
		s.eventHandler = "Test_Swipe";
		List<object> got = Listen("Test_Swipe");
		Input.Plan(1, 0, new Vector2(100, 100), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(260, 140), TouchPhase.Moved);
		Input.Plan(3, 0, new Vector2(400, 140), TouchPhase.Moved);
		Input.Plan(4, 0, new Vector2(400, 140), TouchPhase.Ended);
		Input.Plan(6, 1, new Vector2(500, 500), TouchPhase.Began);
		Input.Plan(7, 1, new Vector2(500, 300), TouchPhase.Moved);
		Host.RunFrames(8);
		// The first drag goes 300 in x and 40 in y and sends "right" once for both moves; the
		// second falls 200 in y and sends "down".
		Assert.Equal(new object[] { "right", "down" }, got);
	}

	[Fact]
	public void SinkConsumesTouchesInsideItsSquare()
	{
		Host.Reset();
		Transform cam = Cam();
		Button(cam, "Covered", InputButton.ButtonType.OneShot, 20);
		InputSink sink = Under<InputSink>(cam, "Sink", new Vector3(0, 0, 10));
		// Scaled 480 by 640 from the origin, the sink covers Inside and eats the tap before the
		// button at z 20; moved to x 480, it no longer covers it.
		sink.transform.localScale = new Vector3(480, 640, 1);
		List<object> got = Listen("Test_Covered");
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.Empty(got);
		sink.transform.localPosition = new Vector3(480, 0, 10);
		Input.Tap(Inside);
		Host.RunFrames(3);
		Assert.Single(got);
	}

	[Fact]
	public void HorizontalContainerSnapsToTheNearestSlot()
	{
		Host.Reset();
		Transform cam = Cam();
		GameObject go = new GameObject("List");
		go.transform.parent = cam;
		go.transform.localPosition = new Vector3(0, 0, 10);
		ScrollingContainer c = go.AddComponent<ScrollingContainer>();
		c.snapIntervals = 100;
		c.snapTargets = 3;
		c.maxDisplacement = 200;
		Input.Plan(1, 0, new Vector2(500, 300), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(440, 300), TouchPhase.Moved);
		Input.Plan(3, 0, new Vector2(380, 300), TouchPhase.Moved);
		Input.Plan(4, 0, new Vector2(380, 300), TouchPhase.Stationary);
		Input.Plan(5, 0, new Vector2(380, 300), TouchPhase.Ended);
		// The finger moves 120 pixels left, so displacement is 120. With snaps every 100 up to 200
		// it settles on the nearer 100, putting the container at x -100.
		Host.RunFrames(4);
		Assert.Equal(120, c.displacement, 2);
		Host.RunFrames(60);
		Assert.Equal(100, c.displacement, 2);
		Assert.Equal(-100, go.transform.localPosition.x, 2);
	}

	[Fact]
	public void VerticalContainerFollowsTheDrag()
	{
		Host.Reset();
		Transform cam = Cam();
		GameObject go = new GameObject("List");
		go.transform.parent = cam;
		go.transform.localPosition = new Vector3(0, 500, 10);
		ScrollingContainerVertical c = go.AddComponent<ScrollingContainerVertical>();
		c.maxDisplacement = 400;
		Input.Plan(1, 0, new Vector2(300, 200), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(300, 230), TouchPhase.Moved);
		Input.Plan(3, 0, new Vector2(300, 260), TouchPhase.Moved);
		Input.Plan(4, 0, new Vector2(300, 260), TouchPhase.Stationary);
		Host.RunFrames(5);
		// A drag of 60 upward shifts the container from y 500 to 560.
		Assert.Equal(60, c.displacement, 2);
		Assert.Equal(560, go.transform.localPosition.y, 2);
		c.adjustMaxDisplacementToScreenHeight = true;
		Transform row = new GameObject("Row").transform;
		row.parent = go.transform;
		row.localPosition = new Vector3(0, -1000, 0);
		// With a row 1000 below, the new maximum of 360 matches that depth less the 640-pixel
		// screen height.
		c.UpdateMaxDisplacementBasedOnChildren();
		Assert.Equal(360, c.maxDisplacement, 2);
	}

	[Fact]
	public void SwipeRotationTurnsTheTargetByTheDrag()
	{
		Host.Reset();
		GameObject model = new GameObject("Model");
		// The object is inactive while SwipeRotation is added, so target is set before the
		// component's Awake runs on activation.
		model.SetActive(false);
		SwipeRotation r = model.AddComponent<SwipeRotation>();
		r.target = model.transform;
		model.SetActive(true);
		Input.Plan(1, 0, new Vector2(500, 300), TouchPhase.Began);
		Input.Plan(2, 0, new Vector2(404, 300), TouchPhase.Moved);
		Input.Plan(3, 0, new Vector2(404, 300), TouchPhase.Ended);
		// A 96-pixel drag to the left leaves the model at 18 degrees about y once 300 frames have
		// let it settle.
		Host.RunFrames(300);
		Assert.Equal(18, model.transform.rotation.eulerAngles.y, 1);
	}

	[Fact]
	public void SlideToPlayMovesTheCameraAnimationWithTheDrag()
	{
		Host.Reset();
		GameObject go = new GameObject("MenuCamera");
		Animation a = go.AddComponent<Animation>();
		a.clip = new AnimationClip { name = "Pan", length = 1 };
		Camera_SlideToPlay s = go.AddComponent<Camera_SlideToPlay>();
		s.startTime = 0.5f;
		Host.RunFrames(2);
		float before = a["Pan"].normalizedTime;
		Input.Plan(1, 0, new Vector2(800, 300), TouchPhase.Began);
		// The finger goes from 800 through 680 to 440, 60 pixels a frame after the first move, and
		// the Pan clip's normalized time must advance.
		for (int i = 2; i <= 6; i++) Input.Plan(i, 0, new Vector2(800 - 60 * i, 300), TouchPhase.Moved);
		Input.Plan(7, 0, new Vector2(440, 300), TouchPhase.Ended);
		Host.RunFrames(30);
		Assert.True(a["Pan"].normalizedTime > before + 0.01f);
		Assert.Same(s, Camera_SlideToPlay.Instance);
	}

	[Fact]
	public void CutsceneEndsOnATouchReleaseWithoutTakingIt()
	{
		Host.Reset();
		Transform cam = Cam();
		new GameObject("Cutscene").AddComponent<CutsceneSetup>();
		Button(cam, "Below", InputButton.ButtonType.OneShot);
		List<object> ended = Listen("Event_EndCutScene"), below = Listen("Test_Below");
		Input.Plan(1, 0, Inside, TouchPhase.Began);
		// The press alone does not end the cutscene; the release sends Event_EndCutScene and still
		// reaches the button below.
		Host.RunFrames(1);
		Assert.Empty(ended);
		Input.Plan(1, 0, Inside, TouchPhase.Ended);
		Host.RunFrames(1);
		Assert.Single(ended);
		Assert.Single(below);
	}

	// ---- 2.4 remote touches, 2.5 tilt

	[Fact]
	public void RemoteTouchesArriveAsTouchesAndFramesComeBack()
	{
		Host.Reset();
		Button(Cam(), "Remote", InputButton.ButtonType.OneShot);
		List<object> got = Listen("Test_Remote");
		// RPInput.Init takes remote touches over TCP on port 3355, which the client reaches on the
		// loopback address.
		RPInput.Init();
		Host.RunFrames(1);
		using (TcpClient client = new TcpClient())
		{
			client.Connect(IPAddress.Loopback, 3355);
			NetworkStream stream = client.GetStream();
			// A message the game does not handle (the accelerometer) is passed over.
			stream.Write(new byte[] { 0x4, 0, 0, 0 });
			// Each wait alternates a frame and a short sleep, with a cap on tries, until the
			// message shows its effect.
			for (int i = 0; i < 20; i++) { Host.RunFrames(1); Thread.Sleep(5); }
			// 1024x768 client: finger 3 down at (256, 192), that is (240, 160) on the 960x640 screen, then up.
			stream.Write(new byte[] { 0x1, 3, 0, 1, 192, 0 });
			bool seen = false;
			for (int i = 0; i < 200 && !seen; i++)
			{
				Host.RunFrames(1);
				seen = RPInput.touchCount == 1;
				if (!seen) Thread.Sleep(5);
			}
			Assert.True(seen);
			Assert.Equal(new Vector2(240, 160), RPInput.GetTouch(0).position);
			Assert.Equal(3, RPInput.GetTouch(0).fingerId);
			stream.Write(new byte[] { 0x3, 3, 0, 1, 192, 0 });
			for (int i = 0; i < 200 && got.Count == 0; i++) { Host.RunFrames(1); Thread.Sleep(5); }
			Assert.Single(got);
			Assert.Equal(0, RPInput.touchCount);
			// A frame: [0x6][width][height][one byte a pixel].
			client.ReceiveTimeout = 2000;
			byte[] head = new byte[5];
			// The header is read until all five bytes arrive, running frames meanwhile; width and
			// height are two bytes each, low byte first, giving 256 by 128.
			for (int n = 0; n < 5; ) { Host.RunFrames(2); if (client.Available > 0) n += stream.Read(head, n, 5 - n); }
			Assert.Equal(0x6, head[0]);
			Assert.Equal(256, head[1] | head[2] << 8);
			Assert.Equal(128, head[3] | head[4] << 8);
		}
	}

	[Fact]
	public void RemoteAccelerometerReadsAUdpPacket()
	{
		Host.Reset();
		iOSRemoteAccelerometer acc = iOSRemoteAccelerometer.Instance;
		Host.RunFrames(1);
		using (UdpClient udp = new UdpClient())
		{
			byte[] packet = Encoding.UTF8.GetBytes("{'1':'accelerometer','2':'242.516','3':'-0.152','4':'-0.893','5':'-0.422'}");
			udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 11000));
		}
		// The reading starts at Vector3.down, so the loop waits until the packet has changed it;
		// fields 3, 4 and 5 become x, y and z.
		for (int i = 0; i < 200 && acc.accelerometer == Vector3.down; i++) { Thread.Sleep(5); Host.RunFrames(1); }
		Assert.Equal(new Vector3(-0.152f, -0.893f, -0.422f), acc.accelerometer);
	}

	[Fact]
	public void TiltIsRemappedAndAveragedOverFiveFrames()
	{
		Host.Reset();
		Input.acceleration = new Vector3(0.1f, 0.2f, -0.9f);
		// In the default orientation (x, y, z) reads as (-y, x, z), without a frame being run.
		Assert.Equal(new Vector3(-0.2f, 0.1f, -0.9f), AccelerationInput.acceleration);
		SmoothAccelerationInput smooth = SmoothAccelerationInput.Instance;
		float[] ys = { 1, 2, 3, 4, 5, 6 };
		foreach (float y in ys) { Input.acceleration = new Vector3(0, y, 0); Host.RunFrames(1); }
		// Only the last five frames count: y values 2 to 6 map to x -2 to -6, whose mean is -4,
		// and the first value, 1, has dropped out.
		Assert.Equal(new Vector3(-4, 0, 0), smooth.input);
		Input.deviceOrientation = DeviceOrientation.LandscapeRight;
		Input.acceleration = new Vector3(0.1f, 0.2f, -0.9f);
		// Landscape right flips both signs: (x, y, z) reads as (y, -x, z).
		Assert.Equal(new Vector3(0.2f, -0.1f, -0.9f), AccelerationInput.acceleration);
	}
}
