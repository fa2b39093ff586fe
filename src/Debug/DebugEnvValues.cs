namespace PMod.Debug {
    /// <summary>
    /// Debug values read through DebugUtil.env; "setvalue [name] [value]" changes them.
    /// </summary>
    public class DebugEnvValues {
        public int overlayFontSize = 18;
        public float overlayX = 10;
        public float overlayY = 10;
    }
}
