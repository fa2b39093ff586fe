// Stand-in for the Unity engine's IMGUI Event, EventType and EventModifiers (UnityEngine): plain values; the host queues events through InputQueue.
using System;

namespace UnityEngine {
    public enum EventType {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5,
        ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12
    }

    [Flags]
    public enum EventModifiers {
        None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64
    }

    public class Event {
        private static Event currentEvent;

        // Setting the event being handled starts it for IMGUI (a mouse press drops keyboard focus
        // unless a text control under the mouse takes it back).
        public static Event current {
            get { return currentEvent; }
            set { currentEvent = value; GUIUtility.BeginEvent(value); }
        }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }

        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;

        public void Use() {
            type = EventType.Used;
        }
    }
}
