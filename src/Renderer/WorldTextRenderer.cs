/*
 * Shows text labels at world positions on screen through IMGUI, collected from registered source
 * functions. On each OnGUI call while physics is active, it rebuilds a cache of screen rectangles
 * when the control-frame counter changes, a rerender is requested or freeze is active; otherwise
 * it redraws the cached labels. Rebuilding projects each position through the first player's
 * follow camera and drops positions behind it. GlBatch, also here, holds the coloured primitives
 * that GLRenderer draws.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PMod.Gameplay;

namespace PMod.Renderer
{
    class WorldText
    {
        public Vector3 worldPosition;
        public string text;
    }

    /// <summary>
    /// Rectangle in GUI screen space, computed at rebuild time.
    /// </summary>
    class CachedSimulationText
    {
        public Rect rect;
        public string text;
    }

    class WorldTextRenderer: SingletonMonoBehaviour<WorldTextRenderer>
    {
        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        private int igtOnLastDraw = -1;
        private bool forceRerender = false;

        private List<CachedSimulationText> textCache = new List<CachedSimulationText>();
        /// <summary>
        /// A set, so adding an equal delegate twice keeps one entry.
        /// </summary>
        private HashSet<Func<IEnumerable<WorldText>>> sources = new HashSet<Func<IEnumerable<WorldText>>>();

        private readonly GUIStyle textStyle = new GUIStyle();

        public void AddSource(Func<IEnumerable<WorldText>> source)
        {
            sources.Add(source);
        }

        public void RemoveSource(Func<IEnumerable<WorldText>> source)
        {
            sources.Remove(source);
        }

        /// <summary>
        /// Makes the next OnGUI call rebuild even with an unchanged counter, but only while physics
        /// is active.
        /// </summary>
        public void RequestRerender()
        {
            forceRerender = true;
        }

        public void OnGUI()
        {
            // A requested rerender does not get past this check.
            if (!gameplay.ArePhysicsActive())
            {
                return;
            }

            // While freeze is active, every OnGUI call rebuilds the cache.
            if (gameplay.IsFreezeActive()) {
                forceRerender = true;
            }
            
            int igt = gameplay.CurrentGameTime().katamariControlFrames;
            bool nothingToForce = !gameplay.ArePhysicsActive() || igt == 0;
            bool skip = !forceRerender && nothingToForce;
            if (skip) {
                return;
            }

            bool shouldRerender = forceRerender || igt != igtOnLastDraw;
            if (shouldRerender) {
                forceRerender = false;
                igtOnLastDraw = igt;
                textCache.Clear();
                RebuildTextCache();
            }
            
            DrawTextCache();
        }
        
        private void RebuildTextCache()
        {
            foreach(var source in sources)
            {
                var texts = source();
                // A source returning null adds no labels.
                if (texts == null) {
                    continue;
                }

                var camera = gWork.player[0].mFollowCamera.GetComponent<Camera>();
                foreach (var text in texts)
                {
                    // Screen points have a bottom-left origin while GUI uses top-left, hence
                    // Screen.height - point.y below: at height 1080 a point at y 1000 is placed at
                    // 80.
                    var point = camera.WorldToScreenPoint(text.worldPosition);
                    // Positive when the point lies behind the camera: forward (0,0,1), camera at
                    // the origin and a point at (0,0,-5) give 5, so that label is skipped.
                    if (Vector3.Dot(camera.transform.forward, camera.transform.position - text.worldPosition) > 0)
                    {
                        continue;
                    }

                    textCache.Add(new CachedSimulationText
                    {
                        text = text.text,
                        rect = new Rect(point.x, Screen.height - point.y, 10f, 10f)
                    });
                }
            }
        }
        
        private void DrawTextCache()
        {
            foreach (var text in textCache)
            {
                GUI.Label(text.rect, text.text, textStyle);
            }
        }
    }

    class FixedTextRenderer
    {
    }

    /// <summary>
    /// Primitives that one GLRenderer source fills; GLRenderer clears it before each refill.
    /// </summary>
    public class GlBatch
    {
        public List<GlLine> lines = new List<GlLine>();
        public List<GlLineStrip> lineStrips = new List<GlLineStrip>();
        public List<GlTri> tris = new List<GlTri>();
        public List<GlTriStrip> triStrips = new List<GlTriStrip>();

        public void AddCube(Color color, Vector3 center, float sideLength)
        {
            // Builds a temporary map holding the cube's 12 edges and turns them into lines.
            var cube = new GLRenderer.VertexMap();
            cube.AddCube(color, center, sideLength);
            AddSegments(cube.points);
        }

        /// <summary>
        /// A vertex map's points (VertexMap.points, or a viewer's map of the same shape) as lines:
        /// each consecutive pair of a colour's list is one segment.
        /// </summary>
        public void AddSegments(Dictionary<Color, List<Vector3>> points)
        {
            foreach (var kv in points)
            {
                // A trailing unpaired point is ignored: a list of 5 gives pairs (0,1) and (2,3)
                // only.
                for (int i = 0; i + 1 < kv.Value.Count; i += 2)
                {
                    lines.Add(new GlLine { color = kv.Key, p0 = kv.Value[i], p1 = kv.Value[i + 1] });
                }
            }
        }

        public void Clear() {
            lines.Clear();
            lineStrips.Clear();
            tris.Clear();
            triStrips.Clear();
        }
    }
}
