/*
 * Defines options whose choices come from fixed tables built once per class: a two-value on/off
 * option, cousins keyed 1 to 25, katamari models keyed 0 to 25, and background music with two
 * special values ahead of the game's gameplay tracks. Each passes its table to ModOption, which
 * cycles the keys in the order the table yields them.
 */
using System.Collections.Generic;
using System.Linq;


using PMod.Save;

namespace PMod.UI
{
    // options whose sets of possible option choices (and related data) are
    // hardcoded at compile time
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    public class BooleanOption : ModOption
    {
        static BooleanOption()
        {
            boolValues = new Dictionary<int, string>()
            {
                { 0, "UI_SYS_221" },
                { 1, "UI_SYS_220" }
            };
        }

        /// <summary>
        /// The static constructor has filled boolValues before this runs; key 1 is the one
        /// SetSavedValue stores as true.
        /// </summary>
        public BooleanOption(OPTION_TAG tag, string titleId) : base(tag, titleId, boolValues) { }

        private static Dictionary<int, string> boolValues;
    }

    public class CousinOption : ModOption
    {
        public CousinOption() : base(OPTION_TAG.COUSIN, "PMOD_048", cousinNameValues) { }

        public static Dictionary<int, string> cousinNameValues =
            Enumerable.Range(1, 25)
            .Select(i => new { i, name = PModStrings.GetCousinNameId((COUSIN_TAG)i) })
            .ToDictionary(tuple => tuple.i, tuple => tuple.name);
    }

    public class KatamariModelOption : ModOption
    {
        public KatamariModelOption() : base(OPTION_TAG.KATAMARI_MODEL, "PMOD_049", katamariModelValues) { }

        public static Dictionary<int, string> katamariModelValues =
            Enumerable.Range(0, 26)
            .Select(i => new { i, name = PModStrings.GetKatamariModelNameId((KATAMARI_MODEL_TAG)i) })
            .ToDictionary(tuple => tuple.i, tuple => tuple.name);
    }

    public class BgmOption : ModOption
    {
        public BgmOption(OPTION_TAG optionTag, string titleId) : base(optionTag, titleId, bgmValues) { }

        struct BgmOptionType
        {
            public int i;
            public string name;
        }

        private static IEnumerable<BgmOptionType> specialTypes = new BgmOptionType[]
        {
            new BgmOptionType() { i = -2, name = "PMOD_053" },
            new BgmOptionType() { i = -1, name = "PMOD_024" }
        };

        private static IEnumerable<BgmOptionType> songTypes = PModAudio.gameplayBgms
            .Select(bgm => new BgmOptionType() { i = (int)bgm, name = PModStrings.GetLocalBgmSongId(bgm) });

        /// <summary>
        /// Built after specialTypes and songTypes, whose textual order it relies on; the deferred
        /// song query is enumerated only here, and ToDictionary throws if a song's number repeats
        /// or equals -2 or -1.
        /// </summary>
        private static Dictionary<int, string> bgmValues = specialTypes.Concat(songTypes).ToDictionary(
            type => type.i, type => type.name);
    }
}
