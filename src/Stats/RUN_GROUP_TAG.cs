
/*
 * Run groups: ANY is pinned at zero, and the rest follow up to ANY_VOID at seven.
 */
namespace PMod.Stats
{
public enum RUN_GROUP_TAG
{
    ANY = 0,
    ANY_NO_BOOST,
    ANY_KEYBOARD,
    RBA,
    ANY_HIDDEN,
    ANY_POV,
    ANY_DRIVE,
    ANY_VOID,
}
}
