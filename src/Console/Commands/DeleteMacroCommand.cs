/*
 * Removes a hotkey macro. The argument is trimmed and upper-cased, then parsed as a key name;
 * names that map to no key, or keys outside MacroCommand's hotkey set, are rejected before the
 * save is touched. The save's result carries the removed macro text and a saved flag, which
 * MacroCommand.SaveVerb turns into the wording of the confirmation.
 */
using System.Linq;
using UnityEngine;
using PMod.Save;

namespace PMod.Console.Commands
{
  internal class DeleteMacroCommand : ConsoleCommand
  {
    private static PModConsole console = null;
    private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
    private static PModGlobalHotkeys globalHotkeys = SingletonMonoBehaviour<PModGlobalHotkeys>.Instance;
    private static ConsoleSave hotkeyMacrosSave = SingletonMonoBehaviour<ConsoleSave>.Instance;

    private static readonly string HELP = string.Join("\n", new string[] {
      $"{C.Hi("deletemacro [key]")}: Deletes the macro temporarily bound to the hotkey [key] if one exists. If not, deletes the macro saved to [key] if one exists.",
    });

    // Parse args in the form of
    // [key]
    private const string ARG_PARSE_REGEX = @"([^\s]+)(?:\s+(.*))?";

    public string GetName()
    {
      return "deletemacro";
    }

    public string GetHelp()
    {
      return HELP;
    }

    public void Run(ConsoleOutput output, string argument)
    {
      // Trimming and upper-casing first means "f1" and " F1 " reach the parser as the same string.
      argument = argument.Trim().ToUpper();
      KeyCode? maybeKey = KeyCodeExtension.ParseKeyCode(argument);

      bool keyNameUnrecognized = !maybeKey.HasValue;
      if (keyNameUnrecognized)
      {
        output.WriteError($"unrecognized key name '{C.Hi(argument)}'.");
        return;
      }

      KeyCode key = maybeKey.Value;
      string keyStr = C.Hi(KeyCodeExtension.KeyCodeToString(key));

      bool keyNotValidHotkey = !MacroCommand.VALID_HOTKEYS.Contains(key);
      if (keyNotValidHotkey)
      {
        output.WriteError($"the key {keyStr} can't be used as a hotkey.");
        return;
      }

      // A null result means the save found no macro for this key; otherwise it holds the removed
      // macro and whether it was the saved one.
      DeleteMacroResult? maybeResult = hotkeyMacrosSave.DeleteMacro(key);
      bool noMacroFound = !maybeResult.HasValue;
      if (noMacroFound)
      {
        output.WriteError($"no macro found for key {keyStr}.");
        return;
      }

      string deleteLoc = MacroCommand.SaveVerb(maybeResult.Value.saved);
      output.WriteLine($"Deleted the macro {deleteLoc} to {keyStr}: {C.Hi(maybeResult.Value.macro)}.");
    }
  }
}
