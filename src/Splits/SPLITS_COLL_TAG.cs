
/*
 * Split collection kinds: SWIRL_SIZES is zero, so it is the default; CUSTOM is one.
 */
namespace PMod.Splits
{
public enum SPLITS_COLL_TAG
{
    SWIRL_SIZES,
    CUSTOM,
}
}
