// Stands in for the Unity engine (UnityEngine.Input): keys and mouse read from what the host feeds,
// latched once per frame by BeginFrame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Held as the host last set them, in the order they went down.
		static List<KeyCode> hostKeys = new List<KeyCode>();
		static float hostDx, hostDy;

		// The state latched for the current frame.
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static List<KeyCode> down = new List<KeyCode>();
		static float mouseDx, mouseDy;
		static string typed = string.Empty;

		static Dictionary<string, KeyCode> names;

		/// <summary>Called by the player loop first in each frame: takes over the keys and the mouse delta the host fed.</summary>
		public static void BeginFrame()
		{
			down.Clear();
			up.Clear();
			foreach (KeyCode k in hostKeys)
			{
				if (!held.Contains(k))
					down.Add(k);
			}
			foreach (KeyCode k in held)
			{
				if (!hostKeys.Contains(k))
					up.Add(k);
			}
			held = new HashSet<KeyCode>(hostKeys);
			// A host click on a control is a left button released in this frame, as Unity's
			// buttons fire on mouse-up.
			if (GUIHost.clickPending() && !held.Contains(KeyCode.Mouse0))
				up.Add(KeyCode.Mouse0);

			mouseDx = hostDx;
			mouseDy = hostDy;
			hostDx = hostDy = 0;

			typed = string.Empty;
			foreach (KeyCode k in down)
			{
				char c = characterFor(k);
				if (c != '\0')
					typed += c;
			}
		}

		/// <summary>Host: the key (or mouse button, Mouse0..Mouse6) is held down or let go from the next frame on.</summary>
		public static void HostSetKey(KeyCode k, bool isDown)
		{
			if (isDown && !hostKeys.Contains(k))
				hostKeys.Add(k);
			else if (!isDown)
				hostKeys.Remove(k);
		}

		/// <summary>Host: mouse movement seen in the next frame only.</summary>
		public static void HostMouseDelta(float dx, float dy)
		{
			hostDx += dx;
			hostDy += dy;
		}

		/// <summary>Clears all host-fed and latched state (tests).</summary>
		public static void Reset()
		{
			hostKeys.Clear();
			held.Clear();
			up.Clear();
			down.Clear();
			hostDx = hostDy = mouseDx = mouseDy = 0;
			typed = string.Empty;
		}

		/// <summary>Keys that went down this frame, in the order pressed (the KeyDown events of the frame).</summary>
		internal static List<KeyCode> keysDownThisFrame
		{
			get { return down; }
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(keyFromName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(keyFromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(keyFromName(name)); }

		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>Characters typed this frame: "\b" for Backspace, "\n" for Return.</summary>
		public static string inputString { get { return typed; } }

		/// <summary>"Mouse X"/"Mouse Y" give the fed mouse delta of this frame; "Mouse ScrollWheel" is 0. Other names are not set up, as in an empty input manager.</summary>
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
			case "Mouse X":
				return mouseDx;
			case "Mouse Y":
				return mouseDy;
			case "Mouse ScrollWheel":
				return 0;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		/// <summary>The character a key types (shift gives capitals), or '\0'.</summary>
		internal static char characterFor(KeyCode k)
		{
			bool shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
			if (k >= KeyCode.A && k <= KeyCode.Z)
				return shift ? char.ToUpperInvariant((char)k) : (char)k;
			if ((int)k >= 32 && (int)k < 127)
				return (char)k;
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9)
				return (char)('0' + (k - KeyCode.Keypad0));
			switch (k)
			{
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
				return '\n';
			case KeyCode.Backspace:
				return '\b';
			case KeyCode.KeypadPeriod:
				return '.';
			case KeyCode.KeypadDivide:
				return '/';
			case KeyCode.KeypadMultiply:
				return '*';
			case KeyCode.KeypadMinus:
				return '-';
			case KeyCode.KeypadPlus:
				return '+';
			case KeyCode.KeypadEquals:
				return '=';
			}
			return '\0';
		}

		/// <summary>Unity's key names for the string overloads: "a", "1", "[1]", "up", "left shift", "f1", "mouse 0", ...</summary>
		static KeyCode keyFromName(string name)
		{
			if (names == null)
			{
				names = new Dictionary<string, KeyCode>();
				for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++)
					names[((char)k).ToString()] = k;
				for (int i = 0; i <= 9; i++)
				{
					names[i.ToString()] = KeyCode.Alpha0 + i;
					names["[" + i + "]"] = KeyCode.Keypad0 + i;
				}
				for (int i = 1; i <= 15; i++)
					names["f" + i] = KeyCode.F1 + (i - 1);
				for (int i = 0; i <= 6; i++)
					names["mouse " + i] = KeyCode.Mouse0 + i;
				foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				{
					if ((int)k > 32 && (int)k < 127 && !char.IsLetterOrDigit((char)k))
						names[((char)k).ToString()] = k;
				}
				string[] named = {
					"backspace", "Backspace", "tab", "Tab", "clear", "Clear", "return", "Return", "pause", "Pause",
					"escape", "Escape", "space", "Space", "delete", "Delete",
					"[.]", "KeypadPeriod", "[/]", "KeypadDivide", "[*]", "KeypadMultiply", "[-]", "KeypadMinus",
					"[+]", "KeypadPlus", "enter", "KeypadEnter", "equals", "KeypadEquals",
					"up", "UpArrow", "down", "DownArrow", "right", "RightArrow", "left", "LeftArrow",
					"insert", "Insert", "home", "Home", "end", "End", "page up", "PageUp", "page down", "PageDown",
					"numlock", "Numlock", "caps lock", "CapsLock", "scroll lock", "ScrollLock",
					"right shift", "RightShift", "left shift", "LeftShift", "right ctrl", "RightControl", "left ctrl", "LeftControl",
					"right alt", "RightAlt", "left alt", "LeftAlt", "right cmd", "RightCommand", "left cmd", "LeftCommand",
					"left super", "LeftWindows", "right super", "RightWindows", "alt gr", "AltGr",
					"help", "Help", "print screen", "Print", "sys req", "SysReq", "break", "Break", "menu", "Menu",
				};
				for (int i = 0; i < named.Length; i += 2)
					names[named[i]] = (KeyCode)Enum.Parse(typeof(KeyCode), named[i + 1]);
			}
			KeyCode key;
			if (names.TryGetValue(name, out key))
				return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
