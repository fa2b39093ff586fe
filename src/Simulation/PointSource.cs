using UnityEngine;
using PMod.Score;

namespace PMod.Simulation
{
/// <summary>
/// Supplies a point's position at the moment it is read.
/// </summary>
internal interface PointSource
{
    Vector3 GetPoint();
}
}
