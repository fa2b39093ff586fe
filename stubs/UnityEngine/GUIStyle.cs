// Stand-in for the Unity engine's IMGUI styles (UnityEngine: GUIStyle, GUIStyleState, GUISkin, GUIContent): keeps the values set; CalcHeight is a plain estimate.
using System;

namespace UnityEngine {
    public class GUIContent {
        public static readonly GUIContent none = new GUIContent("");

        public string text { get; set; }

        public GUIContent(string text) {
            this.text = text;
        }
    }

    public class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle {
        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyleState normal { get; set; } = new GUIStyleState { textColor = new Color(0, 0, 0, 1) };
        public TextAnchor alignment { get; set; }
        /// <summary>
        /// Unity's default is 0, which means the font's own size, but here it is 12, and CalcHeight
        /// uses it directly.
        /// </summary>
        public int fontSize { get; set; } = 12;
        public FontStyle fontStyle { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset margin { get; set; } = new RectOffset(0, 0, 0, 0);
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public Font font { get; set; }

        public GUIStyle() {
        }

        public GUIStyle(GUIStyle other) {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            padding = Copy(other.padding);
            margin = Copy(other.margin);
            wordWrap = other.wordWrap;
            richText = other.richText;
            font = other.font;
        }

        // Lines ('\n' + 1, plus wrapped lines at about half a font size per character when
        // wordWrap) times 1.2 font sizes, plus the vertical padding.
        public float CalcHeight(GUIContent content, float width) {
            float lineWidth = Math.Max(width - padding.left - padding.right, 1);
            int lines = 0;
            foreach (string line in (content?.text ?? "").Split('\n')) {
                // Font and fontStyle are not read, and rich text tags count as characters, unlike
                // Unity, which measures the glyphs.
                int wrapped = wordWrap ? (int)Math.Ceiling(line.Length * fontSize * 0.5f / lineWidth) : 1;
                lines += Math.Max(wrapped, 1);
            }
            return lines * fontSize * 1.2f + padding.top + padding.bottom;
        }

        private static RectOffset Copy(RectOffset o) {
            return new RectOffset(o.left, o.right, o.top, o.bottom);
        }
    }

    public class GUISkin {
        public GUIStyle box { get; set; } = Make(TextAnchor.UpperCenter, 4, false);
        public GUIStyle label { get; set; } = Make(TextAnchor.UpperLeft, 3, true);
        public GUIStyle button { get; set; } = Make(TextAnchor.MiddleCenter, 4, false);
        public GUIStyle textField { get; set; } = Make(TextAnchor.UpperLeft, 3, false);
        public GUIStyle textArea { get; set; } = Make(TextAnchor.UpperLeft, 3, true);
        public GUIStyle verticalScrollbar { get; set; } = Make(TextAnchor.UpperLeft, 0, false);

        private static GUIStyle Make(TextAnchor alignment, int pad, bool wordWrap) {
            var style = new GUIStyle { alignment = alignment, padding = new RectOffset(pad, pad, pad, pad), wordWrap = wordWrap };
            style.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1);
            return style;
        }
    }
}
