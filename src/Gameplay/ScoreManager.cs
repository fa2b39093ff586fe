using System;
using PMod.Score;

namespace PMod.Gameplay {
    /// <summary>
    /// The attempt's scores after each tick. Each tick makes new score objects, so a score the run
    /// state keeps does not change later.
    /// </summary>
    internal class ScoreManager {
        public TimeScore time = new TimeScore(0);
        public SizeScore size = new SizeScore(0f);
        // Most objects (types) attached at once so far; objects can be knocked off again.
        public CountScore maxObjCount = new CountScore(SCORE_TAG.COUNT_MAX, 0);
        public CountScore maxObjTypes = new CountScore(SCORE_TAG.COUNT_MAX, 0);
        // Objects (types) attached now.
        public CountScore minObjCount = new CountScore(SCORE_TAG.COUNT_MIN, 0);
        public CountScore minObjTypes = new CountScore(SCORE_TAG.COUNT_MIN, 0);

        // PModGameplay is still being built when this manager is.
        private PModGameplay gameplay => SingletonMonoBehaviour<PModGameplay>.Instance;

        public void OnPhysicsStart() {
            time = new TimeScore(0);
            size = new SizeScore(gameplay.CurrentDiameterCm());
            maxObjCount = new CountScore(SCORE_TAG.COUNT_MAX, 0);
            maxObjTypes = new CountScore(SCORE_TAG.COUNT_MAX, 0);
            minObjCount = new CountScore(SCORE_TAG.COUNT_MIN, 0);
            minObjTypes = new CountScore(SCORE_TAG.COUNT_MIN, 0);
        }

        public void AfterPhysicsTick() {
            int objects = gameplay.AttachedObjectCount();
            int types = gameplay.AttachedObjectTypeCount();
            time = new TimeScore(gameplay.CurrentGameTime().igtFrames);
            size = new SizeScore(gameplay.CurrentDiameterCm());
            maxObjCount = new CountScore(SCORE_TAG.COUNT_MAX, Math.Max(maxObjCount.count, objects));
            maxObjTypes = new CountScore(SCORE_TAG.COUNT_MAX, Math.Max(maxObjTypes.count, types));
            minObjCount = new CountScore(SCORE_TAG.COUNT_MIN, objects);
            minObjTypes = new CountScore(SCORE_TAG.COUNT_MIN, types);
        }
    }
}
