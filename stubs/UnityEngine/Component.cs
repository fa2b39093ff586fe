// Stand-in for the Unity engine's Component and Behaviour (UnityEngine): a component knows its GameObject from before its constructor body runs.
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        // AddComponent pushes the GameObject while the component is constructed.
        internal static readonly Stack<GameObject> constructing = new Stack<GameObject>();
        internal GameObject go;
        internal bool awoken;

        protected Component() {
            go = constructing.Count > 0 ? constructing.Peek() : null;
        }

        // Called by AddComponent on the new object before its constructor runs.
        internal virtual void BeforeConstruct() { }

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component {
        private bool _enabled = true;

        // OnEnable/OnDisable only once the component is attached, awake and its object active.
        public bool enabled {
            get => _enabled;
            set {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && Alive(this) && go.activeInHierarchy) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }
}
