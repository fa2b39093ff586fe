
/*
 * Origin kinds: ZERO is 0, so it is the default; CENTER is 1.
 */
namespace PMod.UI
{
public enum ORIGIN_KIND
{
    ZERO,
    CENTER,
}
}
