/*
 * Draws small colored cubes at world points through the GL renderer. Each point and its color come
 * from source objects that are queried again on every draw, so points read from simulation memory
 * follow the values in memory as they change. PointViewer registers one batch callback with the
 * renderer when the first point is added. It removes that callback when the points are cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using PMod.Renderer;

namespace PMod.Simulation
{
  interface PointSource { Vector3 GetPoint(); }

  class ConstantPointSource : PointSource
  {
    private Vector3 point;
    public ConstantPointSource(Vector3 point) { this.point = point; }
    public Vector3 GetPoint() { return point; } 
  }

  class SimWorldSpacePointSource : PointSource
  {
    private static SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
    private SimulationValue simValue;
    public SimWorldSpacePointSource(int offset) {
      simValue = new SimulationValue { offset = offset, bytes = 16 };
    } 
    /// <summary>
    /// The 16-byte vector is read anew on each call and scaled down by 100.
    /// </summary>
    public Vector3 GetPoint() { return simMemory.ReadVector(simValue) / 100.0f; }
  }

  class LinearCombPointSource : PointSource
  {
    private static SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
    private SimulationValue simValueA;
    private SimulationValue simValueB; 
    private float a, b;
    public LinearCombPointSource(float a, int offsetA, float b, int offsetB) {
      this.simValueA = new SimulationValue { offset = offsetA, bytes = 16 };
      this.simValueB = new SimulationValue { offset = offsetB, bytes = 16 };
      this.a = a;
      this.b = b;
    }
    public Vector3 GetPoint() {
      Vector3 pointA = simMemory.ReadVector(simValueA) / 100.0f;
      Vector3 pointB = simMemory.ReadVector(simValueB) / 100.0f;
      // Both vectors are scaled down by 100 before they are combined. For example, a = b = 0.5
      // gives the midpoint of the two points.
      return (a * pointA) + (b * pointB);
    }
  }


  interface ColorSource { Color GetColor(); }

  class ConstantColorSource : ColorSource
  {
    private Color color;
    public ConstantColorSource(Color color) { this.color = color; }
    public Color GetColor() { return color; }
  }

  class PointViewer : SingletonMonoBehaviour<PointViewer> {
    private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
    private static SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
    private static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
    private static PMod.Gameplay.PModGameplay gameplay = SingletonMonoBehaviour<PMod.Gameplay.PModGameplay>.Instance;
    private static Renderer.GLRenderer glRenderer = SingletonMonoBehaviour<Renderer.GLRenderer>.Instance;
    private static Renderer.WorldTextRenderer textRenderer = SingletonMonoBehaviour<Renderer.WorldTextRenderer>.Instance;

    private List<DrawnPoint> drawnPoints = new List<DrawnPoint>();

    public void AddPoint(PointSource point, ColorSource color) {
      // The callback is registered only when the list goes from empty to one point, so it is never
      // added twice.
      if (drawnPoints.Count == 0) {
        glRenderer.AddSource(BatchDrawnPoints);
      }
      drawnPoints.Add(new DrawnPoint { point = point, color = color });
      // A redraw is forced so the new point appears without waiting for another change.
      glRenderer.ForceRerender();
    }

    public void ClearPoints() {
      // The callback is removed only when points exist, which matches the single registration made
      // in AddPoint.
      if (drawnPoints.Count > 0) {
        glRenderer.RemoveSource(BatchDrawnPoints);
      }
      drawnPoints.Clear();
    }

    private float DefaultCubeSideLength() {
      // The cube side scales with the katamari diameter; a diameter of 100 gives a side of 0.1.
      return 0.001f * gWork.katamariDiameter[0];
    }

    private void BatchDrawnPoints(GlBatch batch) {
      float defaultSize = DefaultCubeSideLength();

      foreach (DrawnPoint drawn in drawnPoints) {
        Vector3 point = drawn.point.GetPoint();
        Color color = drawn.color.GetColor();
        // A cubeSize of zero or less falls back to the default side, which scales with the
        // katamari.
        float size = drawn.cubeSize > 0 ? drawn.cubeSize : defaultSize;
        Vector3 shift = new Vector3(size / 2, size / 2, size / 2);
        // The box is centered on the point and reaches half the side length along each axis in
        // both directions.
        AABB box = new AABB { min = point - shift, max = point + shift };
        box.Draw(batch, color);
      }
    }
  }

}
