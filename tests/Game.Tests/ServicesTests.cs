/*
 * Runs the game's online services against an in-process GameServer and checks both what the server
 * recorded and what the client kept. Time advances only through Host.RunFrames, so every request,
 * callback and page load needs frames after the call that starts it. Each test begins with
 * Host.Reset, which clears static client state such as the server identifier, PlayerPrefs and
 * platform-interface flags. StartServer has to run before the calls meant to reach it. Tap and
 * Rows let the highscore tests press named buttons and read the visible rows as plain strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// Both services' salts go to the server, so reports from GameService and from GameServiceOLD
	/// pass its hash check. The refusal test instead starts a server with a different salt.
	/// </summary>
	static GameServer StartServer() { return GameServer.Start(GameService.salt, GameServiceOLD.salt); }

	static void Tap(GameObject view, string button)
	{
		// Finds the button by child name, so a renamed button object makes the lookup fail here.
		Vector3 p = view.transform.Find(button).position;
		// The tap lands 50 right of and 20 above the button's transform position, not on the
		// position itself. The four frames that follow let the press be handled before the caller
		// asserts.
		Input.Tap(new Vector2(p.x + 50, p.y + 20));
		Host.RunFrames(4);
	}

	static string[] Rows(HighscoreListFB view)
	{
		// Each row becomes its title and description joined by one space, the form every expected
		// string below uses.
		return view.rowsHolder.GetComponentsInChildren<HighscoreListRow>().Select(r => r.title.text + " " + r.description.text).ToArray();
	}

	[Fact]
	public void GameServiceGetsACheckedIdReportsScoresAndEventsAndParsesScores()
	{
		Host.Reset();
		GameServer server = StartServer();
		GameService.Init();
		// Two frames cover the identifier request and the "newuser" event that follows it. The
		// event carries the host's default 960x640 screen size.
		Host.RunFrames(2);
		Assert.Equal(server.ids.Single(), GameService.uniqueServerIdentifier);
		Assert.Contains(server.events, e => e["type"] == "newuser" && e["data1"] == "960x640" && e["id_supplied"] == server.ids[0]);

		// GameService takes score, time and level, in that order. GameServiceOLD takes the level
		// first, which is why its report below shows levelindex "3".
		GameService.ReportScore(1200, 61.5f, 2, false);
		GameServiceOLD.ReportScore(3, 700, 80f, false);
		bool? outcome = null;
		// The callback gets the success flag together with the last argument, "p", handed back as
		// the pass value. outcome is true only if both hold.
		GameService.ReportEvent("playtime", "12", "", "", (ok, pass) => outcome = ok && pass == "p", "p");
		Host.RunFrames(2);
		server.Stop();
		// the server keeps a report only when its hash checks
		Assert.Equal(new[] { "1200", "700" }, server.scores.Select(s => s["score"]));
		Assert.Equal(server.ids[0], server.scores[0]["id_supplied"]);
		Assert.Equal("3", server.scores[1]["levelindex"]);
		Assert.True(outcome);

		// The entries are comma-separated id:score pairs, and a space after a comma is tolerated.
		// "broken" (no colon), "x:y" (non-numeric score) and the trailing empty entry are all
		// dropped, leaving two pairs.
		Dictionary<string, int> scores = GameService.ParseScores("100000000000001:500, 100000000000002:20,broken,x:y,");
		Assert.Equal(new Dictionary<string, int> { { "100000000000001", 500 }, { "100000000000002", 20 } }, scores);
	}

	[Fact]
	public void GameServiceRefusesAnIdThatFailsTheCheckAndAsksAgain()
	{
		Host.Reset();
		// This server signs its identifier with another salt. The client rejects the identifier,
		// keeps "" and sends no "newuser" event.
		GameServer other = GameServer.Start("another salt", "");
		GameService.Init();
		Host.RunFrames(2);
		other.Stop();
		Assert.Single(other.ids);
		Assert.Equal("", GameService.uniqueServerIdentifier);
		Assert.Empty(other.events);

		GameServer server = StartServer();
		// A second Init asks again, so a refused identifier can be replaced by the next valid one.
		GameService.Init();
		Host.RunFrames(2);
		server.Stop();
		Assert.Equal(server.ids.Single(), GameService.uniqueServerIdentifier);
	}

	[Fact]
	public void GameServiceKeepsTheBestFailedScorePendingAndSendsItWithTheNextReport()
	{
		Host.Reset();
		GameServer server = StartServer();
		// Stopping the server at once makes every request in the next steps fail.
		server.Stop();
		bool? outcome = null;
		GameService.ReportEvent("playtime", "3", "", "", (ok, pass) => outcome = ok, null);
		GameService.ReportScore(900, 70f, 3, false);
		// Both 900 and 800 fail, and only the higher 900 is kept as pending.
		GameService.ReportScore(800, 75f, 3, false);
		Host.RunFrames(2);
		Assert.False(outcome);
		Assert.Contains(":900:", PlayerPrefs.GetString("GameServicePending"));

		GameService.ReportScore(1000, 65f, 3, false);	// the pending 900 fails at once, then the server is back
		server = StartServer();
		// Three frames with the server back do not send the pending score by themselves. It is
		// resent only with the next report.
		Host.RunFrames(3);
		Assert.Contains(":900:", PlayerPrefs.GetString("GameServicePending"));
		GameService.ReportScore(950, 65f, 3, false);
		Host.RunFrames(2);
		server.Stop();
		// 1000 reached the server after the restart. Reporting 950 then resent the pending 900
		// ahead of it and cleared the pending entry.
		Assert.Equal(new[] { "1000", "900", "950" }, server.scores.Select(s => s["score"]));
		Assert.Equal("", PlayerPrefs.GetString("GameServicePending"));

		GameServiceOLD.ReportScore(3, 700, 80f, false);
		Host.RunFrames(2);
		// 750 is reported while the server is still down. It reaches the server after the restart,
		// but the pending 700 from the previous report stays until the next report.
		GameServiceOLD.ReportScore(3, 750, 75f, false);
		server = StartServer();
		Host.RunFrames(3);
		Assert.Contains(":700:", PlayerPrefs.GetString("GameServicePending"));
		GameServiceOLD.ReportScore(3, 600, 90f, false);
		Host.RunFrames(2);
		server.Stop();
		// The OLD service follows the same pending rules: 750 arrives first, then the resent 700,
		// then 600.
		Assert.Equal(new[] { "750", "700", "600" }, server.scores.Select(s => s["score"]));
		Assert.Equal("", PlayerPrefs.GetString("GameServicePending"));
	}

	[Fact]
	public void HighscoreListPagesTheServersScoresAndTogglesFriendsAndTheScorePageOpensAndCloses()
	{
		Host.Reset();
		Scenes.Register();
		GameServer server = StartServer();
		// 25 players without Facebook, then this device's player signed in
		for (int i = 0; i < 25; i++)
		{
			PlayerPrefs.SetString("gameservice_usid", "rp_player" + i);
			// Each pass changes the stored player id, so the server sees 25 separate players.
			// Player 2 has the shortest time, 45, which puts its 102 first once the list is sorted
			// by time.
			GameService.ReportScore(100 + i, i == 2 ? 45f : 60f, 1, false);
		}
		FacebookBase.Instance.LogIn(null);
		Host.RunFrames(2);
		GameService.ReportScore(5000, 50f, 1, false);
		Host.RunFrames(2);

		HighscoreListFB view = HighscoreListFB.CreateHighscoreView(HighscoreListFB.Type.main, "", null, null);
		Host.RunFrames(5);
		// While the list is open, the time scale is 0. Closing the list restores it to 1.
		Assert.Equal(0f, Time.timeScale);
		string[] rows = Rows(view);
		// Of 26 scores, the first page shows 25. The signed-in player's 5000 leads, named from the
		// logged-in account and carrying its profile picture.
		Assert.Equal(25, rows.Length);
		Assert.Equal("1. User 1 Score: 5000", rows[0]);
		RemoteImage picture = view.rowsHolder.GetComponentInChildren<HighscoreListRow>().image;
		Assert.Equal("https://graph.facebook.com/100000000000001/picture?type=square", picture.pictureURL);
		Assert.NotNull(picture.renderer.sharedMaterial.mainTexture);

		Tap(view.gameObject, "BTN_Next");
		// The second page holds only the lowest score, 100, as rank 26.
		Assert.Equal(new[] { "26. Player Score: 100" }, Rows(view));
		Tap(view.gameObject, "BTN_Prev");
		Assert.Equal(25, Rows(view).Length);
		Tap(view.gameObject, "BTN_Time");
		Assert.Equal(new[] { "1. Player Score: 102", "2. User 1 Score: 5000" }, Rows(view).Take(2));
		Tap(view.gameObject, "BTN_Venner");
		Assert.Equal(new[] { "1. User 1 Score: 5000" }, Rows(view));
		Assert.Equal(112f / 128f, view._friendsCheckBox.GetComponent<MeshFilter>().sharedMesh.uv.Min(uv => uv.x), 4);	// the "checkbox_on" frame
		Tap(view.gameObject, "BTN_CloseHS");
		Assert.True(view == null);
		Assert.Equal(1f, Time.timeScale);

		// This score page is loaded through the platform interface. Its request asks for page 1
		// with a limit of 2 and the signed-in player's uid, and the page served for that address
		// includes the player's name.
		HighScoreLogic page = HighScoreLogic.CreateHigscoreView(HighScoreLogic.Type.main, "", null, null);
		Host.RunFrames(3);
		Assert.StartsWith("http://galvavia.example/score.php?friends=&key=score&page=1&limit=2&uid=100000000000001", PlatformInterface.url);
		Assert.Contains("User 1", new WWW(PlatformInterface.url).text);
		Tap(page.gameObject, "BTN_CloseHS");
		server.Stop();
		// Closing the page shuts the platform interface and unpauses the game.
		Assert.False(PlatformInterface.isOpen);
		Assert.False(GameLogic.gamePause);
		Assert.True(page == null);
	}

	[Fact]
	public void LobbyOpensTheLobbyPageAndItsLinksGoToTheStudioAndClose()
	{
		Host.Reset();
		Scenes.Register();
		GameServer server = StartServer();
		LobbyLogic.CreateLobby();
		Host.RunFrames(2);
		Assert.True(GameLogic.gamePause);
		Assert.StartsWith("http://www.studio.example/inGameLobby.php?id=APP_ID&game=", PlatformInterface.url);
		// x, y, width and height of the embedded lobby view, in that order.
		Assert.Equal(new[] { 20, 40, 440, 240 }, new[] { PlatformInterface.x, PlatformInterface.y, PlatformInterface.width, PlatformInterface.height });
		Assert.Contains("callback://closelobby", new WWW(PlatformInterface.url).text);
		server.Stop();

		// A plain web link that ends in closelobby does not close the lobby. Only the callback
		// scheme does, as the open check after gotoRP shows.
		PlatformInterfaceManager.ClickLink("http://www.studio.example/closelobby");
		// gotoRP opens the studio address in the browser and leaves the lobby open.
		PlatformInterfaceManager.ClickLink("callback://gotoRP");
		Host.RunFrames(1);
		Assert.True(PlatformInterface.isOpen);
		Assert.Equal("http://www.studio.example", Application.openedURLs.Last());
		PlatformInterfaceManager.ClickLink("callback://closelobby");
		Host.RunFrames(1);
		Assert.False(PlatformInterface.isOpen);
		Assert.False(GameLogic.gamePause);
		Assert.Null(Object.FindObjectOfType(typeof(LobbyLogic)));
	}

	[Fact]
	public void FacebookLogsInFetchesFriendsAndPostsAndTwitterPostsOnlyWhenLoggedIn()
	{
		Host.Reset();
		GameServer server = StartServer();
		FacebookBase facebook = FacebookBase.Instance;
		facebook.LogOut();
		// The first login on this machine creates server user 0. Logging out and in again gives
		// user 1, and both appear in the friends id list.
		facebook.LogIn(null);	// a first player on this machine
		Host.RunFrames(2);
		facebook.LogOut();
		bool loggedIn = false;
		facebook.LogIn(() => loggedIn = true);
		Host.RunFrames(2);
		Assert.True(loggedIn && facebook.IsLoggedIn());
		Assert.Equal(server.users[1].uid, facebook.GetUID());
		Assert.Equal(server.users[0].uid + "," + server.users[1].uid, facebook.GetUserListIDs());
		facebook.PostMessage(facebook.GetUID(), "Game", "http://www.studio.example", "Caption", null, "My score", null);
		// The post needs many frames, 70 here, before the Graph request for it is recorded.
		Host.RunFrames(70);
		server.Stop();
		Assert.Equal("/" + server.users[1].uid + "/feed/", FacebookAndroid.graphRequests.Last().path);
		Assert.Equal("My score", FacebookAndroid.graphRequests.Last().parameters["message"]);

		// The default Facebook implementation answers with a demo account and ten demo friends.
		FacebookDefault demo = Support.CreateObject<FacebookDefault>("_FacebookDefault");
		demo.LogIn(null);
		Host.RunFrames(70);
		Assert.Equal(10, demo.GetUserList().Length);
		Assert.Equal("100000000000001", demo.GetUID());

		TwitterBase twitter = TwitterBase.Instance;
		bool done = false;
		// Twitter login completes synchronously: the callback has run before any frame.
		twitter.LogIn(() => done = true);
		Assert.True(done && twitter.IsLoggedIn());
		Assert.True(twitter.PostMessage("New highscore"));
		Assert.Equal("New highscore", TwitterAndroid.statuses.Last());
		twitter.LogOut();
		// After logout, PostMessage returns false and adds no status.
		Assert.False(twitter.PostMessage("Not posted"));
		Assert.Equal("New highscore", TwitterAndroid.statuses.Last());
	}

	[Fact]
	public void AnalyticsTrackerEndsWithItsObjectAndGameSessionsReportPlaytime()
	{
		Host.Reset();
		Scenes.Register();
		GameServer server = StartServer();
		AnalyticsTracker.Track("Choose level", true);
		Host.RunFrames(1);
		// Tracking a name makes it the controller's current level name.
		Assert.Equal("Choose level", AnalyticsController.LevelName);
		Application.LoadLevel("MainMenu");
		Host.RunFrames(1);
		// The tracker object is named after the event and is destroyed by the level load. The
		// controller object survives the load.
		Assert.Null(GameObject.Find("_AnalyticsTracker_Choose level"));
		Assert.NotNull(GameObject.Find("_AnalyticsController"));

		AnalyticsTrackGameSessions.Init();
		// 120 frames at 60 frames per second give about 2 seconds of play time, so the reported
		// playtime is checked within 1.9 to 2.1.
		Host.RunFrames(120);
		GameObject.Find("_AnalyticsTrackGameSessions").SendMessage("OnApplicationPause", true);
		Host.RunFrames(1);
		server.Stop();
		Assert.InRange(float.Parse(server.events.Single(e => e["type"] == "playtime")["data1"]), 1.9f, 2.1f);
	}

	[Fact]
	public void AnalyticsLogsEventsAndTimedEventsWithTheirParametersAndDuration()
	{
		Host.Reset();
		List<string> log = new List<string>();
		System.Action<string> h = log.Add;
		Host.frameLog += h;
		AnalyticsTracker.Track("Race", new Dictionary<string, string> { { "track", "Forest" } }, true);
		// false makes Menu a plain event, so destroying its tracker logs no end.
		AnalyticsTracker.Track("Menu", false);
		Host.RunFrames(120);
		// Destroying the Race tracker after 120 frames ends its timed event, logged as 2 s.
		Object.Destroy(GameObject.Find("_AnalyticsTracker_Race"));
		Object.Destroy(GameObject.Find("_AnalyticsTracker_Menu"));
		Host.RunFrames(1);
		AnalyticsManager.EndTimedEvent("Race");	// a second end: harmless, nothing logged
		// Resuming, a pause flag of false, starts a timed "Game" event. After 60 more frames,
		// quitting ends it after 1 s, with Menu as the last tracked level.
		GameObject.Find("_AnalyticsController").SendMessage("OnApplicationPause", false);
		Host.RunFrames(60);
		Host.Quit();
		Host.frameLog -= h;
		// Session lines are filtered out, so only the event entries are compared.
		Assert.Equal(new[] { "Analytics: timed event Race (track=Forest)", "Analytics: event Menu", "Analytics: end of Race after 2 s",
			"Analytics: timed event Game", "Analytics: end of Game (QuitLevel=Menu) after 1 s" }, log.Where(l => l.StartsWith("Analytics:") && !l.Contains("session")));
	}
}
