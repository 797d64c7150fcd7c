// Stands in for the Unity engine: Resources.Load from <project>/Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string m_text;

		public TextAsset() { m_text = ""; }
		/// For the host, which makes TextAssets from the files in data/.
		public TextAsset(string text) { m_text = text ?? ""; }

		public string text { get { return m_text; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_text); } }
		public override string ToString() { return m_text; }
	}

	/// Resources.Load(path) looks for Resources/<path>.* under Application.dataPath (names compared
	/// without case, as Unity does): .prefab gives a GameObject, .png a Texture2D, .mat a Material,
	/// .txt/.xml/.csv a TextAsset. Loads are cached; nothing found gives null.
	/// A .prefab file is empty (a blank object named after the file) or lists, one a line, the component
	/// types to add, and child objects as "child <name> [tag] <Component>..." (a name "a/b" nests under
	/// child a; "quoted names" may hold spaces; '#' starts a comment line). The prefab is a template: not
	/// in the scene, never woken; Instantiate makes live copies.
	public static class Resources
	{
		static readonly string[] s_extensions = { ".prefab", ".png", ".mat", ".txt", ".xml", ".csv" };
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			Object o;
			string key = path.Replace('\\', '/').ToLowerInvariant();
			if (s_cache.TryGetValue(key, out o) && o) return o;
			string file = find(path);
			if (file == null) return null;
			o = loadFile(file);
			s_cache[key] = o;
			return o;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			return (object)o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		public static T Load<T>(string path) where T : Object { return Load(path) as T; }

		internal static void reset() { s_cache.Clear(); }

		static string find(string path)
		{
			string dir = Path.Combine(Application.dataPath, "Resources");
			string[] parts = path.Replace('\\', '/').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string next = null;
				if (Directory.Exists(dir))
					foreach (string d in Directory.GetDirectories(dir))
						if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; if (Path.GetFileName(d) == parts[i]) break; }
				if (next == null) return null;
				dir = next;
			}
			if (!Directory.Exists(dir)) return null;
			string name = parts[parts.Length - 1];
			string[] files = Directory.GetFiles(dir);
			foreach (string ext in s_extensions)
				foreach (string f in files)
					if (string.Equals(Path.GetExtension(f), ext, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
						return f;
			return null;
		}

		static Object loadFile(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Object o;
			if (ext == ".prefab") o = loadPrefab(name, File.ReadAllLines(file));
			else if (ext == ".png")
			{
				int w, h;
				if (!Png.readSize(File.ReadAllBytes(file), out w, out h)) w = h = 1;
				o = new Texture2D(w, h);
			}
			else if (ext == ".mat") o = new Material((Shader)null);
			else o = new TextAsset(File.ReadAllText(file));
			o.name = name;
			return o;
		}

		static GameObject loadPrefab(string name, string[] lines)
		{
			GameObject root = new GameObject(name, true);
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				List<string> words = split(line);
				GameObject target = root;
				int i = 0;
				if (words[0] == "child" && words.Count > 1)
				{
					string[] path = words[1].Split('/');
					Transform parent = root.m_transform;
					for (int p = 0; p < path.Length - 1 && parent != null; p++) parent = parent.Find(path[p]);
					target = new GameObject(path[path.Length - 1], true);
					target.m_transform.m_parent = parent ?? root.m_transform;
					target.m_transform.m_parent.m_children.Add(target.m_transform);
					i = 2;
					if (i < words.Count && PlayerLoop.findComponentType(words[i]) == null) target.tag = words[i++];
				}
				else if (words[0] == "tag" && words.Count == 2)
				{
					root.tag = words[1];
					continue;
				}
				object last = target.m_transform;
				for (; i < words.Count; i++)
				{
					int eq = words[i].IndexOf('=');
					if (eq > 0)
					{
						setMember(last, words[i].Substring(0, eq), words[i].Substring(eq + 1));
						continue;
					}
					Type t = PlayerLoop.findComponentType(words[i]);
					if (t == null) Debug.LogWarning("Prefab " + name + ": no component type named '" + words[i] + "'");
					else last = PlayerLoop.addComponent(target, t);
				}
			}
			return root;
		}

		/// A `member=value` word sets a field or property of the component before it on the line,
		/// or of the object's transform when it comes first; vectors are written x,y,z, and a component
		/// member takes the component of that type on the same object.
		static void setMember(object target, string member, string text)
		{
			Type type = target.GetType();
			FieldInfo f = type.GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			PropertyInfo p = f == null ? type.GetProperty(member) : null;
			Type valueType = f != null ? f.FieldType : p != null ? p.PropertyType : null;
			if (valueType == null) { Debug.LogWarning("Prefab: " + type.Name + " has no member '" + member + "'"); return; }
			object value;
			if (valueType == typeof(Vector3))
			{
				string[] c = text.Split(',');
				value = new Vector3(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture), float.Parse(c[2], CultureInfo.InvariantCulture));
			}
			else if (typeof(Component).IsAssignableFrom(valueType)) value = ((Component)target).gameObject.GetComponent(valueType);
			else if (valueType.IsEnum) value = Enum.Parse(valueType, text);
			else value = Convert.ChangeType(text, valueType, CultureInfo.InvariantCulture);
			if (f != null) f.SetValue(target, value); else p.SetValue(target, value);
		}

		static List<string> split(string line)
		{
			List<string> r = new List<string>();
			int i = 0;
			while (i < line.Length)
			{
				if (char.IsWhiteSpace(line[i])) { i++; continue; }
				if (line[i] == '"')
				{
					int end = line.IndexOf('"', i + 1);
					if (end < 0) end = line.Length;
					r.Add(line.Substring(i + 1, end - i - 1));
					i = end + 1;
					continue;
				}
				int s = i;
				while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
				r.Add(line.Substring(s, i - s));
			}
			return r;
		}
	}
}
