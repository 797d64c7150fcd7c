// Stands in for the Unity engine (UnityEngine.GUIContent): the text, image and tooltip a control shows.
namespace UnityEngine
{
	public class GUIContent
	{
		public static GUIContent none = new GUIContent(string.Empty);

		public string text = string.Empty;
		public Texture image;
		public string tooltip = string.Empty;

		public GUIContent() { }
		public GUIContent(string text) : this(text, null, string.Empty) { }
		public GUIContent(Texture image) : this(string.Empty, image, string.Empty) { }
		public GUIContent(string text, Texture image) : this(text, image, string.Empty) { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
		public GUIContent(Texture image, string tooltip) : this(string.Empty, image, tooltip) { }

		public GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text;
			this.image = image;
			this.tooltip = tooltip;
		}

		public GUIContent(GUIContent src)
		{
			text = src.text;
			image = src.image;
			tooltip = src.tooltip;
		}
	}
}
