
/*
 * Two tweak modes: Basic is zero, so it is the default; Complex is one.
 */
namespace UnityStandardAssets.ImageEffects
{
    public enum TweakMode34
    {
        Basic,
        Complex,
    }
}
