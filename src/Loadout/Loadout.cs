using PMod.Save;

namespace PMod.Loadout {
    /// <summary>
    /// What an attempt is played with; kept in recording headers. katamariModel is null for the
    /// game's own model.
    /// </summary>
    public struct Loadout {
        public int? katamariModel;
        public int cousin;
        public PRESENT_TAG[] presents;
    }
}
