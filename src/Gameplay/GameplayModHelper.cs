/*
 * Keeps one shared instance of each gameplay mod and maps tags and abbreviations to it. The static
 * constructor walks ALL_TAGGED_MODS once, filling the tag and abbreviation dictionaries and
 * recording list order as MOD_UPDATE_ORDER. The public lookups only read these tables.
 */
using System.Linq;
using System.Collections.Generic;

namespace PMod.Gameplay
{
    static class GameplayModHelper
    {
        struct TaggedMod
        {
            public GAMEPLAY_MOD_TAG tag;
            public GameplayMod mod;
        }
        /// <summary>
        /// The order here sets both MOD_UPDATE_ORDER and the order GetAllMods yields. Static field
        /// initialisers run before the static constructor body, so this list and MOD_ABBREVS
        /// already exist when it runs.
        /// </summary>
        static readonly List<TaggedMod> ALL_TAGGED_MODS = new List<TaggedMod>()
        {
            new TaggedMod() { tag = GAMEPLAY_MOD_TAG.NEVER_HUFF, mod = new NeverHuffMod() },
            new TaggedMod() { tag = GAMEPLAY_MOD_TAG.SLOW_CAMERA, mod = new SlowCameraMod() },
            new TaggedMod() { tag = GAMEPLAY_MOD_TAG.DRIVE_MODE, mod = new DriveModeMod() },
            new TaggedMod() { tag = GAMEPLAY_MOD_TAG.CRINGE, mod = new CringeMod() },
            new TaggedMod() { tag = GAMEPLAY_MOD_TAG.HIDDEN, mod = new HiddenObjectsMod() },
        };

        static Dictionary<GAMEPLAY_MOD_TAG, GameplayMod> ALL_GAMEPLAY_MODS;
        static Dictionary<string, GAMEPLAY_MOD_TAG> MOD_ABBREVS = new Dictionary<string, GAMEPLAY_MOD_TAG>();

        public static GAMEPLAY_MOD_TAG[] MOD_UPDATE_ORDER;

        static GameplayModHelper()
        {
            List<GAMEPLAY_MOD_TAG> updateOrder = new List<GAMEPLAY_MOD_TAG>();
            ALL_GAMEPLAY_MODS = new Dictionary<GAMEPLAY_MOD_TAG, GameplayMod>();
            foreach (TaggedMod taggedMod in ALL_TAGGED_MODS)
            {
                // Indexer assignment means a repeated tag or abbreviation keeps the later mod,
                // while updateOrder would list a repeated tag twice.
                ALL_GAMEPLAY_MODS[taggedMod.tag] = taggedMod.mod;
                MOD_ABBREVS[taggedMod.mod.GetAbbrev()] = taggedMod.tag;
                updateOrder.Add(taggedMod.tag);
            }
            MOD_UPDATE_ORDER = updateOrder.ToArray();
        }

        public static GAMEPLAY_MOD_TAG? TryParseModAbbrev(string abbrev)
        {
            // Lookup uses the dictionary's default comparer, so it is exact and case-sensitive; an
            // unknown abbreviation gives null.
            if (MOD_ABBREVS.TryGetValue(abbrev, out GAMEPLAY_MOD_TAG mod))
            {
                return mod;
            }
            return null;
        }

        public static GameplayMod GetModInstance(this GAMEPLAY_MOD_TAG tag)
        {
            // For an unregistered tag, TryGetValue leaves mod as null, and null is returned.
            ALL_GAMEPLAY_MODS.TryGetValue(tag, out GameplayMod mod);
            return mod;
        }

        public static IEnumerable<GameplayMod> GetAllMods()
        {
            return ALL_TAGGED_MODS.Select(taggedMod => taggedMod.mod);
        }

        public static string GetModName(GAMEPLAY_MOD_TAG mod)
        {
            // Calls GetName on the lookup result, so an unregistered tag raises a
            // NullReferenceException.
            return GetModInstance(mod).GetName();
        }
    }
}
