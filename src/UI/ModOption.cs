using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PMod.Save;

namespace PMod.UI
{
    /// <summary>
    /// An option's choices are the keys of stringMap, cycled in the map's enumeration order. Values
    /// are localization ids.
    /// </summary>
    public class ModOption
    {
        public ModOption(OPTION_TAG tag, string titleId, Dictionary<int, string> stringMap)
        {
            this.tag = tag;
            this.titleId = titleId;
            this.stringMap = stringMap;

            // The key order is captured once. Entries added to stringMap later are not cycled to.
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

        public string GetChoice(int choiceIdx)
        {
            // Despite its name, choiceIdx is a key of stringMap, not a position in the order.
            return ToLocal(stringMap[choiceIdx]);
        }

        public int AdjacentValue(int currentValue, bool increased)
        {
            // A value not in the order gives index -1, so increasing returns the first choice and
            // decreasing returns the second-to-last.
            int valIdx = this.valueOrder.IndexOf(currentValue);
            int dirIdx = valIdx + (increased ? 1 : -1);

            // Wraps around at both ends.
            if (dirIdx == -1)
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

        public virtual void AdvanceSelectedValue(int currentValue)
        {
        }

        public virtual Color ValueColor(int optionIdx)
        {
            return Color.white;
        }
    }
}
