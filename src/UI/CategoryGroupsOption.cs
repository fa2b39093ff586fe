/*
 * Presents each enabled category group as one choice of a menu option and, instead of moving to a
 * next choice, toggles the picked group in the saved mod options. The choices are fixed when the
 * class is first used, while each choice's color is read from the save data on every call, so it
 * reflects later toggles.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PMod.Save;

using static PMod.Category.CategoryHelper;

namespace PMod.UI
{
    // hacky way to make sure we don't use full path names unless necessary
    using CATEGORY_GROUP_TAG = Category.CATEGORY_GROUP_TAG;
    using SaveFile = Save.XmlSaveFile;

    public class CategoryGroupsOption : ModOption
    {
        private static SaveFile saveFile = SaveFile.Instance;

        /// <summary>
        /// Must stay above categoryGroupStringMap, because static initializers run in textual order
        /// and the map is built from this list.
        /// </summary>
        private static List<CATEGORY_GROUP_TAG> categoryGroups =
            GetEnabledCategoryGroups().OrderBy(tag => (int)tag).ToList();

        private static Dictionary<int, string> categoryGroupStringMap =
            categoryGroups.ToDictionary(group => (int)group, PModStrings.GetCategoryGroupNameId);

        public CategoryGroupsOption() : base(OPTION_TAG.CATEGORY_GROUP, "PMOD_078", categoryGroupStringMap) { }

        public override void AdvanceSelectedValue(int currentValue)
        {
            saveFile.UpdateModOptions(data =>
            {
                // The result has three cases: null plays the bonk sound, true the neutral
                // acknowledgement and false the negative one.
                var change = data.ToggleCategoryGroup((CATEGORY_GROUP_TAG)currentValue);
                if (change == null)
                {
                    PModAudio.PlaySFX(SOUND.GAME_BONK_RANDOM, 1.0f, 1.0f);
                }
                else if (change.Value)
                {
                    PModAudio.PlaySFX(SOUND.COMMON_ACK_NEUTRAL, 1.0f, 1.0f);
                }
                else
                {
                    PModAudio.PlaySFX(SOUND.COMMON_ACK_NEGATIVE, 1.0f, 1.0f);
                }
            });
        }


        public override Color ValueColor(int value)
        {
            // The value is a key of the string map, which is the group's tag value.
            CATEGORY_GROUP_TAG tag = (CATEGORY_GROUP_TAG)value;
            // Green for a group in the saved enabled list, red for any other value, including one
            // that was never a group.
            var isEnabled = saveFile.saveData.modOptions.enabledCategoryGroups.FindIndex(t => t == tag) >= 0;
            return isEnabled ? UnityEngine.Color.green : UnityEngine.Color.red;
        }
    }
}
