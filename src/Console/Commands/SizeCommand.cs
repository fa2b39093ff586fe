
/*
 * A console command that sets the katamari's diameter in centimetres, only while physics run in an
 * Endless category. It passes the difference between the target and current diameter to
 * SimulationMethods and records half the target as the cheated radius.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands {
    internal class SizeCommand : ConsoleCommand {


        public PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "size"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("size [s]") + $": Sets size to {C.Hi("[s]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            float newSize;

            // Missing physics and a non-Endless category both get the same Endless warning, and
            // nothing changes.
            bool noPhysicsOrNotEndless = !gameplay.ArePhysicsActive() || !gameplay.IsEndlessCategoryActive();
            if (noPhysicsOrNotEndless) {
                C.EndlessModeWarning(output);
            } else {
                // Sizes written with units (such as "1m30cm") are tried first. If none matches, the
                // untrimmed argument is parsed as a number.
                float? parsedWord = PModStrings.SizeStringToCm(argument.Trim().ToLower());
                bool isSizeWithUnits = parsedWord.HasValue;
                if (isSizeWithUnits) {
                    newSize = parsedWord.Value;
                } else if (float.TryParse(argument, out newSize) == false) {
                    output.WriteError($"can't parse size: {C.Hi(argument)}.");
                    return;
                }

                // Example: a target of 100 cm with a current diameter of 60 cm gives a difference
                // of 40, which is passed to AddKatamariRadius. SetCheatedRadius then receives 50.
                float difference = newSize - gameplay.CurrentDiameterCm();

                SimulationMethods.AddKatamariRadius(0, difference);
                gameplay.SetCheatedRadius(newSize / 2);
                output.WriteLine($"Set size to {C.Hi(newSize.ToString())} cm.");
            }
            
        }

    }

}
