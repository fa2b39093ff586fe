using PMod.Gameplay;
using PMod.Overworld;
using PMod.Splits;

namespace PMod.Save
{
    /// <summary>
    /// Takes the splits of the attempt being played and keeps each run's PB splits in
    /// saveData.splits. The attempt's loaded area is followed, so each swirl adds a split.
    /// </summary>
    public class SplitsSave : SingletonMonoBehaviour<SplitsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        SplitConditionsDB splitConditionsDB = SingletonMonoBehaviour<SplitConditionsDB>.Instance;
        // Looked up on use: gameplay creates the recorder while it is being made, which creates this.
        PModGameplay gameplay => SingletonMonoBehaviour<PModGameplay>.Instance;
        PModOverworld overworld => SingletonMonoBehaviour<PModOverworld>.Instance;

        SplitTimes playedSplits;
        int startArea;

        /// <summary>
        /// The run recorded last and the saved splits it was compared with, before it could
        /// replace them.
        /// </summary>
        RunID lastRecordedRunId;
        SplitTimes lastComparison;

        public SplitsSave()
        {
            var id = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, id, 0, OnPhysicsStart);
            eventBus.On(VOID_EVENT.GAME_AREA_CHANGED, id, 0, OnAreaChanged);
        }

        void OnPhysicsStart()
        {
            playedSplits = new SplitTimes { runId = gameplay.ActiveRunID().StatRunID() };
            startArea = gameplay.CurrentLoadArea();
        }

        void OnAreaChanged()
        {
            if (playedSplits == null || !gameplay.ArePhysicsActive()
                || !splitConditionsDB.SplitsExist(overworld.ActiveSplitsCollectionTag(), playedSplits.runId))
            {
                return;
            }

            // Only a new furthest area counts, so going back and forth splits once.
            int swirls = gameplay.CurrentLoadArea() - startArea;
            while (playedSplits.splits.Count < swirls)
            {
                string splitId = splitConditionsDB.SwirlSplitId(playedSplits.splits.Count + 1);
                playedSplits.splits.Add(new Split { id = splitId, time = gameplay.CurrentGameTime() });
            }
        }

        // The splits of the attempt being played, or of the last one; null before any attempt.
        public SplitTimes LastPlayedSplits()
        {
            return playedSplits;
        }

        // null if the run has no saved splits
        public SplitTimes GetSavedSplits(RunID runId)
        {
            return saveFile.saveData.splits.Find(times => times.runId.Equals(runId));
        }

        /// <summary>
        /// For the run recorded last, the splits it was compared with (null on its first PB);
        /// for any other run, its saved splits.
        /// </summary>
        public SplitTimes GetLastComparisonSplits(RunID runId)
        {
            return runId.Equals(lastRecordedRunId) ? lastComparison : GetSavedSplits(runId);
        }

        /// <summary>
        /// Called at the end of an attempt: a PB attempt's splits become the saved ones.
        /// </summary>
        public void RecordSplits(bool isPb)
        {
            if (playedSplits == null)
            {
                return;
            }

            lastRecordedRunId = playedSplits.runId;
            lastComparison = GetSavedSplits(lastRecordedRunId);
            if (isPb)
            {
                saveFile.saveData.splits.Remove(lastComparison);
                saveFile.saveData.splits.Add(playedSplits);
                saveFile.WriteSaveFile();
            }
        }
    }
}
