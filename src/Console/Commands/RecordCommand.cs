
/*
 * A console command that advances the recording manager to its next recording mode and prints the
 * mode now queued. Any argument is refused.
 */
using PMod.Recording;


namespace PMod.Console.Commands {
    internal class RecordCommand : ConsoleCommand {

        private static RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;


        public string GetName() { return "record"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("record") + ": hasdjklfhajsdfvyasufvyusxcvyudcvu."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool hasArgument = argument != "";
            if (hasArgument) {
                output.WriteError($"unrecognized argument: {C.Hi(argument)}.");
            } else {
                recordingManager.CycleNextRecordingMode();
                // The mode is read after the cycle, so the printed mode is the new one.
                RECORDING_MODE nextMode = recordingManager.GetNextRecordingMode();

                output.WriteLine($"Next recording mode: {nextMode}");
            }

        }

    }

}
