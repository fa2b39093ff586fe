using System.Collections.Generic;

namespace PMod.Guide
{
    /// <summary>
    /// A route guide: the steps RouteGuide runs in order.
    /// </summary>
    public struct RouteGuideData
    {
        public List<GuideStep> steps;
    }
}
