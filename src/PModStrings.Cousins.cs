/*
 * Builds asset and child-object names for a cousin as "ouji" plus its number padded to two digits,
 * so 3 gives "ouji03".
 */
namespace PMod {
  public partial class PModStrings {
    public static string GetCousinAssetName( int cousin ) {
      return string.Format( "ouji{0:D2}", cousin );
    }

    public static string GetCousinAssetName( PMod.Save.COUSIN_TAG cousin ) {
      return GetCousinAssetName( (int)cousin );
    }

    public static string GetPresentChildObjectName( PMod.Save.COUSIN_TAG cousin ) {
      return $"ouji{(int)cousin:D2}";
    }
  }
}
