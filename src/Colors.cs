namespace PMod {
    /// <summary>
    /// Values for rich text &lt;color=...&gt; tags (see PModStrings.AddColor).
    /// </summary>
    public static class Colors {
        public const string RED = "red";
        public const string GREEN = "lime";
        public const string GREY = "grey";
        public const string BLACK = "black";
        public const string LIGHT_GREEN = "#90ee90ff";
        public const string LIGHT_RED = "#ff8080ff";
    }
}
