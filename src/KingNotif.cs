namespace PMod {
    /// <summary>
    /// A short notice shown on the HUD by KingNotifManager. Its text is the mod string textId,
    /// or text when that is set.
    /// </summary>
    public class KingNotif {
        public enum INTENT {
            NEUTRAL,
            POSITIVE,
            NEGATIVE,
        }

        public string textId;
        public string text;
        public INTENT intent = INTENT.NEUTRAL;
    }
}
