// Stand-in for the Unity engine: Time, Input (fed by the host), Screen, Application, PlayerPrefs, Debug, SystemInfo, device enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, XBOX360, PS3, Android, LinuxPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }
	public enum KeyCode { None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304, Mouse0 = 323 }

	public static class Time
	{
		internal static int _frameCount;
		internal static float _time, _fixedTime, _levelLoadTime, _realtime;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static int captureFramerate;
		internal static bool _inFixedStep;
		/// <summary>The frame step (1/captureFramerate while that is above 0); inside FixedUpdate the fixed step, as the engine gives it.</summary>
		public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : (captureFramerate > 0 ? 1f / captureFramerate : Host.FrameStep) * timeScale; } }
		public static float time { get { return _time; } }
		public static float fixedTime { get { return _fixedTime; } }
		public static int frameCount { get { return _frameCount; } }
		/// <summary>
		/// Advances by the fixed Host.FrameStep of 1/60 s per frame, not by wall-clock time as in
		/// Unity; likewise time grows by that step times timeScale rather than by a measured frame
		/// time.
		/// </summary>
		public static float realtimeSinceStartup { get { return _realtime; } }
		public static float timeSinceLevelLoad { get { return _time - _levelLoadTime; } }
		internal static void BeginFrame() { if (_frameCount > 0) { _time += deltaTime; _realtime += Host.FrameStep; } }
		internal static void Reset() { _frameCount = 0; _time = _fixedTime = _levelLoadTime = _realtime = 0; timeScale = 1; fixedDeltaTime = 0.02f; captureFramerate = 0; }
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	/// <summary>Touches, mouse, keys and tilt; the host feeds them (Tap, Press, Hold, SetAcceleration) for the coming frames.</summary>
	public static class Input
	{
		class Planned { public int frame; public Touch touch; }
		static List<Planned> _planned = new List<Planned>();
		static Touch[] _touches = new Touch[0];
		static Dictionary<KeyCode, int> _keyUntil = new Dictionary<KeyCode, int>();
		static Dictionary<KeyCode, int> _keyFrom = new Dictionary<KeyCode, int>();
		static int _frame;
		static bool _mouse, _mouseDown, _mouseUp, _mouseWas;
		static Vector3 _mousePos;
		/// <summary>
		/// Stays at (0, 0, -1) unless the host assigns it, whereas Unity reads the device
		/// accelerometer; deviceOrientation likewise changes only when assigned.
		/// </summary>
		public static Vector3 acceleration = new Vector3(0, 0, -1);
		public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;

		/// <summary>A finger touches down at a screen pixel on the next frame and lifts after frames.</summary>
		public static void Tap(Vector2 pos, int frames = 1, int fingerId = 0)
		{
			Plan(1, fingerId, pos, TouchPhase.Began);
			for (int i = 1; i < frames; i++) Plan(1 + i, fingerId, pos, TouchPhase.Stationary);
			Plan(1 + Math.Max(frames, 1), fingerId, pos, TouchPhase.Ended);
		}
		/// <summary>A touch of a phase on the frame that is ahead frames from now (1 = next frame).</summary>
		public static void Plan(int ahead, int fingerId, Vector2 pos, TouchPhase phase)
		{
			_planned.Add(new Planned { frame = _frame + ahead, touch = new Touch { fingerId = fingerId, position = pos, phase = phase, tapCount = 1 } });
		}
		/// <summary>Holds a key down for the next frames (1 = one frame).</summary>
		public static void Hold(KeyCode key, int frames)
		{
			_keyFrom[key] = _frame + 1;
			_keyUntil[key] = _frame + frames;
		}
		public static void Press(KeyCode key) { Hold(key, 1); }
		/// <summary>The mouse: its position and whether its left button is down from the next frame on.</summary>
		public static void SetMouse(Vector2 pos, bool down) { _mousePos = pos; _mouse = down; }

		internal static void BeginFrame()
		{
			_frame++;
			List<Touch> now = new List<Touch>();
			foreach (Planned p in _planned) if (p.frame == _frame) now.Add(p.touch);
			_planned.RemoveAll(p => p.frame <= _frame);
			_touches = now.ToArray();
			_mouseDown = _mouse && !_mouseWas;
			_mouseUp = !_mouse && _mouseWas;
			_mouseWas = _mouse;
		}
		internal static void Reset()
		{
			_planned.Clear(); _keyUntil.Clear(); _keyFrom.Clear(); _touches = new Touch[0]; _frame = 0;
			_mouse = _mouseDown = _mouseUp = _mouseWas = false; _mousePos = Vector3.zero;
			acceleration = new Vector3(0, 0, -1); deviceOrientation = DeviceOrientation.LandscapeLeft;
		}

		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int i) { return _touches[i]; }
		public static Vector3 mousePosition { get { return _mousePos; } }
		/// <summary>
		/// Any button other than 0 always gives false here, while Unity also reports the right and
		/// middle buttons; the held state is the one sampled at the last BeginFrame, so SetMouse
		/// takes effect on the next frame.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && _mouseWas; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && _mouseDown; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && _mouseUp; }
		public static bool GetKey(KeyCode k)
		{
			int from, until;
			return _keyFrom.TryGetValue(k, out from) && _keyUntil.TryGetValue(k, out until) && _frame >= from && _frame <= until;
		}
		public static bool GetKeyDown(KeyCode k) { int from; return _keyFrom.TryGetValue(k, out from) && _frame == from; }
		public static bool GetKeyUp(KeyCode k) { int until; return _keyUntil.TryGetValue(k, out until) && _frame == until + 1; }
	}

	public static class Screen
	{
		static int _width = 960, _height = 640;
		public static int width { get { return _width; } }
		public static int height { get { return _height; } }
		public static float dpi = 326;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static void SetSize(int w, int h) { _width = w; _height = h; }
	}

	public static class Application
	{
		internal static string _loadedLevelName = "";
		internal static int _loadedLevel = -1;
		public static int targetFrameRate = 60;
		public static string loadedLevelName { get { return _loadedLevelName; } }
		public static int loadedLevel { get { return _loadedLevel; } }
		/// <summary>
		/// These three are fixed here, unlike Unity, which reports the real editor state, play
		/// state and platform: the game always sees a playing Android player outside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>The URLs the game asked to open, in order (no browser here).</summary>
		public static readonly List<string> openedURLs = new List<string>();
		/// <summary>
		/// Follows the directory of the PlayerPrefs file, so it moves when that path changes,
		/// whereas Unity gives a fixed folder for each platform and app.
		/// </summary>
		public static string persistentDataPath { get { return Path.GetDirectoryName(PlayerPrefs.path); } }

		public static void LoadLevel(string name) { Host.QueueLoad(name, false, false); }
		public static void LoadLevel(int index) { LoadLevel(ByIndex(index)); }
		public static AsyncOperation LoadLevelAsync(string name) { return Host.QueueLoad(name, false, true); }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(ByIndex(index)); }
		public static void LoadLevelAdditive(string name) { Host.QueueLoad(name, true, false); }
		public static void LoadLevelAdditive(int index) { LoadLevelAdditive(ByIndex(index)); }
		static string ByIndex(int i) { return i >= 0 && i < Host.scenes.Count ? Host.scenes[i] : "#" + i; }
		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>Writes a PNG of the screen; there is no renderer, so the picture is blank.</summary>
		public static void CaptureScreenshot(string file)
		{
			Texture2D t = new Texture2D(Screen.width, Screen.height);
			string p = Path.IsPathRooted(file) ? file : Path.Combine(persistentDataPath, file);
			File.WriteAllBytes(p, t.EncodeToPNG());
		}
		public static void Quit() { Host.Quit(); }
		internal static void Reset() { _loadedLevelName = ""; _loadedLevel = -1; openedURLs.Clear(); internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
	}

	/// <summary>A key/value store kept in a text file: UNITY_PLAYERPREFS names it, else playerprefs.txt beside the program.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;
		static string _path;
		public static string path
		{
			get { return _path ?? (_path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.txt")); }
			set { _path = value; _values = null; }
		}
		static Dictionary<string, string> Values
		{
			get
			{
				if (_values != null) return _values;
				_values = new Dictionary<string, string>();
				if (File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						int i = line.IndexOf('=');
						if (i > 0) _values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return _values;
			}
		}
		public static bool HasKey(string k) { return Values.ContainsKey(k); }
		public static void DeleteKey(string k) { Values.Remove(k); }
		public static void DeleteAll() { Values.Clear(); }
		public static void SetString(string k, string v) { Values[k] = v ?? ""; }
		public static void SetInt(string k, int v) { Values[k] = v.ToString(); }
		public static void SetFloat(string k, float v) { Values[k] = v.ToString(System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string k, string d = "") { string v; return Values.TryGetValue(k, out v) ? v : d; }
		public static int GetInt(string k, int d = 0) { string v; int i; return Values.TryGetValue(k, out v) && int.TryParse(v, out i) ? i : d; }
		public static float GetFloat(string k, float d = 0) { string v; float f; return Values.TryGetValue(k, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : d; }
		public static void Save()
		{
			if (_values == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> p in _values) sb.Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value)).Append('\n');
			File.WriteAllText(path, sb.ToString());
		}
	}

	public static class Debug
	{
		public static void Log(object m) { Console.WriteLine(m); Host.Log(Convert.ToString(m)); }
		public static void Log(object m, Object context) { Log(m); }
		public static void LogWarning(object m) { Console.Error.WriteLine("Warning: " + m); Host.Log("Warning: " + m); }
		public static void LogWarning(object m, Object context) { LogWarning(m); }
		public static void LogError(object m) { Console.Error.WriteLine("Error: " + m); Host.Log("Error: " + m); }
		public static void LogError(object m, Object context) { LogError(m); }
		public static void LogException(Exception e) { LogError(e.ToString()); }
		/// <summary>
		/// The draw calls and Break do nothing here, while Unity draws these lines in the editor's
		/// Scene view and pauses the editor on Break.
		/// </summary>
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
		public static void DrawRay(Vector3 a, Vector3 b) { }
		public static void DrawRay(Vector3 a, Vector3 b, Color c) { }
		public static void Break() { }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return iPhoneSettings.uniqueIdentifier; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// Gives the machine name, where Unity gives the device's hardware model.
		/// </summary>
		public static string deviceModel { get { return Environment.MachineName; } }
	}

	public static class iPhoneSettings
	{
		public static string model { get { return Environment.MachineName; } }
		/// <summary>This machine's id: a hash of its name and user, as hex.</summary>
		public static string uniqueIdentifier
		{
			get
			{
				byte[] h = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(h).ToLowerInvariant();
			}
		}
	}

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}
}
