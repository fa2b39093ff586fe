namespace PMod.Gameplay {
    /// <summary>
    /// Saved by name in recording headers.
    /// </summary>
    public enum GAMEPLAY_MOD_TAG {
        NEVER_HUFF,
        SLOW_CAMERA,
        DRIVE_MODE,
        CRINGE,
        HIDDEN,
    }
}
