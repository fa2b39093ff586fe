using System.Collections.Generic;
using System.Linq;
using PMod.Score;
using PMod.UI;

namespace PMod.Category
{
    /// <summary>
    /// One run of a route: each mission has a fixed list of object types (name indices) to
    /// attach, and the run ends once all of them are attached.
    /// </summary>
    public class FixedObjectTypes : AbstractCategory
    {
        private readonly CATEGORY_TAG tag;
        private readonly string nameId;
        private readonly Dictionary<DefineEnum.GAMEINFO_MIS, int[]>[] routeTables;

        /// <summary>
        /// The route tables are read on every use, so a route loaded later still applies. They must
        /// not share a mission.
        /// </summary>
        public FixedObjectTypes(CATEGORY_TAG tag, string nameId, params Dictionary<DefineEnum.GAMEINFO_MIS, int[]>[] routeTables)
        {
            this.tag = tag;
            this.nameId = nameId;
            this.routeTables = routeTables;
        }

        public Dictionary<DefineEnum.GAMEINFO_MIS, IEnumerable<int>> GetMonoNameIdxLists()
        {
            return routeTables.SelectMany(table => table).ToDictionary(entry => entry.Key, entry => (IEnumerable<int>)entry.Value);
        }

        public override CATEGORY_TAG GetCategoryTag()
        { return tag; }

        public override string GetName(RunID runId)
        { return GetBaseName(); }

        public override string GetBaseName()
        { return PModStrings.GetLocalString(nameId); }

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions()
        { return GetMonoNameIdxLists().Keys.OrderBy(PModUtil.SaneMissionIndex).ToArray(); }

        public override AbstractScore GetScore()
        { return gameplay.CurrentTimeScore(); }

        public override SCORE_TAG GetScoreTag()
        { return SCORE_TAG.TIME; }

        public override bool CheckCompleted()
        {
            var required = gameplay.ActiveRequiredObjectList();
            return required != null && required.All(gameplay.HasObjectTypeAttached);
        }

        // Listed types attached so far.
        public override int? GetHudCounterValue()
        { return gameplay.ActiveRequiredObjectList()?.Count(gameplay.HasObjectTypeAttached); }

        // The lists hold each mission's cousin, so cousins must spawn.
        public override bool? OverrideCousinSpawn()
        { return true; }

        public override IEnumerable<ScrollableListData> GetEarthScrollableListData(DefineEnum.GAMEINFO_MIS mission)
        {
            var lists = base.GetEarthScrollableListData(mission).ToList();
            var idxLists = GetMonoNameIdxLists();
            if (idxLists.ContainsKey(mission))
            {
                lists.Add(objectLists.GetAbsoluteObjectListData(idxLists[mission]));
            }
            return lists;
        }

        public override IEnumerable<ScrollableListData> GetPauseMenuListData(DefineEnum.GAMEINFO_MIS mission)
        {
            var lists = base.GetPauseMenuListData(mission).ToList();
            var idxLists = GetMonoNameIdxLists();
            if (idxLists.ContainsKey(mission))
            {
                lists.Add(objectLists.GetRelativeObjectListData(idxLists[mission], true));
                lists.Add(objectLists.GetRelativeObjectListData(idxLists[mission], false));
            }
            return lists;
        }
    }
}
