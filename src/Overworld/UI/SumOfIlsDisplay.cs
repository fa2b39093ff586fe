/*
 * Writes the sum of ILs for the active run into the overworld's title text, using the same stat
 * run as the panels. It refreshes on overworld start, category change, PB import confirm and a
 * planet change to earth, and blanks the text on any other planet.
 */
using PMod.Save;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    internal class SumOfIlsDisplay : SingletonMonoBehaviour<SumOfIlsDisplay> {
        StartsMover startsMover;
        Text sumOfIlsText;

        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        ILStatsSave ilStatsSave = SingletonMonoBehaviour<ILStatsSave>.Instance;

        public SumOfIlsDisplay() {
            var id = GetType().ToString();
            eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, id, OnOverworldStart);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, id, WriteSumOfILsUI);
            eventBus.On(PLANET_CHANGE_EVENT.OVERWORLD_PLANET_CHANGE, id, OnOverworldPlanetChange);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CONFIRM, id, WriteSumOfILsUI);
        }

        private void OnOverworldStart(StartsMover startsMover) {
            this.startsMover = startsMover;
            this.sumOfIlsText = startsMover._uiCommon._text_title;
            WriteSumOfILsUI(overworld.ActiveRunID());
        }

        private void OnOverworldPlanetChange(PlanetChangeEventData data) {
            if (data.starKind == StartsMover.STAR_KIND.EARCH) {
                WriteSumOfILsUI(overworld.ActiveRunID());
            } else {
                // Clear the sum of ILs text when it should otherwise not be shown
                sumOfIlsText.text = "";
            }
        }

        private void WriteSumOfILsUI(RunID runId) {
            // Null until the overworld has started, so earlier category or import events are
            // skipped.
            if (sumOfIlsText == null) {
                return;
            }
            // An empty string is shown when no sum is available.
            sumOfIlsText.text = ilStatsSave.SumOfILsEarthString(runId.StatRunID()) ?? "";
        }
    }

}
