using System.Collections.Generic;
using UnityEngine;

namespace PMod.Renderer
{
    // The primitives a GlBatch holds. A null mat means the points are already in world space;
    // otherwise GLRenderer transforms them by it.

    public struct GlLine
    {
        public Color color;
        public Matrix4x4? mat;
        public Vector3 p0;
        public Vector3 p1;
    }

    public struct GlLineStrip
    {
        public Color color;
        public Matrix4x4? mat;
        public IEnumerable<Vector3> points;
    }

    public struct GlTri
    {
        public Color color;
        public Matrix4x4? mat;
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
    }

    public struct GlTriStrip
    {
        public Color color;
        public Matrix4x4? mat;
        public Vector3[] vertices;
    }
}
