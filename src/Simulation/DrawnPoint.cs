
/*
 * Groups a color source, a point source and a cube size per point.
 */
namespace PMod.Simulation
{
internal struct DrawnPoint
{
    public ColorSource color;
    public PointSource point;
    public float cubeSize;
}

}
