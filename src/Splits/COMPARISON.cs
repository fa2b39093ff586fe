
/*
 * Two comparison kinds: IGT is zero, so it is the default; CONTROL is one.
 */
namespace PMod.Splits
{
public enum COMPARISON
{
    IGT, CONTROL,
}
}
