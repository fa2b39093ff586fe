
/*
 * Present tags: NONE is -1, so APRON is 0 and MAX is 15, the number of presents.
 */
namespace PMod.Save
{
public enum PRESENT_TAG
{
    NONE = -1,
    APRON, RUNNING_TOP, MAWASHI,
    COOL_MASK, CHEFS_HAT, HEADPHONES, CHAMPIONS_BELT, WHITE_GUITAR,
    ALOHA_SET, SUPERHERO_SCARF, CROWN,
    WIG, CAMERA, DUCKY, WINTER_SCARF,
    MAX,
}
}
