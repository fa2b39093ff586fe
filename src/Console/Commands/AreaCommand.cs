/*
 * Implements the area console command, which moves the loaded area by a signed count given in the
 * argument, has the gameplay singleton apply the change, then prints the area that singleton
 * reports afterwards.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands
{
  internal class AreaCommand : ConsoleCommand
  {
    private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
    private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

    public string GetName()
    {
      return "area";
    }

    public string GetHelp()
    {
      string[] instructions = new string[]{
        $"{C.Hi("area +[n]")}: Moves forward by {C.Hi("[n]")} load areas.",
      };

      return string.Join("\n", instructions);
    }

    public void Run(ConsoleOutput output, string argument)
    {
      argument = argument.Trim();

      // A missing sign, an unparsable number or an explicit zero all leave delta at 0, which is
      // rejected below; for example "+3" gives 3, "-2" gives -2 and a bare "3" gives 0.
      int delta = 0;
      if (argument.StartsWith("+"))
      {
        int.TryParse(argument.Substring(1), out delta);
      }
      else if (argument.StartsWith("-"))
      {
        int.TryParse(argument.Substring(1), out delta);
        delta = -delta;
      }

      if (delta == 0)
      {
        output.WriteError("invalid delta");
        return;
      }

      gameplay.ChangeLoadedArea(delta);
      output.WriteLine($"Changed load area to {gameplay.CurrentLoadArea()}.");
    }
  }
}
