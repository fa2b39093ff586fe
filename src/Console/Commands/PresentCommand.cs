
namespace PMod.Console.Commands {
    /// <summary>
    /// Run does nothing with the argument and writes no output.
    /// </summary>
    internal class PresentCommand : ConsoleCommand {

        public string GetName() { return "present"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("present [n]") + $": Toggles the present with either {C.Hi("numeric index")} or {C.Hi("in-game name")} matching {C.Hi("[n]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
        }

    }

}
