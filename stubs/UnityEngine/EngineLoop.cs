// Stand-in frame driver (stub-only EngineLoop) and the Unity engine's Time and Application (UnityEngine): sends the engine's messages in frame order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Time {
        /// <summary>
        /// This stub fixes deltaTime at one sixtieth of a second every frame, unlike Unity, where
        /// it is the measured time of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static int frameCount => EngineLoop.FrameCount;
    }

    public static class Application {
        public static event Action quitting;
        /// <summary>
        /// This stub only raises quitting and the process carries on, unlike Unity's player, which
        /// also shuts down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class EngineLoop {
        public static int FrameCount;
        // Exceptions thrown by messages and coroutines: logged and kept, and the frame goes on, as in the engine.
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static bool inFrame;
        internal static readonly List<Component> components = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame() {
            inFrame = true;
            try {
                Time.deltaTime = 1f / 60f;
                Time.time += Time.deltaTime;
                InputQueue.BeginFrame();
                GUIRecorder.BeginFrame();
                GL.BeginFrame();
                SceneManager.CompletePending();
                foreach (MonoBehaviour b in Live()) if (!b.started) { b.started = true; Send(b, "Start"); }
                // Unity also sends FixedUpdate and LateUpdate each frame, but this loop sends
                // neither.
                foreach (MonoBehaviour b in Live()) if (b.started) Send(b, "Update");
                Physics.StepTriggers();
                Coroutine.StepAll();
                // Unity sends a Layout event to OnGUI ahead of each input and Repaint event, but
                // this stub sends none.
                foreach (Event e in InputQueue.TakeGuiEvents()) { Event.current = e; SendAll("OnGUI"); }
                Event.current = new Event { type = EventType.Repaint };
                SendAll("OnGUI");
                Event.current = null;
                foreach (Camera cam in components.OfType<Camera>().Where(Runs).ToList()) {
                    Camera.current = cam;
                    SendAll("OnRenderObject");
                }
                Camera.current = null;
                InputQueue.EndFrame();
            } finally {
                inFrame = false;
                FrameCount++;
            }
        }

        public static void RunFrames(int n) {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static void Reset() {
            foreach (GameObject g in GameObject.all) {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            GameObject.all.Clear();
            components.Clear();
            Coroutine.running.Clear();
            Component.constructing.Clear();
            SceneManager.Reset();
            Camera.current = null;
            FrameCount = 0;
            Time.time = 0f;
            Errors.Clear();
            inFrame = false;
            InputQueue.Reset();
            GUIRecorder.BeginFrame();
            GL.BeginFrame();
        }

        public static List<string> VisibleTexts() => components.OfType<UI.Text>()
            .Where(t => Runs(t) && !string.IsNullOrEmpty(t.text)).Select(t => t.text).ToList();

        private static bool Runs(Behaviour b) => Object.Alive(b) && b.enabled && b.gameObject.activeInHierarchy;

        // Checked one at a time, so a behaviour turned off earlier in the same pass is skipped.
        private static IEnumerable<MonoBehaviour> Live() {
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour b && Runs(b)) yield return b;
        }

        private static void SendAll(string message) {
            foreach (MonoBehaviour b in Live()) Send(b, message);
        }

        internal static void Report(Exception e) {
            Errors.Add(e);
            Debug.LogError(e.ToString());
        }

        // Calls the message method of any access if the type has one; an IEnumerator result runs as a coroutine (IEnumerator Start).
        internal static void Send(Component c, string message, params object[] args) {
            MethodInfo m = Message(c.GetType(), message);
            int count = m?.GetParameters().Length ?? 0;
            if (m == null || count > args.Length) return;
            try {
                object result = m.Invoke(c, count == 0 ? null : args);
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Report(e.InnerException);
            }
        }

        private static MethodInfo Message(Type type, string name) {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(flags).Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return messages[(type, name)] = m;
        }
    }
}
