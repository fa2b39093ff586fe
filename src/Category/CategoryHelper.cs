/*
 * Maps each category tag to one shared category object and to the groups that offer it, and builds
 * the list of categories open for a mission from the enabled groups. GetCategoryInstance creates
 * objects on first request from FACTORIES and caches them in INSTANCES; nothing here removes them.
 * CategoriesInGroups puts the groups in enum order, joins their tags, appends the endless tags and
 * drops repeats. The mission helpers then keep only the categories whose GetRelevantMissions lists
 * the mission, and the initial and next category are read from that filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMod.Routes;
using PMod.Save;

namespace PMod.Category
{
    public static class CategoryHelper
    {
        /// <summary>
        /// The SPEED_RBA entry in GROUPS is this same array, so the group and any outside reader
        /// see one array.
        /// </summary>
        public static readonly CATEGORY_TAG[] categoryGroupRba = { CATEGORY_TAG.RBA_FIRST_RUN, CATEGORY_TAG.RBA_SECOND_RUN };

        // Endless play is open for every mission whatever groups are enabled, so it ends every list.
        private static readonly CATEGORY_TAG[] ENDLESS_TAGS = { CATEGORY_TAG.ENDLESS, CATEGORY_TAG.ENDLESS_OTHER };

        // Group order and the order inside each group set the order categories cycle in.
        private static readonly Dictionary<CATEGORY_GROUP_TAG, CATEGORY_TAG[]> GROUPS = new Dictionary<CATEGORY_GROUP_TAG, CATEGORY_TAG[]>
        {
            [CATEGORY_GROUP_TAG.SPEED_ANYPCT] = new[] { CATEGORY_TAG.ANY, CATEGORY_TAG.THEME_OBJECTS_GOAL, CATEGORY_TAG.NORTH_STAR_ANY, CATEGORY_TAG.NO_BOOST, CATEGORY_TAG.KEYBOARD },
            [CATEGORY_GROUP_TAG.SPEED_RBA] = categoryGroupRba,
            [CATEGORY_GROUP_TAG.COW_BEAR_OBJS] = new[] { CATEGORY_TAG.THEME_OBJECTS_ALL, CATEGORY_TAG.MAX_SIZE, CATEGORY_TAG.MAX_OBJECTS },
            [CATEGORY_GROUP_TAG.GUIDED] = new[] { CATEGORY_TAG.GUIDED_ANY },
            [CATEGORY_GROUP_TAG.CHALLENGE] = new[] { CATEGORY_TAG.ANY_POV, CATEGORY_TAG.ANY_DRIVE, CATEGORY_TAG.ANY_HIDDEN, CATEGORY_TAG.ANY_VOID, CATEGORY_TAG.NORTH_STAR_10M, CATEGORY_TAG.ALL_COUNTRIES },
        };

        /// <summary>
        /// Every CATEGORY_TAG member has an entry here. A new tag also needs one: without it
        /// GetCategoryInstance returns null, and the one-line helpers below call into that null.
        /// </summary>
        private static readonly Dictionary<CATEGORY_TAG, Func<AbstractCategory>> FACTORIES = new Dictionary<CATEGORY_TAG, Func<AbstractCategory>>
        {
            [CATEGORY_TAG.ANY] = () => new AnyPct(),
            [CATEGORY_TAG.NO_BOOST] = () => new AnyPctNoBoost(),
            [CATEGORY_TAG.KEYBOARD] = () => new AnyPctKeyboard(),
            [CATEGORY_TAG.ANY_POV] = () => new AnyPctPov(),
            [CATEGORY_TAG.ANY_DRIVE] = () => new AnyPctDrive(),
            [CATEGORY_TAG.ANY_HIDDEN] = () => new AnyPctHidden(),
            [CATEGORY_TAG.ANY_VOID] = () => new AnyPctVoid(),
            [CATEGORY_TAG.GUIDED_ANY] = () => new GuidedAnyPct(),
            [CATEGORY_TAG.NORTH_STAR_ANY] = () => new NorthStarAny(),
            [CATEGORY_TAG.NORTH_STAR_10M] = () => new NorthStar10m(),
            [CATEGORY_TAG.THEME_OBJECTS_GOAL] = () => new ThemeObjectsGoal(),
            [CATEGORY_TAG.THEME_OBJECTS_ALL] = () => new ThemeObjectsAll(),
            [CATEGORY_TAG.MAX_SIZE] = () => new MaxSize(),
            [CATEGORY_TAG.MAX_OBJECTS] = () => new MaxObjects(),
            [CATEGORY_TAG.ALL_COUNTRIES] = () => new AllCountries(),
            // URSA (KINTARO) and TAURUS (HOLY) are played once, in the first run.
            [CATEGORY_TAG.RBA_FIRST_RUN] = () => new FixedObjectTypes(CATEGORY_TAG.RBA_FIRST_RUN, "PMOD_020", Route1438.RUN_1, Route1438.RUN_KINTARO, Route1438.RUN_HOLY),
            [CATEGORY_TAG.RBA_SECOND_RUN] = () => new FixedObjectTypes(CATEGORY_TAG.RBA_SECOND_RUN, "PMOD_021", Route1438.RUN_2),
            [CATEGORY_TAG.ENDLESS] = () => new EndlessAnyPct(),
            [CATEGORY_TAG.ENDLESS_OTHER] = () => new EndlessOther(),
        };

        /// <summary>
        /// Filled lazily by GetCategoryInstance, so every caller shares the same object per tag,
        /// including any state a category keeps.
        /// </summary>
        private static readonly Dictionary<CATEGORY_TAG, AbstractCategory> INSTANCES = new Dictionary<CATEGORY_TAG, AbstractCategory>();

        // Null for a tag with no category class.
        public static AbstractCategory GetCategoryInstance(CATEGORY_TAG tag)
        {
            // The cache is checked first, so the factory runs at most once per tag. When the tag
            // has neither a cached object nor a factory, instance keeps its default null.
            if (!INSTANCES.TryGetValue(tag, out var instance) && FACTORIES.TryGetValue(tag, out var factory))
            {
                instance = factory();
                INSTANCES[tag] = instance;
            }
            return instance;
        }

        /// <summary>
        /// A null instance fails the type test, so a tag without a category class counts as not
        /// endless.
        /// </summary>
        public static bool IsCategoryEndless(CATEGORY_TAG tag)
        { return GetCategoryInstance(tag) is EndlessCategory; }

        public static DefineEnum.GAMEINFO_MIS[] GetCategoryMissions(CATEGORY_TAG tag)
        { return GetCategoryInstance(tag).GetRelevantMissions(); }

        public static Score.SCORE_TAG GetCategoryScoreTag(CATEGORY_TAG tag)
        { return GetCategoryInstance(tag).GetScoreTag(); }

        public static bool CanCompleteCategory(CATEGORY_TAG tag)
        { return GetCategoryInstance(tag).CanComplete(); }

        /// <summary>
        /// A linear search over the missions array. A category may build that array on each call,
        /// as FixedObjectTypes does from its route tables.
        /// </summary>
        public static bool IsMissionInCategory(CATEGORY_TAG tag, DefineEnum.GAMEINFO_MIS mission)
        { return GetCategoryMissions(tag).Contains(mission); }

        // Groups that hold categories: the ones the category groups option offers.
        public static IEnumerable<CATEGORY_GROUP_TAG> GetEnabledCategoryGroups()
        { return GROUPS.Keys; }

        public static CATEGORY_TAG[] CategoriesInGroup(CATEGORY_GROUP_TAG group)
        {
            // A group without an entry, such as SPEED_1438, yields only the two endless tags.
            var categories = GROUPS.TryGetValue(group, out var tags) ? tags : new CATEGORY_TAG[0];
            return categories.Concat(ENDLESS_TAGS).ToArray();
        }

        /// <summary>
        /// Reads the saved option on every call, so a change to the enabled groups applies on the
        /// next lookup.
        /// </summary>
        public static CATEGORY_TAG[] CategoriesInActiveGroups()
        { return CategoriesInGroups(SingletonMonoBehaviour<XmlSaveFile>.Instance.saveData.modOptions.enabledCategoryGroups); }

        public static CATEGORY_TAG[] GetCategoriesRelevantToMission(IEnumerable<CATEGORY_GROUP_TAG> groups, DefineEnum.GAMEINFO_MIS mission)
        { return CategoriesInGroups(groups).Where(tag => IsMissionInCategory(tag, mission)).ToArray(); }

        /// <summary>
        /// Needs at least one open category. Because the endless tags are always appended, this
        /// holds whenever an endless category lists the mission; otherwise indexing [0] throws.
        /// </summary>
        public static CATEGORY_TAG GetInitialCategoryTag(IEnumerable<CATEGORY_GROUP_TAG> groups, DefineEnum.GAMEINFO_MIS mission)
        { return GetCategoriesRelevantToMission(groups, mission)[0]; }

        // The category after tag among those open for the mission, wrapping to the first.
        public static CATEGORY_TAG GetNextCategoryTag(IEnumerable<CATEGORY_GROUP_TAG> groups, DefineEnum.GAMEINFO_MIS mission, CATEGORY_TAG tag)
        {
            // An empty list leaves the current tag unchanged instead of wrapping over nothing.
            var relevant = GetCategoriesRelevantToMission(groups, mission);
            if (relevant.Length == 0)
            { return tag; }
            // A tag missing from the list gives -1, so the next step picks relevant[0], the first
            // open category.
            int index = Array.IndexOf(relevant, tag);
            // With relevant = [ANY, NO_BOOST, ENDLESS] and tag ENDLESS, index 2 gives (2 + 1) % 3
            // = 0, which wraps to ANY.
            return relevant[(index + 1) % relevant.Length];
        }

        /// <summary>
        /// Picks the first endless tag whose category lists the mission, and falls back to ENDLESS
        /// when neither does.
        /// </summary>
        public static CATEGORY_TAG EndlessTagForMission(DefineEnum.GAMEINFO_MIS mission)
        { return ENDLESS_TAGS.Where(tag => IsMissionInCategory(tag, mission)).DefaultIfEmpty(CATEGORY_TAG.ENDLESS).First(); }

        // Categories of the groups in group order, without repeats, then endless.
        private static CATEGORY_TAG[] CategoriesInGroups(IEnumerable<CATEGORY_GROUP_TAG> groups)
        {
            // Ordering by enum value makes the result independent of the order in which the saved
            // groups are stored. For {CHALLENGE, SPEED_RBA} this gives RBA_FIRST_RUN,
            // RBA_SECOND_RUN, then the six challenge tags, then ENDLESS and ENDLESS_OTHER. A group
            // given twice adds nothing new after Distinct.
            return groups.OrderBy(group => (int)group)
                .SelectMany(group => GROUPS.TryGetValue(group, out var tags) ? tags : new CATEGORY_TAG[0])
                .Concat(ENDLESS_TAGS)
                .Distinct()
                .ToArray();
        }
    }
}
