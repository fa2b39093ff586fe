using System;
using PMod.Save;

namespace PMod.Console.Commands {
    /// <summary>
    /// Puts a present in the loadout or takes it out: the two present slots (presentA, presentB)
    /// of the saved mod options, which the next attempt's loadout reads.
    /// </summary>
    internal class PresentCommand : ConsoleCommand {

        private static XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        public string GetName() { return "present"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("present [n]") + $": Toggles the present with either {C.Hi("numeric index")} or {C.Hi("in-game name")} matching {C.Hi("[n]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // The index or name of a PRESENT_TAG, e.g. 10 or crown.
            bool isPresent = Enum.TryParse(argument.Trim(), true, out PRESENT_TAG present) && present > PRESENT_TAG.NONE && present < PRESENT_TAG.MAX;
            if (!isPresent) {
                output.WriteError($"no present matches {C.Hi(argument.Trim())}.");
                return;
            }

            ModOptionsSaveData options = saveFile.saveData.modOptions;
            bool isWorn = options.presentA == present || options.presentB == present;
            bool hasFreeSlot = options.presentA == PRESENT_TAG.NONE || options.presentB == PRESENT_TAG.NONE;
            if (!isWorn && !hasFreeSlot) {
                output.WriteError("both present slots are taken; toggle one off first.");
                return;
            }

            saveFile.UpdateModOptions(modOptions => {
                if (modOptions.presentA == present) modOptions.presentA = PRESENT_TAG.NONE;
                else if (modOptions.presentB == present) modOptions.presentB = PRESENT_TAG.NONE;
                else if (modOptions.presentA == PRESENT_TAG.NONE) modOptions.presentA = present;
                else modOptions.presentB = present;
            });
            output.WriteLine($"Present {C.Hi(present.ToString())} turned {C.OnOff(!isWorn)}.");
        }

    }

}
