using System.Collections.Generic;
using PMod.Score;

namespace PMod.Splits
{
    /// <summary>
    /// The splits one attempt of a run reached, in order.
    /// </summary>
    public class SplitTimes
    {
        public RunID runId;
        public List<Split> splits = new List<Split>();

        // null when the attempt did not reach split i
        public GameTime GetTime(int i)
        {
            return i < splits.Count ? splits[i].time : null;
        }
    }
}
