
/*
 * A console command that hovers a randomly chosen mission from the active category's relevant
 * missions. It is allowed only on the Earth overworld while physics are not running.
 */
using PMod.Gameplay;

using PMod.Overworld;

namespace PMod.Console.Commands {
    internal class RandomLevelCommand : ConsoleCommand {

        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private static PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;


        public string GetName() { return "randomlevel"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("randomlevel") + ": Selects a random level for the current category."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            bool hasArgument = argument != "";
            if (hasArgument) {
                output.WriteError($"unrecognized argument: {C.Hi(argument)}.");
            } else {
                bool isNotOnEarth = gameplay.ArePhysicsActive() || overworld.CurrentPlanet() != StartsMover.STAR_KIND.EARCH;
                if (isNotOnEarth) {
                    output.WriteError($"random levels can only be selected from Earth.");
                } else {
                    // Sample picks one element of the category's array. A category with a single
                    // mission, such as AllCountries with only ENDING, always hovers that mission.
                    DefineEnum.GAMEINFO_MIS[] relevantMissions = overworld.ActiveCategory().GetRelevantMissions();
                    DefineEnum.GAMEINFO_MIS randomMission = relevantMissions.Sample();

                    overworld.HoverMission(randomMission);
                }

            }


        }

    }

}
