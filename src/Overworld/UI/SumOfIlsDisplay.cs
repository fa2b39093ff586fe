using PMod.Debug;
using PMod.Mod;
using PMod.Medals;
using PMod.Save;
using PMod.Replay;
using PMod.Overworld;
using PMod.Overworld.UI;
using PMod.Overworld.UI.Tablet;
using PMod.Gameplay;
using PMod.Category;
using PMod.Guide;
using PMod.UI;
using PMod.Splits;
using PMod.Score;
using PMod.Util;
using UIComponents;
using UnityEngine;
using UnityEngine.UI;
using MyLevel;
using MyGame;
using MyGame.CatGirl;
using MyGame.GameEventUtil;
using UnityEngine.Assertions.Must;
using PMod.Load;
using StageEvent;
using PMod.UI.DefaultPauseUI;
using static PMod.ProposedFunctionality.ExtraGwork.ExtraGworkManager;
using LightFlustrum;
using static PMod.Util.CodeUtil;
using static PMod.Medals.MedalDB;
using static PMod.Medals.Medal;
using static PMod.UI.UIHelper;
using static PMod.Engine.DebugPause;
using static PMod.Guide.LineRendererHandler;
using static PMod.Guide.KatamariCenterMarker;
using static PMod.Guide.FlustrumMarker;
using static PMod.Guide.GameConditions;
using static PMod.Debug.ContainmentMarker;
using static PMod.Debug.DebugUtil;
using static MyGame.SoundDefine;
using static SingletonMonoBehaviour<PMod.Mod.PModController>;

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
            // Written again after a PB import because the IL totals may have changed.
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CONFIRM, id, WriteSumOfILsUI);
        }

        private void OnOverworldStart(StartsMover startsMover) {
            this.startsMover = startsMover;
            // Writes into the game's own earth title text instead of creating a new text object.
            this.sumOfIlsText = startsMover._uiCommon._text_title;
            // Fills the sum of ILs in right away because the planet change event may not fire for
            // the starting planet.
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
            // Category change and import events can arrive before OVERWORLD_START has bound the
            // text.
            if (sumOfIlsText == null) {
                return;
            }
            // A null result clears the text, so an old total is never left showing.
            sumOfIlsText.text = ilStatsSave.SumOfILsEarthString(runId) ?? "";
        }
    }

}
