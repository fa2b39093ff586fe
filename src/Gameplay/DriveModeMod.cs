/*
 * Gameplay mod that writes a zero to a speed-check value in simulation memory for the length of
 * each attempt it is activated for, and writes one back when physics stop.
 */
using PMod.Simulation;

namespace PMod.Gameplay {
    internal class DriveModeMod : GameplayMod {
        private static SimulationValue simValue = SimulationValues.SPEED_CHECK_OFF_CODE;

        public override GAMEPLAY_MOD_TAG GetTag() {
            return GAMEPLAY_MOD_TAG.DRIVE_MODE;
        }

        public override string GetName() {
            return PModStrings.GetLocalString("PMOD_106");
        }

        public override string GetAbbrev() {
            return "drive";
        }

        public override string GetDescription() {
            return "(Sort of) uncapped speed";
        }

        public override void OnPhysicsStart() {
            // new byte[1] is a single zero byte, which turns the check off for this attempt.
            GameplayMod.simulationMemory.Write(simValue, new byte[1]);
        }

        public override void OnPhysicsStop() {
            GameplayMod.simulationMemory.Write(simValue, new byte[]{1});
        }
    }
}
