using PMod.Score;

namespace PMod.Gameplay {
    /// <summary>
    /// The attempt's clocks: the game's in-game timer, the ticks the player had control of the
    /// katamari, and all physics ticks.
    /// </summary>
    internal class GameTimeManager {
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

        private int physicsTicks = 0;
        private int katamariControlFrames = 0;

        public void OnPhysicsStart() {
            physicsTicks = 0;
            katamariControlFrames = 0;
        }

        public void AfterPhysicsTick() {
            physicsTicks++;
            if (gWork.u8State == DefineEnum.GAMEINFO_STATE.GAMEINFO_STATE_PLAY) {
                katamariControlFrames++;
            }
        }

        // A new object each call, so a kept time (e.g. the DQ time) does not move on.
        public GameTime CurrentGameTime() {
            return new GameTime { igtFrames = (int)gWork.u32GameTime, katamariControlFrames = katamariControlFrames };
        }

        public int CurrentPhysicsTicks() {
            return physicsTicks;
        }

        // Sets the elapsed in-game time; the remaining time follows from the mission's start time.
        public void SetGameTime(int igtFrames) {
            gWork.u32GameTime = (uint)igtFrames;
            gWork.s32RemainTime = gWork.s32StartRemainTime - igtFrames;
        }
    }
}
