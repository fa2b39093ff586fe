/*
 * Checks that physics is running and an Endless category is active, then parses an optional
 * positive frame count and hands it to PModGameplay.QueueFrameAdvances.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands {
    /// <summary>
    /// Queues frame advances. Queuing freezes the game, so each queued frame is stepped on its own.
    /// </summary>
    internal class FrameAdvanceCommand : ConsoleCommand {

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "frameadvance"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("frameadvance") + ": Freezes the game and advances it by one frame.",
                C.Hi("frameadvance [n]") + $": Freezes the game and advances it by {C.Hi("[n]")} frames."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // Physics is checked before the Endless category, so with no attempt running the
            // player sees this error rather than the Endless warning.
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

            // With no argument the short-circuit skips TryParse and frames stays 1; "5" gives 5,
            // while "0", "-2" or "x" fail, since TryParse yields 0 on failure and the count must
            // be above zero.
            int frames = 1;
            bool hasArgument = argument.Trim().Length > 0;
            bool isValidCount = !hasArgument || (int.TryParse(argument.Trim(), out frames) && frames > 0);
            if (!isValidCount) {
                output.WriteError($"invalid frame count: {C.Hi(argument.Trim())}.");
                return;
            }

            gameplay.QueueFrameAdvances(frames);
            output.WriteLine($"Advancing {C.Hi(frames.ToString())} frame(s).");
        }

    }

}
