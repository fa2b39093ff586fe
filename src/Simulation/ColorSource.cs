using UnityEngine;
using PMod.Score;

namespace PMod.Simulation
{
/// <summary>
/// Lets drawn points take their colour from a changing source.
/// </summary>
internal interface ColorSource
{
    Color GetColor();
}
}
