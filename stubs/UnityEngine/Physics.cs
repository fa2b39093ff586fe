// Stand-in for the Unity engine's Physics, Collider and BoxCollider (UnityEngine): rays against the boxes of active objects, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public static class Physics {
        private static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        // Sends OnTriggerEnter(other) to a trigger's object when another box starts to overlap it.
        internal static void StepTriggers() {
            // Unlike Unity, no Rigidbody is needed, only the trigger's object gets the message
            // rather than both, and no OnTriggerStay or OnTriggerExit is sent.
            var boxes = EngineLoop.components.OfType<BoxCollider>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            foreach (BoxCollider trigger in boxes.Where(b => b.isTrigger)) {
                foreach (BoxCollider other in boxes) {
                    if (other.gameObject == trigger.gameObject || !Overlap(trigger, other)) continue;
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other))) continue;
                    foreach (Component c in trigger.gameObject.components.ToArray()) if (c is MonoBehaviour) EngineLoop.Send(c, "OnTriggerEnter", other);
                }
            }
            touching = now;
        }

        private static bool Overlap(BoxCollider a, BoxCollider b) {
            Vector3 ca = a.transform.TransformPoint(a.center), sa = Transform.Mul(a.size, a.transform.lossyScale);
            Vector3 cb = b.transform.TransformPoint(b.center), sb = Transform.Mul(b.size, b.transform.lossyScale);
            return Math.Abs(ca.x - cb.x) * 2 <= Math.Abs(sa.x) + Math.Abs(sb.x) && Math.Abs(ca.y - cb.y) * 2 <= Math.Abs(sa.y) + Math.Abs(sb.y)
                && Math.Abs(ca.z - cb.z) * 2 <= Math.Abs(sa.z) + Math.Abs(sb.z);
        }

        // Boxes are axis-aligned in world space after the object's position and scale (its rotation is ignored).
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            // queryTriggerInteraction is never read, so trigger boxes are hit like solid ones,
            // while Unity skips them for QueryTriggerInteraction.Ignore.
            Vector3 o = ray.origin, d = ray.direction;
            float len = MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            if (len == 0f) return 0;
            d = new Vector3(d.x / len, d.y / len, d.z / len);
            var hits = new List<RaycastHit>();
            foreach (BoxCollider box in EngineLoop.components.OfType<BoxCollider>()) {
                GameObject g = box.gameObject;
                if (!box.enabled || !g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                Vector3 c = box.transform.TransformPoint(box.center), s = Transform.Mul(box.size, box.transform.lossyScale);
                if (Hit(new[] { o.x, o.y, o.z }, new[] { d.x, d.y, d.z }, new[] { c.x, c.y, c.z }, new[] { s.x, s.y, s.z }, maxDistance, out float t, out Vector3 n))
                    hits.Add(new RaycastHit { point = new Vector3(o.x + d.x * t, o.y + d.y * t, o.z + d.z * t), normal = n, distance = t, collider = box });
            }
            // Sorted nearest first; Unity's RaycastNonAlloc fills the array in no set order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        // Slab test; a ray that starts inside a box does not hit it.
        private static bool Hit(float[] o, float[] d, float[] c, float[] s, float max, out float t, out Vector3 normal) {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            t = 0f;
            normal = default;
            for (int i = 0; i < 3; i++) {
                float lo = c[i] - Math.Abs(s[i]) / 2f, hi = c[i] + Math.Abs(s[i]) / 2f;
                if (d[i] == 0f) {
                    if (o[i] < lo || o[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Math.Min(tMax, t2);
            }
            if (axis < 0 || tMin > tMax || tMin < 0f || tMin > max) return false;
            t = tMin;
            var nv = new float[3];
            nv[axis] = d[axis] > 0f ? -1f : 1f;
            normal = new Vector3(nv[0], nv[1], nv[2]);
            return true;
        }
    }
}
