using System;
using System.IO;

namespace PMod.Debug {
    /// <summary>
    /// Logging for debugging: messages go to the engine's log, records and texts to files named by
    /// the caller (relative to the game folder).
    /// </summary>
    public static class DebugUtil {
        /// <summary>
        /// Values the "setvalue" console command can change while the game runs.
        /// </summary>
        public static Env<DebugEnvValues> env = new Env<DebugEnvValues>();

        public static void DebugLog(string message) {
            UnityEngine.Debug.Log(message);
        }

        /// <summary>
        /// Runs the action; an exception is logged instead of passed on.
        /// </summary>
        public static void ExceptionLog(Action action) {
            try {
                action();
            } catch (Exception e) {
                DebugLog(e.ToString());
            }
        }

        public static void Log(string path, string text) {
            File.AppendAllText(path, text);
        }

        /// <summary>
        /// Appends one tab-separated line, e.g. AppendRecord("hits.log", 3, 1.5f) adds "3\t1.5".
        /// </summary>
        public static void AppendRecord(string path, params object[] fields) {
            Log(path, string.Join("\t", fields) + "\n");
        }
    }
}
