// Stands in for the Unity engine (UnityEngine.GUISkin): the set of styles the GUI controls draw with.
// A new skin holds styles like Unity's built-in one (labels and text areas wrap, buttons are padded).
namespace UnityEngine
{
	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = make("box", 6, 6, 6, 4, false);
		public GUIStyle label = make("label", 2, 2, 1, 2, true);
		public GUIStyle textField = make("textfield", 3, 3, 3, 3, false);
		public GUIStyle textArea = make("textarea", 3, 3, 3, 3, true);
		public GUIStyle button = make("button", 6, 6, 3, 3, false);
		public GUIStyle toggle = make("toggle", 15, 0, 3, 0, false);
		public GUIStyle window = make("window", 8, 8, 18, 8, true);
		public GUIStyle horizontalSlider = make("horizontalslider", 0, 0, 0, 0, false);
		public GUIStyle horizontalSliderThumb = make("horizontalsliderthumb", 0, 0, 0, 0, false);
		public GUIStyle scrollView = make("scrollview", 0, 0, 0, 0, false);

		static GUIStyle make(string name, int left, int right, int top, int bottom, bool wordWrap)
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			s.padding = new RectOffset(left, right, top, bottom);
			s.margin = new RectOffset(4, 4, 4, 4);
			s.wordWrap = wordWrap;
			s.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1);
			s.hover.textColor = s.active.textColor = s.focused.textColor = new Color(1, 1, 1, 1);
			return s;
		}
	}
}
