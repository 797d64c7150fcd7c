// Stands in for the Unity engine (UnityEngine.GUILayout, GUILayoutOption): automatically laid out controls.
// No layout is computed; the controls are recorded and answered as GUI's are.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal string type;
		internal float value;

		internal GUILayoutOption(string type, float value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }

		/// <summary>
		/// Layout groups do nothing in this stub: nothing is measured or placed, and an End call
		/// without its Begin passes silently, whereas Unity reports an error for an unmatched
		/// group.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		/// <summary>The content size is not known, so the position comes back as given.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		/// <summary>
		/// The style and options are ignored here, unlike Unity, which sizes and draws the control
		/// by them; only the caption text reaches the GUI recording.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) { GUI.doLabel(text); }
		public static void Label(Texture image, params GUILayoutOption[] options) { GUI.doLabel(GUI.caption(new GUIContent(image))); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.doLabel(GUI.caption(content)); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.doLabel(text); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUI.doLabel(GUI.caption(new GUIContent(image))); }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.doLabel(GUI.caption(content)); }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.doButton(text); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.doButton(GUI.caption(new GUIContent(image))); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.doButton(GUI.caption(content)); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.doButton(text); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUI.doButton(GUI.caption(new GUIContent(image))); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.doButton(GUI.caption(content)); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.doToggle(value, text); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.doToggle(value, text); }

		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.doText("TextField", text, '\0'); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.doText("TextField", text, '\0'); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return GUI.doText("PasswordField", password, maskChar); }
		public static string PasswordField(string password, char maskChar, GUIStyle style, params GUILayoutOption[] options) { return GUI.doText("PasswordField", password, maskChar); }

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.doSlider(value, leftValue, rightValue); }
	}
}
