namespace PMod.Console
{
  /// <summary>
  /// A command typed into the console as "name argument". CommandRunner passes everything after
  /// the name and one separator as the argument, or "" when there is none.
  /// </summary>
  public interface ConsoleCommand
  {
    string GetName();
    string GetHelp();
    void Run(ConsoleOutput output, string argument);
  }
}
