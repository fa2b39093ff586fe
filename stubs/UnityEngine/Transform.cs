// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine): parent/children and local values; world = parent world * local.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Transform : Component {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;

        public Vector3 position {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        /// <summary>
        /// Multiplies scales axis by axis and ignores rotation between levels. A child turned 90
        /// degrees about z under a parent scaled (2, 1, 1) gets (2, 1, 1) here, where Unity's
        /// lossyScale takes the rotation into account and gives (1, 2, 1). SetParent with
        /// worldPositionStays relies on this value too, so it differs from Unity in the same case.
        /// </summary>
        internal Vector3 lossyScale => _parent == null ? localScale : Mul(_parent.lossyScale, localScale);

        internal Vector3 TransformPoint(Vector3 p) {
            Vector3 q = localPosition + localRotation * Mul(localScale, p);
            return _parent == null ? q : _parent.TransformPoint(q);
        }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        internal static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        internal Transform Root() => _parent == null ? this : _parent.Root();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, _parent)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (p == null) gameObject.sceneName = Root().gameObject.sceneName;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            localScale = p == null ? scale : Divide(scale, p.lossyScale);
        }

        // The obsolete two-argument form: turns by angle degrees about a world axis through the object's own position.
        public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, axis) * rotation;

        // Path of child names separated by '/', direct children at each step, inactive ones included.
        public Transform Find(string n) {
            Transform t = this;
            foreach (string part in n.Split('/')) {
                t = t.children.FirstOrDefault(c => c.name == part);
                if ((object)t == null) return null;
            }
            return t;
        }

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : Array.IndexOf(gameObject.scene.GetRootGameObjects(), gameObject);

        // A UI graphic turns the plain Transform of its object into a RectTransform, keeping values and hierarchy.
        internal void BecomeRect() {
            GameObject g = gameObject;
            Component.constructing.Push(g);
            var r = new RectTransform();
            Component.constructing.Pop();
            r.localPosition = localPosition;
            r.localRotation = localRotation;
            r.localScale = localScale;
            r.awoken = true;
            r._parent = _parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = r;
            foreach (Transform c in children) { c._parent = r; r.children.Add(c); }
            children.Clear();
            g.components[g.components.IndexOf(this)] = r;
            EngineLoop.components[EngineLoop.components.IndexOf(this)] = r;
            g.transform = r;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform {
        internal RectTransform() { }
    }
}
