/*
 * Prints every option with its numbered choices, or steps one named option to a new value. Choice
 * numbers are the keys of each option's stringMap. IsSaved decides which count as saved, reading
 * the save file for category groups and SavedValue for the rest. A change always goes through
 * AdvanceSelectedValue, so the command picks the value to advance from rather than setting the
 * target directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PMod.Save;
using PMod.UI;

namespace PMod.Console.Commands {
    /// <summary>
    /// The mod's options, by name: lists them with their choices and changes one through the
    /// option's own AdvanceSelectedValue, which saves it. Category groups are toggled one at a time.
    /// </summary>
    internal class OptionCommand : ConsoleCommand {

        private static XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        /// <summary>
        /// Keys are the lowercase names typed after "option"; the argument is lowercased before the
        /// lookup.
        /// </summary>
        private static readonly Dictionary<string, ModOption> OPTIONS = new Dictionary<string, ModOption> {
            ["categorygroups"] = new CategoryGroupsOption(),
            ["spawncousins"] = new BooleanOption(OPTION_TAG.SPAWN_COUSINS, "PMOD_034"),
            ["spawnpresents"] = new BooleanOption(OPTION_TAG.SPAWN_PRESENTS, "PMOD_035"),
            ["ingamesplits"] = new BooleanOption(OPTION_TAG.INGAME_SPLITS, "PMOD_037"),
            ["initialrng"] = new BooleanOption(OPTION_TAG.ALWAYS_RESET_RNG, "PMOD_062"),
            ["timerformat"] = new ModOption(OPTION_TAG.TIMER_FORMAT, "PMOD_023", new Dictionary<int, string> {
                { (int)TIMER_FORMAT_TAG.TIMER, "PMOD_024" },
                { (int)TIMER_FORMAT_TAG.SECONDS, "PMOD_025" },
                { (int)TIMER_FORMAT_TAG.TENTHS, "PMOD_026" },
                { (int)TIMER_FORMAT_TAG.HUNDREDTHS, "PMOD_027" },
            }),
            ["bgm"] = new BgmOption(OPTION_TAG.BGM, "PMOD_060"),
            ["cousin"] = new CousinOption(),
            ["katamarimodel"] = new KatamariModelOption(),
        };

        public string GetName() { return "option"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("option") + ": Lists the options, each choice with its number; the saved ones are highlighted.",
                C.Hi("option [name]") + $": Changes the option {C.Hi("[name]")} to its next choice.",
                C.Hi("option [name] [n]") + $": Changes the option {C.Hi("[name]")} to choice {C.Hi("[n]")} (category groups: toggles group {C.Hi("[n]")})."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            string[] tokens = argument.ToLower().Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0) {
                foreach (var kvp in OPTIONS) {
                    // Each choice prints as "number=label" and is highlighted when IsSaved says
                    // so, so category groups can show several highlighted choices at once.
                    var choices = kvp.Value.stringMap.Keys.Select(value => {
                        string choice = $"{value}={kvp.Value.GetChoice(value)}";
                        return IsSaved(kvp.Value, value) ? C.Hi(choice) : choice;
                    });
                    output.WriteLine($"  {C.Hi(kvp.Key)} ({kvp.Value.OptionName()}): {string.Join(", ", choices)}");
                }
                return;
            }

            if (!OPTIONS.TryGetValue(tokens[0], out ModOption option)) {
                output.WriteError($"unknown option {C.Hi(tokens[0])}. Use {C.Hi("option")} to list them.");
                return;
            }
            bool isGroups = option is CategoryGroupsOption;
            int value = 0;
            // A number only counts if it parses and is one of the option's stringMap keys; an
            // unknown number is treated as no valid value.
            bool hasValue = tokens.Length > 1 && int.TryParse(tokens[1], out value) && option.stringMap.ContainsKey(value);
            // Category groups always need a number, and other options reject a second token that
            // is not a valid choice rather than ignoring it; only a bare name moves to the next
            // choice.
            if (!hasValue && (isGroups || tokens.Length > 1)) {
                output.WriteError($"give {C.Hi(tokens[0])} one of its choices. Use {C.Hi("option")} to list them.");
                return;
            }

            // AdvanceSelectedValue moves on from the value it is given: to reach a chosen value, it
            // is given the one before it. Category groups toggle the value given.
            int current = !hasValue ? option.SavedValue() : isGroups ? value : option.AdjacentValue(value, false);
            option.AdvanceSelectedValue(current);
            // Non-group options read SavedValue after the advance to report the new choice; groups
            // report the group that was given along with its new on or off state.
            string choice = C.Hi(option.GetChoice(isGroups ? value : option.SavedValue()));
            output.WriteLine(isGroups ? $"{option.OptionName()}: {choice} {C.OnOff(IsSaved(option, value))}." : $"{option.OptionName()}: {choice}.");
        }

        /// <summary>
        /// For category groups a value counts as saved when that group is in the enabled set; for
        /// other options only the single saved value matches.
        /// </summary>
        private static bool IsSaved(ModOption option, int value) {
            return option is CategoryGroupsOption
                ? saveFile.saveData.modOptions.enabledCategoryGroups.Contains((Category.CATEGORY_GROUP_TAG)value)
                : option.SavedValue() == value;
        }

    }

}
