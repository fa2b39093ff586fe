namespace PMod.Gameplay {
    /// <summary>
    /// How long an enabled gameplay mod stays on. UNTIL_DISABLED lasts until turned off; the
    /// others are dropped when the attempt stops. FORCE_NEXT_ATTEMPT also applies outside Endless.
    /// </summary>
    public enum ACTIVE_MOD_TYPE {
        FORCE_NEXT_ATTEMPT,
        UNTIL_DISABLED,
        NEXT_ATTEMPT,
    }
}
