using UnityEngine;
using UnityEngine.UI;
using PMod.UI;
using PMod.Stats;

namespace PMod.Overworld
{
    /// <summary>
    /// Empty type with no members.
    /// </summary>
    internal class OverallStatsTable
    {
    }
}
