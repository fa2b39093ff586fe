using UnityEngine;

namespace PMod {
    /// <summary>
    /// The system clipboard, reached through the engine's copy buffer.
    /// </summary>
    public static class WindowsClipboard {
        public static string GetText() {
            return GUIUtility.systemCopyBuffer;
        }

        public static void SetText(string text) {
            GUIUtility.systemCopyBuffer = text;
        }
    }
}
