/*
 * Each run flips the gameplay singleton's boost-gauge display flag, ignoring the argument, and
 * prints whether the gauge is now enabled or disabled.
 */
using PMod.Gameplay;

namespace PMod.Console.Commands
{
  internal class BoostGaugeCommand : ConsoleCommand
  {
    public PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

    public string GetName()
    {
      return "boostgauge";
    }

    public string GetHelp()
    {
      string[] instructions = new string[]{
        $"{C.Hi("boostgauge")}: Toggle the boost gauge. Only appears in Endless categories.",
      };

      return string.Join("\n", instructions);
    }

    public void Run(ConsoleOutput output, string argument)
    {
      gameplay.showBoostGauge = !gameplay.showBoostGauge;
      string enabledStr = gameplay.showBoostGauge ? "Enabled" : "Disabled";
      output.WriteLine($"{enabledStr} boost gauge.");
    }
  }
}
