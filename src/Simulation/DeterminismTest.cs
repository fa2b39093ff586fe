using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using PMod.Debug;
using PMod.Recording;


namespace PMod.Simulation
{
  public struct ByteRange
  {
    public int offset;
    public int length;
    public string ToString(int additionalOffset = 0) {
      string s = "ByteRange(+{0}, {1})";
      // Offset is printed as at least four hex digits, with an optional base added.
      return string.Format(s, (offset + additionalOffset).ToString("X4"), length);
    }
  }

  /// <summary>
  /// Records prince and katamari memory on each tick of a recorded run, then compares playback
  /// ticks against it to report desyncs.
  /// </summary>
  internal class DeterminismTest : SingletonMonoBehaviour<DeterminismTest>
  {
    // Services 
    private SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
    private SimulationInputHelper simulationInput = SingletonMonoBehaviour<SimulationInputHelper>.Instance;
    private RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;
    private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
    private FrameStateHistory frameStateHistory = SingletonMonoBehaviour<FrameStateHistory>.Instance;

    // History for this attempt of tick-positions
    private List<Vector3> recordPos = new List<Vector3>();
    private List<Vector3> playbackPos = new List<Vector3>();

    // Associate each recorded value in `recordedValues` with its history of readings across the attempt
    private Dictionary<SimulationValue, List<byte[]>> recordMemoryHistory;
    private SimulationValue[] recordedValues = new SimulationValue[] {
      SimulationValues.PRINCE,
      SimulationValues.KATAMARI
    };
    private byte[] endOfRecordState;
    private int endOfRecordTick;

    // Whether we're in record/playback mode, or otherwise in standard play
    private RECORDING_MODE mode = RECORDING_MODE.DISABLED;

    public void OnPhysicsStart() {
      CurrentPosList().Clear();

      // Prepare recording readings of Katamari + Prince when this attempt is recorded
      mode = recordingManager.GetRecordingMode();
      if (mode == RECORDING_MODE.RECORD) {
        // Each recording starts a fresh history; playback reuses the last recorded one.
        recordMemoryHistory = new Dictionary<SimulationValue, List<byte[]>>();
        foreach (SimulationValue value in recordedValues) {
          recordMemoryHistory[value] = new List<byte[]>();
        }
      }
    }


    private List<Vector3> CurrentPosList() {
      // Any mode other than record, including disabled, writes to the playback list.
      return mode == RECORDING_MODE.RECORD ? recordPos : playbackPos;
    }

    public void OnPhysicsTick() {
      float kx, ky, kz;
      float dir, roll, pitch;

      SimulationMethods.GetKatamariTranslation(0, out kx, out ky, out kz, out dir, out roll, out pitch);

      CurrentPosList().Add(new Vector3(kx, ky, kz));
      switch (mode) {
        case RECORDING_MODE.RECORD:
          // Check memory readings of record-mode game, against which playback-mode is compared 
          foreach (SimulationValue value in recordedValues) {
            recordMemoryHistory[value].Add(simulationMemory.Read(value)); 
          }
          break;
        case RECORDING_MODE.PLAYBACK:
          // Playback before any recording has nothing to compare with.
          if (recordMemoryHistory == null) {
            break;
          }

          int ticks = BitConverter.ToInt32(simulationMemory.Read(SimulationValues.SIMULATION_TICKS), 0);
          if (ticks == 0) {
            DebugUtil.DebugLog("recording errors");
          }
          // Index of the current tick, which relies on the position list being cleared at physics
          // start and added to once per tick.
          int frame = playbackPos.Count - 1;

          // Compare readings from this play-back attempt with readings from the record of each tracked simulation value 
          foreach (SimulationValue value in recordedValues) {
            // Skip when record not tracked tick beyond 
            if (recordMemoryHistory[value].Count() <= frame) {
              // This leaves the loop over all values, not only the current one, once the record is
              // shorter than the playback.
              break;
            }

            // Get observed readings from playback and expected readings from record
            byte[] observed = simulationMemory.Read(value);
            byte[] expected = recordMemoryHistory[value][frame];

            // Compare observed and expected readings 
            IEnumerable<ByteRange> diffs = CompareByteArrays(expected, observed);

            // Log discrepancies
            if (diffs.Count() > 0) {
              DebugUtil.DebugLog($"=================Desync of \"{value.label}\" on frame {frame}:");
            }
          }
          break;
      }
    }

    // Compare two byte arrays, returning byte ranges (offsets plus lengths) where the arrays differ
    public static IEnumerable<ByteRange> CompareByteArrays(byte[] expected, byte[] observed, SimulationValue? value = null) {
      if (expected.Length != observed.Length) {
        // Quick check that both arrays are of equal size
        DebugUtil.DebugLog($"`CompareByteArrays` tried to compare byte arrays of different size " + 
          $"(expected={expected.Length}, observed={observed.Length}.");
        // Arrays of different lengths give no ranges, only a log line.
        return new ByteRange[0];
      }

      List<ByteRange> ranges = new List<ByteRange>();
      // A start of -1 means no differing run is currently open.
      int start = -1, length = -1;

      for (int i = 0; i < expected.Length; i++) {
        if (expected[i] != observed[i]) {
          if (start == -1) {
            start = i;
            length = 1;
          } else {
            length++;
          }
        } else if (start != -1) {
          // With a value given, offsets are shifted by its memory offset so they are absolute.
          int offset = value == null ? start : start + (int) value?.offset;
          ranges.Add(new ByteRange { offset = offset, length = length });
          start = -1;
        }
      }
      // A run of differences that reaches the end of the array is closed here.
      if (start != -1) {
        int offset = value == null ? start : start + (int) value?.offset;
        ranges.Add(new ByteRange { offset = offset, length = length });
      }

      return ranges;
    }


    public void SaveEndOfRecordState() {
      endOfRecordTick = BitConverter.ToInt32(simulationMemory.Read(SimulationValues.SIMULATION_TICKS), 0);
      endOfRecordState = simulationMemory.Read(SimulationValues.DATA_SEGMENT);
    }

    public void OnPhysicsEnd() {
      // Collision events are cleared at the end of every run, whatever the mode.
      SimulationNativeMethods.GetCollisionEvents().events.Clear();

      if (mode != RECORDING_MODE.RECORD) {
        return;
      }

      DebugUtil.DebugLog($"recorded {CurrentPosList().Count().ToString()} frames of memory");
      SaveEndOfRecordState();
    }

    public static void LogGameTimeInputs(int tick, List<object> data) {
      DebugUtil.AppendRecord("inputs.log", new object[] { tick }.Concat(data).ToArray());

    }
  }

  internal class FrameStateHistory : SingletonMonoBehaviour<FrameStateHistory>
  {
    /// <summary>
    /// Attempt 1 is the recording pass and attempt 2 the comparison pass; later attempts do nothing
    /// beyond storing states.
    /// </summary>
    private const int FIRST_RECORDED_TICK = 10;

    private readonly string[] AXES = new string[] { "lsX", "lsY", "rsX", "rsY" };

    private DeterminismTest determinismTest = SingletonMonoBehaviour<DeterminismTest>.Instance;
    private SimulationInputHelper simulationInput = SingletonMonoBehaviour<SimulationInputHelper>.Instance;
    private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

    // Store input data from the recording attempt
    private List<byte[]> originalDataSegments = new List<byte[]>();
    private List<TickInput> originalInputs = new List<TickInput>();

    // Store frame states from attempts 1 and 2
    private List<FrameState> statesA = new List<FrameState>();
    private List<FrameState> statesB = new List<FrameState>();

    // Store which attempt, which tick, and whether recording has stopped
    public int attempt = 0; 
    public int tick = 0;
    public bool done = false;

    public void OnPhysicsStart() {
      attempt += 1;
      // Starts at -1 so the first increment makes it 0, matching list indices.
      tick = -1;
    }

    // Strategy: store frame state memory for attempts A and B, 
    // and on the second attempt log the states of both attempts for each tick.
    public void RecordCurrentState() {
      if (done) {
        return;
      }

      tick += 1;
      ActiveList().Add(FrameState.Current());

      // On the first attempt, record input; on the second, log both states until it outlasts the first
      if (attempt == 1) {
        originalInputs.Add(simulationInput.ReadInput(0));
      } else if (attempt == 2) {
        if (ActiveList().Count > InactiveList().Count) {
          // Logging stops for good once the second attempt runs longer than the first.
          done = true;
        } else {
          DebugUtil.AppendRecord("frame-states.log", tick, ActiveList()[tick], InactiveList()[tick]);
        } 
      }
    }

    public bool JustFoundDifference() {
      if (attempt < 2) {
        return false;
      }

      List<FrameState> a = ActiveList();
      List<FrameState> b = InactiveList();

      int i = a.Count - 1;
      // Compares only the latest tick; a tick the other attempt did not reach is no difference.
      return i < b.Count && !a[i].Equals(b[i]);
    }

    private List<FrameState> ActiveList() {
      // Even attempts fill statesB and odd attempts fill statesA, so two runs in a row alternate
      // between the lists.
      return (attempt % 2) == 0 ? statesB : statesA;
    }

    private List<FrameState> InactiveList() {
      return (attempt % 2) == 1 ? statesB : statesA;
    }

    public void LogInputComparison(int tick, TickInput recording, TickInput playback) {
      DebugUtil.AppendRecord("input-comparison.log", 
        tick, 
        recording.analog.lsX, playback.analog.lsX,
        recording.analog.lsY, playback.analog.lsY,
        recording.analog.rsX, playback.analog.rsX,
        recording.analog.rsY, playback.analog.rsY,
        recording.analog.Equals(playback.analog),
        recording.trigger.Equals(playback.trigger)
      );
    }

    public void LogFullByteArrayComparison(int tick, byte[] dataA, byte[] dataB) {
      for (int i = 0; i < 4; ++i) {
        // Reads four floats spaced 8 bytes apart, in the order of AXES.
        DebugUtil.AppendRecord(
          "byte-array-full-comparison.log", 
          tick, 
          AXES[i], 
          BitConverter.ToSingle(dataA, i * 8), 
          BitConverter.ToSingle(dataB, i * 8)
        );
      }
    }

    public void LogDataSegmentComparison(byte[] dataA, byte[] dataB) {
      List<int> diffs = new List<int>();
      // Assumes dataB is at least as long as dataA.
      for (int i = 0; i < dataA.Length; ++i) {
        if (dataA[i] != dataB[i]) {
          diffs.Add(i);
        }
      }
      foreach (int i in diffs) {
        DebugUtil.AppendRecord("data-segment-comparison.log", i, dataA[i], dataB[i]);
      }
    }
  }

  internal struct FrameState
  {
    private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

    public Vector3 pos;
    public Vector3 speed;

    public override bool Equals(object obj) {
      if (obj == null || !this.GetType().Equals(obj.GetType())) {
        return false;
      }
      FrameState state = (FrameState) obj;
      // Equality is exact float comparison of position and speed, with no tolerance.
      return pos.Equals(state.pos) && speed.Equals(state.speed);
    }

    // An instantaneous reference to current state 
    public static FrameState Current() {
      Vector3 speed = new Vector3();
      SimulationMethods.GetSpeed(0, out speed.x, out speed.y, out speed.z);
      return new FrameState { pos = gWork.katamariPosition, speed = speed };
    }

    public override string ToString() {
      return string.Format("{0}\t{1}", pos.ToString("F10"), speed.ToString("F10"));
    }
  }
}
