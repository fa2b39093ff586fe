/*
 * Gameplay mod that keeps boost energy from running out by checking the boost gauge in simulation
 * memory on every physics tick and refilling it.
 */
using System;
using PMod.Simulation;

namespace PMod.Gameplay {
    internal class NeverHuffMod : GameplayMod {
        private const int MAX_BOOST_GAUGE = 240;
        private static SimulationValue boostGaugeSimValue = SimulationValues.BOOST_GAUGE;

        public override GAMEPLAY_MOD_TAG GetTag() {
            return GAMEPLAY_MOD_TAG.NEVER_HUFF;
        }

        public override string GetName() {
            return PModStrings.GetLocalString("PMOD_104");
        }

        public override string GetAbbrev() {
            return "neverhuff";
        }

        public override string GetDescription() {
            return "Infinite boost energy";
        }

        public override void OnPhysicsTick() {
            // The first two bytes of the value are read as a signed 16-bit number.
            int gaugeValue = BitConverter.ToInt16(GameplayMod.simulationMemory.Read(boostGaugeSimValue), 0);
            // Only the exact value 1 triggers a refill, so the gauge drains normally until it
            // reaches that level and is then reset to 240.
            if (gaugeValue == 1) {
                GameplayMod.simulationMemory.Write(boostGaugeSimValue, BitConverter.GetBytes(MAX_BOOST_GAUGE));
            }
        }
    }
}
