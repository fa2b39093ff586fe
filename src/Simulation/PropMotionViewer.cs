/*
 * Draws debug line overlays for prop movement through the GL renderer. Each toggle method flips
 * its flag, adds or removes its batch callback as a renderer source, and forces a rerender. The
 * callbacks pass a map of color to vertex list, two vertices per segment, to GlBatch.AddSegments.
 * ComputeActivePropPaths gets the current mission's paths from PropMotion and adds each path's
 * segments plus one joining its last point to its first. ComputeRoamingPropZones draws three lines
 * from one fixed prop slot along vectors read from simulation memory, and this class owns the
 * vertex lists, which are cleared and refilled on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using PMod.Renderer;
using PMod.Gameplay;

namespace PMod.Simulation
{
    class PropMotionViewer : SingletonMonoBehaviour<PropMotionViewer>
    {
        static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        static SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        static GLRenderer glRenderer = SingletonMonoBehaviour<GLRenderer>.Instance;
        static WorldTextRenderer textRenderer = SingletonMonoBehaviour<WorldTextRenderer>.Instance;
        static PropMotion propMotion = SingletonMonoBehaviour<PropMotion>.Instance;

        /// <summary>
        /// Path segments are collected under one of these colors, and the map built in the
        /// constructor keys its lists by them.
        /// </summary>
        readonly Color ACTIVE_PATH_STEP = Color.green;
        readonly Color INACTIVE_PATH_STEP = Color.blue;

        Dictionary<Color, List<Vector3>> activePropPathsVertexMap;

        bool shouldDrawPaths = false;

        bool shouldDrawZones = false;
        /// <summary>
        /// Holds one two-point line per color, rebuilt by ComputeRoamingPropZones.
        /// </summary>
        Dictionary<Color, List<Vector3>> randomRoamVertexMap = new Dictionary<Color, List<Vector3>>()
        {
            { Color.red, new List<Vector3>() },
            { Color.blue, new List<Vector3>() },
            { Color.green, new List<Vector3>() },
        };

        /// <summary>
        /// Built in the constructor because a field initializer cannot refer to the instance color
        /// fields.
        /// </summary>
        public PropMotionViewer()
        {
            activePropPathsVertexMap = new Dictionary<Color, List<Vector3>>
            {
                { ACTIVE_PATH_STEP, new List<Vector3>() },
                { INACTIVE_PATH_STEP, new List<Vector3>() },
            };
        }

        /// <summary>
        /// The callback is added only when turning on and removed when turning off, so this method
        /// alone keeps it registered at most once.
        /// </summary>
        public void ToggleDrawPropPaths()
        {
            shouldDrawPaths = !shouldDrawPaths;
            if (shouldDrawPaths)
            {
                glRenderer.AddSource(BatchPropPaths);
            }
            else
            {
                glRenderer.RemoveSource(BatchPropPaths);
            }
            glRenderer.ForceRerender();
        }

        void BatchPropPaths(GlBatch batch)
        {
            batch.AddSegments(ComputeActivePropPaths());
        }

        public void ToggleDrawRoamMotion()
        {
            shouldDrawZones = !shouldDrawZones;
            if (shouldDrawZones)
            {
                glRenderer.AddSource(BatchRoamMotion);
            }
            else
            {
                glRenderer.RemoveSource(BatchRoamMotion);
            }
            glRenderer.ForceRerender();
        }

        void BatchRoamMotion(GlBatch batch)
        {
            batch.AddSegments(ComputeRoamingPropZones());
        }

        /// <summary>
        /// Returns null when zones are off, which only matters if this is called directly rather
        /// than through the registered callback.
        /// </summary>
        public Dictionary<Color, List<Vector3>> ComputeRoamingPropZones()
        {
            if (!shouldDrawZones)
            {
                return null;
            }

            var red = randomRoamVertexMap[Color.red];
            red.Clear();

            var blue = randomRoamVertexMap[Color.blue];
            blue.Clear();

            var green = randomRoamVertexMap[Color.green];
            green.Clear();

            // The prop in list slot 300 is the origin of all three lines, so the list needs more
            // than 300 entries and that slot must be filled.
            var trex = gWork.listProp[300];
            // Module offset of a block whose 16-byte vectors at +0x30, +0x40 and +0x50 are read
            // below; ReadVector keeps only the first three floats of each.
            const int TO_PROP_MOVE_MNG = 0x278BD8;
            var vec1 = simulationMemory.ReadVector(new SimulationValue
            {
                offset = TO_PROP_MOVE_MNG + 0x30,
                bytes = sizeof(float) * 4
            });
            var vec2 = simulationMemory.ReadVector(new SimulationValue
            {
                offset = TO_PROP_MOVE_MNG + 0x40,
                bytes = sizeof(float) * 4
            });
            var vec3 = simulationMemory.ReadVector(new SimulationValue
            {
                offset = TO_PROP_MOVE_MNG + 0x50,
                bytes = sizeof(float) * 4
            });

            red.Add(trex.transform.position);
            // Each line runs from the prop to the prop plus one eighth of the vector; a vector (8,
            // 0, 16) ends 1 unit along x and 2 along z.
            red.Add(trex.transform.position + vec1 / 8.0f);

            blue.Add(trex.transform.position);
            blue.Add(trex.transform.position + vec2 / 8.0f);

            green.Add(trex.transform.position);
            green.Add(trex.transform.position + vec3 / 8.0f);

            return randomRoamVertexMap;
        }

        public Dictionary<Color, List<Vector3>> ComputeActivePropPaths()
        {
            if (!shouldDrawPaths)
            {
                return null;
            }

            var activePropPathStep = activePropPathsVertexMap[ACTIVE_PATH_STEP];
            var inactivePropPathStep = activePropPathsVertexMap[INACTIVE_PATH_STEP];
            activePropPathStep.Clear();
            inactivePropPathStep.Clear();

            // Reads every active path from memory on each call, so the cost grows with the number
            // of props that have paths.
            var activePropPaths = propMotion.ActivePropPaths();
            foreach (var kv in activePropPaths)
            {
                var points = kv.Value.points;
                // Adds two vertices for each consecutive pair of points, so a 4-point path gives 3
                // segments here.
                for (int i = 0; i < points.Length - 1; i++)
                {
                    inactivePropPathStep.Add(points[i]);
                    inactivePropPathStep.Add(points[i + 1]);
                }

                // Closes the loop with a segment from the last point back to the first; a path
                // with no points would throw here.
                inactivePropPathStep.Add(points[0]);
                inactivePropPathStep.Add(points[points.Length - 1]);
            }

            return activePropPathsVertexMap;
        }
    }
}
