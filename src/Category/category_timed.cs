/*
 * Defines timed categories scored by elapsed time, mostly on the RTA missions. Each subclass sets
 * its tag and usually a run group. Some change play before a run through InitializeCategory, which
 * either enables gameplay mods for the next attempt or turns on prince point of view. Others
 * narrow what counts: CheckValidity combines the base rule with a boost or keyboard test, and the
 * North Star classes restrict play to a single mission. The 10m class also defines its own
 * completion test on the exact diameter.
 */
using PMod.Stats;


using InputController = MyGame.InputController;


namespace PMod.Category
{
    //generic category for single goal missions where stopping the timer is the goal
    public abstract class TimedGoalsizeCategory : AbstractCategory
    {
        /// <summary>
        /// Every subclass inherits time scoring from here; none of them overrides GetScoreTag or
        /// GetScore.
        /// </summary>
        public override PMod.Score.SCORE_TAG GetScoreTag()
        { return PMod.Score.SCORE_TAG.TIME; }

        public override PMod.Score.AbstractScore GetScore()
        { return gameplay.CurrentTimeScore(); }

        /// <summary>
        /// Subclasses that target a single mission replace this list, as both North Star classes
        /// do.
        /// </summary>
        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return PModConstants.rtaMissions; }
    }

    //Any% 
    public class AnyPct : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ANY; }

        /// <summary>
        /// The mission argument is ignored, so every mission gets the same run group; the other
        /// run-group overrides work the same way.
        /// </summary>
        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_009"); }
    }

    //POV category
    public class AnyPctPov : TimedGoalsizeCategory 
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ANY_POV; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_POV; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_075"); }

        /// <summary>
        /// Unlike the mod-based variants below, this calls gameplay directly instead of going
        /// through modManager.
        /// </summary>
        public override void InitializeCategory()
        { gameplay.SetPrincePov(true); }
    }

    //drive category
    public class AnyPctDrive : TimedGoalsizeCategory 
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ANY_DRIVE; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_DRIVE; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_110"); }

        public override void InitializeCategory()
        { 
            // Uses the same FORCE_NEXT_ATTEMPT activation type as the hidden and void variants.
            gameplay.modManager.EnableMod(PMod.Gameplay.GAMEPLAY_MOD_TAG.DRIVE_MODE, PMod.Gameplay.ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT);
        }
    }

    //hidden category
    public class AnyPctHidden : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ANY_HIDDEN; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_HIDDEN; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_074"); }

        public override void InitializeCategory()
        { 
            gameplay.modManager.EnableMod(PMod.Gameplay.GAMEPLAY_MOD_TAG.HIDDEN, PMod.Gameplay.ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT);
        }
    }

    //void category
    public class AnyPctVoid : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.ANY_VOID; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_VOID; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_122"); }

        public override void InitializeCategory()
        {
            // Void enables the HIDDEN mod used by the hidden category and adds CRINGE on top, both
            // with the same activation type.
            gameplay.modManager.EnableMod(PMod.Gameplay.GAMEPLAY_MOD_TAG.HIDDEN, PMod.Gameplay.ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT);
            gameplay.modManager.EnableMod(PMod.Gameplay.GAMEPLAY_MOD_TAG.CRINGE, PMod.Gameplay.ACTIVE_MOD_TYPE.FORCE_NEXT_ATTEMPT);
        }
    }

    //guided route any percent
    public class GuidedAnyPct : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.GUIDED_ANY; }

        /// <summary>
        /// Reports ANY as the category its stats are aliased to, while GetCategoryTag still returns
        /// GUIDED_ANY.
        /// </summary>
        public override CATEGORY_TAG? GetAliasedStatCategory()
        { return CATEGORY_TAG.ANY; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override PMod.Guide.RouteGuideData? ActiveRouteGuide(DefineEnum.GAMEINFO_MIS mission)
        {
            // Delegates to AnyPctGuides, keyed by mission; the result type is nullable.
            return PMod.Guide.Data.AnyPctGuides.GetRouteGuideData(mission);
        }

        /// <summary>
        /// Combines the Any% text with the PMOD_068 text in parentheses, giving "&lt;Any%&gt;
        /// (&lt;PMOD_068&gt;)".
        /// </summary>
        public override string GetBaseName()
        { return $"{PModStrings.GetLocalString("PMOD_009")} ({PModStrings.GetLocalString("PMOD_068")})"; }
    }

    //no boost any percent (disallow boost usage)
    public class AnyPctNoBoost : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.NO_BOOST; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_NO_BOOST; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_010"); }

        /// <summary>
        /// Adds a boost test to the base rule. Both must hold each time this is called, so a single
        /// call made while boosting fails it.
        /// </summary>
        public override bool CheckValidity()
        { return base.CheckValidity() && !gameplay.IsBoosting(); }
    }

    //keyboard any percent (only allow when keyboard input used)
    public class AnyPctKeyboard : TimedGoalsizeCategory
    {
        /// <summary>
        /// Taken once from the InputController singleton when the category object is constructed;
        /// CheckValidity then reads this stored reference.
        /// </summary>
        private InputController input = SingletonMonoBehaviour<InputController>.Instance;

        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.KEYBOARD; }

        public override RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return RUN_GROUP_TAG.ANY_KEYBOARD; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString("PMOD_065"); }

        /// <summary>
        /// Only pad 0 is inspected, and its icon type must equal the Keybord value as the enum
        /// spells it.
        /// </summary>
        public override bool CheckValidity()
        { return base.CheckValidity() && input.Pad(0).IconType == MyGame.InputStatus.IconType.Keybord; }
    }

    //north star (5m)
    public class NorthStarAny : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.NORTH_STAR_ANY; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        /// <summary>
        /// Reuses the Any% string with a fixed "(5m)" suffix that is not localized.
        /// </summary>
        public override string GetBaseName()
        { return $"{PModStrings.GetLocalString("PMOD_009")} (5m)"; }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return new DefineEnum.GAMEINFO_MIS[] {DefineEnum.GAMEINFO_MIS.NORTH_STAR}; }
    }

    //north star (10m) fun category
    public class NorthStar10m : TimedGoalsizeCategory
    {
        public override CATEGORY_TAG GetCategoryTag()
        { return CATEGORY_TAG.NORTH_STAR_10M; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        /// <summary>
        /// A literal name with no localization, unlike the other categories here.
        /// </summary>
        public override string GetBaseName()
        { return "10m"; }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return new DefineEnum.GAMEINFO_MIS[] {DefineEnum.GAMEINFO_MIS.NORTH_STAR}; }

        /// <summary>
        /// The cast truncates the diameter toward zero before comparing. A reading of 1000.7
        /// becomes 1000 and passes. Readings of 1001.2 (becomes 1001) and 999.9 (becomes 999) fail.
        /// </summary>
        public override bool CheckCompleted()
        { return (int) gameplay.CurrentDiameterCm() == 1000; }

        /// <summary>
        /// Returns true for this category only; no other timed class here overrides it.
        /// </summary>
        public override bool ReEnforceCompletion()
        { return true; }
    }



}
