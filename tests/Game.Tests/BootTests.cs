/*
 * Checks that the splash shows the studio logo and then moves on to the main menu, and that
 * EventDispatcher keeps delivering a send while handlers remove themselves.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
	[Fact]
	public void SplashShowsLogosThenLoadsMainMenuAndGoes()
	{
		Host.Reset();
		Scenes.Register();
		bool intro = false;
		EventDispatcher.EventHandler h = (e, p) => intro = true;
		EventDispatcher.AddHandler("PlayIntroVocalEvent", h);
		Host.LoadFirst(Scenes.Boot);
		Host.RunFrames(10);
		Assert.Contains(GUI.lastFrame, d => d.texture != null && d.texture.name == "Studio_High");
		Host.RunFrames(400);
		EventDispatcher.RemoveHandler("PlayIntroVocalEvent", h);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.True(intro);
		Assert.Null(Object.FindObjectOfType(typeof(Splash)));
	}
}

public class EventDispatcherTests
{
	[Fact]
	public void EveryHandlerGetsTheEventAndMayRemoveHandlersWhileItIsSent()
	{
		string got = "";
		EventDispatcher.EventHandler b = (e, p) => got += "b" + p;
		EventDispatcher.EventHandler a = null;
		// a removes both handlers on its first call, yet b still gets that event; the second send
		// reaches neither.
		a = (e, p) => { got += "a" + p; EventDispatcher.RemoveHandler("T", a); EventDispatcher.RemoveHandler("T", b); };
		EventDispatcher.AddHandler("T", a);
		EventDispatcher.AddHandler("T", b);
		EventDispatcher.SendEvent("T", 1);
		EventDispatcher.SendEvent("T");
		Assert.Equal("a1b1", got);
	}
}
