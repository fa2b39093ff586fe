


/*
 * Defines categories without a fixed goal size. MaxSize and MaxObjects cover all missions and
 * score the current size or the attached-object count. The two theme categories are timed runs on
 * the theme-object missions. Both theme categories build their names from per-mission numbers in
 * PModConstants. ThemeObjectsAll also decides completion itself by comparing the attached theme
 * object count with the mission's maximum.
 */
namespace PMod.Category
{
    //max diameter prince is maximum achievable size from a single mission
    public class MaxSize : AbstractCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.MAX_SIZE; }

        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.SIZE; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_015"); }

        public override PMod.Score.AbstractScore GetScore()
        { return gameplay.CurrentSizeScore(); }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.allMissions; }
    }

    //max objects is maximum achievable count of attached objects from a single mission
    public class MaxObjects : AbstractCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.MAX_OBJECTS; }

        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.COUNT_MAX; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_016"); }

        public override PMod.Score.AbstractScore GetScore()
        { return gameplay.CurrentMaxObjectsScore(); }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.allMissions; }
    }

    //any theme goal
    public class ThemeObjectsGoal : AbstractCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.THEME_OBJECTS_GOAL; }

        public override string GetName(RunID runId)
        {
            var themeMaxes = PModConstants.themeObjectGoals;
            // Formats the localized template with the mission's goal count, and falls back to the
            // literal "???" when the mission has no entry.
            return themeMaxes.ContainsKey(runId.mission) ? string.Format(PModStrings.GetLocalString("PMOD_039"), themeMaxes[runId.mission]) : "???";
        }

        /// <summary>
        /// Uses the same PMOD_009 string as AnyPct, so both categories show the same base name.
        /// </summary>
        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_009"); }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.themeObjectMissions; }

        public override PMod.Score.AbstractScore GetScore()
        { return gameplay.CurrentTimeScore(); }

        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.TIME; }
    }

    public class ThemeObjectsAll : AbstractCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.THEME_OBJECTS_ALL; }

        public override string GetName(RunID runId)
        {
            var themeMaxes = PModConstants.themeObjectMaxes;
            // Reads the maxima table rather than the goal table, so the name shows the full theme
            // object count for the mission.
            return themeMaxes.ContainsKey(runId.mission) ? string.Format(PModStrings.GetLocalString("PMOD_040"), themeMaxes[runId.mission]) : "???";
        }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_088"); }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.themeObjectMissions; }

        public override PMod.Score.AbstractScore GetScore()
        { return gameplay.CurrentTimeScore(); }

        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.TIME; }

        public override bool CheckCompleted()
        {
            // Takes the mission from live gameplay rather than from a RunID, so it reflects the
            // mission currently being played.
            var relevantMission = gameplay.ActiveMission();
            var themeMaxes = PModConstants.themeObjectMaxes;
            // Checks the key first, so a mission without a maximum returns false instead of
            // throwing. With a maximum of 10, a count of 10 or more completes the run and 9 does
            // not.
            return themeMaxes.ContainsKey(relevantMission) && gameplay.AttachedThemeObjectCount() >= themeMaxes[relevantMission];
        }
    }
}
