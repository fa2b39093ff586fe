/*
 * Attaches a short tag, such as a colour, size or count, to the display name of certain objects,
 * keyed by object name index. The tag table is built on first request and keeps the text resolved
 * in the language active at that moment, so a later language change does not refresh it.
 * GetLocalPropUniqueName joins the plain name with its tag, and GetLocalPropTrueName first passes
 * the index through GlobalManager before doing the same.
 */
using System.Collections.Generic;

namespace PMod {
  public partial class PModStrings {
    /// <summary>
    /// Null until the first GetLocalPropUniqueTag call fills it. Keys are object name indexes as
    /// passed to GetLocalPropName.
    /// </summary>
    private static Dictionary<int, string> propUniqueTags;

    /// <summary>
    /// Every value is resolved to text here, once, through GetLocalString. Several indexes share
    /// one tag, and PMOD_TAG_003 and PMOD_TAG_004 are format strings filled with a count: 226 gets
    /// 2 in PMOD_TAG_003, and 1168 gets 4 in PMOD_TAG_004. Entries use indexer syntax, so a
    /// repeated key silently replaces the earlier value instead of throwing.
    /// </summary>
    private static void LoadPropUniqueTags() {
      propUniqueTags = new Dictionary<int, string> {
        [957] = GetLocalString( "PMOD_013" ),
        [253] = GetLocalString( "UI_NIC_022" ),
        [255] = GetLocalString( "UI_NIC_023" ),
        [956] = GetLocalString( "PMOD_TAG_001" ),
        [955] = GetLocalString( "PMOD_TAG_002" ),
        [226] = string.Format( GetLocalString( "PMOD_TAG_003" ), 2 ),
        [228] = string.Format( GetLocalString( "PMOD_TAG_003" ), 3 ),
        [1168] = string.Format( GetLocalString( "PMOD_TAG_004" ), 4 ),
        [653] = string.Format( GetLocalString( "PMOD_TAG_004" ), 6 ),
        [1053] = GetLocalString( "PMOD_TAG_005" ),
        [827] = GetLocalString( "PMOD_TAG_006" ),
        [982] = GetLocalString( "PMOD_TAG_006" ),
        [642] = GetLocalString( "PMOD_TAG_006" ),
        [390] = GetLocalString( "PMOD_TAG_006" ),
        [1051] = GetLocalString( "PMOD_TAG_007" ),
        [1405] = GetLocalString( "PMOD_TAG_008" ),
        [757] = GetLocalString( "PMOD_TAG_009" ),
        [803] = GetLocalString( "PMOD_TAG_009" ),
        [978] = GetLocalString( "PMOD_TAG_009" ),
        [1305] = GetLocalString( "PMOD_TAG_009" ),
        [645] = GetLocalString( "PMOD_TAG_009" ),
        [1070] = GetLocalString( "PMOD_TAG_009" ),
        [1180] = GetLocalString( "PMOD_TAG_009" ),
        [1422] = GetLocalString( "PMOD_TAG_010" ),
        [1317] = GetLocalString( "PMOD_TAG_011" ),
        [977] = GetLocalString( "PMOD_TAG_012" ),
        [1266] = GetLocalString( "PMOD_TAG_012" ),
        [538] = GetLocalString( "PMOD_TAG_013" ),
        [539] = GetLocalString( "PMOD_TAG_014" ),
        [269] = GetLocalString( "PMOD_TAG_015" ),
        [1364] = GetLocalString( "PMOD_TAG_015" ),
        [751] = GetLocalString( "PMOD_TAG_016" ),
        [184] = GetLocalString( "PMOD_TAG_016" ),
        [29] = GetLocalString( "PMOD_TAG_017" ),
        [669] = GetLocalString( "PMOD_TAG_018" ),
        [476] = GetLocalString( "PMOD_TAG_019" ),
        [916] = GetLocalString( "PMOD_TAG_020" ),
        [331] = GetLocalString( "PMOD_TAG_020" ),
        [668] = GetLocalString( "PMOD_TAG_021" ),
        [947] = GetLocalString( "PMOD_TAG_022" ),
        [809] = GetLocalString( "PMOD_TAG_023" ),
        [758] = GetLocalString( "PMOD_TAG_023" ),
        [1140] = GetLocalString( "PMOD_TAG_023" ),
        [980] = GetLocalString( "PMOD_TAG_023" ),
        [794] = GetLocalString( "PMOD_TAG_023" ),
        [241] = GetLocalString( "PMOD_TAG_023" ),
        [1178] = GetLocalString( "PMOD_TAG_023" ),
        [633] = GetLocalString( "PMOD_TAG_024" ),
        [1150] = GetLocalString( "PMOD_TAG_024" ),
        [615] = GetLocalString( "PMOD_TAG_024" ),
        [710] = GetLocalString( "PMOD_TAG_024" ),
        [227] = GetLocalString( "PMOD_TAG_024" ),
        [1337] = GetLocalString( "PMOD_TAG_025" ),
        [284] = GetLocalString( "PMOD_TAG_026" ),
        [875] = GetLocalString( "PMOD_TAG_028" ),
        [808] = GetLocalString( "PMOD_TAG_029" ),
        [801] = GetLocalString( "PMOD_TAG_029" ),
        [55] = GetLocalString( "PMOD_TAG_029" ),
        [177] = GetLocalString( "PMOD_TAG_029" ),
        [188] = GetLocalString( "PMOD_TAG_029" ),
        [644] = GetLocalString( "PMOD_TAG_029" ),
        [1065] = GetLocalString( "PMOD_TAG_029" ),
        [1179] = GetLocalString( "PMOD_TAG_029" ),
        [701] = GetLocalString( "PMOD_TAG_029" ),
        [198] = GetLocalString( "PMOD_TAG_029" ),
        [715] = GetLocalString( "PMOD_TAG_029" ),
        [1310] = GetLocalString( "PMOD_TAG_029" ),
        [391] = GetLocalString( "PMOD_TAG_032" ),
        [1347] = GetLocalString( "PMOD_TAG_031" ),
        [641] = GetLocalString( "PMOD_TAG_031" ),
        [873] = GetLocalString( "PMOD_TAG_032" ),
        [983] = GetLocalString( "PMOD_TAG_032" ),
        [1260] = GetLocalString( "PMOD_TAG_032" ),
        [1205] = GetLocalString( "PMOD_TAG_032" ),
        [787] = GetLocalString( "PMOD_TAG_032" ),
        [1236] = GetLocalString( "PMOD_TAG_033" ),
        [1372] = GetLocalString( "PMOD_TAG_033" ),
        [1237] = GetLocalString( "PMOD_TAG_034" ),
        [1371] = GetLocalString( "PMOD_TAG_034" ),
        [842] = GetLocalString( "PMOD_TAG_035" ),
        [802] = GetLocalString( "PMOD_TAG_035" ),
        [1218] = GetLocalString( "PMOD_TAG_035" ),
        [979] = GetLocalString( "PMOD_TAG_035" ),
        [976] = GetLocalString( "PMOD_TAG_035" ),
        [421] = GetLocalString( "PMOD_TAG_035" ),
        [1398] = GetLocalString( "PMOD_TAG_035" ),
        [1370] = GetLocalString( "PMOD_TAG_036" ),
        [1368] = GetLocalString( "PMOD_TAG_037" ),
        [1274] = GetLocalString( "PMOD_TAG_038" ),
        [1367] = GetLocalString( "PMOD_TAG_039" ),
        [1366] = GetLocalString( "PMOD_TAG_040" ),
        [617] = GetLocalString( "PMOD_TAG_041" ),
        [1052] = GetLocalString( "PMOD_TAG_042" ),
        [1277] = GetLocalString( "PMOD_TAG_043" ),
        [1369] = GetLocalString( "PMOD_TAG_044" ),
        [1054] = GetLocalString( "PMOD_TAG_045" ),
      };
    }

    /// <summary>
    /// Loads the table lazily on the first call. An index without an entry returns null, which
    /// GetLocalPropUniqueName reads as having no tag.
    /// </summary>
    public static string GetLocalPropUniqueTag( int u16MonoNameIndex ) {
      if ( propUniqueTags == null ) {
        LoadPropUniqueTags();
      }

      return propUniqueTags.ContainsKey( u16MonoNameIndex ) ? propUniqueTags[ u16MonoNameIndex ] : null;
    }

    /// <summary>
    /// A name N with tag T gives "N [T]"; without a tag the plain name is returned unchanged.
    /// Negative indexes still get a name through GetPropNameStringID, but the tag table holds only
    /// non-negative keys, so they never get a tag.
    /// </summary>
    public static string GetLocalPropUniqueName( int u16MonoNameIndex ) {
      var name = GetLocalPropName( u16MonoNameIndex );
      var tag = GetLocalPropUniqueTag( u16MonoNameIndex );
      return tag == null ? name : $"{name} [{tag}]";
    }

    /// <summary>
    /// The index is replaced by the result of GlobalManager's gYm_MonoGetTrueNameIndex before
    /// naming, so the tag lookup also uses that replaced index.
    /// </summary>
    public static string GetLocalPropTrueName( int u16MonoNameIndex ) {
      var gm = GlobalManager.Instance;
      return GetLocalPropUniqueName( gm.gYm_MonoGetTrueNameIndex( u16MonoNameIndex ) );
    }
  }
}
