/*
 * Keeps the two route objects, maps a route tag to one of them, and loads a route from a text
 * file, writing the route's current serialization when the file does not exist.
 */
using System.IO;

namespace PMod.Routes
{
    public class RouteLoader : SingletonMonoBehaviour<RouteLoader>
    {
        private const string ROUTE_DIR = "routes";
        private const string PATH_1438 = ROUTE_DIR + "/1438.txt";
        private const string PATH_RBA = ROUTE_DIR + "/rba.txt";

        public Route1438 route1438 = new Route1438();
        public RouteRBA routeRba = new RouteRBA();

        /// <summary>
        /// Unknown tags give null.
        /// </summary>
        public Route GetRoute(ROUTE_TAG tag)
        {
            switch (tag)
            {
                case ROUTE_TAG.RBA:
                    return routeRba;
                case ROUTE_TAG._1438:
                    return route1438;
                default:
                    return null;
            }
        }

        public void LoadRoute(Route route, string path)
        {
            // A missing file is created from the route's current state and leaves the route
            // unchanged; File.WriteAllText throws if the directory does not exist.
            if (!File.Exists(path))
            {
                File.WriteAllText(path, route.Serialize());
            }
            else
            {
                route.LoadInput(File.ReadAllText(path));
            }
        }
    }
}
