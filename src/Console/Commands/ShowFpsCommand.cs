

/*
 * A console command that flips the game's static canDisplayFPS flag on each call. It ignores any
 * argument and prints nothing.
 */
namespace PMod.Console.Commands {
    internal class ShowFpsCommand : ConsoleCommand {

        public string GetName() { return "showfps"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("showfps") + ": Toggles the FPS display."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            GameDebug.canDisplayFPS = !GameDebug.canDisplayFPS;
        }

    }

}
