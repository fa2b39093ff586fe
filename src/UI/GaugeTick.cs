using UnityEngine;
using PMod.DataStructures;

namespace PMod.UI
{
/// <summary>
/// centerRatio sets where the tick sits along the gauge; thickness is an int.
/// </summary>
internal struct GaugeTick
{
    public float centerRatio;
    public int thickness;
    public Color color;
    public Rect rect;
    public Texture2D texture;
}
}
