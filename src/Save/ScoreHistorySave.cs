/*
 * Keeps each completed attempt's score per run in saveData.scoreHistory and builds the
 * recent-scores list from it. RecordScore creates a run's history on its first score, appends the
 * entry and writes the whole save file. The readers never add a history: they treat a missing one
 * as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMod.Score;
using PMod.UI;

namespace PMod.Save
{
    /// <summary>
    /// The scores of one run's completed attempts, oldest first.
    /// </summary>
    public class RunScoreHistory
    {
        public RunID id;
        public List<ScoreHistoryEntry> entries = new List<ScoreHistoryEntry>();
    }

    /// <summary>
    /// Every completed attempt's score, kept in saveData.scoreHistory.
    /// </summary>
    public class ScoreHistorySave : SingletonMonoBehaviour<ScoreHistorySave>
    {
        /// <summary>
        /// Caps the rows shown whatever recentScoresShown is set to.
        /// </summary>
        const int MAX_RECENT_SCORES = 20;

        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        private RunScoreHistory FindHistory(RunID runId)
        {
            return saveFile.saveData.scoreHistory.Find(history => history.id.Equals(runId));
        }

        public void RecordScore(RunID runId, AbstractScore score, int attempt)
        {
            // Found by RunID equality, so each run keeps a single history.
            var history = FindHistory(runId);
            if (history == null)
            {
                history = new RunScoreHistory { id = runId };
                saveFile.saveData.scoreHistory.Add(history);
            }
            // attempt is the number shown after # in the recent list.
            history.entries.Add(new ScoreHistoryEntry { score = score, attempt = attempt });
            saveFile.WriteSaveFile();
        }

        public int GetScoreHistoryLength(RunID runId)
        {
            return FindHistory(runId)?.entries.Count ?? 0;
        }

        /// <summary>
        /// The latest scores, as many as modOptions.recentScoresShown (at most 20), newest at the
        /// bottom, each row "#attempt score".
        /// </summary>
        public ScrollableListData GetRecentScoresList(RunID runId)
        {
            var entries = FindHistory(runId)?.entries ?? new List<ScoreHistoryEntry>();
            // Example: with 7 entries and recentScoresShown 5, shown is 5 and Skip(2) keeps
            // entries 3 to 7; with only 3 entries, all 3 show.
            int shown = Math.Min(Math.Min(saveFile.saveData.modOptions.recentScoresShown, MAX_RECENT_SCORES), entries.Count);
            return new ScrollableListData
            {
                title = PModStrings.GetLocalString("PMOD_057"),
                rows = entries.Skip(entries.Count - shown).Select(entry => $"#{entry.attempt} {entry.score}").ToArray(),
                startAtBottom = true,
                tag = LIST_TAG.RECENT_SCORES,
            };
        }
    }
}
