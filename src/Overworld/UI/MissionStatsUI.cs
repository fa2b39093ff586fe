using PMod.Stats;
using PMod.UI;
using UnityEngine;

namespace PMod.Overworld.UI {
    // The shown run's PB, completions, attempts and playtime, as label/value rows
    public class MissionStatsUI : ImportPbUI {
        TextTable table;
        string[] entries = new string[0];

        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        ScoreRecorder scoreRecorder = SingletonMonoBehaviour<ScoreRecorder>.Instance;

        public MissionStatsUI() {
            // Room for the five rows of a completable run, below the mission title.
            int maxRows = 5;
            var entryText = ui.CreateOverworldText();
            entryText.fontSize = 25;
            entryText.alignment = TextAnchor.MiddleLeft;

            var boundaryDimensions = ui.GetOverworldBoundaryRect().GetDimensions();
            table = new TextTable(ui.GetOverworldPosition(0f, 0.91f), entryText, maxRows, 2,
                                  boundaryDimensions.y / 30f, boundaryDimensions.x / 4f);
        }

        public void Show(RunID runId) {
            entries = scoreRecorder.MissionStatsTable(runId);
            table.SetEntryValues(entries);
            table.SetVisibility(true);
        }

        public void Hide() {
            table.SetVisibility(false);
        }

        // The PB row turns into the typed value, "..." while nothing is typed yet.
        public void StartPbImport(RunID runId) {
            PbImportValueChange(new StringEventData { value = "", valid = false });
        }

        public void PbImportValueChange(StringEventData data) {
            foreach (var update in scoreRecorder.PbImportTableUpdates(data)) {
                if (update.Key < entries.Length) {
                    entries[update.Key] = update.Value;
                }
            }
            table.SetEntryValues(entries);
        }

        // The stats are read again, with the imported PB in them.
        public void ConfirmPbImport(RunID runId) {
            Show(runId);
        }

        public void CancelPbImport(RunID runId) {
            Show(runId);
        }
    }
}
