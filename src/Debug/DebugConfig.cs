namespace PMod.Debug {
    /// <summary>
    /// Debug switches flipped by the "debug" console command.
    /// </summary>
    public class DebugConfig {
        public static DebugConfig settings = new DebugConfig();

        public bool logSimulationSfxEvents = false;
        public bool logSimulationVfxEvents = false;
        public bool logSimulationHitEvents = false;
        public bool drawSimulationHitEvents = false;
    }
}
