
namespace PMod.Routes
{
/// <summary>
/// The runs a route is split into; each has its own object list per mission.
/// </summary>
public enum RUN
{
    RUN_1,
    RUN_2,
    RUN_KINTARO,
    RUN_HOLY,
}
}
