using System;
using System.Collections.Generic;
using System.Linq;
using PMod.Console.Commands;
using PMod.Debug;

namespace PMod.Console
{
  /// <summary>
  /// Parses a typed line into a command name and its argument and runs the matching command.
  /// "help" lists the commands, and "[command] help" prints that command's help.
  /// </summary>
  public class CommandRunner
  {
    private const string HELP_NAME = "help";

    private List<ConsoleCommand> commands;

    /// <summary>
    /// Takes the commands to run, or null for every built-in console command. The built-in
    /// commands are made on first use, because several of them fetch singletons (the console
    /// among them) when they are created.
    /// </summary>
    public CommandRunner(IEnumerable<ConsoleCommand> commands)
    {
      this.commands = commands?.ToList();
    }

    private static List<ConsoleCommand> CreateBuiltInCommands()
    {
      return new List<ConsoleCommand>
      {
        new AreaCommand(),
        new BoostGaugeCommand(),
        new ClearCommand(),
        new CopyCommand(),
        new DebugCommand(),
        new DeleteMacroCommand(),
        new DrawCommand(),
        new FrameAdvanceCommand(),
        new FreezeCommand(),
        new InitialRngCommand(),
        new LoadStateCommand(),
        new MacroCommand(false),
        new MacroCommand(true),
        new ModCommand(),
        new NoclipCommand(),
        new OptionCommand(),
        new OverlayCommand(),
        new PresentCommand(),
        new RandomLevelCommand(),
        new RecordCommand(),
        new RecordingCommand(),
        new SaveStateCommand(),
        new SetSceneCommand(),
        new SetValueCommand(),
        new ShowFpsCommand(),
        new SizeCommand(),
        new SpeedCommand(),
      };
    }

    /// <summary>
    /// Echoes the line, then runs it. The name is the first word (any case); the argument is the
    /// rest after one separator, e.g. "recording player Ann Lee" gives "player Ann Lee". A command
    /// that throws is reported as an error line, so a bad argument cannot break the console.
    /// </summary>
    public void ExecuteString(string str, ConsoleOutput output)
    {
      str = str.Trim();
      output.WriteLine($"> {str}");
      if (str.Length == 0)
      {
        return;
      }

      int nameEnd = str.IndexOfAny(new char[] { ' ', '\t' });
      string name = (nameEnd < 0 ? str : str.Substring(0, nameEnd)).ToLower();
      string argument = nameEnd < 0 ? "" : str.Substring(nameEnd + 1);

      if (name == HELP_NAME)
      {
        WriteHelp(output, argument.Trim().ToLower());
        return;
      }

      ConsoleCommand command = FindCommand(name);
      if (command == null)
      {
        output.WriteError($"unknown command {C.Hi(name)}. Type {C.Hi(HELP_NAME)} for a list of commands.");
        return;
      }

      if (argument.Trim().ToLower() == HELP_NAME)
      {
        output.WriteLine(command.GetHelp());
        return;
      }

      try
      {
        command.Run(output, argument);
      }
      catch (Exception e)
      {
        output.WriteError($"{C.Hi(name)} failed: {e.Message}");
        DebugUtil.DebugLog($"Console command \"{str}\" failed:\n{e}");
      }
    }

    private List<ConsoleCommand> AllCommands()
    {
      commands = commands ?? CreateBuiltInCommands();
      return commands;
    }

    private ConsoleCommand FindCommand(string name)
    {
      return AllCommands().FirstOrDefault(command => command.GetName() == name);
    }

    /// <summary>
    /// "help" alone lists the command names; "help [command]" prints that command's help.
    /// </summary>
    private void WriteHelp(ConsoleOutput output, string commandName)
    {
      if (commandName.Length > 0)
      {
        ConsoleCommand command = FindCommand(commandName);
        if (command == null)
        {
          output.WriteError($"unknown command {C.Hi(commandName)}.");
        }
        else
        {
          output.WriteLine(command.GetHelp());
        }
        return;
      }

      IEnumerable<string> names = AllCommands().Select(command => command.GetName()).OrderBy(n => n);
      output.WriteLine($"Commands: {string.Join(", ", names.Select(C.Hi))}.");
      output.WriteLine($"Type {C.Hi("[command] help")} for what a command does.");
    }
  }
}
