/*
 * A console command that prints or sets the game speed multiplier, only while physics run in an
 * Endless category. Each failed check returns before the argument is read.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands {
    internal class SpeedCommand : ConsoleCommand {

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "speed"; }
        
        public string GetHelp() {
            return string.Join("\n",
                C.Hi("speed") + ": Prints the current game speed multiplier.",
                C.Hi("speed [f]") + $": Sets the game speed multiplier to {C.Hi("[f]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool noPhysics = !gameplay.ArePhysicsActive();
            if (noPhysics) {
                output.WriteError("game physics inactive.");
                return;
            }

            bool notEndless = !gameplay.IsEndlessCategoryActive();
            if (notEndless) {
                C.EndlessModeWarning(output);
                return;
            }

            bool noArgument = argument.Length == 0;
            if (noArgument) {
                // The multiplier is printed with default float formatting.
                var currentSpeedString = C.Hi(gameplay.CurrentGameSpeedMultiplier().ToString());
                output.WriteLine($"The current game speed multiplier is {currentSpeedString}.");
            } else {
                // -1 also marks text that fails to parse. Input such as "fast" is therefore
                // refused with the same negative-speed message as "-2".
                float newSpeed = -1;
                if (!float.TryParse(argument.Trim(), out newSpeed)) newSpeed = -1;

                // Negative values and text that does not parse are refused; zero and any positive
                // multiplier are applied.
                bool isNegative = newSpeed < 0;
                if (isNegative) {
                    output.WriteError(
                        "negative speed is impossible unless you want to"
                        + " find analytic inverses to all animation scripts. pm me if you do"
                    );
                } else {
                    gameplay.SetGameSpeedMultiplier(newSpeed);
                    output.WriteLine($"Setting game speed to {C.Hi(newSpeed.ToString())}.");
                }
            }
        
        }

    }

}
