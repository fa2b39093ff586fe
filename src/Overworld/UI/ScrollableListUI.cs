/*
 * Shows the scrollable list panel for a hovered mission: a title plus a one-column table filled
 * from whatever lists the run's category supplies, and hidden when it supplies none. The title's
 * enabled flag doubles as the panel's visibility, and Scroll and Advance do nothing while it is
 * off. Advancing moves to the next list and resyncs the title and the remembered tag. When the
 * recent-scores list is scrolled past its edge, the number of recent scores shown changes, is
 * saved to the mod options, and the list is reloaded.
 */
using System;
using System.Linq;
using PMod.Save;
using PMod.Category;
using PMod.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    internal class ScrollableListUI : OverworldUI {
        Text tableTitle;
        MultiTextTable table;

        SoundController soundController = SingletonMonoBehaviour<SoundController>.Instance;
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        ScoreHistorySave scoreHistory = SingletonMonoBehaviour<ScoreHistorySave>.Instance;

        /// <summary>
        /// Tag of the list shown last, handed back to RenderDataList on the next Show.
        /// </summary>
        LIST_TAG? lastListTag = null;
        /// <summary>
        /// Run whose score history is read when the recent-scores list is resized.
        /// </summary>
        RunID lastShownRunId;

        public ScrollableListUI() {
            InitTable();
        }

        public void Show(RunID runId) {
            // Show catagory-specific lists, if any
            var categoryDefinedLists = CategoryHelper.GetCategoryInstance(runId.category).GetEarthScrollableListData(runId.mission);
            lastShownRunId = runId;
            // Count() enumerates the category's data; null or empty data hides the panel.
            if (categoryDefinedLists != null && categoryDefinedLists.Count() > 0) {
                table.RenderDataList(categoryDefinedLists, lastListTag);
                SyncToTable();
                return;
            }

            Hide();
        }

        public void Hide() {
            table.SetVisibility(false);
            tableTitle.enabled = false;
        }

        public void Scroll(float stickY) {
            bool up = stickY > 0f;

            // A hidden list (e.g. a category without lists) keeps the last run's data: leave it.
            if (table == null || !tableTitle.enabled) {
                return;
            }

            //special logic for recent scores
            bool showingRecentScores = ShowingRecentScores();
            if (showingRecentScores) {
                bool atEdge = table.StickScroll(stickY);
                if (atEdge) {
                    // Scrolling up past the edge shows one score fewer; scrolling down shows one
                    // more.
                    UpdateRecentScoresShown(up ? -1 : 1);
                }
            } else {
                table.StickScroll(stickY);
            }
        }

        public void Advance() {
            if (!tableTitle.enabled) {
                return;
            }
            table.Advance();
            SyncToTable();
        }

        void InitTable() {
            // the list position on a 16:9 screen
            var position = new Vector2(1.27f, 0.92f);
            tableTitle = ui.CreateOverworldText();
            tableTitle.alignment = TextAnchor.MiddleCenter;
            tableTitle.fontSize = 35;
            tableTitle.transform.position = ui.GetOverworldPosition(position.x, position.y);
            tableTitle.enabled = true;

            var entryText = ui.CreateOverworldText();
            entryText.alignment = TextAnchor.MiddleCenter;
            entryText.fontSize = 24;

            var boundaryDimensions = ui.GetOverworldBoundaryRect().GetDimensions();
            float rowMargin = boundaryDimensions.y * 0.03f;
            var tablePos = ui.GetOverworldPosition(position.x, position.y - 0.05f);
            // Row capacity; the table has one column, with rows spaced 3% of the boundary height
            // apart.
            int maxEntriesLength = 27;

            table = new MultiTextTable(tablePos, entryText, maxEntriesLength, 1, rowMargin);
        }

        void SyncToTable() {
            var displayedData = table.RenderedData();
            tableTitle.enabled = true;
            // A list without a title shows empty text rather than the previous title.
            tableTitle.text = displayedData.title ?? "";
            lastListTag = displayedData.tag;
        }

        bool ShowingRecentScores() {
            var displayedData = table.RenderedData();
            // RenderedData is null when nothing has been rendered yet.
            return displayedData != null && displayedData.tag == LIST_TAG.RECENT_SCORES;
        }

        int GetRecentScoresShown() {
            return saveFile.saveData.modOptions.recentScoresShown;
        }

        void UpdateRecentScoresShown(int delta) {
            int availableRecentScores = scoreHistory.GetScoreHistoryLength(lastShownRunId);
            // Capped at 20 and at least 1: with 5 scores saved and 5 shown, +1 clamps back to 5;
            // with none saved, the count stays 1.
            int maxShown = Math.Min(availableRecentScores, 20);
            if (maxShown <= 0) {
                maxShown = 1;
            }

            int shownUpdate = GetRecentScoresShown() + delta;
            // The clamped count is saved, like the other options, and GetRecentScoresList reads it.
            saveFile.UpdateModOptions(options => options.recentScoresShown = Mathf.Clamp(shownUpdate, 1, maxShown));

            table.SetData(
                LIST_TAG.RECENT_SCORES,
                scoreHistory.GetRecentScoresList(lastShownRunId)
            );
        }

        public void SetListPosition(float x, float y) {
            // Keeps the same 0.05 gap below the title that InitTable uses.
            tableTitle.transform.position = ui.GetOverworldPosition(x, y);
            table.SetTablePosition(ui.GetOverworldPosition(x, y - 0.05f));
        }
    }
}
