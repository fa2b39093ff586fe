using PMod.Category;
using PMod.Score;

namespace PMod.Splits
{
    /// <summary>
    /// How a split is compared with the same split of another attempt.
    /// </summary>
    public class SplitCondition
    {
        public string id;
        public COMPARISON comparison;

        /// <summary>
        /// Frames behind the comparison (negative: ahead), counted in game time or in frames under
        /// the player's control.
        /// </summary>
        public int ComputeDelta(GameTime time, GameTime comparisonTime)
        {
            return comparison == COMPARISON.CONTROL
                ? time.katamariControlFrames - comparisonTime.katamariControlFrames
                : time.igtFrames - comparisonTime.igtFrames;
        }
    }

    /// <summary>
    /// The split sets of each collection. SWIRL_SIZES splits at every swirl, the area change a
    /// growing katamari triggers, named "Swirl 1", "Swirl 2"... in the order the attempt reaches
    /// them. No CUSTOM set is defined.
    /// </summary>
    public class SplitConditionsDB : SingletonMonoBehaviour<SplitConditionsDB>
    {
        const string SWIRL_SPLIT_ID = "Swirl {0}";

        /// <summary>
        /// Swirl splits exist for every run that can be completed; endless ones have none.
        /// </summary>
        public bool SplitsExist(SPLITS_COLL_TAG collectionTag, RunID runId)
        {
            return collectionTag == SPLITS_COLL_TAG.SWIRL_SIZES && CategoryHelper.CanCompleteCategory(runId.category);
        }

        // the split taken at the given swirl (1 for the first) of an attempt
        public string SwirlSplitId(int swirl)
        {
            return string.Format(SWIRL_SPLIT_ID, swirl);
        }

        // null when the run has no splits in the collection
        public SplitCondition GetSplitCondition(SPLITS_COLL_TAG collectionTag, RunID runId, string splitId)
        {
            return SplitsExist(collectionTag, runId) ? new SplitCondition { id = splitId, comparison = COMPARISON.IGT } : null;
        }
    }
}
