/*
 * Drives the menu scenes through the test host: each test resets the host, loads a scene, taps or
 * clicks at fixed screen points, runs frames so the input and any scene load are processed, then
 * checks Application.loadedLevelName or the objects built. Load registers the game's scenes and,
 * for each non-empty level name not yet registered, a scene whose only content is the menu return,
 * so a level button has somewhere to land and a way back. One test opens a loopback TCP listener
 * and hands its port to the command-interface menu through an environment variable.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class MenuTests
{
	// The button centres the README gives.
	static readonly Vector2 StartButton = new Vector2(480, 320), Level0 = new Vector2(480, 480), Level1 = new Vector2(480, 384),
		Level2 = new Vector2(480, 288), GotoMenu = new Vector2(820, 592);

	static void Load(string scene)
	{
		Scenes.Register();
		// Stand-ins for the level scenes while they are not set up here: the way back only.
		foreach (string level in Scenes.LevelScenes)
			if (level != "" && !Host.scenes.Contains(level))
				Host.RegisterScene(level, Scenes.AddMenuReturn);
		Host.LoadFirst(scene);
		// Gives the first scene two frames to set itself up before any tap.
		Host.RunFrames(2);
	}
	static void Tap(Vector2 p)
	{
		Input.Tap(p);
		// Tests read loadedLevelName right after this, so these frames must cover the tap and the
		// load it starts.
		Host.RunFrames(3);
	}

	[Fact]
	public void StartButtonLoadsChooseLevel()
	{
		Host.Reset();
		Load("MainMenu");
		Tap(StartButton);
		Assert.Equal("Choose_Level", Application.loadedLevelName);
	}

	[Fact]
	public void LevelButtonLoadsItsScene()
	{
		Host.Reset();
		Load("Choose_Level");
		// Level1 is the second slot; the labels test below shows the slot order Forest, Cave,
		// empty, so this tap should load level_Cave.
		Tap(Level1);
		Assert.Equal("level_Cave", Application.loadedLevelName);
	}

	[Fact]
	public void GotoMenuReturnsToTheMainMenu()
	{
		Host.Reset();
		Load("Choose_Level");
		Tap(GotoMenu);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// A level's way back (the level set-ups add it).
		Host.RegisterScene("level_Test", () => { new GameObject("Level"); Scenes.AddMenuReturn(); });
		Application.LoadLevel("level_Test");
		Host.RunFrames(2);
		// Tapped at the same point as on the level chooser, so the return a level gets must answer
		// there too.
		Tap(GotoMenu);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EmptySlotLoadsNothing()
	{
		Host.Reset();
		Load("Choose_Level");
		MenuLogic menu = (MenuLogic)UnityEngine.Object.FindObjectOfType(typeof(MenuLogic));
		System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
		Action<string> h = log.Add;
		// frameLog reports what the host does while frames run; an empty log after tapping the
		// empty slot means nothing happened, and the same MenuLogic afterwards shows the scene was
		// not reloaded.
		Host.frameLog += h;
		Tap(Level2);
		Host.frameLog -= h;
		Assert.Empty(log);
		Assert.Same(menu, UnityEngine.Object.FindObjectOfType(typeof(MenuLogic)));
	}

	[Fact]
	public void LabelsShowTheSceneNamesAfterLevel()
	{
		Host.Reset();
		Load("Choose_Level");
		MenuLogic menu = (MenuLogic)UnityEngine.Object.FindObjectOfType(typeof(MenuLogic));
		// The third label is empty, matching the slot that Level2 taps in EmptySlotLoadsNothing.
		Assert.Equal(new[] { "Forest", "Cave", "" }, Array.ConvertAll(menu.labels, l => l.text));
		Assert.Contains("BitmapText: \"Cave\"", Program.Look());
	}

	[Fact]
	public void CommandInterfaceMenuKeepsTheIpConnectsAndStartsLevelOne()
	{
		Host.Reset();
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// Port 0 lets the OS pick a free port; the menu reads the real port from the environment,
		// and finally clears the variable so later tests are not pointed at a stopped listener.
		Environment.SetEnvironmentVariable("COMMAND_INTERFACE_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
		try
		{
			Load("Choose_Level");
			// The GUI is drawn at 2x (dpi over 200): Connect at (40..240, 100..140), Start game at (200..800, 200..400).
			new GameObject("CI").AddComponent<CommandInterfaceMenu>();
			Host.RunFrames(1);
			GUI.typed = "127.0.0.1";
			// (100, 120) lies inside the Connect area, which uses the text typed into the field.
			GUI.Click(new Vector2(100, 120));
			Host.RunFrames(1);
			// Poll takes microseconds, so this waits up to two seconds for the listener to see a
			// pending connection.
			Assert.True(listener.Server.Poll(2000000, SelectMode.SelectRead));
			Assert.Equal("127.0.0.1", PlayerPrefs.GetString("CIIP"));
			// A fresh menu must read the IP saved under CIIP back into its field, which the
			// drawn-text check below shows.
			UnityEngine.Object.Destroy(GameObject.Find("CI"));
			new GameObject("CI").AddComponent<CommandInterfaceMenu>();
			Host.RunFrames(2);
			Assert.Contains(GUI.lastFrame, d => d.text == "127.0.0.1");
			// (500, 300) lies inside Start game.
			GUI.Click(new Vector2(500, 300));
			Host.RunFrames(1);
			Assert.Equal("MainMenu", Application.loadedLevelName);
			// Start game loads build index 1, whose name here is MainMenu.
			Assert.Equal(1, Application.loadedLevel);
		}
		finally
		{
			Environment.SetEnvironmentVariable("COMMAND_INTERFACE_PORT", null);
			listener.Stop();
		}
	}

	[Fact]
	public void MenuButtonIsANineSlicePanelOfItsSize()
	{
		Host.Reset();
		Load("MainMenu");
		Mesh m = GameObject.Find("BTN_Start").GetComponent<MeshFilter>().sharedMesh;
		// The mesh is a 4 by 4 grid of 16 vertices, row by row from the bottom left: index 5 is
		// the inner bottom-left corner (8, 8), 10 the inner top-right (232, 56) and 15 the outer
		// top-right (240, 64), giving an 8-unit border on a 240 by 64 button.
		Assert.Equal(new Vector3(8, 8, 0), m.vertices[5]);
		Assert.Equal(new Vector3(232, 56, 0), m.vertices[10]);
		Assert.Equal(new Vector3(240, 64, 0), m.vertices[15]);
		// uv 10 sits 8/128 in from uv 15 on both axes, the same 8-unit border in texture space.
		Assert.Equal(new Vector2(56 / 128f, 120 / 128f), m.uv[10]);
		Assert.Equal(new Vector2(64 / 128f, 1), m.uv[15]);
	}

	[Fact]
	public void CommandInterfaceMenuStartsLevelOneAfterTheBootAt160Dpi()
	{
		Host.Reset();
		Scenes.Register();
		Host.LoadFirst(Scenes.Boot);
		// 410 frames carry the boot scene through to the main menu before the start button is
		// tapped.
		Host.RunFrames(410);
		Tap(StartButton);
		Assert.Equal("Choose_Level", Application.loadedLevelName);
		// At this dpi the GUI is drawn at another scale, so Start game is clicked at (250, 150);
		// finally puts the dpi back to 326 for the other tests.
		Screen.dpi = 160;
		try
		{
			new GameObject("CI").AddComponent<CommandInterfaceMenu>();
			Host.RunFrames(1);
			GUI.Click(new Vector2(250, 150));
			Host.RunFrames(1);
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}
		finally { Screen.dpi = 326; }
	}
}
