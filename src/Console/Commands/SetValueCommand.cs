/*
 * A console command that writes a typed value into a named field of DebugUtil.env. Each write is
 * also kept in a per-instance dictionary, which the no-argument form lists. The field's declared
 * type decides how the text is converted.
 */
using System.Collections.Generic;

using PMod.Debug;

namespace PMod.Console.Commands {

    internal class SetValueCommand : ConsoleCommand {

        /// <summary>
        /// The dictionary is keyed by field name, so a later write to the same name replaces the
        /// earlier entry. Entries last only as long as this command instance.
        /// </summary>
        private Dictionary<string, object> setValues = new Dictionary<string, object> { };
        
        public string GetName() { return "setvalue"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("setvalue") + ": Prints all values that have been set.",
                C.Hi("setvalue [name] [value]") + $": Sets the value named {C.Hi("[name]")} to {C.Hi("[value]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool hasNoArgument = argument.Length == 0;
            if (hasNoArgument) {
                output.WriteLine($"Listing {C.Hi(setValues.Count.ToString())} set values:");
                foreach (var kvp in setValues) {
                    output.WriteLine($"  {C.Hi(kvp.Key)}: {C.Hi(kvp.Value.ToString())}");
                }
            } else {
                string[] arguments = argument.Split();
                if (arguments.Length < 2) {
                    output.WriteError("what???");
                    return;
                }

                Env<DebugEnvValues> env = DebugUtil.env;
                var name = argument.Split()[0];
                // The value is everything after the first word and one separator, trimmed, so a
                // String value may contain spaces. For example, "title big  cat " gives "big
                // cat".
                var value = argument.Substring(name.Length + 1).Trim();

                object typedValue = null;

                // Conversion depends on the field's declared type. Only Int32, Single and String
                // are converted; any other type is refused.
                string tname = env.GetFieldType(name).FullName;
                switch (tname) {
                    case "System.Int32":
                        // int.Parse and float.Parse throw on text that isn't a number. In that
                        // case the dictionary entry is not recorded and SetField is not reached.
                        typedValue = int.Parse(value);
                        break;
                    case "System.Single":
                        typedValue = float.Parse(value);
                        break;
                    case "System.String":
                        typedValue = value;
                        break;
                    default:
                        output.WriteError($"a value of type {C.Hi(tname)} can't be set.");
                        return;
                }

                // The value is stored under the name as typed, before it is written to the
                // environment field.
                setValues[name] = typedValue;
                
                env.SetField(name, typedValue);
            }
        }

    }

}
