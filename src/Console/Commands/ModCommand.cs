/*
 * A console command that lists the gameplay mods or switches one by its abbreviation through the
 * PModGameplay mod manager. Run splits the argument on whitespace. "list" alone prints each mod's
 * abbreviation and description. Any other input must be exactly two words, an action followed by a
 * mod abbreviation.
 */
using PMod.Gameplay;
using System.Collections.Generic;
using System.Linq;

namespace PMod.Console.Commands {
    internal class ModCommand : ConsoleCommand {

        private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public string GetName() { return "mod"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("mod list") + ": list all available mods.",
                C.Hi("mod on [modname]") + $": enables the mod {C.Hi("[modname]")}.",
                C.Hi("mod off [modname]") + $": disables the mod {C.Hi("[modname]")}.",
                C.Hi("mod toggle [modname]") + $": toggles the mod {C.Hi("[modname]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // Split() with no separators breaks on each whitespace character and keeps empty
            // entries. Doubled or leading spaces therefore add words and fail the two-word check.
            // An empty argument gives one empty word, which reaches the argument error.
            string[] splitArguments = argument.Split();

            if (splitArguments.Length == 1 && splitArguments[0] == "list") {
                IEnumerable<GameplayMod> mods = GameplayModHelper.GetAllMods();

                output.WriteLine($"Displaying {mods.Count()} gameplay mods:");

                foreach (GameplayMod mod in mods) {
                    string name = mod.GetAbbrev();
                    string description = mod.GetDescription();

                    output.WriteLine($"    {C.Hi(name)}: {description}");
                }
            } else if (splitArguments.Length != 2) {
                output.WriteError($"invalid command arguments. Use {C.Hi("mod help")} for more info.");
            } else {
                // The mod name is checked before the action, so "mod foo bar" reports an invalid
                // mod name even though "foo" is not an action either.
                GAMEPLAY_MOD_TAG? maybeModTag = GameplayModHelper.TryParseModAbbrev(splitArguments[1]);

                bool isValidModTag = maybeModTag.HasValue;
                if (!isValidModTag) {
                    output.WriteError($"invalid mod name. Use {C.Hi("mod list")} to see available mods.");
                } else {
                    GAMEPLAY_MOD_TAG modTag = maybeModTag.Value;
                    GameplayMod modInstance = modTag.GetModInstance();

                    switch (splitArguments[0]) {

                        case "on":
                            gameplay.modManager.EnableMod(modTag, ACTIVE_MOD_TYPE.UNTIL_DISABLED);

                            output.WriteLine($"Enabled the mod \"{C.Hi(modInstance.GetName())}\".");
                            break;

                        case "off":
                            gameplay.modManager.DisableMod(modTag);

                            output.WriteLine($"Disabled the mod \"{C.Hi(modInstance.GetName())}\".");
                            break;

                        case "toggle":
                            // ToggleMod returns the mod's new state, and the message prints it as
                            // on or off.
                            bool isModEnabled = gameplay.modManager.ToggleMod(modTag);
                            output.WriteLine($"Turned the mod \"{C.Hi(modInstance.GetName())}\" {C.OnOff(isModEnabled)}.");
                            break;

                        // "once" enables the mod with NEXT_ATTEMPT. The message says "current"
                        // attempt while physics run and "next" otherwise.
                        case "once":
                            gameplay.modManager.EnableMod(modTag, ACTIVE_MOD_TYPE.NEXT_ATTEMPT);

                            string effectiveness = !gameplay.ArePhysicsActive() ? "next" : "current";

                            output.WriteLine($"Enabled the mod \"{C.Hi(modInstance.GetName())}\" for the {effectiveness} attempt.");

                            break;

                        default:
                            output.WriteError($"invalid action. Use {C.Hi("mod help")} for more info.");
                            break;
                    }
                }
            }



        }

    }

}
