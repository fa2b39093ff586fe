// Stand-in for the Unity engine's rendering API (UnityEngine, UnityEngine.Rendering): Texture2D, Material, Shader, Font keep the values set; GL records primitives instead of drawing.
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CompareFunction { Always = 8 }
    public enum CullMode { Off = 0 }
}

namespace UnityEngine {
    public class Texture2D : Object {
        Color[] pixels;
        public int width { get; }
        public int height { get; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void SetPixels(Color[] colors) { colors.CopyTo(pixels, 0); }
        public void Apply() { }
    }

    public class Shader : Object {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Font : Object { }

    public class Material : Object {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;
        public int passSet = -1;   // stub-only: the last SetPass argument
        public Material(Shader shader) { this.shader = shader; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetInt(string name, int value) { ints[name] = value; }
        public int GetInt(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : Color.white;
        public bool SetPass(int pass) { passSet = pass; return true; }
    }

    // Stub-only: one primitive drawn through GL between Begin and End.
    public class GLPrimitive {
        public int mode;
        public Color color;
        public List<Vector3> vertices = new List<Vector3>();
    }

    public static class GL {
        public const int LINES = 1, LINE_STRIP = 2, TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7;
        public static List<GLPrimitive> Recorded = new List<GLPrimitive>();   // stub-only: this frame's primitives
        static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
        static Matrix4x4 model = Matrix4x4.identity;
        static UnityEngine.Color current = UnityEngine.Color.white;
        static GLPrimitive open;

        public static void BeginFrame() { Recorded.Clear(); stack.Clear(); model = Matrix4x4.identity; open = null; }
        public static void Begin(int mode) { open = new GLPrimitive { mode = mode, color = current }; }
        // A colour change after vertices starts a new run of the same mode, so each recorded
        // primitive holds the vertices of one colour.
        public static void Color(UnityEngine.Color c) {
            if (open != null && open.vertices.Count > 0 && !open.color.Equals(c)) { int mode = open.mode; End(); Begin(mode); }
            current = c;
            if (open != null) open.color = c;
        }
        // Vertices are recorded after the current model matrix (MultMatrix), i.e. in world space.
        public static void Vertex(Vector3 v) { open?.vertices.Add(model.MultiplyPoint(v)); }
        public static void Vertex3(float x, float y, float z) => Vertex(new Vector3(x, y, z));
        public static void End() { if (open != null) Recorded.Add(open); open = null; }
        public static void PushMatrix() => stack.Push(model);
        public static void PopMatrix() { if (stack.Count > 0) model = stack.Pop(); }
        public static void LoadOrtho() { model = Matrix4x4.identity; }
        public static void MultMatrix(Matrix4x4 m) { model = m; }   // as in Unity, this sets the model matrix
    }
}
