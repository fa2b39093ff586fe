


/*
 * A console command that saves the current game into the save-state manager's default temporary
 * state and reports whether it worked. Any argument is refused.
 */
using PMod.SaveState;

namespace PMod.Console.Commands {
    internal class SaveStateCommand : ConsoleCommand {

        private static SaveStateManager saveStateManager = SingletonMonoBehaviour<SaveStateManager>.Instance;

        public string GetName() { return "savestate"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("savestate") + ": Saves to the default temporary state."
            );
        }

        public void Run(ConsoleOutput output, string argument) {

            bool hasArgument = argument != "";
            if (hasArgument) {
                output.WriteError($"Unrecognized argument: {C.Hi(argument)}.");
            } else {
                // SaveCurrentState signals failure by returning false, which is printed as an
                // error.
                bool didSave = saveStateManager.SaveCurrentState();
                if (didSave) {
                    output.WriteLine($"Savestate created.");
                } else {
                    output.WriteError($"Savestate failed.");
                }
            }

        }

    }

}
