// Stand-in for the native web-view bridge (PlatformInterface): one web view over the game, opened on a url in a
// screen rectangle (pixels, from the top left), hidden, shown and closed. It draws nothing; it keeps the state
// (url, open, visible, rectangle) for the host and the tests to read.
public static class PlatformInterface
{
	private static string _url;
	private static bool _isOpen;
	private static bool _isVisible;
	private static int _x;
	private static int _y;
	private static int _width;
	private static int _height;

	public static string url { get { return _url; } }
	public static bool isOpen { get { return _isOpen; } }
	public static bool isVisible { get { return _isVisible; } }
	public static int x { get { return _x; } }
	public static int y { get { return _y; } }
	public static int width { get { return _width; } }
	public static int height { get { return _height; } }

	public static void OpenWebView(string __url, int __width, int __height, int __x, int __y)
	{
		_url = __url;
		_width = __width;
		_height = __height;
		_x = __x;
		_y = __y;
		_isOpen = true;
		_isVisible = true;
	}

	public static void CloseWebView()
	{
		_url = null;
		_isOpen = false;
		_isVisible = false;
	}

	public static void HideWebView()
	{
		_isVisible = false;
	}

	public static void ShowWebView()
	{
		// only an open view can be shown again
		_isVisible = _isOpen;
	}
}
