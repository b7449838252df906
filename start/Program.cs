// The program's start: does the engine's part (the loop) and reads typed commands, one a line:
// tap X Y, key NAME, hold NAME N, wait N, look, quit (end of input quits too).
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Starts a game server with two salts, registers the scenes and loads Boot before reading any
/// command. Each command line is split into words and handed to Run, which feeds taps or keys into
/// Input and then advances the loop with Host.RunFrames, so the game only moves while a command
/// runs. Look reads the live state back out through reflection and GUI.lastFrame. After the loop
/// ends, Host quits before the server stops.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		// Only "Loaded level" lines from the frame log reach the console, so scene changes show
		// and other frame output is dropped.
		Host.frameLog += s => { if (s.StartsWith("Loaded level")) Console.WriteLine(s); };
		GameServer server = GameServer.Start(GameService.salt, GameServiceOLD.salt);
		Scenes.Register();
		Host.LoadFirst(Scenes.Boot);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// Runs of spaces or tabs count as one break, so "tap  10   20" gives three words, and
			// a blank line gives none.
			string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			// A bad number, a missing word or an unknown key name throws; its message is printed
			// after "? " and the next line is read.
			try
			{
				if (w[0] == "quit") break;
				Run(w);
			}
			catch (Exception e) { Console.WriteLine("? " + e.Message); }
		}
		Host.Quit();
		server.Stop();
		return 0;
	}

	static void Run(string[] w)
	{
		switch (w[0])
		{
			case "wait": Host.RunFrames(int.Parse(w[1])); break;
			case "tap":
				Vector2 p = new Vector2(Num(w[1]), Num(w[2]));
				Input.Tap(p);
				// GUI y counts from the top, so "tap 100 50" on a 600-pixel-high screen clicks the
				// GUI at (100, 550), while Input gets the unflipped point.
				GUI.Click(new Vector2(p.x, Screen.height - p.y));
				Host.RunFrames(3);
				break;
			case "key": Input.Press(Key(w[1])); Host.RunFrames(1); break;
			// "hold LeftArrow+Space 10" holds both keys for 10 frames, then runs those same 10
			// frames.
			case "hold": int n = int.Parse(w[2]); foreach (string k in w[1].Split('+')) Input.Hold(Key(k), n); Host.RunFrames(n); break;
			case "look": Console.Write(Look()); break;
			default: Console.WriteLine("? commands: tap X Y, key NAME, hold NAME N, wait N, look, quit"); break;
		}
	}
	static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	/// <summary>
	/// Names match without regard to case, so "space" finds KeyCode.Space.
	/// </summary>
	static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }

	/// <summary>The loaded scene, each active object that draws (name, position, text or sprite), what plays and what the GUI drew.</summary>
	public static string Look()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("scene: " + Application.loadedLevelName + " (frame " + Time.frameCount + ")");
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
		{
			Renderer r = (Renderer)o;
			if (!r.enabled) continue;
			Vector3 pos = r.transform.position;
			sb.Append("  ").Append(r.gameObject.name).Append(" at (").Append(pos.x.ToString("0.##", CultureInfo.InvariantCulture)).Append(", ")
				.Append(pos.y.ToString("0.##", CultureInfo.InvariantCulture)).Append(", ").Append(pos.z.ToString("0.##", CultureInfo.InvariantCulture)).Append(")");
			foreach (Component c in r.GetComponents<Component>())
			{
				string shown = Shown(c);
				if (shown != null) sb.Append(" ").Append(c.GetType().Name).Append(": ").Append(shown);
			}
			sb.AppendLine();
		}
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			AudioSource a = (AudioSource)o;
			foreach (AudioClip shot in a.playingOneShots) sb.AppendLine("  audio " + shot.name + " (one shot) on " + a.gameObject.name);
			if (a.isPlaying) sb.AppendLine("  audio " + a.clip.name + " on " + a.gameObject.name + " at " + a.time.ToString("0.##", CultureInfo.InvariantCulture) + " s, volume " + a.volume.ToString("0.##", CultureInfo.InvariantCulture));
		}
		foreach (GUI.Drawn d in GUI.lastFrame)
			if (d.color.a > 0)
				sb.AppendLine("  GUI " + (d.text != null ? "\"" + d.text + "\"" : d.texture != null ? "texture " + d.texture.name : "") + " at " + d.rect + (d.color.a < 1 ? " alpha " + d.color.a.ToString("0.##", CultureInfo.InvariantCulture) : ""));
		return sb.ToString();
	}
	/// <summary>A component's text, or its sprite animation's name.</summary>
	static string Shown(Component c)
	{
		// "text" is tried before "currentAnimationByName", and a readable property wins over a
		// field; only a string value is returned.
		foreach (string name in new[] { "text", "currentAnimationByName" })
		{
			PropertyInfo p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			FieldInfo f = c.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
			object v = p != null && p.CanRead ? p.GetValue(c) : f != null ? f.GetValue(c) : null;
			if (v is string) return "\"" + v + "\"";
		}
		return null;
	}
}
