/*
 * Walks a chain of collected control entries in simulation memory. The first index comes from a
 * fixed value, and each index picks a fixed-size entry past a base offset; that entry holds the
 * next index. The walk stops when the next index is zero or negative.
 */
using System;
using System.Collections.Generic;


namespace PMod.Simulation
{
  internal static class ControlProps
  {
    private const int CONTROL_PROPS_OFFSET = 0x19B010;
    private const int CONTROL_PROP_SIZE = 0xBD0;

    private static SimulationMemory memory = SingletonMonoBehaviour<SimulationMemory>.Instance;

    public static List<int> CollectedControlIndexOrder() {
      List<int> listOut = new List<int>();
      int collectedIndex;
      byte[] firstCollectedIndexBytes;
      try {
        firstCollectedIndexBytes = memory.Read(SimulationValues.FIRST_COLLECTED_PROP_OFFSET);
        collectedIndex = BitConverter.ToInt16(memory.ReadAbsolute(firstCollectedIndexBytes, 0x02), 0);
        // Zero as the first index means nothing has been collected, so the empty list is returned.
        if (collectedIndex == 0) {
          return listOut;
        }
        do {
          listOut.Add(collectedIndex);
          collectedIndex = NextCollectedControlIndex(collectedIndex);
        } while (collectedIndex > 0);
      }
      catch {}

      // Any failed read or conversion is swallowed, so callers get whatever indices were gathered
      // before the failure.
      return listOut;
    }

    private static int NextCollectedControlIndex(int ctrlIndex) {
      SimulationValue value = new SimulationValue { offset = ControlIndexOffset(ctrlIndex) + 0xA30, bytes = 8 };
      byte[] controlBytes = memory.Read(value);
      byte[] nextCollectedBytes = memory.ReadAbsolute(controlBytes, 0x4);
      short nextCollected = BitConverter.ToInt16(nextCollectedBytes, 0);
      return nextCollected;
    }

    private static int ControlIndexOffset(int ctrlIndex) {
      // Example: index 2 gives 0x19B010 + 2 * 0xBD0 = 0x19C7B0.
      return CONTROL_PROPS_OFFSET + CONTROL_PROP_SIZE * ctrlIndex;
    }

    private static int ControlIndexAtOffset(int offset) {
      // Inverse of ControlIndexOffset; integer division maps any offset inside an entry to that
      // entry's index.
      return (offset - CONTROL_PROPS_OFFSET) / CONTROL_PROP_SIZE;
    }
  }
}
