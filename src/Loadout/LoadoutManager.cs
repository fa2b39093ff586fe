/*
 * Keeps the loadout for the next attempt: katamari model, cousin and presents. It is recomputed
 * from the saved mod options whenever the overworld starts or the options change, and handed to
 * gameplay when physics starts. An override set through StartLoadoutOverride takes precedence over
 * the computed loadout until EndLoadoutOverride clears it.
 */
using System.Collections.Generic;
using System.Linq;
using PMod.Save;
using PMod.Gameplay;
using PMod.Debug;

namespace PMod.Loadout {
    class LoadoutManager : SingletonMonoBehaviour<LoadoutManager> {

        /// <summary>
        /// Holds a default Loadout until the first overworld start or options change; RANDOM
        /// choices are rolled again at each recompute.
        /// </summary>
        Loadout nextLoadout;

        Loadout? overrideLoadout = null;

        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        
        public LoadoutManager() {
            var id = GetType().ToString();
            eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, id, 1000, OnOverworldStart);
            eventBus.On(MOD_OPTIONS_EVENT.MOD_OPTIONS_CHANGED, id, OnModOptionsChanged);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, id, 0, OnPhysicsStart);
        }

        // Hands the attempt's loadout (the override during playback) to the overall stats.
        void OnPhysicsStart() {
            var loadout = ActiveLoadout();
            // A null model falls back to DEFAULT and null presents to an empty array, since a
            // default Loadout has both unset.
            SingletonMonoBehaviour<PModGameplay>.Instance.SetLoadout((KATAMARI_MODEL_TAG)(loadout.katamariModel ?? (int)KATAMARI_MODEL_TAG.DEFAULT), (COUSIN_TAG)loadout.cousin, loadout.presents ?? new PRESENT_TAG[0]);
        }

        void OnOverworldStart(StartsMover startsMover) {
            nextLoadout = GetNextLoadout();
        }

        // called when loadout is saved
        void OnModOptionsChanged(ModOptionsSaveData options) {
            nextLoadout = GetNextLoadout();
        }

        public void StartLoadoutOverride(Loadout loadout) {
            // Only one override is held at a time: a second start is logged and ignored, and the
            // first stays in place until EndLoadoutOverride.
            if (!overrideLoadout.HasValue) {
                overrideLoadout = loadout;
            } else {
                DebugUtil.DebugLog("Tried to start a loadout override when one was already present.");
            }
        }

        public void EndLoadoutOverride() {
            overrideLoadout = null;
        }

        public Loadout ActiveLoadout() {
            return overrideLoadout != null ? overrideLoadout.Value : nextLoadout;
        }

        public int? ActiveKatamariModel() {
            return ActiveLoadout().katamariModel;
        }

        public int ActiveCousin() {
            return ActiveLoadout().cousin;
        }

        public HashSet<PRESENT_TAG> ActivePresents() {
            // Returns a fresh set, so callers can modify it without touching the loadout.
            return new HashSet<PRESENT_TAG>(ActiveLoadout().presents);
        }

        Loadout GetNextLoadout() {
            Loadout ret = new Loadout();
            ret.katamariModel = GetNextKatamariModel();
            ret.cousin = GetNextCousin();
            ret.presents = GetNextPresents().ToArray();
            return ret;
        }

        int? GetNextKatamariModel() {
            var katModel = saveFile.saveData.modOptions.katamariModel;
            switch (katModel) {
                case KATAMARI_MODEL_TAG.DEFAULT:
                    // Null means no model override.
                    return null;
                case KATAMARI_MODEL_TAG.RANDOM:
                    return (int)PModUtil.RandomKatamariModel();
                default:
                    return (int)katModel;
            }
        }
        
        int GetNextCousin() {
            var cousinTag = saveFile.saveData.modOptions.cousin;
            // RANDOM draws a new cousin on each call.
            return (int)(cousinTag == COUSIN_TAG.RANDOM ? PModUtil.RandomCousin() : cousinTag);
        }

        IEnumerable<PRESENT_TAG> GetNextPresents() {
            var presents = new List<int>() {
                (int)saveFile.saveData.modOptions.presentA,
                (int)saveFile.saveData.modOptions.presentB
            };
            // -1 marks an empty present slot, so presentA 3 and presentB -1 give just [3].
            return presents.Where(i => i != -1).Select(i => (PRESENT_TAG)i);
        }
    }
}
