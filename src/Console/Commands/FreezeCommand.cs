/*
 * Reads an optional on/off argument, passes the chosen state to PModGameplay.SetPhysicsFreeze and
 * reports the result.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands {
    /// <summary>
    /// Turns the physics freeze on or off. A freeze only takes effect in Endless categories.
    /// </summary>
    internal class FreezeCommand : ConsoleCommand {

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "freeze"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("freeze") + ": Toggles the physics freeze.",
                C.Hi("freeze on") + ": Freezes the game physics.",
                C.Hi("freeze off") + ": Unfreezes the game physics."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // The category is checked before the argument, so outside Endless even an unrecognized
            // argument only produces the Endless warning.
            bool notEndless = !gameplay.IsEndlessCategoryActive();
            if (notEndless) {
                C.EndlessModeWarning(output);
                return;
            }

            bool shouldFreeze;
            // The argument is trimmed and lowercased, so " ON " matches "on"; an empty argument
            // flips the current IsFreezeEnabled state.
            switch (argument.Trim().ToLower()) {
                case "":
                    shouldFreeze = !gameplay.IsFreezeEnabled();
                    break;
                case "on":
                    shouldFreeze = true;
                    break;
                case "off":
                    shouldFreeze = false;
                    break;
                default:
                    output.WriteError($"unrecognized argument: {C.Hi(argument.Trim())}.");
                    return;
            }

            // Every case that reaches here has assigned shouldFreeze; the default case returns
            // before it.
            gameplay.SetPhysicsFreeze(shouldFreeze);
            output.WriteLine($"Physics freeze {C.OnOff(shouldFreeze)}.");
        }

    }

}
