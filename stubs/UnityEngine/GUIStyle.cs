// Stands in for the Unity engine (UnityEngine.GUIStyle, GUIStyleState, TextAnchor, FontStyle): the look
// of a control. Text is measured with a fixed character width and line height taken from the font size.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	public enum FontStyle
	{
		Normal, Bold, Italic, BoldAndItalic
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = new Color(0, 0, 0, 1);

		public GUIStyleState() { }

		public GUIStyleState(GUIStyleState other)
		{
			background = other.background;
			textColor = other.textColor;
		}
	}

	public class GUIStyle
	{
		/// <summary>Font size used when fontSize is 0 (the font's own size).</summary>
		public const int defaultFontSize = 13;

		static GUIStyle s_None;
		static readonly Regex richTags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public GUIStyleState onActive = new GUIStyleState();
		public GUIStyleState onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset(0, 0, 0, 0);
		public RectOffset padding = new RectOffset(0, 0, 0, 0);
		public RectOffset margin = new RectOffset(0, 0, 0, 0);
		public RectOffset overflow = new RectOffset(0, 0, 0, 0);
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText;
		public float fixedWidth;
		public float fixedHeight;
		public bool stretchWidth = true;
		public bool stretchHeight;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = new GUIStyleState(other.normal);
			hover = new GUIStyleState(other.hover);
			active = new GUIStyleState(other.active);
			focused = new GUIStyleState(other.focused);
			onNormal = new GUIStyleState(other.onNormal);
			onHover = new GUIStyleState(other.onHover);
			onActive = new GUIStyleState(other.onActive);
			onFocused = new GUIStyleState(other.onFocused);
			border = copy(other.border);
			padding = copy(other.padding);
			margin = copy(other.margin);
			overflow = copy(other.overflow);
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
		}

		public static GUIStyle none
		{
			get
			{
				if (s_None == null)
					s_None = new GUIStyle();
				return s_None;
			}
		}

		/// <summary>Height of one line of text: 16 px at the default size of 13.</summary>
		public float lineHeight
		{
			get { return size * 16f / 13f; }
		}

		float size
		{
			get { return fontSize > 0 ? fontSize : defaultFontSize; }
		}

		/// <summary>Width of one character: 7 px at the default size of 13.</summary>
		float charWidth
		{
			get { return size * 7f / 13f; }
		}

		/// <summary>Size of the content on one line per text line, with the padding; fixedWidth/fixedHeight win when set.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = plainText(content).Split('\n');
			int longest = 0;
			foreach (string l in lines)
			{
				if (l.Length > longest)
					longest = l.Length;
			}
			float w = longest * charWidth;
			float h = lines.Length * lineHeight;
			if (content.image != null)
			{
				w += content.image.width;
				h = Math.Max(h, content.image.height);
			}
			w += padding.left + padding.right;
			h += padding.top + padding.bottom;
			if (fixedWidth > 0)
				w = fixedWidth;
			if (fixedHeight > 0)
				h = fixedHeight;
			return new Vector2(w, h);
		}

		/// <summary>Height of the content at the given width, wrapping words when wordWrap is set.</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0)
				return fixedHeight;
			if (!wordWrap)
				return CalcSize(content).y;
			float avail = width - padding.left - padding.right;
			if (content.image != null)
				avail -= content.image.width;
			int cols = Math.Max(1, (int)Math.Floor(avail / charWidth));
			int count = 0;
			foreach (string l in plainText(content).Split('\n'))
				count += wrappedLines(l, cols);
			float h = count * lineHeight;
			if (content.image != null)
				h = Math.Max(h, content.image.height);
			return h + padding.top + padding.bottom;
		}

		/// <summary>maxWidth is the one-line width; minWidth the longest word's when wordWrap is set, else the same.</summary>
		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			maxWidth = CalcSize(content).x;
			minWidth = maxWidth;
			if (wordWrap && fixedWidth <= 0)
			{
				int longest = 0;
				foreach (string word in plainText(content).Split(' ', '\n'))
				{
					if (word.Length > longest)
						longest = word.Length;
				}
				minWidth = longest * charWidth + padding.left + padding.right;
				if (content.image != null)
					minWidth += content.image.width;
			}
		}

		string plainText(GUIContent content)
		{
			string t = content.text ?? string.Empty;
			return richText ? richTags.Replace(t, string.Empty) : t;
		}

		/// <summary>Lines a text line takes when wrapped greedily at spaces into cols characters.</summary>
		static int wrappedLines(string line, int cols)
		{
			int n = 1;
			int cur = 0;
			foreach (string word in line.Split(' '))
			{
				int need = cur == 0 ? word.Length : cur + 1 + word.Length;
				if (need <= cols)
				{
					cur = need;
					continue;
				}
				if (cur > 0)
					n++;
				// A word longer than a line is broken across lines.
				n += Math.Max(0, word.Length - 1) / cols;
				cur = word.Length == 0 ? 0 : (word.Length - 1) % cols + 1;
			}
			return n;
		}

		static RectOffset copy(RectOffset o)
		{
			return new RectOffset(o.left, o.right, o.top, o.bottom);
		}

		public override string ToString()
		{
			return "GUIStyle '" + name + "'";
		}
	}
}
