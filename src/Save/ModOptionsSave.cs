using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PMod.Category;

namespace PMod.Save
{
    public class ModOptionsSaveData
    {
        public TIMER_FORMAT_TAG timerFormat = TIMER_FORMAT_TAG.HUNDREDTHS;
        public bool showInGameSplits = false;
        public bool spawnCousins = true;
        public bool spawnPresents = true;
        public bool alwaysResetRng = false;
        /// <summary>
        /// -2 picks a random gameplay song, -1 keeps the game's own; other values are songs.
        /// </summary>
        public int bgm = -1;
        public KATAMARI_MODEL_TAG katamariModel = KATAMARI_MODEL_TAG.DEFAULT;

        /// <summary>
        /// Stored as its number, because most cousins have no member name to write.
        /// </summary>
        [XmlIgnore]
        public COUSIN_TAG cousin = COUSIN_TAG.RANDOM;

        [XmlElement("cousin")]
        public int cousinNumber
        {
            get => (int)cousin;
            set => cousin = (COUSIN_TAG)value;
        }

        public PRESENT_TAG presentA = PRESENT_TAG.NONE;
        public PRESENT_TAG presentB = PRESENT_TAG.NONE;

        /// <summary>
        /// Starts empty because the serializer adds loaded items to the list it finds; the save
        /// file puts in the default group when nothing was loaded.
        /// </summary>
        public List<CATEGORY_GROUP_TAG> enabledCategoryGroups = new List<CATEGORY_GROUP_TAG>();
        public int recentScoresShown = 5;

        /// <summary>
        /// True when the group is now enabled, false when now disabled, and null when refused:
        /// the last enabled group stays, so there is always a category to play.
        /// </summary>
        public bool? ToggleCategoryGroup(CATEGORY_GROUP_TAG tag)
        {
            if (!enabledCategoryGroups.Contains(tag))
            {
                enabledCategoryGroups.Add(tag);
                return true;
            }

            if (enabledCategoryGroups.Count == 1)
            {
                return null;
            }

            enabledCategoryGroups.Remove(tag);
            return false;
        }
    }

    /// <summary>
    /// Reads the options by tag, from the same data as XmlSaveFile.saveData.modOptions.
    /// </summary>
    public class ModOptionsSave : SingletonMonoBehaviour<ModOptionsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        /// <summary>
        /// Booleans give 1 or 0 and enums their number. Options the save file does not hold throw.
        /// </summary>
        public int GetField(OPTION_TAG tag)
        {
            var options = saveFile.saveData.modOptions;
            return tag switch
            {
                OPTION_TAG.SPAWN_COUSINS => options.spawnCousins ? 1 : 0,
                OPTION_TAG.SPAWN_PRESENTS => options.spawnPresents ? 1 : 0,
                OPTION_TAG.INGAME_SPLITS => options.showInGameSplits ? 1 : 0,
                OPTION_TAG.ALWAYS_RESET_RNG => options.alwaysResetRng ? 1 : 0,
                OPTION_TAG.BGM => options.bgm,
                OPTION_TAG.TIMER_FORMAT => (int)options.timerFormat,
                OPTION_TAG.COUSIN => (int)options.cousin,
                OPTION_TAG.KATAMARI_MODEL => (int)options.katamariModel,
                OPTION_TAG.PRESENT_A => (int)options.presentA,
                OPTION_TAG.PRESENT_B => (int)options.presentB,
                OPTION_TAG.RECENT_SCORES_SHOWN => options.recentScoresShown,
                _ => throw new ArgumentOutOfRangeException(nameof(tag), tag, "not a saved mod option"),
            };
        }
    }
}
