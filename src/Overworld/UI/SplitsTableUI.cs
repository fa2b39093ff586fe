/*
 * Fills a three-column table of split name, time and delta for the hovered mission. Show picks
 * what to compare. When the last played run is the one hovered, its splits go against the saved
 * comparison. Otherwise the saved comparison is shown alone, and nothing is shown when neither
 * exists. LoadSplits then checks that split conditions exist for the active collection, builds the
 * flat entry array row by row and turns the header on; ShowNoSplits only hides both.
 */
using PMod.Save;
using PMod.Splits;
using PMod.Score;
using PMod.Gameplay;
using PMod.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    // Table of the splits of the hovered mission against the comparison splits
    public class SplitsTableUI : OverworldUI {
        Text header;
        TextTable table;

        PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        SplitConditionsDB splitConditionsDB = SingletonMonoBehaviour<SplitConditionsDB>.Instance;
        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        SplitsSave splitsSave = SingletonMonoBehaviour<SplitsSave>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;

        enum TABLE_COLUMN {
            SPLIT_ID = 0,
            DELTA = 1,
            TIME = 2,
        }

        public SplitsTableUI() {
            Init();
        }

        void Init() {
            float headerY = 0.74f;
            float tableY = headerY - 0.05f;
            int maxEntries = 20;
            int headerFontSize = 35;
            int entryFontSize = 25;

            header = ui.CreateOverworldText();
            header.fontSize = headerFontSize;
            header.alignment = TextAnchor.MiddleLeft;
            header.transform.position = ui.GetOverworldPosition(0f, headerY);
            header.text = PModStrings.GetLocalString("PMOD_052");
            header.enabled = false;

            var entryText = ui.CreateOverworldText();
            entryText.fontSize = entryFontSize;
            entryText.alignment = TextAnchor.MiddleLeft;

            var boundaryDimensions = ui.GetOverworldBoundaryRect().GetDimensions();
            // The table starts 0.05 below the header and holds 20 rows and 3 columns, spaced by an
            // eighth of the boundary width and a thirtieth of its height.
            float columnMargin = boundaryDimensions.x / 8f;
            float rowMargin = boundaryDimensions.y / 30f;
            var tablePos = ui.GetOverworldPosition(0f, tableY);

            table = new TextTable(tablePos, entryText, maxEntries, 3, rowMargin, columnMargin);
        }

        public void Show(RunID runId) {
            var runState = gameplay.CurrentRunState();
            var comparison = splitsSave.GetLastComparisonSplits(runId);
            var lastPlayed = overworld.LastPlayedSplits();

            if (lastPlayed != null && lastPlayed.runId.Equals(runId)) {
                // Compare the last run against itself when there is nothing else to compare to
                if (comparison == null && runState.IsValidCompletion()) {
                    comparison = lastPlayed;
                }
                LoadSplits(runId, lastPlayed, comparison);
            } else if (comparison != null) {
                // Active is null here, so every row takes the grey comparison-only form.
                LoadSplits(runId, null, comparison);
            } else {
                overworld.LastPlayedMission();
                ShowNoSplits(runId, false);
            }
        }

        public void Hide() {
            table.SetVisibility(false);
            header.enabled = false;
        }

        void ShowNoSplits(RunID runId, bool canSplitsExist) {
            Hide();
        }

        void LoadSplits(RunID runId, SplitTimes active, SplitTimes comparison) {
            var collectionTag = overworld.ActiveSplitsCollectionTag();
            if (!splitConditionsDB.SplitsExist(collectionTag, runId)) {
                ShowNoSplits(runId, false);
                return;
            }
            if (comparison == null) {
                ShowNoSplits(runId, true);
                return;
            }

            var runState = gameplay.CurrentRunState();
            GameTime dqTime = runState != null ? runState.dqTime : null;
            // A reference check, because self-comparison arises only when Show assigns lastPlayed
            // to comparison.
            bool comparingToSelf = ReferenceEquals(active, comparison);
            // Rows follow the comparison. The active run may have fewer times, and rows past its
            // last time fall to the grey branch.
            int numSplits = comparison.splits.Count;
            string[] entries = new string[numSplits * 3];
            // The previous delta, starting at 0. Each delta is flagged when it is smaller than the
            // one before, so deltas of 30 then 10 flag the second.
            int lastDelta = 0;

            for (int i = 0; i < numSplits; i++) {
                string splitId = comparison.splits[i].id;
                string timeText = null;
                string deltaText = null;

                if (!comparingToSelf && active != null && active.GetTime(i) != null) {
                    var time = active.GetTime(i);
                    timeText = time.IGTString();
                    var condition = splitConditionsDB.GetSplitCondition(collectionTag, runId, splitId);
                    if (condition != null) {
                        // Without a split condition, the row keeps its time but has no delta, and
                        // lastDelta is left unchanged.
                        int delta = condition.ComputeDelta(time, comparison.GetTime(i));
                        deltaText = PModStrings.ConvertFramesToDelta(delta, delta < lastDelta);
                        lastDelta = delta;
                        // Times after the run's DQ time are shown in red with a (DQ) suffix.
                        if (dqTime != null && dqTime.IsBefore(time)) {
                            timeText = PModStrings.AddColor(Colors.RED, string.Format("{0} (DQ)", timeText));
                        }
                    }
                } else {
                    timeText = PModStrings.AddColor(Colors.GREY, comparison.GetTime(i).IGTString());
                    deltaText = PModStrings.AddColor(Colors.GREY, "--");
                }

                // Row-major layout: split 2 fills entries 6, 7 and 8 with its id, time and delta.
                entries[3 * i] = splitId;
                entries[3 * i + 1] = timeText;
                entries[3 * i + 2] = deltaText;
            }

            table.SetEntryValues(entries);
            table.SetVisibility(true);
            header.enabled = true;
        }
    }
}
