using System.Linq;
using PMod.Score;
using PMod.Stats;

namespace PMod.Save
{
    /// <summary>
    /// Attempts, completions, playtime, rerecords and PB of each run, kept in saveData.ilStats.
    /// </summary>
    public class ILStatsSave : SingletonMonoBehaviour<ILStatsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        // null if the run has no stats yet
        public ILStat FindILStat(RunID runId)
        {
            return saveFile.saveData.ilStats.Find(stat => stat.id.Equals(runId));
        }

        /// <summary>
        /// A run without stats gets empty ones that are not stored, so reading never adds rows.
        /// </summary>
        public ILStat FindILStatOrNew(RunID runId)
        {
            return FindILStat(runId) ?? ILStat.New(runId);
        }

        private ILStat FindOrAddILStat(RunID runId)
        {
            var stat = FindILStat(runId);
            if (stat == null)
            {
                stat = ILStat.New(runId);
                saveFile.saveData.ilStats.Add(stat);
            }
            return stat;
        }

        /// <summary>
        /// Counts the attempt and its playtime; a completed one may set the PB. Returns whether it
        /// did.
        /// </summary>
        public bool RecordAttempt(RunID runId, GameTime gameTime, bool completed, AbstractScore score, bool forcedPb = false)
        {
            var stat = FindOrAddILStat(runId);
            bool isPb = false;
            if (completed)
            {
                isPb = stat.RecordCompletedAttempt(gameTime, score, forcedPb);
            }
            else
            {
                stat.RecordEarlyExit(gameTime);
            }
            saveFile.WriteSaveFile();
            return isPb;
        }

        public int AttemptCount(RunID runId)
        {
            return FindILStat(runId)?.attempts ?? 0;
        }

        public void AddRerecords(RunID runId, int rerecords)
        {
            FindOrAddILStat(runId).AddRerecords(rerecords);
            saveFile.WriteSaveFile();
        }

        public bool HasPB(RunID runId)
        {
            return FindILStat(runId)?.HasPB() ?? false;
        }

        public string PBString(RunID runId)
        {
            return FindILStatOrNew(runId).PbScoreString();
        }

        /// <summary>
        /// True when the score at least equals the PB, or there is none; still true after the
        /// score itself became the PB.
        /// </summary>
        public bool IsPBOrTie(RunID runId, AbstractScore score)
        {
            var pbScore = FindILStat(runId)?.pbScore;
            return pbScore == null || pbScore.CompareTo(score) <= 0;
        }

        /// <summary>
        /// The PBs summed over the first run group holding the run, e.g. "Sum of ILs: 12:30", with
        /// "(7/9)" added while some runs lack a PB. Null when no group holds the run or nothing
        /// has a PB.
        /// </summary>
        public string SumOfILsEarthString(RunID runId)
        {
            var groupTag = RunGroupHelper.GetContainingGroups(runId).Cast<RUN_GROUP_TAG?>().FirstOrDefault();
            if (!groupTag.HasValue)
            {
                return null;
            }

            var runs = RunGroupHelper.GetInstance(groupTag.Value).Runs().ToList();
            var totals = new ILStatTotals();
            int pbCount = 0;
            foreach (var id in runs)
            {
                var stat = FindILStat(id);
                if (stat != null && stat.HasPB())
                {
                    totals.AddStat(stat);
                    pbCount++;
                }
            }

            if (totals.pbScore == null)
            {
                return null;
            }

            string sum = $"{PModStrings.GetLocalString("PMOD_001")}: {totals.pbScore.ToPrimaryString()}";
            return pbCount < runs.Count ? $"{sum} ({pbCount}/{runs.Count})" : sum;
        }
    }
}
