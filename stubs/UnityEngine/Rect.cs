// Stand-in for the Unity engine's Rect and RectOffset (UnityEngine): plain values.
namespace UnityEngine {
    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public override string ToString() =>
            $"(x:{Vector3.Fmt(x, "F2")}, y:{Vector3.Fmt(y, "F2")}, width:{Vector3.Fmt(width, "F2")}, height:{Vector3.Fmt(height, "F2")})";
    }

    public class RectOffset {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
