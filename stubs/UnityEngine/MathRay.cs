// Stand-in for the Unity engine's Ray, RaycastHit and LayerMask (UnityEngine): plain values; the physics query itself is in Physics.
using System;

namespace UnityEngine {
    public struct Ray {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }   // settable here so Physics can fill it
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct LayerMask {
        // Unity's built-in layers, plus the game's own layers the mod asks for.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Prop", "StageObject" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
