using PMod.SaveState;

namespace PMod.Console.Commands {
    /// <summary>
    /// Loads the default temporary state made by "savestate". It takes no arguments.
    /// </summary>
    internal class LoadStateCommand : ConsoleCommand {

        private static SaveStateManager saveStateManager = SingletonMonoBehaviour<SaveStateManager>.Instance;

        public string GetName() { return "loadstate"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("loadstate") + ": Loads the default temporary state."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool hasArgument = argument != "";
            if (hasArgument) {
                output.WriteError($"Unrecognized argument: {C.Hi(argument)}.");
                return;
            }

            // LoadState reports whether a state was loaded; there is none before the first save.
            bool didLoad = saveStateManager.LoadState();
            if (didLoad) {
                output.WriteLine("Savestate loaded.");
            } else {
                output.WriteError("Loadstate failed.");
            }
        }

    }

}
