namespace PMod {
    /// <summary>
    /// Sound effects the mod plays through PModAudio.PlaySFX; COMMON_ sounds come from the game's
    /// common bank, GAME_ ones from the gameplay bank.
    /// </summary>
    public enum SOUND {
        COMMON_ACK_NEUTRAL,
        COMMON_ACK_NEGATIVE,
        GAME_BRAKE,
        GAME_BONK_RANDOM,
    }
}
