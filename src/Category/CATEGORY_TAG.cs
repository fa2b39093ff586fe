namespace PMod.Category
{
/// <summary>
/// Saved by name (RunID in the save file and recordings), so members may be reordered but not
/// renamed.
/// </summary>
public enum CATEGORY_TAG
{
    ANY,
    NO_BOOST,
    KEYBOARD,
    ANY_POV,
    ANY_DRIVE,
    ANY_HIDDEN,
    ANY_VOID,
    GUIDED_ANY,
    NORTH_STAR_ANY,
    NORTH_STAR_10M,
    THEME_OBJECTS_GOAL,
    THEME_OBJECTS_ALL,
    MAX_SIZE,
    MAX_OBJECTS,
    ALL_COUNTRIES,
    RBA_FIRST_RUN,
    RBA_SECOND_RUN,
    ENDLESS,
    ENDLESS_OTHER,
}
}
