
namespace PMod.Save
{
/// <summary>
/// Cousins are numbered 1 to 24 like their prince assets ("ouji01" to "ouji24"); the ones the mod
/// names are listed. RANDOM is 25, just past them, so the cousin option's keys run 1 to 25 and a
/// resolved cousin always fits the 25 attempt counters of the overall stats.
/// </summary>
public enum COUSIN_TAG
{
    MARCY = 5,
    KURO = 8,
    RANDOM = 25,
}
}
