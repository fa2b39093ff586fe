/*
 * Defines endless categories, in which a run never completes and no score is produced. The two
 * concrete classes differ only in their tag and in whether they cover missions with or without a
 * clock. When the speed RBA group is active, the pause menu also shows the route object lists of
 * the two RBA categories.
 */
using System.Collections.Generic;
using System.Linq;




namespace PMod.Category
{
    //category for endless play in which a run can never be completed
    public abstract class EndlessCategory : AbstractCategory
    {
        public override string GetName(RunID runId)
        {
            return GetBaseName();
        }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_061"); }

        public override bool CheckValidity()
        { return true; }

        /// <summary>
        /// Returning false means this category never reports a finished run, however far the player
        /// gets.
        /// </summary>
        public override bool CanComplete()
        { return false; }

        /// <summary>
        /// Endless play has no score object, so callers receive null even though the score tag
        /// below is TIME.
        /// </summary>
        public override PMod.Score.AbstractScore GetScore()
        { return null; }

        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.TIME; }

        public override IEnumerable<PMod.UI.ScrollableListData> GetEarthScrollableListData(DefineEnum.GAMEINFO_MIS mission)
        { return null; }

        public override IEnumerable<PMod.UI.ScrollableListData> GetPauseMenuListData(DefineEnum.GAMEINFO_MIS mission)
        {
            // Starts from the base entries so that the RBA lists are appended after the standard
            // ones.
            var retv = base.GetPauseMenuListData(mission).ToList();

            bool speedrba = overworld.ActiveCategoryGroupTags().Contains(CATEGORY_GROUP_TAG.SPEED_RBA);

            if (speedrba)
            {
                // Looks up the first-run RBA category to reuse its per-mission name index lists. A
                // mission missing from its dictionary adds nothing.
                var speedrbafirst = CategoryHelper.GetCategoryInstance(CATEGORY_TAG.RBA_FIRST_RUN) as FixedObjectTypes;
                var speedrbafirstIdxLists = speedrbafirst.GetMonoNameIdxLists();
                if (speedrbafirstIdxLists.ContainsKey(mission))
                {
                    var dat = objectLists.GetRelativeObjectListData(speedrbafirstIdxLists[mission], true);
                    dat.title = PModStrings.GetLocalString("PMOD_020");
                    retv.Add(dat);
                }
                var speedrbasecond = CategoryHelper.GetCategoryInstance(CATEGORY_TAG.RBA_SECOND_RUN) as FixedObjectTypes;
                var speedrbasecondIdxLists = speedrbasecond.GetMonoNameIdxLists();
                if (speedrbasecondIdxLists.ContainsKey(mission))
                {
                    var dat = objectLists.GetRelativeObjectListData(speedrbasecondIdxLists[mission], true);
                    dat.title = PModStrings.GetLocalString("PMOD_021");
                    // Only the second-route list gets this tag; the first keeps whatever tag
                    // GetRelativeObjectListData assigned.
                    dat.tag = PMod.UI.LIST_TAG.OBJS_BY_ROUTE_2;
                    retv.Add(dat);
                }
            }

            return retv;

        }
    }
    
    //endless for missions with a clock
    public class EndlessAnyPct : EndlessCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ENDLESS; }



        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.missionsWithClock; }
    }

    //endless for missions without a clock
    public class EndlessOther : EndlessCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ENDLESS_OTHER; }

        

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.missionsWithoutClock; }
    }
}
