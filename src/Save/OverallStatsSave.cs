/*
 * Accumulates lifetime statistics across attempts: counters per cousin, per model and per present,
 * totals for actions, and streaks of consecutive attempts on one run. OverallStatsSave.RecordRun
 * feeds each finished attempt into the shared save data and writes the file right after.
 */
using PMod.Gameplay;

namespace PMod.Save
{
    public class AttemptStreak
    {
        public RunID runId;
        public int attempts = 0;
        public int playtimeFrames = 0;

        public AttemptStreak() { }

        public AttemptStreak(RunID runId)
        {
            this.runId = runId;
        }

        public void ExtendStreak(int playtimeFrames)
        {
            attempts += 1;
            this.playtimeFrames += playtimeFrames;
        }
    }

    public class OverallStatsSaveData
    {
        /// <summary>
        /// Indexed directly by the cousin enum value, so RecordAttempt needs that value to lie in
        /// 0–24.
        /// </summary>
        public int[] attemptsByCousin = new int[25];
        public int[] attemptsByKatamariModel = new int[(int)KATAMARI_MODEL_TAG.MAX];
        public int[] attemptsByPresent = new int[(int)PRESENT_TAG.MAX];

        public int boostCount = 0;
        public int huffCount = 0;
        public int spinCount = 0;
        public int flipCount = 0;

        public AttemptStreak bestAttemptStreak = null;
        public AttemptStreak bestPlaytimeStreak = null;
        public AttemptStreak currentStreak = null;

        public void RecordAttempt(RunOverallStats attempt)
        {
            attemptsByCousin[(int)attempt.cousin] += 1;
            attemptsByKatamariModel[(int)attempt.katamariModel] += 1;
            foreach (PRESENT_TAG present in attempt.presents)
            {
                attemptsByPresent[(int)present] += 1;
            }

            boostCount += attempt.boostCount;
            huffCount += attempt.huffCount;
            spinCount += attempt.spinCount;
            flipCount += attempt.flipCount;

            UpdateStreaks(attempt);
        }

        void UpdateStreaks(RunOverallStats attempt)
        {
            // start a new streak if necessary
            if (currentStreak == null || !currentStreak.runId.Equals(attempt.runId))
            {
                // A streak continues only while attempts have an equal runId. Any other run starts
                // a fresh streak at zero attempts and zero frames, which ExtendStreak then raises
                // to one attempt.
                currentStreak = new AttemptStreak(attempt.runId);
            }

            currentStreak.ExtendStreak(attempt.controlFrames);
            UpdateBestStreaks(currentStreak);
        }

        public void UpdateBestStreaks(AttemptStreak currentStreak)
        {
            // Strict less-than keeps the older streak on ties. Once assigned, a best field holds
            // the same object as currentStreak, so later ExtendStreak calls raise it too. With
            // best at 5 attempts, a new streak reaching 5 leaves best alone, and at 6 the new
            // streak becomes best.
            if (bestAttemptStreak == null || bestAttemptStreak.attempts < currentStreak.attempts)
            {
                bestAttemptStreak = currentStreak;
            }

            if (bestPlaytimeStreak == null || bestPlaytimeStreak.playtimeFrames < currentStreak.playtimeFrames)
            {
                bestPlaytimeStreak = currentStreak;
            }
        }
    }

    class OverallStatsSave : SingletonMonoBehaviour<OverallStatsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        public void RecordRun(RunOverallStats attemptStats)
        {
            saveFile.saveData.overallStats.RecordAttempt(attemptStats);
            saveFile.WriteSaveFile();
        }
    }
}
