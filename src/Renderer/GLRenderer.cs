/*
 * Draws immediate-mode GL lines and triangles supplied by registered callbacks whenever a camera
 * renders objects. Each callback owns one GlBatch that it fills. Batches are cleared and refilled
 * only when the in-game control-frame counter changes or a rerender was forced; otherwise the
 * stored batches are drawn again. Nothing is drawn while physics is inactive or the counter is
 * zero unless a rerender is forced, and only the first player's follow camera gets the output.
 * VertexMap gathers coloured segment endpoints in pairs per colour, which GlBatch turns into
 * lines.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PMod.Gameplay;

namespace PMod.Renderer
{
    class GLRenderer: SingletonMonoBehaviour<GLRenderer>
    {
        /// <summary>
        /// Static initialisers, so these hold whatever each singleton's Instance was when this
        /// type's statics were first initialised.
        /// </summary>
        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        /// <summary>
        /// Created lazily on the first OnRenderObject call.
        /// </summary>
        private Material lineMaterial = null;

        // tricks to avoid rerendering every tick
        private int igtOnLastDraw = -1;
        /// <summary>
        /// Set by ForceRerender and cleared after a rebuild; while set, the next render both
        /// bypasses the physics and zero-counter skip and rebuilds every batch.
        /// </summary>
        private bool forceRerender = false;

        /// <summary>
        /// Keyed by the callback itself, so registering an equal delegate again replaces its batch
        /// with a fresh empty one instead of adding a second entry.
        /// </summary>
        private Dictionary<Action<GlBatch>, GlBatch> sources = new Dictionary<Action<GlBatch>, GlBatch>();

        public void ForceRerender()
        {
            forceRerender = true;
        }

        public void AddSource(Action<GlBatch> source)
        {
            // The new batch stays empty until the next rebuild, which needs a counter change or a
            // forced rerender.
            sources[source] = new GlBatch();
        }

        public void RemoveSource(Action<GlBatch> source)
        {
            // Removing a callback that was never added leaves the dictionary unchanged.
            sources.Remove(source);
        }

        private void InitLineMaterial() {
            // Blending by source alpha, no culling, no depth writes and a depth test of Always, so
            // primitives draw over scene geometry regardless of depth.
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            lineMaterial = new Material(shader);
            // HideAndDontSave keeps the runtime material out of the hierarchy and scene saves.
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
            lineMaterial.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            lineMaterial.SetInt("_Cull", (int) UnityEngine.Rendering.CullMode.Off);
            lineMaterial.SetInt("_ZWrite", 0);
            lineMaterial.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
        }

        public void OnRenderObject()
        {
            if (lineMaterial == null)
            {
                InitLineMaterial();
            }

            int igt = gameplay.CurrentGameTime().katamariControlFrames;
            // For example, with physics active at counter 120 nothing is forced; with the counter
            // at 0 or physics off, only a pending forced rerender gets past the next check.
            bool nothingToForce = !gameplay.ArePhysicsActive() || igt == 0;
            bool skip = !forceRerender && nothingToForce;
            if (skip) {
                return;
            }

            // Camera.current is the camera now rendering; if the player, entry or follow camera is
            // missing, the right side is null and never equals a real camera name, so the method
            // returns.
            if (Camera.current.name != gWork.player?[0]?.mFollowCamera?.name) {
                return;
            }
            
            // Binds the material before any GL call so all primitives below use its blend and
            // depth settings.
            lineMaterial.SetPass(0);
            GL.PushMatrix();
                // Immediate-mode output is not retained, so drawing runs on every accepted render
                // while rebuilding runs once per new counter value.
                bool shouldRerender = forceRerender || igt != igtOnLastDraw;
                if (shouldRerender) {
                    forceRerender = false;
                    igtOnLastDraw = igt;
                    // Sources append to their batches, so clearing first stops primitives from
                    // accumulating across rebuilds.
                    ClearBatches();
                    ComputeBatches();
                }
                
                DrawBatches();
            GL.PopMatrix();
        }

        private void ClearBatches()
        {
            foreach (var keyValue in sources)
            {
                keyValue.Value.Clear();
            }
        }

        private void ComputeBatches()
        {
            foreach (var keyValue in sources)
            {
                // Each callback fills only the batch stored under it.
                keyValue.Key(keyValue.Value);
            }
        }

        private void DrawBatches()
        {
            foreach(var keyValue in sources)
            {
                DrawBatch(keyValue.Value);
            }
        }

        /// <summary>
        /// Within a batch, lines, then line strips, then triangles, then triangle strips are drawn,
        /// each kind in its own Begin/End block.
        /// </summary>
        private void DrawBatch(GlBatch batch) 
        {
            DrawLines(batch);
            DrawLineStrips(batch);
            DrawTris(batch);
            DrawTriStrips(batch);
        }

        private void DrawLines(GlBatch batch)
        {
            GL.Begin(GL.LINES);

            foreach (GlLine line in batch.lines)
            {
                // GL.Color sets the colour for the vertices that follow, so each primitive takes
                // its own colour.
                GL.Color(line.color);
                GL.Vertex(TransformPoint(line.mat, line.p0));
                GL.Vertex(TransformPoint(line.mat, line.p1));
            }

            GL.End();
        }

        private void DrawLineStrips(GlBatch batch)
        {
            GL.Begin(GL.LINE_STRIP);

            foreach (GlLineStrip lineStrip in batch.lineStrips)
            {
                GL.Color(lineStrip.color);
                foreach (Vector3 point in lineStrip.points)
                {
                    GL.Vertex(TransformPoint(lineStrip.mat, point));
                }
            }

            GL.End();
        }

        /// <summary>
        /// A null matrix means the point is already in world space; otherwise the affine part of
        /// the matrix applies, e.g. a translation by (1,0,0) maps (0,0,0) to (1,0,0).
        /// </summary>
        private Vector3 TransformPoint(Matrix4x4? mat, Vector3 point) {
            return mat == null ? point : mat.Value.MultiplyPoint3x4(point);
        }

        private void DrawTris(GlBatch batch)
        {
            GL.Begin(GL.TRIANGLES);

            foreach (GlTri tri in batch.tris)
            {
                GL.Color(tri.color);
                GL.Vertex(TransformPoint(tri.mat, tri.p0));
                GL.Vertex(TransformPoint(tri.mat, tri.p1));
                GL.Vertex(TransformPoint(tri.mat, tri.p2));
            }

            GL.End();
        }

        private void DrawTriStrips(GlBatch batch)
        {
            GL.Begin(GL.TRIANGLE_STRIP);

            foreach (GlTriStrip triStrip in batch.triStrips)
            {
                GL.Color(triStrip.color);
                foreach (Vector3 vertex in triStrip.vertices)
                {
                    GL.Vertex(TransformPoint(triStrip.mat, vertex));
                }
            }

            GL.End();
        }

        /// <summary>
        /// Pushes and multiplies only when a matrix is given, so it must be paired with TryPopMat
        /// on the same argument to keep the GL stack balanced.
        /// </summary>
        private void TryPushMat(Matrix4x4? mat)
        {
            if (mat != null)
            {
                GL.PushMatrix();
                GL.MultMatrix(mat.Value);
            }
        }

        private void TryPopMat(Matrix4x4? mat)
        {
            if (mat != null)
            {
                GL.PopMatrix();
            }
        }

        /// <summary>
        /// Maps each colour to a flat point list in which every two consecutive points form one
        /// segment.
        /// </summary>
        public class VertexMap
        {
            /// <summary>
            /// Internal so GlBatch.AddCube can pass it straight to GlBatch.AddSegments.
            /// </summary>
            internal Dictionary<Color, List<Vector3>> points = new Dictionary<Color, List<Vector3>>();

            // Segment endpoints of the twelve edges of a cube
            private readonly Vector3[] BOX_SEGMENT_DELTAS = {

                // Top square
                new Vector3(1f, 1f, -1f), new Vector3(-1f, 1f, -1f),
                new Vector3(-1f, 1f, -1f), new Vector3(-1f, -1f, -1f),
                new Vector3(-1f, -1f, -1f), new Vector3(1f, -1f, -1f),
                new Vector3(1f, -1f, -1f), new Vector3(1f, 1f, -1f),

                // Bottom square
                new Vector3(1f, 1f, 1f), new Vector3(-1f, 1f, 1f),
                new Vector3(-1f, 1f, 1f), new Vector3(-1f, -1f, 1f),
                new Vector3(-1f, -1f, 1f), new Vector3(1f, -1f, 1f),
                new Vector3(1f, -1f, 1f), new Vector3(1f, 1f, 1f),

                // 4 rising lines connecting them
                new Vector3(1f, 1f, -1f), new Vector3(1f, 1f, 1f),
                new Vector3(-1f, 1f, -1f), new Vector3(-1f, 1f, 1f),
                new Vector3(-1f, -1f, -1f), new Vector3(-1f, -1f, 1f),
                new Vector3(1f, -1f, -1f), new Vector3(1f, -1f, 1f),
            };

            /// <summary>
            /// A supplied dictionary is stored by reference, so the caller and this map see the
            /// same lists.
            /// </summary>
            public VertexMap(Dictionary<Color, List<Vector3>> initPoints = null)
            {
                if (initPoints != null)
                {
                    points = initPoints;
                }
            }

            private List<Vector3> GetColorPoints(Color color)
            {
                List<Vector3> colorPoints;
                // Creates each colour's list once, on first use, and reuses it afterwards.
                if (!points.TryGetValue(color, out colorPoints))
                {
                    colorPoints = new List<Vector3>();
                    points.Add(color, colorPoints);
                }
                return colorPoints;
            }

            public void AddSegment(Color color, Vector3 p, Vector3 q)
            {
                List<Vector3> colorPoints = GetColorPoints(color);
                colorPoints.Add(p);
                colorPoints.Add(q);
            }

            /// <summary>
            /// Offsets are unit corners scaled by half sideLength, so the drawn edge is sideLength;
            /// with sideLength 1 the corners lie at center plus or minus 0.5.
            /// </summary>
            public void AddCube(Color color, Vector3 center, float sideLength)
            {
                List<Vector3> colorPoints = GetColorPoints(color);
                // 24 endpoints give 12 segments; with center (0,0,0) and sideLength 2 the first
                // runs from (1,1,-1) to (-1,1,-1).
                for(int i = 0; i < BOX_SEGMENT_DELTAS.Length; i++)
                {
                    colorPoints.Add(center + BOX_SEGMENT_DELTAS[i] * sideLength / 2);
                }
            }

            public void AddSegments(Color color, IEnumerable<Vector3> ps) {
                // Points are taken as pairs, so an odd count shifts the pairing of any later
                // points of that colour.
                GetColorPoints(color).AddRange(ps);
            }

            public void Clear()
            {
                // Empties each list but keeps the colour keys and their list objects.
                foreach (List<Vector3> list in points.Values)
                {
                    list.Clear();
                }
            }
        }
    }
}
