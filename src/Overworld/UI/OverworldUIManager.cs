/*
 * Builds the overworld info panels when the overworld starts and shows or hides them all together.
 * Mission hover and category change show them; planet change, leaving an earth object and mission
 * confirm hide them. The panels that take part in PB import, stats and replay, also receive the
 * import start, confirm, cancel and value events. The showing flag is set by a ShowAll that runs
 * to the end and cleared by HideAll, and it gates list advancing.
 */
using System.Collections.Generic;
using PMod.UI;

namespace PMod.Overworld.UI {
    // Handles common UI
    class OverworldUIManager : SingletonMonoBehaviour<OverworldUIManager> {
        // This class sets up a bunch of UI-related callbacks but doesn't do much itself.
        // Instead, the bulk of the UI goes in the OverworldUI subclasses.
        List<OverworldUI> uis;
        /// <summary>
        /// A subset of uis holding the same panel instances, so import events and Show/Hide reach
        /// one object each.
        /// </summary>
        List<ImportPbUI> pbImportUIs;
        ScrollableListUI scrollableList;
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        EarthMovementTimer earthMovementTimer = SingletonMonoBehaviour<EarthMovementTimer>.Instance;

        bool showing = false;

        public OverworldUIManager() {
            var callbackId = GetType().ToString();
            eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, callbackId,
                                    50, OnOverworldStart);
            eventBus.On(PLANET_CHANGE_EVENT.OVERWORLD_PLANET_CHANGE, callbackId, OnOverworldPlanetChange);

            eventBus.On(RUN_ID_EVENT.OVERWORLD_MISSION_HOVER, callbackId, OnMissionHover);
            eventBus.On(EARCH_OBJECT_EVENT.OVERWORLD_EARCH_OBJ_EXIT, callbackId, OnEarchObjectExit);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_MISSION_CONFIRM, callbackId, OnOverworldMissionConfirm);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, callbackId, OnOverworldCategoryChange);

            // PB importing
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_START, callbackId, OnPbImportStart);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CONFIRM, callbackId, OnPbImportConfirm);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CANCEL, callbackId, OnPbImportCancel);
            eventBus.On(STRING_EVENT.OVERWORLD_PB_IMPORT_VALUE_CHANGE, callbackId, OnPbImportValueChange);
        }

        /// <summary>
        /// Static so that CategoryDisplay can read it; set at overworld start to a twenty-fifth of
        /// the boundary width, so a width of 1920 gives 76.8.
        /// </summary>
        public static float earthBottomTextDx = 0f;

        /// <summary>
        /// Ignored while the panels are hidden, so input cannot move a list that is not on screen.
        /// </summary>
        public void AdvanceListIndex() {
            if (!showing) {
                return;
            }
            scrollableList.Advance();
        }

        public void RightStickScroll(float stickY) {
            // Unlike AdvanceListIndex, this is not gated by showing; the list itself ignores input
            // while its title is disabled.
            scrollableList.Scroll(stickY);
        }

        void OnOverworldStart(StartsMover startsMover) {
            earthBottomTextDx = ui.GetOverworldBoundaryRect().GetDimensions().x / 25f;
            scrollableList = new ScrollableListUI();
            var title = new MissionTitleUI();
            var stats = new MissionStatsUI();
            var splits = new SplitsTableUI();
            var replayUI = new ReplayLastMissionUI(startsMover);
            // The order in this list is the order in which Show and Hide reach each panel.
            uis = new List<OverworldUI>() { title, stats, splits, scrollableList, replayUI };

            pbImportUIs = new List<ImportPbUI>() { stats, replayUI };
            
            RunID replay = overworld.LastPlayedRun();
            // The panels open on the last played run only when the overworld begins on earth and a
            // run has been played; otherwise they wait for a hover.
            if (overworld.startingPlanet == StartsMover.STAR_KIND.EARCH && replay != null) {
                //entering earth (either via cutscene or when using --skipcs)
                ShowAll(replay);
            }
        }

        void OnOverworldPlanetChange(PlanetChangeEventData data) {
            HideAll();
        }

        void OnMissionHover(RunID runId) {
            ShowAll(runId);
        }

        void OnEarchObjectExit(EarchObject earchObject) {
            HideAll();
        }

        void OnOverworldMissionConfirm(RunID runId) {
            HideAll();
        }

        void OnOverworldCategoryChange(RunID runId) {
            ShowAll(runId);
        }

        void ShowAll(RunID runId) {
            // Showing is left false, so AdvanceListIndex stays a no-op while the timer runs or
            // before OnOverworldStart has built the panels.
            if (earthMovementTimer.IsRunning() || uis == null) {
                return; //dont show UI when the timer is up
            }
            showing = true;
            // The panels show the stats the run's attempts are kept under (Guided's are Any%'s).
            uis.ForEach(ui => ui.Show(runId.StatRunID()));
        }

        void HideAll() {
            showing = false;
            // Null-conditional because planet and exit events can come before the panels exist.
            uis?.ForEach(ui => ui.Hide());
        }

        void OnPbImportStart(RunID runId) {
            // Null until OnOverworldStart builds the lists, so earlier import events do nothing.
            pbImportUIs?.ForEach(ui => ui.StartPbImport(runId));
        }

        void OnPbImportConfirm(RunID runId) {
            pbImportUIs?.ForEach(ui => ui.ConfirmPbImport(runId));
        }

        void OnPbImportCancel(RunID runId) {
            pbImportUIs?.ForEach(ui => ui.CancelPbImport(runId));
        }

        void OnPbImportValueChange(StringEventData data) {
            pbImportUIs?.ForEach(ui => ui.PbImportValueChange(data));
        }
    }
}
