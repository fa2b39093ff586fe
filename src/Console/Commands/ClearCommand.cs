
/*
 * Clears the console output, or, when the argument parses as an integer, removes only that many
 * lines from the start of the output.
 */
namespace PMod.Console.Commands
{
  internal class ClearCommand : ConsoleCommand
  {
    public string GetName()
    {
      return "clear";
    }

    public string GetHelp()
    {
      string[] instructions = new string[]{
        $"{C.Hi("clear")}: Clears the entire terminal.",
        $"{C.Hi("clear [n]")}: Clears the first [n] lines of the terminal.",
      };

      return string.Join("\n", instructions);
    }

    public void Run(ConsoleOutput output, string argument)
    {
      int numLines;
      // Any argument that is not an integer, including an empty one, falls through to a full
      // clear.
      if (int.TryParse(argument, out numLines))
      {
        output.TrimLeadingLines(numLines);
        return;
      }

      output.Clear();
    }
  }
}
