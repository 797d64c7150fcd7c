// Stands in for the Unity engine (UnityEngine.GUI, GUI.WindowFunction, ScaleMode): immediate-mode controls.
// Nothing is drawn; each control is numbered and recorded through GUIHost and returns what the host set.
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill, ScaleAndCrop, ScaleToFit
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;
		static GUISkin s_DefaultSkin;
		internal static string focusedName = string.Empty;

		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		/// <summary>The skin the controls use; null gives the default skin.</summary>
		public static GUISkin skin
		{
			get
			{
				if (s_Skin != null)
					return s_Skin;
				if (s_DefaultSkin == null)
					s_DefaultSkin = new GUISkin();
				return s_DefaultSkin;
			}
			set { s_Skin = value; }
		}

		/// <summary>Start of each OnGUI pass: default skin, white colours, identity matrix.</summary>
		internal static void resetState()
		{
			s_Skin = null;
			color = Color.white;
			contentColor = Color.white;
			matrix = Matrix4x4.identity;
		}

		// ---- focus and windows

		public static void SetNextControlName(string name) { GUIHost.setNextName(name); }
		public static void FocusControl(string name) { focusedName = name ?? string.Empty; }
		public static string GetNameOfFocusedControl() { return focusedName; }
		/// <summary>
		/// These three do nothing in this stub; in Unity they give a window keyboard focus, raise
		/// it above the other windows, and let the user drag it.
		/// </summary>
		public static void FocusWindow(int windowID) { }
		public static void BringWindowToFront(int windowID) { }
		public static void DragWindow() { }

		/// <summary>Runs func at once, so the controls inside are recorded as drawn in this window.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return doWindow(id, clientRect, func, text); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image) { return doWindow(id, clientRect, func, image == null ? string.Empty : image.name); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return doWindow(id, clientRect, func, caption(content)); }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return doWindow(id, clientRect, func, text); }

		static Rect doWindow(int id, Rect clientRect, WindowFunction func, string title)
		{
			string name;
			int i = GUIHost.next(false, out name);
			int outerId = GUIHost.windowId;
			string outerTitle = GUIHost.windowTitle;
			GUIHost.windowId = id;
			GUIHost.windowTitle = title;
			GUIHost.record(i, "Window", title, null, null);
			func(id);
			GUIHost.windowId = outerId;
			GUIHost.windowTitle = outerTitle;
			// The rect comes back unchanged in this stub, whereas Unity returns the window's rect
			// after any move by dragging.
			return clientRect;
		}

		// ---- scroll views

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return BeginScrollView(position, scrollPosition, viewRect, false, false);
		}

		/// <summary>The scroll position clamped to the part of viewRect that lies outside position.</summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			float maxX = Math.Max(0, viewRect.width - position.width);
			float maxY = Math.Max(0, viewRect.height - position.height);
			return new Vector2(Math.Min(Math.Max(scrollPosition.x, 0), maxX), Math.Min(Math.Max(scrollPosition.y, 0), maxY));
		}

		/// <summary>
		/// Empty in this stub; in Unity it ends the scroll view that BeginScrollView began, and the
		/// two calls must pair up.
		/// </summary>
		public static void EndScrollView() { }

		// ---- passive controls

		public static void Label(Rect position, string text) { doLabel(text); }
		public static void Label(Rect position, Texture image) { doLabel(caption(new GUIContent(image))); }
		public static void Label(Rect position, GUIContent content) { doLabel(caption(content)); }
		public static void Label(Rect position, string text, GUIStyle style) { doLabel(text); }
		public static void Label(Rect position, Texture image, GUIStyle style) { doLabel(caption(new GUIContent(image))); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { doLabel(caption(content)); }

		/// <summary>
		/// Like every control in this stub, a label ignores its rect and style, which Unity uses to
		/// place, draw and hit-test it.
		/// </summary>
		internal static void doLabel(string text)
		{
			string name;
			GUIHost.record(GUIHost.next(false, out name), "Label", text, null, null);
		}

		public static void Box(Rect position, string text) { doBox(text); }
		public static void Box(Rect position, GUIContent content) { doBox(caption(content)); }
		public static void Box(Rect position, string text, GUIStyle style) { doBox(text); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { doBox(caption(content)); }

		internal static void doBox(string text)
		{
			string name;
			int i = GUIHost.next(true, out name);
			GUIHost.record(i, "Box", text, null, name);
		}

		public static void DrawTexture(Rect position, Texture image) { doTexture(image); }
		/// <summary>
		/// The scale mode and alpha blending flag are ignored in this stub, while Unity uses them
		/// to fit and blend the texture in the rect.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { doTexture(image); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { doTexture(image); }

		static void doTexture(Texture image)
		{
			string name;
			GUIHost.record(GUIHost.next(false, out name), "Texture", image == null ? string.Empty : image.name, null, null);
		}

		// ---- buttons

		public static bool Button(Rect position, string text) { return doButton(text); }
		public static bool Button(Rect position, Texture image) { return doButton(caption(new GUIContent(image))); }
		public static bool Button(Rect position, GUIContent content) { return doButton(caption(content)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return doButton(text); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return doButton(caption(new GUIContent(image))); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return doButton(caption(content)); }

		/// <summary>True in the one pass of the frame that takes the host's click.</summary>
		internal static bool doButton(string text)
		{
			string name;
			int i = GUIHost.next(true, out name);
			bool clicked = GUIHost.takeClick(i);
			GUIHost.record(i, "Button", text, null, name);
			return clicked;
		}

		public static bool Toggle(Rect position, bool value, string text) { return doToggle(value, text); }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return doToggle(value, caption(content)); }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return doToggle(value, text); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return doToggle(value, caption(content)); }

		internal static bool doToggle(bool value, string text)
		{
			string name;
			int i = GUIHost.next(true, out name);
			float v = 0;
			if (GUIHost.takeClick(i))
				value = !value;
			else if (GUIHost.takeValue(i, ref v))
				value = v != 0;
			GUIHost.record(i, "Toggle", text, value ? "true" : "false", name);
			return value;
		}

		public static int Toolbar(Rect position, int selected, string[] texts) { return doToolbar(selected, texts); }
		public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style) { return doToolbar(selected, texts); }

		internal static int doToolbar(int selected, string[] texts)
		{
			string name;
			int i = GUIHost.next(true, out name);
			float v = 0;
			// In this stub a click moves the selection to the next entry and wraps at the end
			// (selected 2 of 3 entries becomes 0), whereas in Unity a click selects the button
			// under the pointer.
			if (GUIHost.takeClick(i) && texts.Length > 0)
				selected = (selected + 1) % texts.Length;
			else if (GUIHost.takeValue(i, ref v))
				selected = Math.Min(Math.Max((int)v, 0), texts.Length - 1);
			GUIControlRecord r = GUIHost.record(i, "Toolbar", string.Join("|", texts), selected.ToString(CultureInfo.InvariantCulture), name);
			if (r != null)
				r.options = texts;
			return selected;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return doSlider(value, leftValue, rightValue); }

		internal static float doSlider(float value, float leftValue, float rightValue)
		{
			string name;
			int i = GUIHost.next(true, out name);
			if (GUIHost.takeValue(i, ref value))
				value = Math.Min(Math.Max(value, Math.Min(leftValue, rightValue)), Math.Max(leftValue, rightValue));
			GUIHost.record(i, "Slider", string.Empty, value.ToString(CultureInfo.InvariantCulture), name);
			return value;
		}

		// ---- text fields

		public static string TextField(Rect position, string text) { return doText("TextField", text, '\0'); }
		public static string TextField(Rect position, string text, GUIStyle style) { return doText("TextField", text, '\0'); }
		public static string TextArea(Rect position, string text) { return doText("TextArea", text, '\0'); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return doText("TextArea", text, '\0'); }
		public static string PasswordField(Rect position, string password, char maskChar) { return doText("PasswordField", password, maskChar); }
		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return doText("PasswordField", password, maskChar); }

		/// <summary>Returns the host's text when set; setting or clicking the field gives it keyboard focus.</summary>
		internal static string doText(string kind, string text, char maskChar)
		{
			string name;
			int i = GUIHost.next(true, out name);
			bool clicked = GUIHost.takeClick(i);
			if (GUIHost.takeText(i, ref text) || clicked)
				focusedName = name ?? string.Empty;
			string shown = text ?? string.Empty;
			if (maskChar != '\0')
				shown = new string(maskChar, shown.Length);
			GUIHost.record(i, kind, shown, null, name);
			return text;
		}

		/// <summary>The content's text, else its image's name.</summary>
		internal static string caption(GUIContent content)
		{
			if (content == null)
				return string.Empty;
			if (!string.IsNullOrEmpty(content.text) || content.image == null)
				return content.text ?? string.Empty;
			return content.image.name;
		}
	}
}
