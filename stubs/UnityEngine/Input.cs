// Stand-in for the Unity engine's Input (UnityEngine), plus the stub-only InputQueue through which the host presses keys, types and clicks.
using System.Collections.Generic;

namespace UnityEngine {
    public static class Input {
        // Screen pixels with the origin at the bottom left, as in Unity.
        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Key state comes only from queued PressKey, ReleaseKey and TapKey actions applied at
        /// BeginFrame; Click adds no Mouse0 entry, so GetKey(KeyCode.Mouse0) stays false through a
        /// click, whereas Unity reports held mouse buttons through these calls.
        /// </summary>
        public static bool GetKey(KeyCode key) => InputQueue.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputQueue.down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputQueue.up.Contains(key);
        /// <summary>
        /// Counts only keys pressed through PressKey or TapKey, so a click or typed text leaves it
        /// false; Unity's anyKeyDown is also true on the frame a mouse button goes down.
        /// </summary>
        public static bool anyKeyDown => InputQueue.down.Count > 0;
    }

    // Host actions queue up and take effect at the next EngineLoop frame, in the order given.
    public static class InputQueue {
        private class Action {
            public KeyCode key;
            public bool? isDown;
            public bool isTap;
            public Event ev;
            public Vector3? mouse;
        }

        public static bool Control;

        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly List<Action> pending = new List<Action>();
        private static readonly List<KeyCode> releaseAfterFrame = new List<KeyCode>();
        private static List<Event> frameEvents = new List<Event>();

        public static void PressKey(KeyCode k) {
            pending.Add(new Action { key = k, isDown = true, ev = new Event { type = EventType.KeyDown, keyCode = k } });
        }

        public static void ReleaseKey(KeyCode k) {
            pending.Add(new Action { key = k, isDown = false, ev = new Event { type = EventType.KeyUp, keyCode = k } });
        }

        public static void TapKey(KeyCode k) {
            PressKey(k);
            pending[pending.Count - 1].isTap = true;
        }

        public static void TypeText(string s) {
            foreach (char c in s) {
                KeyCode k = c == '\n' ? KeyCode.Return : KeyCode.None;
                pending.Add(new Action { ev = new Event { type = EventType.KeyDown, keyCode = k, character = c } });
            }
        }

        // x, y in GUI coordinates (origin at the top left).
        public static void Click(float x, float y) {
            var at = new Vector2(x, y);
            pending.Add(new Action { mouse = ScreenPoint(x, y), ev = new Event { type = EventType.MouseDown, mousePosition = at } });
            pending.Add(new Action { ev = new Event { type = EventType.MouseUp, mousePosition = at } });
        }

        public static void MoveMouse(float x, float y) {
            pending.Add(new Action { mouse = ScreenPoint(x, y), ev = new Event { type = EventType.MouseMove, mousePosition = new Vector2(x, y) } });
        }

        public static void Scroll(float x, float y, float dy) {
            pending.Add(new Action {
                mouse = ScreenPoint(x, y),
                ev = new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(x, y), delta = new Vector2(0, dy) }
            });
        }

        public static void BeginFrame() {
            down.Clear();
            up.Clear();
            frameEvents = new List<Event>();
            foreach (Action a in pending) {
                if (a.isDown == true && held.Add(a.key)) down.Add(a.key);
                if (a.isDown == false && held.Remove(a.key)) up.Add(a.key);
                if (a.isTap) releaseAfterFrame.Add(a.key);
                if (a.mouse.HasValue) Input.mousePosition = a.mouse.Value;
                a.ev.modifiers = CurrentModifiers();
                frameEvents.Add(a.ev);
            }
            pending.Clear();
        }

        public static List<Event> TakeGuiEvents() {
            List<Event> events = frameEvents;
            frameEvents = new List<Event>();
            return events;
        }

        public static void EndFrame() {
            foreach (KeyCode k in releaseAfterFrame) ReleaseKey(k);
            releaseAfterFrame.Clear();
            down.Clear();
            up.Clear();
        }

        public static void Reset() {
            held.Clear();
            down.Clear();
            up.Clear();
            pending.Clear();
            releaseAfterFrame.Clear();
            frameEvents = new List<Event>();
            Control = false;
            Input.mousePosition = new Vector3(0, 0, 0);
            GUIUtility.Reset();
            GUIRecorder.Records.Clear();
        }

        private static Vector3 ScreenPoint(float x, float y) {
            return new Vector3(x, Screen.height - y, 0);
        }

        private static EventModifiers CurrentModifiers() {
            var m = EventModifiers.None;
            if (Control || held.Contains(KeyCode.LeftControl) || held.Contains(KeyCode.RightControl)) m |= EventModifiers.Control;
            if (held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift)) m |= EventModifiers.Shift;
            if (held.Contains(KeyCode.LeftAlt) || held.Contains(KeyCode.RightAlt)) m |= EventModifiers.Alt;
            return m;
        }
    }
}
