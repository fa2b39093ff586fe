// Stand-in for the Unity engine's GameObject (UnityEngine): keeps its components, activity, layer and scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal string sceneName;
        private bool active = true;

        public int layer { get; set; }
        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            sceneName = SceneManager.activeName;
            all.Add(this);
            AddComponent<Transform>();
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => Alive(this) && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.Root().gameObject.sceneName);

        /// <summary>
        /// This stub matches the whole name only, but Unity's GameObject.Find also accepts a '/'
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            // The object exists, knows its GameObject and may register itself before its field
            // initialisers and constructor run (singletons that reach each other need that).
            Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.go = this;
            c.BeforeConstruct();
            Component.constructing.Push(this);
            try {
                type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes).Invoke(c, null);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            } finally {
                Component.constructing.Pop();
            }
            Attach(c);
            if (activeInHierarchy) Wake(c);
            return c;
        }

        internal void Attach(Component c) {
            c.go = this;
            if (c is Transform t && transform == null) transform = t;
            components.Add(c);
            EngineLoop.components.Add(c);
            if (c is UI.Graphic && !(transform is RectTransform)) transform.BecomeRect();
        }

        private static void Wake(Component c) {
            if (c.awoken) return;
            c.awoken = true;
            EngineLoop.Send(c, "Awake");
            if (c is Behaviour b && b.enabled && Alive(c) && c.gameObject.activeInHierarchy) EngineLoop.Send(c, "OnEnable");
        }

        public T GetComponent<T>() {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        // This object and its descendants, depth first in sibling order.
        internal IEnumerable<GameObject> Tree() {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Tree()) yield return g;
        }

        public void SetActive(bool value) {
            if (value == active) return;
            var tree = Tree().Select(g => (g, was: g.activeInHierarchy)).ToList();
            active = value;
            foreach (var (g, was) in tree) {
                if (was == g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray()) {
                    if (!Alive(c) || g.activeInHierarchy == was) continue;
                    if (!c.awoken) { if (!was) Wake(c); }
                    else if (c is Behaviour b && b.enabled) EngineLoop.Send(c, was ? "OnDisable" : "OnEnable");
                }
            }
        }

        internal void RemoveComponent(Component c) {
            if (c is Behaviour b && b.enabled && c.awoken && activeInHierarchy) EngineLoop.Send(c, "OnDisable");
            if (c.awoken) EngineLoop.Send(c, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
            EngineLoop.components.Remove(c);
        }

        internal void DestroyTree() {
            foreach (GameObject g in Tree().Reverse().ToList()) {
                foreach (Component c in g.components.ToArray()) if (!(c is Transform)) g.RemoveComponent(c);
                g.destroyed = true;
                g.transform.destroyed = true;
                all.Remove(g);
                EngineLoop.components.Remove(g.transform);
            }
            transform.parent?.children.Remove(transform);
        }

        // A copy of this object, its components (fields copied) and its children, woken like new ones.
        internal GameObject Clone(Transform parent) {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { layer = layer, active = false };
            if (transform is RectTransform) copy.transform.BecomeRect();
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components) {
                if (c is Transform) continue;
                // This makes a shallow copy of every field, private and unserialized ones
                // included, and runs no constructor. Lists and arrays stay shared with the
                // original, and references to objects in the copied tree still point at the
                // originals. Unity's Instantiate instead copies serialized fields and remaps
                // references inside the copied hierarchy.
                Component cc = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                cc.awoken = false;
                if (cc is MonoBehaviour mb) mb.started = false;
                copy.Attach(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            if (active) copy.SetActive(true);
            return copy;
        }
    }
}
