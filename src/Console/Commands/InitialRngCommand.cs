

/*
 * A console command that sets the saved alwaysResetRng mod option. With no argument it flips the
 * option, "on" and "off" set it, and the stored value is then printed.
 */
using PMod.Save;

namespace PMod.Console.Commands {
    internal class InitialRngCommand : ConsoleCommand {

        private static XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        public string GetName() { return "initialrng"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("initialrng") + ": Toggles forced initial RNG.",
                C.Hi("initialrng on") + ": Enables forced initial RNG.",
                C.Hi("initialrng off") + ": Disables forced initial RNG."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // The argument is trimmed and lower-cased, so " ON " matches "on". Any other word
            // matches no case and leaves the option unchanged, yet the status line is still
            // printed.
            argument = argument.Trim().ToLower();

            saveFile.UpdateModOptions(modOptions => {
                switch (argument) {
                    case "":
                        modOptions.alwaysResetRng = !modOptions.alwaysResetRng;
                        break;
                    case "on":
                        modOptions.alwaysResetRng = true;
                        break;
                    case "off":
                        modOptions.alwaysResetRng = false;
                        break;
                }            
            });

            // The status is read from saveFile.saveData after the update rather than from the
            // lambda's argument.
            string coloredStatus = C.Hi(saveFile.saveData.modOptions.alwaysResetRng ? "on" : "off");
            output.WriteLine($"Force initial RNG turned {coloredStatus}.");

        }

    }

}
