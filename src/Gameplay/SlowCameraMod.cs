/*
 * Gameplay mod that writes a global camera delay of 0.3 into simulation memory while an attempt's
 * physics run, and writes 1.0 back when they stop.
 */
using System;
using PMod.Simulation;

namespace PMod.Gameplay {
    internal class SlowCameraMod : GameplayMod {
        /// <summary>
        /// The byte forms are computed once per instance from the float constants, four bytes each
        /// in the host's byte order.
        /// </summary>
        private readonly byte[] MODDED_DELAY_BYTES = BitConverter.GetBytes(MODDED_DELAY);
        private readonly byte[] UNMODDED_DELAY_BYTES = BitConverter.GetBytes(UNMODDED_DELAY);
        const float MODDED_DELAY = 0.3f;
        const float UNMODDED_DELAY = 1.0f;
        private static SimulationValue cameraDelayValue = SimulationValues.GLOBAL_CAMERA_DELAY;

        public override GAMEPLAY_MOD_TAG GetTag() {
            return GAMEPLAY_MOD_TAG.SLOW_CAMERA;
        }

        public override string GetName() {
            return PModStrings.GetLocalString("PMOD_105");
        }

        public override string GetAbbrev() {
            return "slowcamera";
        }

        public override string GetDescription() {
            return "The camera moves slower";
        }

        public override void OnPhysicsStart() {
            GameplayMod.simulationMemory.Write(cameraDelayValue, MODDED_DELAY_BYTES);
        }

        public override void OnPhysicsStop() {
            // This restores the fixed 1.0 rather than whatever value was there before the attempt.
            GameplayMod.simulationMemory.Write(cameraDelayValue, UNMODDED_DELAY_BYTES);
        }
    }
}
