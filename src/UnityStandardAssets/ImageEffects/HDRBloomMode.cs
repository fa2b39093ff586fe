
/*
 * HDR bloom settings: Auto is 0, so it is the default; On is 1 and Off is 2.
 */
namespace UnityStandardAssets.ImageEffects
{
    public enum HDRBloomMode
    {
        Auto,
        On,
        Off,
    }
}
