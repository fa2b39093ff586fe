namespace PMod {
    /// <summary>
    /// TIMER keeps the game's own clock; the others show the elapsed time to whole seconds,
    /// tenths or hundredths.
    /// </summary>
    public enum TIMER_FORMAT_TAG {
        TIMER,
        SECONDS,
        TENTHS,
        HUNDREDTHS,
    }
}
