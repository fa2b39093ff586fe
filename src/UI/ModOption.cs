/*
 * Describes one menu option as a set of integer values, each keyed to a string id that is
 * localized when shown. The values are cycled in the key order captured by the constructor,
 * wrapping at both ends, and a chosen value is written into the saved option data through the save
 * file's UpdateModOptions. The current value is read back from ModOptionsSave by the option's tag,
 * and subclasses override AdvanceSelectedValue or ValueColor to change how a choice is applied or
 * tinted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PMod.Save;

namespace PMod.UI
{
    public class ModOption
    {
        public ModOption(OPTION_TAG tag, string titleId, Dictionary<int, string> stringMap)
        {
            this.tag = tag;
            this.titleId = titleId;
            this.stringMap = stringMap;

            // Copies the key order once, so keys added to stringMap later still get names through
            // GetChoice but never appear in the cycle or in ChoiceNames.
            this.valueOrder = stringMap.Keys.ToList();
        }

        public OPTION_TAG tag;

        private string ToLocal(string id)
        {
            return PModStrings.GetLocalString(id);
        }

        public string titleId;
        public string OptionName()
        {
            return ToLocal(titleId);
        }

        public Dictionary<int, string> stringMap;
        private List<int> valueOrder;
        public List<string> ChoiceNames()
        {
            return valueOrder.Select(v => stringMap[v]).Select(ToLocal).ToList();
        }

        public string GetChoice(int value)
        {
            // value is a key of stringMap, not a position in the order.
            return ToLocal(stringMap[value]);
        }

        public int AdjacentValue(int currentValue, bool increased)
        {
            // A value not in the order gives index -1, so increasing returns the first choice and
            // decreasing returns the last.
            int valIdx = this.valueOrder.IndexOf(currentValue);
            int dirIdx = valIdx + (increased ? 1 : -1);

            // Wraps around: with the order [0, 1], decreasing from 0 gives -1 here and returns 1,
            // and increasing from 1 gives 2, equal to Count, and returns 0. An empty order makes
            // Last and First throw.
            if (dirIdx < 0)
            {
                return this.valueOrder.Last();
            }
            else if (dirIdx == this.valueOrder.Count)
            {
                return this.valueOrder.First();
            }
            else
            {
                return this.valueOrder[dirIdx];
            }
        }

        public int SavedValue()
        {
            return SingletonMonoBehaviour<ModOptionsSave>.Instance.GetField(tag);
        }

        /// <summary>
        /// Saves the choice after currentValue through the save file, which tells the listeners.
        /// </summary>
        public virtual void AdvanceSelectedValue(int currentValue)
        {
            int nextValue = AdjacentValue(currentValue, true);
            SingletonMonoBehaviour<XmlSaveFile>.Instance.UpdateModOptions(options => SetSavedValue(options, nextValue));
        }

        // The counterpart of ModOptionsSave.GetField: booleans take 1 or 0, enums their number.
        private void SetSavedValue(ModOptionsSaveData options, int value)
        {
            switch (tag)
            {
                case OPTION_TAG.SPAWN_COUSINS: options.spawnCousins = value == 1; break;
                case OPTION_TAG.SPAWN_PRESENTS: options.spawnPresents = value == 1; break;
                case OPTION_TAG.INGAME_SPLITS: options.showInGameSplits = value == 1; break;
                case OPTION_TAG.ALWAYS_RESET_RNG: options.alwaysResetRng = value == 1; break;
                case OPTION_TAG.BGM: options.bgm = value; break;
                case OPTION_TAG.TIMER_FORMAT: options.timerFormat = (TIMER_FORMAT_TAG)value; break;
                case OPTION_TAG.COUSIN: options.cousin = (COUSIN_TAG)value; break;
                case OPTION_TAG.KATAMARI_MODEL: options.katamariModel = (KATAMARI_MODEL_TAG)value; break;
                case OPTION_TAG.PRESENT_A: options.presentA = (PRESENT_TAG)value; break;
                case OPTION_TAG.PRESENT_B: options.presentB = (PRESENT_TAG)value; break;
                case OPTION_TAG.RECENT_SCORES_SHOWN: options.recentScoresShown = value; break;
                // Tags without a case, such as CATEGORY_GROUP, throw here; CategoryGroupsOption
                // overrides AdvanceSelectedValue and so never reaches this method.
                default: throw new ArgumentOutOfRangeException(nameof(tag), tag, "not a saved mod option");
            }
        }

        /// <summary>
        /// Base tint for every choice; CategoryGroupsOption replaces it with green or red.
        /// </summary>
        public virtual Color ValueColor(int value)
        {
            return Color.white;
        }
    }
}
