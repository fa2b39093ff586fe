/*
 * Builds ScrollableListData for UI lists of katamari objects from the gameplay's attachment state.
 * One list shows every attached object in attach order, with consecutive repeats collapsed into
 * counts. Another shows each distinct attached type with its attached count. Two more show a
 * caller-supplied set of required objects: plain, or coloured green or red by whether that type is
 * attached, with an attached/required count in the title. Control indices are mapped to name
 * indices before localised names are looked up.
 */
using System.Collections.Generic;
using System.Linq;
using PMod.UI;
using UnityEngine;

namespace PMod.Gameplay {
    public class ObjectLists : SingletonMonoBehaviour<ObjectLists> {
        private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        /// <summary>
        /// Pairs a display name with the number of consecutive times it appeared.
        /// </summary>
        struct ValueQuantity {
            public string value;
            public int quantity;

            public override string ToString() {
                // A single occurrence shows just the name; a quantity of 3 appends a red " (x3)".
                return value + (quantity == 1 ? "" : PModStrings.AddColor(Colors.RED, $" (x{quantity})"));
            }

            /// <summary>
            /// Only adjacent runs merge: [A, A, B, A] becomes A x2, B, A. An empty input gives an
            /// empty result.
            /// </summary>
            public static List<ValueQuantity> CollapseDuplicates(List<string> values) {
                var newVals = new List<ValueQuantity>();
                if (values.Count == 0) {
                    return newVals;
                }
                var prev = values[0];
                int quantity = 1;
                for (int i = 1; i < values.Count; i++) {
                    if (values[i] == prev) {
                        quantity++;
                        continue;
                    }
                    newVals.Add(new ValueQuantity { value = prev, quantity = quantity });
                    prev = values[i];
                    quantity = 1;
                }
                // The last run is added after the loop, because the loop only adds a run when the
                // value changes.
                newVals.Add(new ValueQuantity { value = prev, quantity = quantity });
                return newVals;
            }
        }

        public ScrollableListData CollectedObjectListData() {
            // Change from control prop to fmt0 name
            // (We have to map to one name because that's what the strings are stored by)
            var propsInDisplayOrder = gameplay.AttachedObjectOrder()
                                              .Select(PModUtil.ControlIndexToNameIndex)
                                              .Select(PModStrings.GetLocalPropTrueName);
            var order = propsInDisplayOrder.ToList();
            // Names are collapsed after mapping, so different control props that share one true
            // name merge when they are adjacent.
            var rowQuantities = ValueQuantity.CollapseDuplicates(order);
            var rows = rowQuantities.Select(vq => vq.ToString()).ToArray();
            return new ScrollableListData {
                title = PModStrings.GetLocalString("PMOD_038"), // Objects
                rows = rows,
                startAtBottom = true,
                textAlignment = TextAnchor.MiddleLeft,
                tag = LIST_TAG.COLLECTED_OBJS
            };
        }

        public ScrollableListData CollectedTypesListData() {
            var attachedObjectCounts = gameplay.AttachedObjectsByType();
            // Each name index appears once, so every row is one type however many of it are
            // attached.
            var uniqueNames = gameplay.AttachedObjectOrder()
                                      .Select(PModUtil.ControlIndexToNameIndex)
                                      .Distinct();
            string FormatCell(int idx) {
                string uniqueName = PModStrings.GetLocalPropUniqueName(idx);
                // Types missing from the count map show "?" instead of a number.
                string quantity = attachedObjectCounts.ContainsKey(idx) ?
                    attachedObjectCounts[idx].ToString() :
                    "?";
                string fmtQty = PModStrings.AddColor(Colors.RED, $"(x{quantity})");
                return $"{uniqueName} {fmtQty}";
            }
            string[] rows = uniqueNames.Select(FormatCell)
                                       .ToArray();
            string title = PModStrings.GetLocalString("PMOD_038");
            // The title gets the number of distinct types; 12 types gives a red " (12)" followed
            // by ":".
            title += PModStrings.AddColor(Colors.RED, $" ({rows.Length})") + ":";
            return new ScrollableListData {
                title = title, // Objects
                rows = rows,
                textAlignment = TextAnchor.MiddleLeft,
                tag = LIST_TAG.COLLECTED_OBJ_TYPES
            };
        }
        public ScrollableListData GetAbsoluteObjectListData(IEnumerable<int> requiredObjects) {
            var listData = new ScrollableListData();
            listData.title = PModStrings.GetLocalString("PMOD_038");
            listData.tag = LIST_TAG.OBJS_BY_ROUTE;
            // Rows are names only, in the caller's order, with no attachment status.
            listData.rows = requiredObjects.Select(PModStrings.GetLocalPropUniqueName)
                                           .ToArray();
            return listData;
        }

        public ScrollableListData GetRelativeObjectListData(IEnumerable<int> requiredObjects, bool routeOrder = true) {
            ScrollableListData listData = new ScrollableListData();

            string title = PModStrings.GetLocalString("PMOD_038");
            listData.tag = routeOrder ? LIST_TAG.RELATIVE_OBJS_BY_ROUTE : LIST_TAG.RELATIVE_OBJS_BY_COLLECTION;
            if (!routeOrder) {
                // OrderBy is stable, so unattached types (key 0) come first in their given order
                // and attached ones follow.
                requiredObjects = requiredObjects.OrderBy(idx => gameplay.HasObjectTypeAttached(idx) ? 1 : 0);
            }
            listData.rows = requiredObjects.Select(FormatListObjectName)
                                           .ToArray();
            int reqCount = listData.rows.Length;
            // The count is taken over the same sequence; 3 of 5 attached gives a title ending in "
            // (3/5)".
            int attached = requiredObjects.Count(gameplay.HasObjectTypeAttached);
            string fmtCount = $"{attached}/{reqCount}";
            listData.title = $"{title} ({fmtCount})";
            return listData;
        }

        /// <summary>
        /// Green marks a type that is already attached and red one that is still missing.
        /// </summary>
        private string FormatListObjectName(int u16MonoNameIdx) {
            return PModStrings.AddColor(
                gameplay.HasObjectTypeAttached(u16MonoNameIdx) ?
                    Colors.GREEN :
                    Colors.RED,
                PModStrings.GetLocalPropUniqueName(u16MonoNameIdx));
        }
    }
}
