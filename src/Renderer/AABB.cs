using System;
using UnityEngine;

namespace PMod.Renderer
{
    /// <summary>
    /// An axis-aligned box between two corners.
    /// </summary>
    public struct AABB
    {
        public Vector3 min;
        public Vector3 max;

        /// <summary>
        /// The 12 edges as segment endpoint pairs: 4 around the min-y face, 4 around the max-y
        /// face, 4 joining them.
        /// </summary>
        Vector3[] EdgeSegments(Vector3 lo, Vector3 hi)
        {
            Vector3[] c = {
                new Vector3(lo.x, lo.y, lo.z), new Vector3(hi.x, lo.y, lo.z), new Vector3(hi.x, lo.y, hi.z), new Vector3(lo.x, lo.y, hi.z),
                new Vector3(lo.x, hi.y, lo.z), new Vector3(hi.x, hi.y, lo.z), new Vector3(hi.x, hi.y, hi.z), new Vector3(lo.x, hi.y, hi.z),
            };
            var segments = new Vector3[24];
            for (int i = 0; i < 4; i++)
            {
                int next = (i + 1) % 4;
                segments[i * 2] = c[i];
                segments[i * 2 + 1] = c[next];
                segments[8 + i * 2] = c[4 + i];
                segments[8 + i * 2 + 1] = c[4 + next];
                segments[16 + i * 2] = c[i];
                segments[16 + i * 2 + 1] = c[4 + i];
            }
            return segments;
        }

        public void Draw(GlBatch batch, Color color, Matrix4x4? mat = null)
        {
            Vector3[] segments = EdgeSegments(min, max);
            for (int i = 0; i < segments.Length; i += 2)
            {
                batch.lines.Add(new GlLine { color = color, mat = mat, p0 = segments[i], p1 = segments[i + 1] });
            }
        }

        /// <summary>
        /// The box grown by scaleFactor of its size about its centre, so its edges sit just
        /// outside the level geometry they bound. As segments: 12 endpoint pairs; otherwise the 8
        /// corners.
        /// </summary>
        public Vector3[] ToLevelGlVertices(bool renderAsSegments, float scaleFactor)
        {
            Vector3 grow = (max - min) * (scaleFactor / 2);
            Vector3 lo = min - grow;
            Vector3 hi = max + grow;
            if (renderAsSegments)
            {
                return EdgeSegments(lo, hi);
            }
            Vector3[] segments = EdgeSegments(lo, hi);
            var corners = new Vector3[8];
            for (int i = 0; i < 4; i++)
            {
                corners[i] = segments[i * 2];
                corners[4 + i] = segments[8 + i * 2];
            }
            return corners;
        }

        public override string ToString()
        {
            return String.Format("AABB(min={0}, max={1})", min.ToString("F3"), max.ToString("F3"));
        }
    }
}
