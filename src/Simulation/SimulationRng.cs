using System;

namespace PMod.Simulation
{
    /// <summary>
    /// The simulation's two random number generators, read and written in its memory so an attempt
    /// can start from known values.
    /// </summary>
    class SimulationRng : SingletonMonoBehaviour<SimulationRng>
    {
        /// <summary>
        /// The values the simulation holds when it is first loaded.
        /// </summary>
        public static readonly SimulationRngValues INITIAL_RNG = new SimulationRngValues {
            rng1 = 0x12345678,
            rng1Calls = 0,
            rng2 = 0x2A,
        };

        private SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        public SimulationRngValues GetSimulationRngValues()
        {
            return new SimulationRngValues {
                rng1 = BitConverter.ToUInt32(simulationMemory.Read(SimulationValues.RNG_1), 0),
                rng1Calls = BitConverter.ToInt32(simulationMemory.Read(SimulationValues.RNG_1_CALLS), 0),
                rng2 = BitConverter.ToInt32(simulationMemory.Read(SimulationValues.RNG_2), 0),
            };
        }

        public void SetSimulationRngValues(SimulationRngValues values)
        {
            simulationMemory.Write(SimulationValues.RNG_1, BitConverter.GetBytes(values.rng1));
            simulationMemory.Write(SimulationValues.RNG_1_CALLS, BitConverter.GetBytes(values.rng1Calls));
            simulationMemory.Write(SimulationValues.RNG_2, BitConverter.GetBytes(values.rng2));
        }

        public void ResetSimulationRng()
        {
            SetSimulationRngValues(INITIAL_RNG);
        }
    }
}
