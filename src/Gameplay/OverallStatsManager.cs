/*
 * Collects per-attempt counts of player actions and the chosen loadout, then snapshots them
 * together with the active run ID and control-frame count into a RunOverallStats value. The
 * constructor subscribes to the event bus so that boost, flip, huff and spin events each increment
 * a counter. OnPhysicsStart zeroes those counters, while the loadout changes only through
 * SetLoadout. RunOverallStats.ToString turns a snapshot into a colon-separated line.
 */
using System.Collections.Generic;
using System.Linq;
using PMod.Save;

namespace PMod.Gameplay {
    public struct RunOverallStats {
        public RunID runId;
        public KATAMARI_MODEL_TAG katamariModel;
        public COUSIN_TAG cousin;
        public List<PMod.Save.PRESENT_TAG> presents;
        public int controlFrames;
        public int boostCount;
        public int huffCount;
        public int spinCount;
        public int flipCount;

        public override string ToString() {
            // Cousin and presents are left out of the line; after the run ID and model it reads,
            // for example, ":cf=1200:boosts=3:huff=0:spin=1:flip=2".
            return $"{runId.ToSplitsLine()}:{katamariModel}" +
                $":cf={controlFrames}" +
                $":boosts={boostCount}" +
                $":huff={huffCount}" +
                $":spin={spinCount}" +
                $":flip={flipCount}";
        }
    }

    class OverallStatsManager {
        public static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public int boostCount = 0;
        public int huffCount = 0;
        public int spinCount = 0;
        public int flipCount = 0;
        public KATAMARI_MODEL_TAG katamariModel = default;
        public COUSIN_TAG cousin = default;
        /// <summary>
        /// This stays null until SetLoadout is first called.
        /// </summary>
        public List<PRESENT_TAG> presents = default;

        public OverallStatsManager() {
            // Every handler is registered under the type's full name.
            string subscriberName = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_START_BOOST, subscriberName, 0, () => boostCount++);
            eventBus.On(VOID_EVENT.GAME_PLAYER_FLIP, subscriberName, 0, () => flipCount++);
            eventBus.On(VOID_EVENT.GAME_PLAYER_HUFF, subscriberName, 0, () => huffCount++);
            eventBus.On(VOID_EVENT.GAME_PLAYER_SPIN, subscriberName, 0, () => spinCount++);
        }

        public void OnPhysicsStart() {
            boostCount = 0;
            huffCount = 0;
            spinCount = 0;
            flipCount = 0;
        }

        public void SetLoadout(KATAMARI_MODEL_TAG katamariModel, COUSIN_TAG cousin, IEnumerable<PRESENT_TAG> presents) {
            this.katamariModel = katamariModel;
            this.cousin = cousin;
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the stored loadout.
            this.presents = presents.ToList();
        }

        public RunOverallStats CurrentRunOverallStats() {
            // presents is the manager's own list reference, so snapshots share it until SetLoadout
            // replaces it.
            return new RunOverallStats() {
                runId = gameplay.ActiveRunID(),
                katamariModel = katamariModel,
                cousin = cousin,
                presents = presents,
                controlFrames = gameplay.CurrentGameTime().katamariControlFrames,
                boostCount = boostCount,
                huffCount = huffCount,
                spinCount = spinCount,
                flipCount = flipCount
            };
        }
    }
}
