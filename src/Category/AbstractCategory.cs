using System.Collections.Generic;
using PMod.Gameplay;
using PMod.Overworld;
using PMod.Save;
using PMod.Score;
using PMod.Stats;
using PMod.UI;

namespace PMod.Category
{
    /// <summary>
    /// Rules of one speedrun category: its missions, score, validity and completion, and the lists
    /// it shows. One instance per tag (CategoryHelper).
    /// </summary>
    public abstract class AbstractCategory
    {
        // Looked up on use: categories are made on demand, also while these are being built.
        internal PModGameplay gameplay => SingletonMonoBehaviour<PModGameplay>.Instance;
        internal PModOverworld overworld => SingletonMonoBehaviour<PModOverworld>.Instance;
        internal ObjectLists objectLists => SingletonMonoBehaviour<ObjectLists>.Instance;

        public abstract CATEGORY_TAG GetCategoryTag();
        public abstract string GetName(RunID runId);
        public abstract string GetBaseName();
        public abstract DefineEnum.GAMEINFO_MIS[] GetRelevantMissions();
        public abstract AbstractScore GetScore();
        public abstract SCORE_TAG GetScoreTag();

        // Names the category next to the mission, for lists that mix categories.
        public virtual string GetAbbrevName(DefineEnum.GAMEINFO_MIS mission)
        { return $"{PModStrings.GetLocalMissionName(mission)} ({GetBaseName()})"; }

        /// <summary>
        /// The mission's own goal: enough theme objects, the eternal unlock size, the clear object,
        /// or the clear diameter.
        /// </summary>
        public virtual bool CheckCompleted()
        {
            var mission = gameplay.ActiveMission();
            if (PModConstants.themeObjectGoals.ContainsKey(mission))
            { return gameplay.AttachedThemeObjectCount() >= gameplay.ThemeObjectGoal(); }
            if (PModConstants.ETERNAL_UNLOCK_SIZES.ContainsKey(mission))
            { return gameplay.ReachedEternalUnlockSize(); }
            float clearDiameter = gameplay.CurrentClearDiameterCm();
            return gameplay.AttachedClearObject() || (clearDiameter > 0f && gameplay.CurrentDiameterCm() >= clearDiameter);
        }

        public virtual bool CheckValidity()
        { return true; }

        public virtual bool CanComplete()
        { return true; }

        // True when completion must hold on every tick, not only be reached once.
        public virtual bool ReEnforceCompletion()
        { return false; }

        // Runs at attempt start, before the gameplay managers start.
        public virtual void InitializeCategory()
        { }

        public virtual RUN_GROUP_TAG? GetPrimaryRunGroup(DefineEnum.GAMEINFO_MIS mission)
        { return null; }

        public virtual CATEGORY_TAG? GetAliasedStatCategory()
        { return null; }

        public virtual Guide.RouteGuideData? ActiveRouteGuide(DefineEnum.GAMEINFO_MIS mission)
        { return null; }

        public virtual DefineEnum.GI_GAMETYPE? GetGameType()
        { return null; }

        // Null hides the HUD counter; theme missions count their theme objects.
        public virtual int? GetHudCounterValue()
        { return gameplay.ThemeObjectGoal() > 0 ? gameplay.AttachedThemeObjectCount() : (int?)null; }

        public virtual bool? OverrideCousinSpawn()
        { return null; }

        public virtual IEnumerable<ScrollableListData> GetEarthScrollableListData(DefineEnum.GAMEINFO_MIS mission)
        {
            var lists = new List<ScrollableListData>();
            if (CanComplete())
            {
                lists.Add(SingletonMonoBehaviour<ScoreHistorySave>.Instance.GetRecentScoresList(new RunID(mission, GetCategoryTag())));
            }
            return lists;
        }

        public virtual IEnumerable<ScrollableListData> GetPauseMenuListData(DefineEnum.GAMEINFO_MIS mission)
        {
            return new List<ScrollableListData> { objectLists.CollectedObjectListData(), objectLists.CollectedTypesListData() };
        }
    }
}
