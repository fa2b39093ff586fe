
/*
 * Katamari model tags, counted upward from DEFAULT, which is zero.
 */
namespace PMod.Save
{
public enum KATAMARI_MODEL_TAG
{
    DEFAULT,
    MAS1, MAS2, MAS4, MAS3,
    MAS5, MAS6, MAS7, MAS8, MAS9, MTM,
    CANCER, CYGNUS, MARCY, CORONA, PISCES, VIRGO, URSA, GEMINI, TAURUS,
    KURO,
    NORTH_STAR,
    ETERNAL1, ETERNAL2, ETERNAL3,
    RANDOM,
    /// <summary>
    /// Pinned at 28, so 26 and 27 go unassigned; MOON then becomes 29 and MAX 30.
    /// </summary>
    TUTORIAL = 28,
    MOON,
    MAX,
}
}
