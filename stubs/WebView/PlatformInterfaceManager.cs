// Stand-in for the native web-view bridge's manager (PlatformInterfaceManager): tells the game that the page's user
// clicked a link (webLinkClicked, with the link's url). The host raises it with ClickLink(url).
using System;

public static class PlatformInterfaceManager
{
	public static event Action<string> webLinkClicked;

	// A link the page's user clicks.
	public static void ClickLink(string __url)
	{
		Action<string> __handler = webLinkClicked;
		if(__handler != null)
			__handler(__url);
	}
}
