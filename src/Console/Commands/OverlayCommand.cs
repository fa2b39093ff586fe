

/*
 * A console command that advances the debug overlay to its next value set on each call. Any
 * argument is ignored, and nothing is printed.
 */
using PMod.Debug;

namespace PMod.Console.Commands {
    internal class OverlayCommand : ConsoleCommand {

        private DebugOverlay debugOverlay = SingletonMonoBehaviour<DebugOverlay>.Instance;

        public string GetName() { return "overlay"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("overlay") + ": toggles the debug overlay"
             );
        }

        public void Run(ConsoleOutput output, string argument) {
            debugOverlay.AdvanceValueSet();
        }

    }

}
