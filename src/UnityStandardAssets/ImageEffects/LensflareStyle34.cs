
/*
 * Lens flare styles: Ghosting is 0, so it is the default; Anamorphic is 1 and Combined is 2.
 */
namespace UnityStandardAssets.ImageEffects
{
    public enum LensflareStyle34
    {
        Ghosting,
        Anamorphic,
        Combined,
    }
}
