/*
 * Holds the table from mission values to level-name string IDs, and the static constructor that
 * fills it. GetLocalMissionName resolves an entry to text, and GetKatamariModelNameId reads the
 * table directly for level-based models.
 */
using System.Collections.Generic;

namespace PMod {
  public partial class PModStrings {
      private static Dictionary<DefineEnum.GAMEINFO_MIS, string> levelNameStringIDs;

      /// <summary>
      /// Runs once, before any static member is first used, so gWork is set before GetLocalString
      /// can run. GlobalWork.Instance must already be available at that moment, or every later
      /// GetLocalString call fails on a null gWork.
      /// </summary>
      static PModStrings() {
          gWork = GlobalWork.Instance;
          // TUTORIAL and CANCER share UI_ERT_018, so both show the same name. A repeated key in
          // this initializer would replace the earlier entry rather than throw.
          levelNameStringIDs = new Dictionary<DefineEnum.GAMEINFO_MIS, string> {
            [DefineEnum.GAMEINFO_MIS.MAS1] = "UI_ERT_006",
            [DefineEnum.GAMEINFO_MIS.MAS2] = "UI_ERT_007",
            [DefineEnum.GAMEINFO_MIS.MAS3] = "UI_ERT_009",
            [DefineEnum.GAMEINFO_MIS.MAS4] = "UI_ERT_011",
            [DefineEnum.GAMEINFO_MIS.MAS5] = "UI_ERT_012",
            [DefineEnum.GAMEINFO_MIS.MAS6] = "UI_ERT_013",
            [DefineEnum.GAMEINFO_MIS.MAS7] = "UI_ERT_014",
            [DefineEnum.GAMEINFO_MIS.MAS8] = "UI_ERT_015",
            [DefineEnum.GAMEINFO_MIS.MAS9] = "UI_ERT_016",
            [DefineEnum.GAMEINFO_MIS.MTM] = "UI_ERT_017",
            [DefineEnum.GAMEINFO_MIS.CANCER] = "UI_ERT_018",
            [DefineEnum.GAMEINFO_MIS.CYGNUS] = "UI_ERT_019",
            [DefineEnum.GAMEINFO_MIS.CORONA] = "UI_ERT_020",
            [DefineEnum.GAMEINFO_MIS.PISCES] = "UI_ERT_021",
            [DefineEnum.GAMEINFO_MIS.VIRGO] = "UI_ERT_022",
            [DefineEnum.GAMEINFO_MIS.URSA] = "UI_ERT_023",
            [DefineEnum.GAMEINFO_MIS.GEMINI] = "UI_ERT_027",
            [DefineEnum.GAMEINFO_MIS.TAURUS] = "UI_ERT_028",
            [DefineEnum.GAMEINFO_MIS.NORTH_STAR] = "UI_ERT_029",
            [DefineEnum.GAMEINFO_MIS.ETERNAL1] = "UI_ERT_030",
            [DefineEnum.GAMEINFO_MIS.ETERNAL2] = "UI_ERT_031",
            [DefineEnum.GAMEINFO_MIS.ETERNAL3] = "UI_ERT_032",
            [DefineEnum.GAMEINFO_MIS.TUTORIAL] = "UI_ERT_018",
            [DefineEnum.GAMEINFO_MIS.ENDING] = "UI_ERT_002",
          };
      }
  }
}
