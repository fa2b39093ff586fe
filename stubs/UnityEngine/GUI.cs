// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine: GUI, GUIUtility, TextEditor), plus the stub-only GUIRecorder listing what each frame drew.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class GUIRecord {
        public string Kind;
        public Rect Rect;
        public string Text;
    }

    // Controls record during Repaint only, so each frame's screen is listed once.
    public static class GUIRecorder {
        public static List<GUIRecord> Records = new List<GUIRecord>();

        public static void BeginFrame() {
            Records.Clear();
        }

        internal static void Record(string kind, Rect rect, string text) {
            Event e = Event.current;
            if (e != null && e.type == EventType.Repaint) {
                Records.Add(new GUIRecord { Kind = kind, Rect = rect, Text = text ?? "" });
            }
        }
    }

    public static class GUI {
        private static string nextControlName;

        public static GUISkin skin { get; set; } = new GUISkin();
        public static int depth { get; set; }

        public static void Box(Rect position, string text, GUIStyle style) {
            GUIRecorder.Record("Box", position, text);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style) {
            GUIRecorder.Record("Box", position, content?.text);
        }

        public static void Label(Rect position, string text, GUIStyle style) {
            GUIRecorder.Record("Label", position, text);
        }

        public static bool Button(Rect position, string text) {
            return Button(position, text, skin.button);
        }

        public static bool Button(Rect position, string text, GUIStyle style) {
            GUIUtility.ControlId("Button", position, TakeControlName());
            GUIRecorder.Record("Button", position, text);
            Event e = Event.current;
            // A release inside the rect counts as a click even if the press began elsewhere,
            // unlike Unity, where the button must have taken the press first.
            bool isClicked = e != null && e.type == EventType.MouseUp && position.Contains(e.mousePosition);
            if (isClicked) e.Use();
            return isClicked;
        }

        public static string TextField(Rect position, string text, GUIStyle style) {
            return EditText("TextField", position, text, -1, false);
        }

        public static string TextArea(Rect position, string text, GUIStyle style) {
            return EditText("TextArea", position, text, -1, true);
        }

        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) {
            return EditText("TextArea", position, text, maxLength, true);
        }

        // Controls are not offset by the view: returns the scroll position clamped to the view.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect,
                GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) {
            float maxX = Math.Max(viewRect.width - position.width, 0);
            float maxY = Math.Max(viewRect.height - position.height, 0);
            return new Vector2(Math.Clamp(scrollPosition.x, 0, maxX), Math.Clamp(scrollPosition.y, 0, maxY));
        }

        public static void SetNextControlName(string name) {
            nextControlName = name;
        }

        public static void FocusControl(string name) {
            GUIUtility.keyboardControl = GUIUtility.IdOfName(name);
        }

        public static string GetNameOfFocusedControl() {
            return GUIUtility.NameOfId(GUIUtility.keyboardControl);
        }

        private static string TakeControlName() {
            string name = nextControlName;
            nextControlName = null;
            return name;
        }

        // A press inside the rect focuses the control; while focused, typed characters are
        // appended and Backspace removes the last one. Single-line fields ignore newlines.
        private static string EditText(string kind, Rect position, string text, int maxLength, bool isMultiline) {
            text = text ?? "";
            string before = text;
            int id = GUIUtility.ControlId(kind, position, TakeControlName());
            Event e = Event.current;
            bool isFocused = GUIUtility.keyboardControl == id;
            if (e != null && e.type == EventType.MouseDown && position.Contains(e.mousePosition)) {
                GUIUtility.keyboardControl = id;
                isFocused = true;
                e.Use();
            } else if (e != null && e.type == EventType.KeyDown && isFocused) {
                // Unity inserts at the cursor and handles arrow keys, Delete and selection, but
                // here text is only appended or trimmed at its end, whatever cursorIndex holds.
                bool isTypable = e.character == '\n' ? isMultiline : e.character >= ' ';
                if (e.keyCode == KeyCode.Backspace) {
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    e.Use();
                } else if (isTypable) {
                    if (maxLength < 0 || text.Length < maxLength) text += e.character;
                    e.Use();
                }
            }
            if (isFocused) {
                var editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
                editor.text = text;
                if (text != before || editor.cursorIndex > text.Length) editor.MoveTextEnd();
            }
            GUIRecorder.Record(kind, position, text);
            return text;
        }
    }

    public static class GUIUtility {
        private static readonly Dictionary<string, int> idsByKey = new Dictionary<string, int>();
        private static readonly Dictionary<int, string> namesById = new Dictionary<int, string>();
        private static readonly Dictionary<(Type, int), object> stateObjects = new Dictionary<(Type, int), object>();

        // Id of the control with keyboard focus; 0 for none.
        public static int keyboardControl { get; set; }

        // The system clipboard: a plain string kept for the process.
        public static string systemCopyBuffer { get; set; } = "";

        public static object GetStateObject(Type t, int controlID) {
            if (!stateObjects.TryGetValue((t, controlID), out object state)) {
                state = Activator.CreateInstance(t);
                stateObjects[(t, controlID)] = state;
            }
            return state;
        }

        // Stable id per control: by name when named, else by kind and rect.
        internal static int ControlId(string kind, Rect rect, string name) {
            // Unity numbers controls by call order in each event, and a control name does not
            // change its id. Here two unnamed controls of one kind at the same rect share an id,
            // as do controls given the same name, and ids last until Reset.
            string key = name != null ? "name:" + name : $"{kind}:{rect.x},{rect.y},{rect.width},{rect.height}";
            if (!idsByKey.TryGetValue(key, out int id)) {
                id = idsByKey.Count + 1;
                idsByKey[key] = id;
                if (name != null) namesById[id] = name;
            }
            return id;
        }

        internal static int IdOfName(string name) {
            return idsByKey.TryGetValue("name:" + name, out int id) ? id : 0;
        }

        internal static string NameOfId(int id) {
            return namesById.TryGetValue(id, out string name) ? name : "";
        }

        internal static void BeginEvent(Event e) {
            if (e != null && e.type == EventType.MouseDown) keyboardControl = 0;
        }

        internal static void Reset() {
            idsByKey.Clear();
            namesById.Clear();
            stateObjects.Clear();
            keyboardControl = 0;
        }
    }

    public class TextEditor {
        public string text { get; set; } = "";
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }

        public void MoveTextEnd() {
            cursorIndex = selectIndex = text.Length;
        }
    }
}
