/*
 * Maps category-group tags to string IDs. GetCategoryGroupNameId reads this table and returns null
 * for a group that has no entry here.
 */
using System.Collections.Generic;

namespace PMod {
  public partial class PModStrings {
      /// <summary>
      /// Private, so callers outside the class go through GetCategoryGroupNameId.
      /// </summary>
      private static Dictionary<PMod.Category.CATEGORY_GROUP_TAG, string> CATEGORY_GROUP_STRING_IDS =
          new Dictionary<PMod.Category.CATEGORY_GROUP_TAG, string> {
            [PMod.Category.CATEGORY_GROUP_TAG.SPEED_ANYPCT] = "PMOD_009",
            [PMod.Category.CATEGORY_GROUP_TAG.SPEED_1438] = "PMOD_030",
            [PMod.Category.CATEGORY_GROUP_TAG.SPEED_RBA] = "PMOD_031",
            [PMod.Category.CATEGORY_GROUP_TAG.COW_BEAR_OBJS] = "PMOD_069",
            [PMod.Category.CATEGORY_GROUP_TAG.GUIDED] = "PMOD_068",
            [PMod.Category.CATEGORY_GROUP_TAG.CHALLENGE] = "PMOD_070",
          };
  }
}
