/*
 * Autosave preferences; NONE is zero, so an unset field reads as NONE.
 */
namespace PMod.Save
{
public enum REC_AUTOSAVE_PREF
{
    NONE, ALL, COMPLETIONS, PBS,
}
}
