using System.Linq;

namespace PMod.Routes
{
    /// <summary>
    /// Starts as a copy of the 1438 tables, so its file can reorder them without changing the
    /// 1438 route.
    /// </summary>
    public class RouteRBA : Route
    {
        public RouteRBA() : base(Route1438.defaultRoute.ToDictionary(
            run => run.Key,
            run => run.Value.ToDictionary(mission => mission.Key, mission => (int[])mission.Value.Clone())))
        { }
    }
}
