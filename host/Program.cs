// The start: a console program that does the engine's part for the game. It builds the scene,
// then reads one command a line on standard input and runs frames.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Length of one frame in seconds; wait turns seconds into frames by it.
	/// </summary>
	const float FRAME = 1f / 60f;

	static void frames(int n)
	{
		// Stops early once the game has asked to quit, so no frames run after the quit frame.
		for (int i = 0; i < n && !Application.quitRequested; i++)
			PlayerLoop.RunFrame();
	}

	static void screen()
	{
		foreach (GUIControlRecord c in GUIHost.Controls) {
			string line = "#" + c.index + " " + c.kind;
			if (!string.IsNullOrEmpty(c.controlName))
				line += " " + c.controlName;
			// Newlines in the text are shown as \n so each control stays on one line, e.g. #2
			// Button "Play".
			line += " \"" + (c.text ?? "").Replace("\n", "\\n") + "\"";
			if (!string.IsNullOrEmpty(c.value))
				line += " = " + c.value;
			if (!string.IsNullOrEmpty(c.windowTitle))
				line += "  [window " + c.windowTitle + "]";
			Console.WriteLine(line);
		}
	}

	static bool parseKey(string name, out KeyCode k)
	{
		if (Enum.TryParse<KeyCode>(name, true, out k))
			return true;
		Console.WriteLine("unknown key " + name);
		return false;
	}

	public static bool run(string line)
	{
		// At most three words, so the text of type N TEXT keeps its spaces.
		string[] w = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return true;
		KeyCode k;
		int n;
		switch (w[0]) {
		case "frames":
			frames(w.Length > 1 ? int.Parse(w[1]) : 1);
			break;
		case "wait":
			// Seconds are rounded up to whole frames: wait 0.51 gives 0.51 / (1/60) = 30.6, so 31
			// frames.
			frames((int)Math.Ceiling(float.Parse(w[1], CultureInfo.InvariantCulture) / FRAME));
			break;
		case "screen":
			screen();
			break;
		case "click":
			// Everything after the word click: a number clicks the control with that index, and
			// any other text clicks the control with that text, with its quotes removed.
			string target = line.Trim().Substring(5).Trim();
			if (int.TryParse(target, out n))
				GUIHost.Click(n);
			else if (!GUIHost.ClickText(target.Trim('"'))) {
				Console.WriteLine("no control \"" + target + "\"");
				break;
			}
			frames(1);
			break;
		case "type":
			GUIHost.SetText(int.Parse(w[1]), w.Length > 2 ? w[2] : "");
			frames(1);
			break;
		case "slide":
			GUIHost.SetValue(int.Parse(w[1]), float.Parse(w[2], CultureInfo.InvariantCulture));
			frames(1);
			break;
		case "key":
			// The key is held for one frame and released the next, so the game sees both the press
			// and the release.
			if (parseKey(w[1], out k)) {
				Input.HostSetKey(k, true);
				frames(1);
				Input.HostSetKey(k, false);
				frames(1);
			}
			break;
		case "hold":
			if (parseKey(w[1], out k))
				Input.HostSetKey(k, true);
			break;
		case "release":
			if (parseKey(w[1], out k))
				Input.HostSetKey(k, false);
			break;
		case "mouse":
			Input.HostMouseDelta(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
			frames(1);
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("commands: frames N, wait S, screen, click N|TEXT, type N TEXT, slide N VALUE, key NAME, hold NAME, release NAME, mouse DX DY, quit");
			break;
		}
		// False once the game has asked to quit, which ends the loop in Main.
		return !Application.quitRequested;
	}

	public static int Main(string[] args)
	{
		HostScene.build();
		string line;
		while ((line = Console.ReadLine()) != null) {
			try {
				if (!run(line))
					break;
			} catch (FormatException) {
				Console.WriteLine("bad arguments: " + line);
			}
		}
		// As the engine does on quit: tell the scripts, then keep the prefs.
		PlayerLoop.SendMessageToAll("OnApplicationQuit");
		PlayerPrefs.Save();
		return 0;
	}
}
