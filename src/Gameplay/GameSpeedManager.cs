/*
 * Holds the physics freeze flag, a speed multiplier and a count of queued single-frame advances
 * that other code reads each tick. The freeze and the multiplier only take effect while the
 * gameplay reports the endless category as active. Queuing advances also turns the freeze on, and
 * each stepped frame is taken with ConsumeFrameAdvance.
 */
namespace PMod.Gameplay {
    internal class GameSpeedManager {
        public void SetPhysicsFreeze(bool freezeEnabled) {
            this.freezeEnabled = freezeEnabled;
        }

        public bool IsFreezeEnabled() {
            return freezeEnabled;
        }

        /// <summary>
        /// Enabled but inactive is possible: outside the endless category the freeze flag is kept
        /// but has no effect.
        /// </summary>
        public bool IsFreezeActive() {
            return IsFreezeEnabled() && gameplay.IsEndlessCategoryActive();
        }

        /// <summary>
        /// Like the freeze, the multiplier only counts while the endless category is active.
        /// </summary>
        public float GetSpeedMultiplier() {
            return gameplay.IsEndlessCategoryActive() ? speedMultiplier : 1;
        }

        public void SetSpeedMultiplier(float speedMultiplier) {
            this.speedMultiplier = speedMultiplier;
        }

        public void QueueFrameAdvances(int advances) {
            // Zero or negative counts are ignored, so this never shrinks the queue or touches the
            // freeze.
            if (advances <= 0) {
                return;
            }
            queuedFrameAdvances += advances;
            if (!freezeEnabled) {
                // game is not currently frozen, start freeze
                SetPhysicsFreeze(true);
            }
        }

        public bool IsFrameAdvanceQueued() {
            return queuedFrameAdvances > 0;
        }

        public void ConsumeFrameAdvance() {
            queuedFrameAdvances--;
        }

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private float speedMultiplier = 1;
        private int queuedFrameAdvances = 0;
        private bool freezeEnabled = false;
    }
}
