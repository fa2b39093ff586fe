
/*
 * Bloom blend modes: Screen is zero, so it is the default; Add is one.
 */
namespace UnityStandardAssets.ImageEffects
{
    public enum BloomScreenBlendMode
    {
        Screen,
        Add,
    }
}
