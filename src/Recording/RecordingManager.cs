/*
 * Records a simulation attempt tick by tick and later replays it, so that a run can be reproduced
 * exactly. UpdateBeforeSimulationInit chooses the mode for the attempt and resets the tick
 * counter, then either builds a fresh RecordingData or loads a saved one's event queues, loadout,
 * RNG and mods. During each tick, UpdateBeforeSimulationTick either logs the input and
 * state-change ticks or writes back the recorded input, and UpdateAfterSimulationTick replays
 * one-off game calls at their recorded ticks. Raycast results are collected per tick through
 * RecordRaycastHits and handed back in the same order by NextRaycastResult. OnPhysicsStop
 * finalizes and maybe saves a recording, or clears playback state; the structs at the end pack
 * raycast results into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PMod.Debug;
using PMod.Gameplay;
using PMod.Loadout;
using PMod.Save;
using PMod.Simulation;


namespace PMod.Recording
{
    class RecordingManager : SingletonMonoBehaviour<RecordingManager>
    {
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private RecordingSave recordingSave = SingletonMonoBehaviour<RecordingSave>.Instance;
        private ILStatsSave ilStatsSave = SingletonMonoBehaviour<ILStatsSave>.Instance;
        private ModOptionsSave modOptionsSave = SingletonMonoBehaviour<ModOptionsSave>.Instance;
        private LoadoutManager loadoutManager = SingletonMonoBehaviour<LoadoutManager>.Instance;
        private SimulationInputHelper simulationInput = SingletonMonoBehaviour<SimulationInputHelper>.Instance;
        private SimulationRng simulationRng = SingletonMonoBehaviour<SimulationRng>.Instance;
        private SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        private RecordingFileManager recordingFileManager = SingletonMonoBehaviour<RecordingFileManager>.Instance;
        private DeterminismTest determinismTest = SingletonMonoBehaviour<DeterminismTest>.Instance;

        private GameManager gMan;
        private PS2KatamariSimulation simulation;
        private MsgSys msgSys;

        private bool isNextModePlayback = false;

        private RECORDING_MODE recordingMode = RECORDING_MODE.DISABLED;
        private RecordingData recordingData = null;
        /// <summary>
        /// The last tick handled by UpdateBeforeSimulationTick; reset to -1 per attempt, so a
        /// second call at the same tick count is detected and stops recording or playback.
        /// </summary>
        private int lastTick = -1;

        /// <summary>
        /// The tick counter read right after it is zeroed at init; AttemptSimulationTicks subtracts
        /// it so ticks count from the attempt's start.
        /// </summary>
        private int initSimulationTicks;


        /// <summary>
        /// Raycast calls made during the current tick while recording. It stays null until the
        /// first tick, so RecordRaycastHits drops any calls made before that.
        /// </summary>
        private List<RaycastCallResult?> recFrameCallResults = null;
        /// <summary>
        /// One entry per finished tick, so index k holds the calls made during tick k; it becomes
        /// runRaycasts when physics stops.
        /// </summary>
        private List<FrameRaycasts> recRaycastsByFrame = null;

        /// <summary>
        /// The recorded calls of the tick now replaying, walked through by pbNextRaycastIndex.
        /// </summary>
        private RaycastCallResult?[] recFramePlaybackRaycasts = null;

        private int recLastFreeze = 0;

        // Not actually freeze, just calling it that for consistency
        private bool recLastIgtFrozen = false;
        /// <summary>
        /// Game time seen on the previous recorded tick; when it is equal to the current time, game
        /// time counts as frozen.
        /// </summary>
        private int recLastIgt = 0;

        private int recLastSwChange = 0;

        /// <summary>
        /// A finished recording that the autosave preference did not write, kept so it can still be
        /// fetched with GetLastUnsavedAttemptData.
        /// </summary>
        private RecordingData recLastUnsavedAttempt = null;

        // Playback
        List<int> pbKeySkips;
        /// <summary>
        /// Playback queues copied from the recording. Each is consumed from the front: when the
        /// current tick equals the first element, the action runs and that element is removed.
        /// </summary>
        List<int> pbFreezeToggles;
        List<int> pbSwChangeToggles;
        List<int> pbCringeyIgtToggles;

        List<int> pbSetAreaChangeCalls;
        List<int> pbSetMapChangeModeCalls;
        List<int> pbGameStartCalls;

        /// <summary>
        /// Value written to u8SwFreeze at the next freeze toggle. It alternates 1, 0, 1, ... so 1 -
        /// pbNextFreeze is the freeze value in effect now.
        /// </summary>
        private int pbNextFreeze = 0;
        private int pbSwChangeValue = 0;
        private int pbNextRaycastIndex = 0;

        /// <summary>
        /// Starts frozen to match recLastIgtFrozen being true at the start of a recording; it is
        /// flipped at every tick listed in pbCringeyIgtToggles.
        /// </summary>
        private bool pbIgtFrozen = true;

        /// <summary>
        /// The subscriptions are made once, for the life of the singleton. The quit handler sets
        /// the mode to DISABLED, so later tick hooks return at once.
        /// </summary>
        public RecordingManager() {
            var className = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_IS_KEY_SKIP, className, -1000, OnIsKeySkip);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_STOP, className, -1000, OnPhysicsStop);

            Application.quitting += delegate {
                // If Ctrl-C'd, stop recording/playing
                recordingMode = RECORDING_MODE.DISABLED;
            };
        }

        //
        // NON-(Unity-lifecycle) CALLS
        //

        public RecordingData GetRecordingData() {
            return recordingData;
        }

        public RecordingData GetLastUnsavedAttemptData() {
            return recLastUnsavedAttempt;
        }

        /// <summary>
        /// The mode of the attempt now running, set in UpdateBeforeSimulationInit.
        /// </summary>
        public RECORDING_MODE GetRecordingMode() {
            return recordingMode;
        }

        /// <summary>
        /// The order of checks matters: before the first attempt the result is always DISABLED,
        /// even when playback is queued, and a queued playback wins over the record setting.
        /// </summary>
        public RECORDING_MODE GetNextRecordingMode() {
            if (!gameplay.isAfterFirstAttempt) return RECORDING_MODE.DISABLED;

            if (isNextModePlayback) return RECORDING_MODE.PLAYBACK;
            if (!recordingSave.GetRecEnabled()) return RECORDING_MODE.DISABLED;
            return RECORDING_MODE.RECORD;
        }

        /// <summary>
        /// With no argument the recordingData already held is kept, which is how
        /// CycleNextRecordingMode queues a replay of the last loaded recording.
        /// </summary>
        public void SetNextModePlayback(RecordingData recordingData = null) {
            isNextModePlayback = true;
            if (recordingData != null) this.recordingData = recordingData;
        }

        //
        // UPDATE CALLS
        //

        // Called right before setting the common shared components
        public void UpdateBeforeSimulationInit() {
            // Takes the mode for this attempt and clears the playback flag, so a queued playback
            // applies to a single attempt only.
            recordingMode = GetNextRecordingMode();
            isNextModePlayback = false;
            determinismTest.OnPhysicsStart();
            if (recordingMode == RECORDING_MODE.DISABLED) return;

            // The tick counter is zeroed before it is read back as the baseline, so recorded tick
            // numbers start at 0 for each attempt.
            simulationMemory.Write(SimulationValues.SIMULATION_TICKS, BitConverter.GetBytes(0));

            gMan = SingletonMonoBehaviour<GameManager>.Instance;
            simulation = UnityEngine.Object.FindObjectOfType<PS2KatamariSimulation>();
            msgSys = gWork.objMessage.GetComponent<MsgSys>();

            initSimulationTicks = ReadSimulationTicks();

            lastTick = -1;

            if (recordingMode == RECORDING_MODE.RECORD) {
                recordingData = new RecordingData {
                    header = new RecordingDataHeader {
                        player = recordingSave.GetPlayerName(),
                        time = DateTime.Now,
                        runId = gameplay.ActiveRunID(),
                        loadout = loadoutManager.ActiveLoadout(),
                        comment = "",
                        initialRng = modOptionsSave.GetField(OPTION_TAG.ALWAYS_RESET_RNG) == 1,
                        doNotDelete = false,
                        gameplayMods = gameplay.modManager.NextAttemptAppliedMods(),
                        guid = Guid.NewGuid()
                    },
                    body = new RecordingDataBody {
                        initRng = simulationRng.GetSimulationRngValues(),
                        inputs = new List<TickInput>(),

                        keySkipTicks = new List<int>(),
                        freezeToggleTicks = new List<int>(),
                        swChangeToggleTicks = new List<int>(),
                        cringeyIgtToggleTicks = new List<int>(),

                        setAreaChangeCalls = new List<int>(),
                        setMapChangeModeCalls = new List<int>(),
                        gameStartCalls = new List<int>(),

                        runRaycasts = new RunRaycasts(), firstPlayStateTick = -1
                    }
                };
                // Setting this to null makes the first tick start an empty buffer without pushing
                // a frame, which keeps frame k aligned with tick k.
                recFrameCallResults = null;
                recFramePlaybackRaycasts = null;
                recRaycastsByFrame = new List<FrameRaycasts>();
                recLastIgtFrozen = true;
                recLastIgt = 0;
            } else if (recordingMode == RECORDING_MODE.PLAYBACK) {
                // These values are reset so that a replay started right after another one begins
                // from the same state as a recording.
                pbNextRaycastIndex = 1;
                pbNextFreeze = 1;
                pbSwChangeValue = 0;
                pbIgtFrozen = true;

                var header = recordingData.header;
                var body = recordingData.body;

                // The queues are copies, so removing entries during playback leaves recordingData
                // unchanged and the same recording can be played again.
                pbKeySkips = body.keySkipTicks.ToList();
                pbFreezeToggles = body.freezeToggleTicks.ToList();
                pbSwChangeToggles = body.swChangeToggleTicks.ToList();
                pbCringeyIgtToggles = body.cringeyIgtToggleTicks.ToList();

                pbSetAreaChangeCalls = body.setAreaChangeCalls.ToList();
                pbSetMapChangeModeCalls = body.setMapChangeModeCalls.ToList();
                pbGameStartCalls = body.gameStartCalls.ToList();

                // The loadout override is ended in OnPhysicsStop when the playback attempt ends.
                loadoutManager.StartLoadoutOverride(header.loadout);
                simulationRng.SetSimulationRngValues(recordingData.body.initRng);

                gameplay.modManager.SetOverrideModsForPlayback(header.gameplayMods);
            }
        }

        public void UpdateBeforeSimulationTick() {
            // The hit drawing shows only the rays of the tick about to run.
            CollisionHelper.ClearHitPointCache();
            if(recordingMode == RECORDING_MODE.DISABLED || recordingData == null) return;

            var body = recordingData.body;

            // For example, if the counter was zeroed at init and three ticks have run, then tick
            // is 3 and inputs[3] is the input used or recorded now.
            var tick = AttemptSimulationTicks();
            if (tick == lastTick) {
                DebugUtil.DebugLog($"tick {tick} dupe (should never happen????) ");
                recordingMode = RECORDING_MODE.DISABLED;
                return;
            }
            lastTick = tick;

            switch (recordingMode)
            {
                case RECORDING_MODE.PLAYBACK:
                    // Playback ends when the recorded inputs or the raycast frames run out.
                    // EndPlayback only changes the mode to PLAYBACK_ENDED, which no case here
                    // handles, so later ticks do nothing until physics stops.
                    if (tick >= body.inputs.Count) {
                        EndPlayback();
                        break;
                    }

                    var input = body.inputs[tick];

                    // Each tick starts reading its raycast results from index 0.
                    pbNextRaycastIndex = 0;
                    if (tick >= body.runRaycasts.resultsByFrame.Length) {
                        EndPlayback();
                        break;
                    }

                    recFramePlaybackRaycasts = body.runRaycasts.resultsByFrame[tick].callResults;

                    // in playback this time is read at next frame, and thus is the frozen time
                    if (tick + 1 == pbCringeyIgtToggles.FirstOrDefault()) {
                        gMan.sSubRemainTime(true);
                    }

                    // IndexOf searches the whole list, so the flag flips at each recorded toggle
                    // tick without any entries being removed.
                    if (pbCringeyIgtToggles.IndexOf(tick) >= 0) pbIgtFrozen = !pbIgtFrozen;

                    if (!pbIgtFrozen) gMan.sSubRemainTime(true);

                    // The third argument, 1 - pbNextFreeze, is the freeze value currently in
                    // effect.
                    SimulationMethods.SetGameTime(input.gameTime, gWork.s32RemainTime, 1 - pbNextFreeze, gWork.player[Define.PLAYER_1].u8SwChangeEffect);
                    simulationInput.WriteSinglePlayerInput(input);

                    break;

                case RECORDING_MODE.RECORD:
                    // One input is added per tick, so the index in inputs equals the attempt tick
                    // that playback later uses.
                    body.inputs.Add(simulationInput.ReadInput(0));

                    // first play state frame
                    if (body.firstPlayStateTick == -1 && gWork.u8State == DefineEnum.GAMEINFO_STATE.GAMEINFO_STATE_PLAY) {
                        body.firstPlayStateTick = tick;
                    }

                    // Update raycasts record, and reset buff for next frame
                    if (recFrameCallResults == null) {
                        recFrameCallResults = new List<RaycastCallResult?>();
                    } else {
                        recRaycastsByFrame.Add(new FrameRaycasts {
                            callResults = recFrameCallResults.ToArray()
                        });
                        recFrameCallResults.Clear();
                    }

                    // Any change of u8SwFreeze logs the tick, but playback treats each logged tick
                    // as a toggle between 0 and 1.
                    if (gWork.u8SwFreeze != recLastFreeze) {
                        body.freezeToggleTicks.Add(tick);
                        recLastFreeze = gWork.u8SwFreeze;
                    }

                    var swChange = gWork.player[0].u8SwChange;
                    if (swChange != recLastSwChange) {
                        body.swChangeToggleTicks.Add(tick);
                        recLastSwChange = swChange;
                    }

                    // For example, if game time stays the same at ticks 0 to 4 and moves at tick
                    // 5, the frozen state turns false at tick 5 and tick 6 is logged. A later stop
                    // is logged at the tick where it is first seen.
                    bool igtFrozen = recLastIgt == gWork.u32GameTime;
                    if (recLastIgtFrozen != igtFrozen) {
                        body.cringeyIgtToggleTicks.Add(igtFrozen ? tick : tick + 1);
                    }

                    recLastIgtFrozen = igtFrozen;
                    recLastIgt = (int)gWork.u32GameTime;

                    break;
            }
        }

        /// <summary>
        /// The mode moves only from PLAYBACK, so a call while recording or disabled changes
        /// nothing.
        /// </summary>
        public void EndPlayback() {
            if (recordingMode == RECORDING_MODE.PLAYBACK) {
                recordingMode = RECORDING_MODE.PLAYBACK_ENDED;
            }
        }

        public void UpdateAfterSimulationTick()
        {
            determinismTest.OnPhysicsTick();
            if(recordingMode == RECORDING_MODE.DISABLED || recordingData == null) return;

            var body = recordingData.body;

            switch (recordingMode)
            {
                case RECORDING_MODE.PLAYBACK:
                    var tick = AttemptSimulationTicks();
                    // The tick > 0 guard also keeps empty queues, whose FirstOrDefault is 0, and a
                    // firstPlayStateTick of -1 from matching. Each queue fires at most once per
                    // tick.
                    if (tick > 0) {
                        if (tick == body.firstPlayStateTick + 1) {
                            gWork.u8State = DefineEnum.GAMEINFO_STATE.GAMEINFO_STATE_PLAY;
                        }

                        if (tick == pbKeySkips.FirstOrDefault()) {
                            msgSys.SetKeySkip();
                            pbKeySkips.RemoveAt(0);
                        }

                        // Should happen later in the frame, but this isn't simulated and the change
                        // won't start until the next frame anyways so should be fine
                        if (tick == pbFreezeToggles.FirstOrDefault()) {
                            gWork.u8SwFreeze = pbNextFreeze;
                            pbNextFreeze = 1 - pbNextFreeze;
                            pbFreezeToggles.RemoveAt(0);
                        }

                        if (tick == pbSwChangeToggles.FirstOrDefault()) {
                            pbSwChangeValue = 1 - pbSwChangeValue;
                            pbSwChangeToggles.RemoveAt(0);
                        }

                        // swChange skips its last changed frame in initSwChangeData
                        // (there's a comment indicating they left it) so we need to
                        // fix it like this.
                        if (gWork.player[0].u8SwChange == 1 && pbSwChangeValue == 0) {
                            if (gWork.u8SwClear == 0) {
                                gWork.u32GameTime += 1;
                                gWork.s32RemainTime -= 1;
                            }
                        }

                        // This has to happen in the *next* cycle, after the normal
                        // call in +olddxr/basic.c#GameTask(). Probably doesn't actually
                        // matter whether these are are done here or in Before/After.
                        if (tick == pbSetAreaChangeCalls.FirstOrDefault()) {
                            SimulationMethods.SetAreaChange(Define.PLAYER_1);
                            pbSetAreaChangeCalls.RemoveAt(0);
                        }

                        // A GAME_START event logs its tick in both this queue and
                        // pbGameStartCalls, so on that tick SetMapChangeMode(1) runs first and the
                        // game-start block then sets it back to 0.
                        if (tick == pbSetMapChangeModeCalls.FirstOrDefault()) {
                            SimulationMethods.SetMapChangeMode(1);
                            pbSetMapChangeModeCalls.RemoveAt(0);
                        }

                        if (tick == pbGameStartCalls.FirstOrDefault()) {
                            SimulationMethods.SetGameStart(Define.PLAYER_1, gWork.playArea);
                            SimulationMethods.SetMapChangeMode(0);
                            pbGameStartCalls.RemoveAt(0);
                        }
                    }

                    // Checked after the tick as well, so playback stops as soon as the last
                    // recorded input has been used.
                    if(tick >= body.inputs.Count) {
                        EndPlayback();
                    }
                    break;
            }
        }

        // raycastEngine sometimes gets disabled, so read per run
        public void RecordRaycastHits(RaycastHit[] allHits, int numHits, int callType) {
            // A null recFrameCallResults means no recording tick has started, so calls outside a
            // recording are ignored.
            if (allHits == null || recFrameCallResults == null) return;

            // A call with no hits is stored as a null entry rather than skipped, so the positions
            // of later calls in the frame still match their order during playback.
            if (numHits == 0) {
                recFrameCallResults.Add(null);
                return;
            }

            // Only the first numHits entries of allHits are serialized.
            var serializedHits = SerializedRaycastHit.SerializeAllHits(allHits, numHits);

            recFrameCallResults.Add(new RaycastCallResult {
                callType = (byte) callType,
                hits = serializedHits
            });
        }

        // Playback raycasts are moved into a temp range at the beginning of the frame, and a temp pointer is
        // followed through this range

        public RaycastCallResult? NextRaycastResult() {
            // Returns the current tick's recorded calls in order, one per call. Null is returned
            // for a recorded miss, when there is no frame, and when the index is past the end, so
            // callers cannot tell these apart.
            if (recFramePlaybackRaycasts == null) {
                return null;
            }

            var resultIndex = pbNextRaycastIndex;
            if (resultIndex >= recFramePlaybackRaycasts.Length) {
                return null;
            }

            pbNextRaycastIndex += 1;
            return recFramePlaybackRaycasts[resultIndex];
        }

        //
        // EVENT HOOKS
        //

        private void OnIsKeySkip() {
            // The raw tick counter is stored; because it is zeroed at init, it lines up with
            // AttemptSimulationTicks when pbKeySkips is checked.
            if (recordingMode == RECORDING_MODE.RECORD) {
                recordingData.body.keySkipTicks.Add(ReadSimulationTicks());
            }
        }

        /// <summary>
        /// Each method is logged at the current tick into the queue that UpdateAfterSimulationTick
        /// replays; GAME_START fills two queues.
        /// </summary>
        public void RecordAreaChangeMethod(AREA_CHANGE_METHOD method) {
            var tick = ReadSimulationTicks();

        switch (method)
            {
                case AREA_CHANGE_METHOD.GAME_START:
                    recordingData.body.gameStartCalls.Add(tick);
                    recordingData.body.setMapChangeModeCalls.Add(tick);
                    break;
                case AREA_CHANGE_METHOD.SET_AREA_CHANGE:
                    recordingData.body.setAreaChangeCalls.Add(tick);
                    break;
                case AREA_CHANGE_METHOD.SET_MAP_CHANGE_MODE:
                    recordingData.body.setMapChangeModeCalls.Add(tick);
                    break;
            }
        }

        // Called when loading a new area
        private void OnPhysicsStop() {
            // determinismTest is told the physics run ended whatever the mode is.
            determinismTest.OnPhysicsEnd();
            switch (recordingMode)
            {
                case RECORDING_MODE.RECORD:
                    var runState = gameplay.CurrentRunState();

                    // The header's result fields are only known at the end, so they are filled in
                    // here, after all ticks have run.
                    recordingData.header.completed = runState.completed;
                    recordingData.header.ticks = AttemptSimulationTicks();
                    recordingData.header.score = runState.score;

                    recordingData.body.runRaycasts = new RunRaycasts {
                        resultsByFrame = recRaycastsByFrame.ToArray()
                    };

                    // A recording that is not written replaces the previous unsaved one.
                    if (ShouldRecordAttempt(gameplay.ActiveRunID(), runState)) {
                        recordingFileManager.WriteRecording(recordingData, null);
                    } else {
                        recLastUnsavedAttempt = recordingData;
                    }

                    break;

                case RECORDING_MODE.PLAYBACK:
                case RECORDING_MODE.PLAYBACK_ENDED:
                    // Clearing recordingData means CycleNextRecordingMode cannot pick playback
                    // again until a recording is set with SetNextModePlayback.
                    recordingData = null;
                    loadoutManager.EndLoadoutOverride();
                    break;
            }
        }

        /// <summary>
        /// The autosave preference decides whether the attempt is saved. PBS requires both a
        /// completed run and a score that IsPBOrTie accepts for that run; NONE and any unknown
        /// value save nothing.
        /// </summary>
        private bool ShouldRecordAttempt(RunID runId, RunState runState) {
            switch (recordingSave.GetAutosavePref()) {
                case REC_AUTOSAVE_PREF.ALL:
                    return true;
                case REC_AUTOSAVE_PREF.COMPLETIONS:
                    return runState.completed;
                case REC_AUTOSAVE_PREF.PBS:
                    return runState.completed && ilStatsSave.IsPBOrTie(runId, runState.score);
                case REC_AUTOSAVE_PREF.NONE:
                default:
                    return false;
            }
        }

        //
        // ANYTHING ELSE
        //

        public int AttemptSimulationTicks() {
            // The number of ticks since this attempt's init.
            return ReadSimulationTicks() - initSimulationTicks;
        }

        /// <summary>
        /// A null read counts as 0 ticks. The four bytes are read with BitConverter, in the
        /// platform's byte order.
        /// </summary>
        private int ReadSimulationTicks() {
            var ticksBytes = simulationMemory.Read(SimulationValues.SIMULATION_TICKS);
            return ticksBytes == null ? 0 : BitConverter.ToInt32(ticksBytes, 0);
        }

        /// <summary>
        /// Cycles DISABLED to RECORD to PLAYBACK and back to DISABLED, based on the mode the next
        /// attempt would get. For example, before the first attempt GetNextRecordingMode gives
        /// DISABLED, so cycling turns recording on.
        /// </summary>
        public void CycleNextRecordingMode() {
            var currentRecordingMode = GetNextRecordingMode();

            RECORDING_MODE nextMode;

            switch (currentRecordingMode) {
                case RECORDING_MODE.PLAYBACK:
                    nextMode = RECORDING_MODE.DISABLED;
                    break;
                case RECORDING_MODE.RECORD:
                    nextMode = RECORDING_MODE.PLAYBACK;
                    break;
                default:
                    nextMode = RECORDING_MODE.RECORD;
                    break;
            }

            // Playback replays the previously loaded recordingData; with none loaded it is skipped.
            if (nextMode == RECORDING_MODE.PLAYBACK && recordingData == null) nextMode = RECORDING_MODE.DISABLED;
            if (nextMode == RECORDING_MODE.PLAYBACK) {
                // No argument is passed, so the playback reuses the recordingData already held.
                SetNextModePlayback();
            } else {
                isNextModePlayback = false;
                // Leaving playback always clears the queued flag, and the record setting is saved
                // as on only for RECORD.
                recordingSave.SetRecEnabled(nextMode == RECORDING_MODE.RECORD);
            }
        }
    }

    /// <summary>
    /// One raycast hit in a fixed 29-byte layout: three floats for the normal, three for the point,
    /// one for the distance and one byte for the hit type.
    /// </summary>
    public struct SerializedRaycastHit {
        public const int WIDTH = 12 + 12 + 4 + 1;

        public Vector3 normal;
        public Vector3 point;
        public float distance;
        public byte hitType;

        /// <summary>
        /// Writes at fixed offsets from offset and then moves it past the record; the caller sizes
        /// the array, for example with the AddWidth methods below.
        /// </summary>
        public void Serialize(byte[] bytes, ref int offset) {
            Array.Copy(BitConverter.GetBytes(normal.x), 0, bytes, offset +  0, 4);
            Array.Copy(BitConverter.GetBytes(normal.y), 0, bytes, offset +  4, 4);
            Array.Copy(BitConverter.GetBytes(normal.z), 0, bytes, offset +  8, 4);

            Array.Copy(BitConverter.GetBytes(point.x),  0, bytes, offset + 12, 4);
            Array.Copy(BitConverter.GetBytes(point.y),  0, bytes, offset + 16, 4);
            Array.Copy(BitConverter.GetBytes(point.z),  0, bytes, offset + 20, 4);

            Array.Copy(BitConverter.GetBytes(distance), 0, bytes, offset + 24, 4);

            bytes[offset + 28] = hitType;

            offset += WIDTH;
        }

        /// <summary>
        /// Reads the same layout that Serialize writes and moves offset forward by WIDTH.
        /// </summary>
        public static SerializedRaycastHit Deserialize(byte[] bytes, ref int offset) {
            var sh = new SerializedRaycastHit {
                normal = new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8)),
                point = new Vector3(BitConverter.ToSingle(bytes, offset + 12), BitConverter.ToSingle(bytes, offset + 16), BitConverter.ToSingle(bytes, offset + 20)),
                distance = BitConverter.ToSingle(bytes, offset + 24),
                hitType = bytes[offset + 28]
            };

            offset += WIDTH;
            return sh;
        }

        /// <summary>
        /// The hit type comes from a HitAttribute on the hit object and is cast to a byte; it is 0
        /// when there is none.
        /// </summary>
        public static SerializedRaycastHit[] SerializeAllHits(RaycastHit[] allHits, int numHits) {
            SerializedRaycastHit[] serHits = new SerializedRaycastHit[numHits];

            for(var i = 0; i < numHits; i++) {
                RaycastHit hit = allHits[i];
                var ha = hit.transform.gameObject.GetComponent<HitAttribute>();

                // No HitAttribute => 0
                byte hitType = ha == null ? (byte) 0 : (byte) ha.Attribute;

                serHits[i] = new SerializedRaycastHit {
                    normal = hit.normal,
                    point = hit.point,
                    distance = hit.distance,
                    hitType = hitType
                };
            }

            return serHits;
        }

        public override string ToString() {
            return
                $"SerializedRaycastHit(n={normal.ToString("F3")},p={point.ToString("F3")},d={distance},ht={hitType})";
        }

        /// <summary>
        /// Floats are compared exactly, so a replay must give bit-for-bit matching raycast values
        /// to count as equal.
        /// </summary>
        public bool Equals(SerializedRaycastHit other) {
            return (other.normal.x == normal.x && other.normal.y == normal.y && other.normal.z == normal.z) &&
                (other.point.x == point.x && other.point.y == point.y && other.point.z == point.z) &&
                other.distance == distance && other.hitType == hitType;
        }
    }

    /// <summary>
    /// One raycast call and its hits. In serialized form it is a delimiter byte of 1, the call type
    /// and a hit count, followed by 29 bytes per hit.
    /// </summary>
    public struct RaycastCallResult {
        public byte callType;
        public SerializedRaycastHit[] hits;

        /// <summary>
        /// For example, a call with two hits needs 3 + 2 * 29 = 61 bytes.
        /// </summary>
        public void AddWidth(ref int width) {
            // delimiter, callType, numHits
            width += 3;
            width += hits.Length * SerializedRaycastHit.WIDTH;
        }
        
        public void Serialize(byte[] bytes, ref int offset) {
            // The hit count is stored as a single byte, and Deserialize reads that byte as the
            // count.
            byte numHits = (byte) hits.Length;

            bytes[offset++] = 1;
            bytes[offset++] = callType;
            bytes[offset++] = numHits;
            
            for (var i = 0; i < numHits; i++) {
                hits[i].Serialize(bytes, ref offset);
            }
        }

        /// <summary>
        /// Expects offset to already be past the delimiter byte, which FrameRaycasts.Deserialize
        /// reads and skips.
        /// </summary>
        public static RaycastCallResult Deserialize(byte[] bytes, ref int offset) {
            var callType = bytes[offset];
            var numHits = bytes[offset + 1];

            offset += 2;

            var serializedHits = new SerializedRaycastHit[numHits];
            for (var i = 0; i < numHits; i++) {
                serializedHits[i] = SerializedRaycastHit.Deserialize(bytes, ref offset);
            }
            
            return new RaycastCallResult {
                callType = callType, hits = serializedHits
            };
        }

        public override string ToString() {
            var numHits = hits.Length;
            var r = $"    RaycastCallResult({numHits})";

            for (var i = 0; i < numHits; i++) {
                r += $"      {hits[i].ToString()}\n";
            }

            return r;
        }

        /// <summary>
        /// Compares every hit and logs each mismatch instead of returning at the first one; only a
        /// count mismatch returns early.
        /// </summary>
        public bool Equals(RaycastCallResult other) {
            if(other.hits.Length != hits.Length) {
                DebugUtil.DebugLog($"    `RaycastCallResult` length mismatch ({hits.Length}/{other.hits.Length})");
                return false;
            }
            
            var ret = true;

            if(other.callType != callType) {
                ret = false;
                DebugUtil.DebugLog($"    `RaycastCallResult` callType mismatch ({callType}/{other.callType})");
            }

            for (var i = 0; i < hits.Length; i++) {
                if(!hits[i].Equals(other.hits[i])) {
                    ret = false;
                    DebugUtil.DebugLog($"    `RaycastCallResult` hit mismatch (hit {i})");
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// All raycast calls made during one tick. In serialized form it is a call-count byte followed
    /// by each call, where a call with no hits is a single 0 byte.
    /// </summary>
    public struct FrameRaycasts {
        public RaycastCallResult?[] callResults;

        /// <summary>
        /// For example, the calls [null, call with one hit] need 1 + 1 + (3 + 29) = 34 bytes, which
        /// matches what Serialize writes.
        /// </summary>
        public void AddWidth(ref int width) {
            // numCalls
            width += 1;
            for(var i = 0; i < callResults.Length; i++) {
                var callResult = callResults[i];

                // null -> 1
                if(callResult == null) {
                    width += 1;
                } else {
                    callResult.Value.AddWidth(ref width);
                }
            }
        }

        /// <summary>
        /// The zero byte for a null call takes the place of the 1 delimiter that a call with hits
        /// writes, which is how Deserialize tells the two apart.
        /// </summary>
        public void Serialize(byte[] bytes, ref int offset) {
            byte numCalls = (byte) callResults.Length;

            bytes[offset] = numCalls;
            offset += 1;

            for (var i = 0; i < numCalls; i++) {
                var callResult = callResults[i];
                if (callResult == null) {
                    bytes[offset] = 0;
                    offset += 1;
                    continue;
                }

                callResult.Value.Serialize(bytes, ref offset);
            }
        }

        public override string ToString() {
            var r = $"  FrameRaycasts(numCalls={callResults.Length})\n";

            for (var i = 0; i < callResults.Length; i++) {
                var cr = callResults[i];
                if (!cr.HasValue) continue;
                r += cr.Value.ToString() + "\n";
            }

            return r;
        }

        /// <summary>
        /// The delimiter byte decides the case: 0 means a call with no hits, and any other value is
        /// skipped before the call is read.
        /// </summary>
        public static FrameRaycasts Deserialize(byte[] bytes, ref int offset) {
            var numCalls = bytes[offset];
            offset += 1;

            var callResults = new RaycastCallResult?[numCalls];
            for (var i = 0; i < numCalls; i++) {
                var nextDelim = bytes[offset];
                if (nextDelim == 0) {
                    offset += 1;
                    callResults[i] = null;
                    continue;
                }

                offset += 1;
                callResults[i] = RaycastCallResult.Deserialize(bytes, ref offset);
            }

            return new FrameRaycasts {
                callResults = callResults
            };
        }

        /// <summary>
        /// Only a difference in call count returns at once; null against non-null and differing
        /// calls are logged per call, and the check goes on.
        /// </summary>
        public bool Equals(FrameRaycasts other) {
            if(other.callResults.Length != callResults.Length) {
                return false;
            }
            
            var ret = true;

            for (var i = 0; i < callResults.Length; i++) {
                var own = callResults[i];
                var theirs = other.callResults[i];

                if (own == null && theirs == null) {
                    continue;
                }

                if (own == null || theirs == null) {
                    ret = false;
                    DebugUtil.DebugLog($"  `FrameRaycasts` nullness mismatch (call {i})");
                    continue;
                }
                
                if(!callResults[i].Value.Equals(other.callResults[i].Value)) {
                    ret = false;
                    DebugUtil.DebugLog($"  `FrameRaycasts` non-null mismatch (call {i})");
                }
            }

            return ret;
        }
    }
}
