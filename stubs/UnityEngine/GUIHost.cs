// Stands in for the Unity engine's IMGUI event loop: runs the OnGUI passes of a frame, records the
// controls drawn in the Repaint pass, and hands each control what the host set for it (a click, a text,
// a value), matched by its number in draw order.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>One control drawn in the Repaint pass of the last frame.</summary>
	public class GUIControlRecord
	{
		public int index;			// number in draw order, counted over every recorded control of the pass
		public string kind;			// Button, Label, Box, TextField, TextArea, PasswordField, Toggle, Slider, Toolbar, Window, Texture
		public string text;			// caption, label text, current text (masked for a PasswordField), window title, texture name, toolbar captions joined with '|'
		public string value;		// Toggle "true"/"false", Slider value, Toolbar selected index; null for the others
		public string controlName;	// from GUI.SetNextControlName, or null
		public int windowId;		// id of the GUI.Window the control is drawn in, -1 outside windows
		public string windowTitle;	// title of that window, null outside windows
		internal string[] options;	// toolbar captions

		public override string ToString()
		{
			return "#" + index + " " + kind + (controlName != null ? " " + controlName : string.Empty) + " \"" + text + "\"" + (value != null ? " " + value : string.Empty);
		}
	}

	public static class GUIHost
	{
		/// <summary>The controls recorded in the last frame's Repaint pass, in draw order.</summary>
		public static List<GUIControlRecord> Controls = new List<GUIControlRecord>();

		// Host actions for the next frame, by control index.
		static HashSet<int> clicks = new HashSet<int>();
		static Dictionary<int, string> texts = new Dictionary<int, string>();
		static Dictionary<int, float> values = new Dictionary<int, float>();

		// State of the pass being run.
		static EventType passType = EventType.Ignore;
		static int counter;
		static string nextName;
		static List<GUIControlRecord> recording;
		internal static int windowId = -1;
		internal static string windowTitle;

		/// <summary>
		/// Runs the OnGUI passes of one frame as Unity does, calling callAllOnGUI once per event: a KeyDown
		/// pass for each key that went down this frame (keyCode, character), then Layout, then Repaint, which
		/// records the controls. The host actions are taken by the first pass that draws their control, so a
		/// click is seen once; actions whose control was not drawn are dropped at the end of the frame.
		/// </summary>
		public static void RunOnGUI(Action callAllOnGUI)
		{
			try
			{
				foreach (KeyCode k in Input.keysDownThisFrame)
				{
					Event e = new Event(EventType.KeyDown);
					e.keyCode = k;
					e.character = Input.characterFor(k);
					runPass(e, callAllOnGUI);
				}
				runPass(new Event(EventType.Layout), callAllOnGUI);
				recording = new List<GUIControlRecord>();
				runPass(new Event(EventType.Repaint), callAllOnGUI);
				Controls = recording;
			}
			finally
			{
				recording = null;
				passType = EventType.Ignore;
				Event.current = null;
				clicks.Clear();
				texts.Clear();
				values.Clear();
			}
		}

		static void runPass(Event e, Action callAllOnGUI)
		{
			Event.current = e;
			passType = e.type;
			counter = 0;
			nextName = null;
			windowId = -1;
			windowTitle = null;
			GUI.resetState();
			callAllOnGUI();
		}

		/// <summary>Next frame, control index returns true (Button), flips (Toggle), moves to the next tab (Toolbar) or takes keyboard focus (text fields).</summary>
		public static void Click(int index)
		{
			clicks.Add(index);
		}

		/// <summary>Next frame, the text field (TextField, TextArea, PasswordField) with this index returns text and takes keyboard focus.</summary>
		public static void SetText(int index, string text)
		{
			texts[index] = text;
		}

		/// <summary>Next frame, the Slider with this index returns value (clamped to its range), the Toolbar selects tab (int)value, the Toggle is on when value != 0.</summary>
		public static void SetValue(int index, float value)
		{
			values[index] = value;
		}

		/// <summary>
		/// Clicks the first Button or Toggle of the last frame whose text is text (exactly, else ignoring
		/// case), or selects the toolbar tab of that caption. Returns whether one was found.
		/// </summary>
		public static bool ClickText(string text)
		{
			foreach (StringComparison cmp in new StringComparison[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
			{
				foreach (GUIControlRecord r in Controls)
				{
					if ((r.kind == "Button" || r.kind == "Toggle") && string.Equals(r.text, text, cmp))
					{
						Click(r.index);
						return true;
					}
				}
				foreach (GUIControlRecord r in Controls)
				{
					if (r.options == null)
						continue;
					for (int i = 0; i < r.options.Length; i++)
					{
						if (string.Equals(r.options[i], text, cmp))
						{
							SetValue(r.index, i);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>Clears the recorded controls, pending actions, GUI state (focus, skin, colours) and the Input state (tests).</summary>
		public static void Reset()
		{
			Controls = new List<GUIControlRecord>();
			clicks.Clear();
			texts.Clear();
			values.Clear();
			passType = EventType.Ignore;
			recording = null;
			Event.current = null;
			GUI.resetState();
			GUI.focusedName = string.Empty;
			Input.Reset();
		}

		internal static bool clickPending()
		{
			return clicks.Count > 0;
		}

		/// <summary>Numbers the next control of the pass; a control that takes input also takes the name set by SetNextControlName.</summary>
		internal static int next(bool takesName, out string name)
		{
			name = null;
			if (takesName)
			{
				name = nextName;
				nextName = null;
			}
			return counter++;
		}

		internal static void setNextName(string name)
		{
			nextName = name;
		}

		internal static bool takeClick(int index)
		{
			return clicks.Remove(index);
		}

		internal static bool takeText(int index, ref string text)
		{
			string t;
			if (!texts.TryGetValue(index, out t))
				return false;
			texts.Remove(index);
			text = t;
			return true;
		}

		internal static bool takeValue(int index, ref float value)
		{
			float v;
			if (!values.TryGetValue(index, out v))
				return false;
			values.Remove(index);
			value = v;
			return true;
		}

		/// <summary>Adds the control to the frame's list when this is the Repaint pass.</summary>
		internal static GUIControlRecord record(int index, string kind, string text, string value, string name)
		{
			if (passType != EventType.Repaint || recording == null)
				return null;
			GUIControlRecord r = new GUIControlRecord();
			r.index = index;
			r.kind = kind;
			r.text = text;
			r.value = value;
			r.controlName = name;
			r.windowId = windowId;
			r.windowTitle = windowTitle;
			recording.Add(r);
			return r;
		}
	}
}
