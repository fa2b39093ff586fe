/*
 * Writes and reads one controller input state in simulation memory. On every call, the state block
 * is located by reading an 8-byte pointer at a fixed module offset, converting that absolute
 * address to a module offset, and treating the 0x28 bytes there as the block.
 * WriteSinglePlayerInput packs a TickInput into that layout, and ReadInput unpacks the same bytes
 * together with the current game time.
 */
using System;
using PMod.Recording;


namespace PMod.Simulation {

    /// <summary>
    /// Shared utility class for helping write input to the simulation
    /// in the Methods that require it.
    /// </summary>
    class SimulationInputHelper : SingletonMonoBehaviour<SimulationInputHelper> {

        private SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        readonly SimulationValue inputStatePtr = new SimulationValue {offset = 0x1941E8, bytes = 8};

        public void WriteSinglePlayerInput(TickInput input) {
            // Bytes 0 to 3 are zero, and the sticks sit at 4, 6, 8 and 10 with one padding byte
            // each. From byte 12, each button takes a press byte, a held byte and two zero bytes,
            // giving 4 + 8 + 7 × 4 = 40 bytes, or 0x28.
            byte[] inputs = {
                0x0, 0x0, 0x0, 0x0,
                (byte)input.analog.lsX, 0x0,
                (byte)input.analog.lsY, 0x0,
                (byte)input.analog.rsX, 0x0,
                (byte)input.analog.rsY, 0x0,
                B(input.analog.l3Press), B(input.analog.l3), 0x0, 0x0,
                B(input.analog.r3Press), B(input.analog.r3), 0x0, 0x0,
                B(input.trigger.l1Press), B(input.trigger.l1), 0x0, 0x0,
                B(input.trigger.l2Press), B(input.trigger.l2), 0x0, 0x0,
                B(input.trigger.r1Press), B(input.trigger.r1), 0x0, 0x0,
                B(input.trigger.r2Press), B(input.trigger.r2), 0x0, 0x0,
                B(input.trigger.b), B(input.trigger.b), 0x0, 0x0,
            };

            simulationMemory.Write(GetInputStateSimulationValue(), inputs);
        }

        public TickInput ReadInput(int player=0) {
            byte[] inputs = simulationMemory.Read(GetInputStateSimulationValue());
            byte[] gameTime = simulationMemory.Read(SimulationValues.GAMETIME_MS);

            return new TickInput {
                gameTime = BitConverter.ToInt32(gameTime, 0),

                analog = new AnalogInput {
                    lsX = (sbyte)inputs[4+player],
                    lsY = (sbyte)inputs[6+player],
                    rsX = (sbyte)inputs[8+player],
                    rsY = (sbyte)inputs[10+player],

                    l3Press = inputs[12+player*2] > 0,
                    l3 = inputs[13+player*2] > 0,
                    r3Press = inputs[16+player*2] > 0,
                    r3 = inputs[17+player*2] > 0,
                },

                trigger = new TriggerInput {
                    l1Press = inputs[20+player*2] > 0,
                    l1 = inputs[21+player*2] > 0,
                    l2Press = inputs[24+player*2] > 0,
                    l2 = inputs[25+player*2] > 0,
                    r1Press = inputs[28+player*2] > 0,
                    r1 = inputs[29+player*2] > 0,
                    r2Press = inputs[32+player*2] > 0,
                    r2 = inputs[33+player*2] > 0,
                    b = inputs[36+player*2] > 0
                }
            };
        }

        SimulationValue GetInputStateSimulationValue() {
            // The pointer is read again on every call, so each read and write uses whatever
            // address it holds at that moment.
            byte[] ptrBytes = simulationMemory.Read(inputStatePtr);
            long inputStateAddr = BitConverter.ToInt64(ptrBytes, 0);

            return new SimulationValue {
                offset = simulationMemory.AbsoluteAddrToModuleOffset(inputStateAddr),
                bytes = 0x28 // Sizeof the input container is constant
            };
        }

        byte B(bool b) {
            // Button booleans are stored as single bytes, 1 for true and 0 for false.
            return b ? (byte) 1 : (byte) 0;
        }
    }
}
