
/*
 * Option tags, numbered in declaration order from RUN_IN_BG at 0 through
 * FREEZE_AFTER_LOAD_STATE_MS at 16.
 */
namespace PMod.Save
{
public enum OPTION_TAG
{
    RUN_IN_BG,
    SPAWN_COUSINS,
    SPAWN_PRESENTS,
    KING_1ST_MSG,
    INGAME_SPLITS,
    BGM,
    OVERWORLD_BGM,
    TIMER_FORMAT,
    CATEGORY_GROUP,
    COUSIN,
    KATAMARI_MODEL,
    ALWAYS_RESET_RNG,
    FASTER_ATTEMPTS,
    PRESENT_A,
    PRESENT_B,
    RECENT_SCORES_SHOWN,
    FREEZE_AFTER_LOAD_STATE_MS,
}
}
