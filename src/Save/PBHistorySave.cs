using System;
using PMod.Score;
using PMod.Stats;

namespace PMod.Save
{
    /// <summary>
    /// Every PB in the order it was set, imported ones included, kept in saveData.pbHistory.
    /// </summary>
    public class PBHistorySave : SingletonMonoBehaviour<PBHistorySave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        public void RecordPb(RunID runId, AbstractScore score, int attemptCount, bool imported = false)
        {
            saveFile.saveData.pbHistory.Add(new PBHistoryEntry(runId, score, DateTimeOffset.Now, attemptCount, imported));
            saveFile.WriteSaveFile();
        }
    }
}
