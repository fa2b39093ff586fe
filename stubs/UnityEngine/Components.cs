// Stand-in for small Unity engine components (UnityEngine): Animator, Camera, Renderer, MeshRenderer, MeshFilter, LineRenderer; and UnityEngine.Events.UnityEvent. They keep the values set; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class Animator : Behaviour {
        internal string state;
        public float speed { get; set; } = 1f;
        public void Play(string stateName) { state = stateName; }
    }

    public sealed class Camera : Behaviour {
        public static Camera current { get; internal set; }
        /// <summary>
        /// Unity returns only an enabled camera tagged MainCamera, but this stub ignores tags and
        /// returns the first enabled camera on an active object.
        /// </summary>
        public static Camera main => EngineLoop.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);
        public float fieldOfView { get; set; } = 60f;

        // Plain perspective from the camera's transform onto Screen.width x Screen.height; z is the depth along the view.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Screen.height / 2f / MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector3(Screen.width / 2f + v.x * f / v.z, Screen.height / 2f + v.y * f / v.z, v.z);
        }
    }

    public class Renderer : Component {
        private Material _material;
        public bool enabled { get; set; } = true;
        public Material material { get => _material ??= new Material(Shader.Find("Standard")); set => _material = value; }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component { }

    public sealed class LineRenderer : Renderer {
        internal Vector3[] positions = new Vector3[0];
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }

        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}
