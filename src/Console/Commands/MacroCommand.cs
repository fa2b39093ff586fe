/*
 * A console command that lists, queries or binds hotkey macros. The constructor flag picks the
 * store it works on, saved ("savemacro") or temporary ("macro"), and the same flag picks its name,
 * help text and verb. Run parses the argument into a key and an optional command, checks the key
 * against VALID_HOTKEYS, and then reads from or writes to the ConsoleSave singleton. The static
 * fields take their singleton instances when the type is first initialized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using PMod.Save;

namespace PMod.Console.Commands {
    internal class MacroCommand : ConsoleCommand {

        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static PModGlobalHotkeys globalHotkeys = SingletonMonoBehaviour<PModGlobalHotkeys>.Instance;
        private static ConsoleSave hotkeyMacrosSave = SingletonMonoBehaviour<ConsoleSave>.Instance;
        private static PModConsole console = SingletonMonoBehaviour<PModConsole>.Instance;

        /// <summary>
        /// Run uses this list to validate keys, and KEY_LIST_HELP uses it to build the key list
        /// shown in both help texts.
        /// </summary>
        public static readonly KeyCode[] VALID_HOTKEYS = {
            KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6,
            KeyCode.F7, KeyCode.F8, KeyCode.F9, KeyCode.F10, KeyCode.F11, KeyCode.F12,
            MyGame.InputStatus.KeyMap.L2.GetKeyCode().Value,
            MyGame.InputStatus.KeyMap.R2.GetKeyCode().Value,
            MyGame.InputStatus.KeyMap.Back.GetKeyCode().Value
        };

        /// <summary>
        /// Static initializers run in textual order, so this field must stay below VALID_HOTKEYS
        /// and above MACRO_HELP and SAVEMACRO_HELP. Otherwise the help strings would be built from
        /// null.
        /// </summary>
        private static readonly string KEY_LIST_HELP =
            "Keys: "
            + string.Join(", ", VALID_HOTKEYS
                .Select(KeyCodeExtension.KeyCodeToString)
                .Select(C.Hi)
                .ToArray())
            + ".";

        private static readonly string BUTTON_WARNING_HELP =
            "Note: controller button macros only apply to Endless mode.";

        private static readonly string MACRO_HELP = string.Join("\n",
            C.Hi("macro") + ": Shows all temporarily bound macros",
            C.Hi("macro [key]") + ": Shows the command temporarily bound to the hotkey [key].",
            C.Hi("macro [key] [command]") + ": Temporarily binds the macro [command] to the hotkey [key].",
            KEY_LIST_HELP,
            BUTTON_WARNING_HELP
        );

        private static readonly string SAVEMACRO_HELP = string.Join("\n",
            C.Hi("savemacro") + ": Shows all saved macros",
            C.Hi("savemacro [key]") + ": Shows the macro saved to the hotkey [key].",
            C.Hi("savemacro [key] [command]") + ": Save the macro [command] to the hotkey [key].",
            KEY_LIST_HELP,
            BUTTON_WARNING_HELP
        );

        /// <summary>
        /// Group 1 takes the first run of non-whitespace, which is the key. Group 2 takes
        /// everything after the following whitespace, which is the command, spaces included. For
        /// example, "f5 noclip warp" gives "f5" and "noclip warp". "f5" alone leaves group 2
        /// unmatched with Length 0.
        /// </summary>
        private const string ARG_PARSE_REGEX = @"([^\s]+)(?:\s+(.*))?";

        private bool shouldSaveMacros;

        public MacroCommand(bool shouldSaveMacros) {
            this.shouldSaveMacros = shouldSaveMacros;
        }

        public string GetName() { return shouldSaveMacros ? "savemacro" : "macro"; }

        public string GetHelp() { return shouldSaveMacros ? SAVEMACRO_HELP : MACRO_HELP; }

        public static string SaveVerb(bool isSaved) { return isSaved ? "saved" : "temp-bound"; }

        private string GetSaveVerb() { return SaveVerb(shouldSaveMacros); }

        public void Run(ConsoleOutput output, string argument) {
            string saveVerb = GetSaveVerb();

            bool hasNoArgument = argument.Length == 0;
            if (hasNoArgument) {
                // list all set macros
                var setMacros = hotkeyMacrosSave.GetActiveMacrosOfType(shouldSaveMacros);
                int count = setMacros.Count();
                bool shouldList = count > 0;

                if (!shouldList) {
                    output.WriteLine($"No macros are {saveVerb}.");
                } else {
                    output.WriteLine($"Listing {C.Hi(count.ToString())} {saveVerb} macros.");

                    // Macros are ordered by the integer value of the KeyCode enum, not by the
                    // order they were bound in.
                    IEnumerable<MacroData> orderedMacros = setMacros.OrderBy(data => (int)data.key);

                    foreach (var macroData in orderedMacros) {
                        string keyText = C.Hi(macroData.key.KeyCodeToString());
                        string macroText = C.Hi(macroData.macro);
                        output.WriteLine($"  {keyText}: {macroText}");
                    }
                }
            } else {
                Match match = Regex.Match(argument, ARG_PARSE_REGEX);
                var keyGroup = match.Groups[1];
                var macroGroup = match.Groups[2];

                // Regex.Match searches the whole string, so leading spaces are skipped. Group 1
                // fails only when a non-empty argument contains nothing but whitespace.
                bool didMatch = keyGroup.Success;
                if (!didMatch) {
                    output.WriteError("unable to parse macro command.");
                } else {
                    // The name is upper-cased before parsing, so "f5" and "F5" name the same key.
                    // The error message shows the text as it was typed.
                    var keyNameRaw = keyGroup.Value.ToUpper();
                    KeyCode? maybeKeyCode = keyNameRaw.ParseKeyCode();

                    bool isValid = maybeKeyCode.HasValue;
                    if (!isValid) {
                        output.WriteError($"unrecognized key name '{C.Hi(keyGroup.Value)}'.");
                    } else {
                        var keyCode = maybeKeyCode.Value;
                        string keyCodeName = C.Hi(keyCode.KeyCodeToString());


                        var isUsableAsHotkey = VALID_HOTKEYS.Contains(keyCode);
                        if (!isUsableAsHotkey) {
                            output.WriteError($"the key {keyCodeName} can't be used as a hotkey.");
                        } else {

                            // Trailing whitespace alone also gives an empty group 2. "f5   "
                            // therefore queries the binding instead of binding an empty command.
                            bool hasNoValue = macroGroup.Length == 0;
                            if (hasNoValue) {
                                // query macro
                                string maybeMacro = hotkeyMacrosSave.GetActiveMacrosOfType(shouldSaveMacros).Where(data => data.key == keyCode).Select(data => data.macro).FirstOrDefault();
                                // FirstOrDefault returns null when no active macro of this type
                                // uses the key, which picks the "No macro" message.
                                string message = maybeMacro == null
                                    ? $"No macro is {saveVerb} to {keyCodeName}."
                                    : $"The macro {saveVerb} to {keyCodeName} is {C.Hi(maybeMacro)}.";
                                output.WriteLine(message);
                            } else {

                                // set macro
                                hotkeyMacrosSave.SetMacro(keyCode, macroGroup.Value, shouldSaveMacros);
                                // The whole rest of the argument, inner spaces included, is stored
                                // as the macro in the store chosen by shouldSaveMacros.
                                output.WriteLine($"Command {C.Hi(macroGroup.Value)} {saveVerb} to {keyCodeName}.");
                            }

                        }

                    }
                }

            }
        }

    }

}
