/*
 * Maps each background-music track to a localisation string ID and turns it into display text.
 * Both lookups fall back to "PMOD_013" for a track with no entry. GetLocalBgmSongId hands back the
 * ID, while GetLocalBgmSongName resolves it through GetLocalString in the current language.
 */
using System.Collections.Generic;

namespace PMod {
  public partial class PModStrings {
    /// <summary>
    /// Public and not readonly, so other code can add or replace entries. The two later tutorial
    /// tracks use PMOD IDs, the prefix of this class's own STRINGS table, rather than the UI_MON
    /// range.
    /// </summary>
    public static Dictionary<DefineEnum.BGM_M, string> BGM_SONG_NAME_IDS = new Dictionary<DefineEnum.BGM_M, string> {
      [DefineEnum.BGM_M.BGM_M_LOAD] = "UI_MON_022",
      [DefineEnum.BGM_M.BGM_M_KING] = "UI_MON_023",
      [DefineEnum.BGM_M.BGM_M_TUTORIAL1] = "UI_MON_024",
      [DefineEnum.BGM_M.BGM_M_SELECT] = "UI_MON_025",
      [DefineEnum.BGM_M.BGM_M_RESULT] = "UI_MON_026",
      [DefineEnum.BGM_M.BGM_M_ATTRACT] = "UI_MON_027",
      [DefineEnum.BGM_M.BGM_M_VIEWING] = "UI_MON_028",
      [DefineEnum.BGM_M.BGM_M_STAFFROL] = "UI_MON_029",
      [DefineEnum.BGM_M.BGM_M_OVER] = "UI_MON_030",
      [DefineEnum.BGM_M.BGM_M_TITLE] = "UI_MON_031",
      [DefineEnum.BGM_M.BGM_M_BGM1] = "UI_MON_032",
      [DefineEnum.BGM_M.BGM_M_BGM2] = "UI_MON_033",
      [DefineEnum.BGM_M.BGM_M_BGM3] = "UI_MON_034",
      [DefineEnum.BGM_M.BGM_M_BGM4] = "UI_MON_035",
      [DefineEnum.BGM_M.BGM_M_BGM5] = "UI_MON_036",
      [DefineEnum.BGM_M.BGM_M_BGM6] = "UI_MON_037",
      [DefineEnum.BGM_M.BGM_M_BGM7] = "UI_MON_038",
      [DefineEnum.BGM_M.BGM_M_BGM8] = "UI_MON_039",
      [DefineEnum.BGM_M.BGM_M_BGM9] = "UI_MON_040",
      [DefineEnum.BGM_M.BGM_M_BGM10] = "UI_MON_041",
      [DefineEnum.BGM_M.BGM_M_TUTORIAL2] = "PMOD_058",
      [DefineEnum.BGM_M.BGM_M_TUTORIAL3] = "PMOD_059",
    };

    /// <summary>
    /// The fallback ID here and in GetLocalBgmSongName is written separately, so both must change
    /// together.
    /// </summary>
    public static string GetLocalBgmSongId( DefineEnum.BGM_M bgm ) {
      const string id = "PMOD_013";
      return BGM_SONG_NAME_IDS.ContainsKey( bgm ) ? BGM_SONG_NAME_IDS[ bgm ] : id;
    }

    public static string GetLocalBgmSongName( DefineEnum.BGM_M bgm ) {
      return BGM_SONG_NAME_IDS.ContainsKey( bgm ) ? GetLocalString( BGM_SONG_NAME_IDS[ bgm ] ) : GetLocalString( "PMOD_013" );
    }
  }
}
