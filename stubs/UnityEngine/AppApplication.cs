// Stands in for the Unity engine: Application, PlayerPrefs (kept in a file under persistentDataPath),
// QualitySettings, RenderSettings, Debug and Gizmos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		/// Set by Quit(); the host stops its loop when it sees it.
		public static bool quitRequested;
		static string s_dataPath;

		public static void Quit() { quitRequested = true; }

		/// The folder named by GAME_DATA_DIR, else ~/.local/share/game-data; created when asked for.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// The project root: the first folder holding Game.csproj, walking up from the working folder,
		/// then from the program's folder.
		public static string dataPath
		{
			get
			{
				if (s_dataPath == null)
					s_dataPath = findProjectRoot(Directory.GetCurrentDirectory()) ?? findProjectRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
				return s_dataPath;
			}
		}

		static string findProjectRoot(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
			return null;
		}

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), "game-cache"); } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// A fixed value whatever system the host runs on; Unity reports the platform it is
		/// actually running on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage l;
				// Read from the .NET UI culture's English name, cut before " (", so "French
				// (France)" gives French; a name that matches no member gives Unknown.
				string n = CultureInfo.CurrentUICulture.EnglishName;
				int paren = n.IndexOf(" (");
				return Enum.TryParse(paren < 0 ? n : n.Substring(0, paren), out l) ? l : SystemLanguage.Unknown;
			}
		}
		/// <summary>
		/// A fixed string, unlike Unity, where it is the version of the running engine.
		/// </summary>
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static bool runInBackground;
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
		public static int targetFrameRate = -1;
		/// <summary>
		/// Fixed to one scene; in Unity these values come from the build's level list and the level
		/// currently loaded.
		/// </summary>
		public static int levelCount { get { return 1; } }
		public static int loadedLevel { get { return 0; } }
		public static string loadedLevelName { get { return "Main"; } }

		/// <summary>
		/// Prints the link instead of opening it; Unity opens it in the system's default browser.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

		/// Writes a PNG of blank (opaque black) pixels at the screen size. Backslashes count as folder separators, as
		/// on the platform the game was made for; the folder is made if missing.
		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 0); }
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			int w = Math.Max(1, Screen.width * scale), h = Math.Max(1, Screen.height * scale);
			string path = filename.Replace('\\', '/');
			if (!Path.IsPathRooted(path)) path = Path.Combine(dataPath, path);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			byte[] pixels = new byte[w * h * 4];
			for (int i = 3; i < pixels.Length; i += 4) pixels[i] = 255;
			File.WriteAllBytes(path, Png.encode(w, h, pixels));
		}

		internal static void reset()
		{
			quitRequested = false;
			runInBackground = false;
			backgroundLoadingPriority = ThreadPriority.Normal;
			targetFrameRate = -1;
		}
	}

	/// PNG writer (8-bit RGBA, no filtering).
	internal static class Png
	{
		static uint[] s_crcTable;

		internal static byte[] encode(int w, int h, byte[] rgba)
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				for (int y = 0; y < h; y++)
				{
					z.WriteByte(0);
					z.Write(rgba, y * w * 4, w * 4);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			putBE(ihdr, 0, (uint)w);
			putBE(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			chunk(png, "IHDR", ihdr);
			chunk(png, "IDAT", raw.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// Width and height from the IHDR of a PNG file; false if it is not one.
		internal static bool readSize(byte[] data, out int w, out int h)
		{
			w = h = 0;
			if (data.Length < 24 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return w > 0 && h > 0;
		}

		static void putBE(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			putBE(head, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = crc32(crc32(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
			byte[] c = new byte[4];
			putBE(c, 0, crc);
			s.Write(c, 0, 4);
		}

		static uint crc32(uint crc, byte[] b, int off, int len)
		{
			if (s_crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				s_crcTable = t;
			}
			for (int i = off; i < off + len; i++) crc = s_crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}

	/// Kept in prefs.txt under persistentDataPath, one "key=type:value" a line (backslash escapes),
	/// read on first use; Save() writes the file.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;

		static string file { get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); } }

		static Dictionary<string, object> values
		{
			get
			{
				if (s_values == null) s_values = load();
				return s_values;
			}
		}

		static Dictionary<string, object> load()
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			if (!File.Exists(file)) return d;
			foreach (string line in File.ReadAllLines(file))
			{
				int eq = line.IndexOf('=');
				if (eq < 0) continue;
				string key = unescape(line.Substring(0, eq)), rest = line.Substring(eq + 1);
				int colon = rest.IndexOf(':');
				if (colon < 0) continue;
				string type = rest.Substring(0, colon), v = unescape(rest.Substring(colon + 1));
				if (type == "int") d[key] = int.Parse(v, CultureInfo.InvariantCulture);
				else if (type == "float") d[key] = float.Parse(v, CultureInfo.InvariantCulture);
				else d[key] = v;
			}
			return d;
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
			{
				string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(escape(kv.Key)).Append('=').Append(type).Append(':').Append(escape(v)).Append('\n');
			}
			File.WriteAllText(file, sb.ToString());
		}

		static string escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
		}

		static string unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
				char n = s[++i];
				sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 'e' ? '=' : n);
			}
			return sb.ToString();
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		internal static void reset() { s_values = null; }
	}

	public static class QualitySettings
	{
		static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		const string kPrefsKey = "UnityGraphicsQuality";	// a standalone player keeps the level in its prefs
		static int s_level = -1;

		public static string[] names { get { return (string[])s_names.Clone(); } }
		public static int GetQualityLevel()
		{
			if (s_level < 0) s_level = Mathf.Clamp(PlayerPrefs.GetInt(kPrefsKey, 1), 0, s_names.Length - 1);
			return s_level;
		}
		/// <summary>
		/// applyExpensiveChanges is ignored, and only the stored level and its pref change; Unity
		/// applies the level's settings to rendering.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
			PlayerPrefs.SetInt(kPrefsKey, s_level);
		}

		internal static void reset() { s_level = -1; }
	}

	public static class RenderSettings
	{
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogStartDistance = 0f;
		public static float fogEndDistance = 300f;
	}

	/// Every log line goes to standard output.
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		/// <summary>
		/// The context is dropped; Unity uses it only to select the object in the Editor.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.Out.WriteLine("Exception: " + exception); }
	}

	/// Nothing is drawn.
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
	}
}
