/*
 * A console command that toggles noclip mode or, with "warp", moves katamari 0 to the player
 * camera's position. Outside an Endless category it prints the Endless warning but still runs the
 * command.
 */
using PMod.Gameplay;

using UnityEngine;

namespace PMod.Console.Commands {


    internal class NoclipCommand : ConsoleCommand {

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "noclip"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("noclip") + ": Toggles noclip mode.",
                C.Hi("noclip warp") + ": Warps the katamari to the noclip camera's position."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool isEndlessModeActive = gameplay.IsEndlessCategoryActive();
            if (!isEndlessModeActive) {
                // This is only a warning. Execution continues past it, unlike in SpeedCommand,
                // which returns after the same warning.
                C.EndlessModeWarning(output);
            }

            // The test is made before trimming. An argument of only spaces counts as present,
            // trims to "", and hits the default error instead of toggling.
            bool hasArgument = argument != "";
            if (hasArgument) {
                string processedArg = argument.ToLower().Trim();
                switch (processedArg) {
                    case "warp":

                        // Warp needs running physics. Without them nothing moves and an error is
                        // printed.
                        bool physicsRunning = gameplay.ArePhysicsActive();
                        if (!physicsRunning) {
                            output.WriteError("game physics inactive");
                        } else {
                            Vector3 noclipPos = gameplay.GetPlayerCamera().transform.position;
                            SimulationMethods.SetKatamariTranslation(0, noclipPos.x, noclipPos.y, noclipPos.z);
                        }
                        break;

                    default:
                        output.WriteError("invalid argument to noclip command.");
                        break;
                }
            } else {
                gameplay.ToggleNoclipMode();
                // The status is read back after the toggle, so it reports the new state.
                string coloredStatusText = C.Hi(gameplay.IsNoclipEnabled() ? "enabled" : "disabled");

                output.WriteLine($"Noclip mode {coloredStatusText}.");
            }


        }

    }

}
