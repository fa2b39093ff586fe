// Stand-in for the game's managers (GameManager, GlobalManager, MsgSys, the simulation component, ParticleManager): GameManager plays the attempt loop the host drives; the others keep their state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DefineEnum;
using PMod;
using PMod.Gameplay;
using PMod.Loadout;
using PMod.Recording;
using PMod.Save;
using PMod.Simulation;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : SingletonMonoBehaviour<GameManager> {
    public enum _DEMO_STEP { _DEMO_STEP_NONE, _DEMO_STEP_WAIT }

    public const string SCENE = "Game";
    public const int TICKS_PER_SECOND = 30;
    // Ticks of the start demo before play (and the HUD) starts.
    public const int START_DEMO_TICKS = 15;

    public GlobalWork gWork;
    public MsgSys sMsgSys;
    // HUDController registers itself here.
    public HUDController hudController;
    public PS2KatamariSimulation simulation;
    public _DEMO_STEP demoStep;
    public int[] motionEnd = new int[GlobalWork.PLAYER_MAX];
    public bool recoverRequested;

    // Stub-only: the attempt's state, and the host's requests that take effect at the next tick.
    public bool isRunning;
    public bool isPaused;
    public int ticks;
    public PauseMenu pauseMenu;
    public Text timerText;
    public Text counterText;
    public Text sizeText;
    public Text countdownText;
    // What the attempt started with: the cousin and presents spawned (none when null or empty), the music.
    public COUSIN_TAG? cousin;
    public PRESENT_TAG[] presents;
    public BGM_M? bgm;
    public readonly List<int> collectRequests = new List<int>();
    public float growRequest;
    public Vector3? moveRequest;
    public bool keySkipRequest;
    private MissionTable table;
    private int placedArea;
    private int syncedCollects;
    private float tickClock;
    private bool wasL2, wasR2;

    private PModGameplay gameplay => SingletonMonoBehaviour<PModGameplay>.Instance;
    private RecordingManager recording => SingletonMonoBehaviour<RecordingManager>.Instance;
    private InputPadBase pad => SingletonMonoBehaviour<MyGame.InputController>.Instance.Pad(0);

    private void Awake() {
        gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        gWork.manGame = this;
        if (gWork.objMessage == null) {
            gWork.objMessage = new GameObject("Message");
            gWork.objMessage.AddComponent<MsgSys>();
        }
        sMsgSys = gWork.objMessage.GetComponent<MsgSys>();
    }

    // The game scene has loaded for gWork.playMission: the mission's work, props, player, HUD and
    // simulation are set up, the first area's props placed, and physics start.
    public void StartAttempt() {
        table = MissionTable.Get(gWork.playMission);
        gWork.LoadMissionData();
        gWork.u8State = GAMEINFO_STATE.GAMEINFO_STATE_INIT;
        gWork.areaNum = table.areas.Length;
        gWork.startAreaNo = 0;
        gWork.playArea = 0;
        gWork.stageNo = 1;
        gWork.f32ClearDiameter = table.clearDiameter;
        gWork.katamariDiameter[0] = table.startDiameter;
        gWork.s32StartRemainTime = gWork.s32RemainTime = table.timeLimit;
        gWork.u32GameTime = 0;
        gWork.u8SwFreeze = 0;
        gWork.isGetClearMono = false;
        gWork.u16CatchCountB = 0;
        gWork.dicCollectedProps[0].Clear();
        gWork.listReserveMono.Clear();
        gWork.mission = new GlobalWork.MissionWork { WARP_POS = new float[table.areas.Length] };
        gWork.missionPropSceneName = table.areas.Select(CreatePropScene).ToArray();
        gWork.objStage = new[] { BuildStage() };
        GlobalWork.PlayerWork player = gWork.player[0];
        player.katamari = new GameObject("katamari");
        player.katamari.AddComponent<MeshRenderer>();
        player.objOuji = new GameObject("ouji");
        player.mFollowCamera = new GameObject("FollowCamera");
        player.mFollowCamera.AddComponent<Camera>();
        Array.Clear(player.oujiState, 0, player.oujiState.Length);
        BuildHud();
        LoadoutManager loadout = SingletonMonoBehaviour<LoadoutManager>.Instance;
        cousin = gameplay.ShouldSpawnCousins() ? (COUSIN_TAG)loadout.ActiveCousin() : null;
        presents = gameplay.ShouldSpawnPresents() ? loadout.ActivePresents().ToArray() : new PRESENT_TAG[0];
        bgm = gameplay.CurrentBgmIndex();
        gWork.u8GameType = gameplay.ActiveCategoryGameType();
        if (gWork.playMission == GAMEINFO_MIS.ENDING) {
            new GameObject("CountryScroller").AddComponent<CountryScroller>();
        }

        GameObject simulationObject = new GameObject("Simulation");
        simulation = simulationObject.AddComponent<PS2KatamariSimulation>();
        simulationObject.AddComponent<ParticleManager>();
        simulationObject.AddComponent<SimulationNativeMethods>().Initialise(simulation);
        SimulationMethods.SetKatamariTranslation(Define.PLAYER_1, 0f, 0f, 0f);
        SimulationMethods.AddKatamariRadius(Define.PLAYER_1, table.startDiameter - NativeSimulation.SimGetKatamariDiameter(Define.PLAYER_1));
        PlaceArea(0);
        SimulationMethods.SetGameStart(Define.PLAYER_1, 0);
        SimulationMethods.SetMapChangeMode(0);
        demoStep = _DEMO_STEP._DEMO_STEP_NONE;
        ticks = syncedCollects = 0;
        tickClock = 0f;
        isRunning = true;
        isPaused = false;
        gameplay.OnPhysicsStart();
        // The stage shows as the mod's stage layer option says.
        gameplay.SetStageMeshRenderersEnabled(gameplay.GetStageLayerVisibility());
    }

    // The stage: a ground mesh and a mesh with a hit attribute (a collision surface).
    private static GameObject BuildStage() {
        GameObject stage = new GameObject("stage");
        foreach (string name in new[] { "ground", "hitsurface" }) {
            GameObject mesh = new GameObject(name);
            mesh.transform.SetParent(stage.transform, false);
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>();
            if (name == "hitsurface") mesh.AddComponent<HitAttribute>();
        }
        return stage;
    }

    // The area's props: a scene with a root "props" and a row of small boxes per area.
    private string CreatePropScene(ushort[] props, int area) {
        Scene scene = SceneManager.CreateScene($"{gWork.playMission}_props_{area}");
        GameObject root = new GameObject("props");
        SceneManager.MoveGameObjectToScene(root, scene);
        for (int i = 0; i < props.Length; i++) {
            GameObject go = new GameObject($"prop_{props[i]}_{i}");
            go.transform.SetParent(root.transform, false);
            go.transform.localPosition = new Vector3((i % 6 - 2.5f) * 0.4f, 0f, 1f + i / 6 * 0.4f + area * 4f);
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            go.layer = LayerMask.NameToLayer("Prop");
            go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>();
            AttachableProp prop = go.AddComponent<AttachableProp>();
            prop.u16MonoNameIdx = props[i];
            prop.s32KataCatchDiameter = (int)(table.startDiameter * (1 + area));
            // The area's last prop moves (move type 0: the simulation's one path).
            if (i == props.Length - 1) prop.s16MonoMoveTypeNo = 0;
        }
        return scene.name;
    }

    private void PlaceArea(int area) {
        placedArea = area;
        GCHandle monoData = GCHandle.Alloc(gWork.monoData[(int)gWork.playMission], GCHandleType.Pinned);
        try {
            SimulationNativeMethods.MonoInitWithUnityPlacements(monoData.AddrOfPinnedObject(), (int)gWork.playMission, gWork.startAreaNo + area, gWork.stageNo, 0, 0, 0);
        } finally {
            monoData.Free();
        }
        SimulationNativeMethods.MonoInitUnityPlacements(area);
    }

    // The game moves play on to area: the host's area action, or the mod having set gWork.playArea.
    public void ChangeArea(int area) {
        bool isRecording = recording.GetRecordingMode() == RECORDING_MODE.RECORD;
        SimulationMethods.SetAreaChange(Define.PLAYER_1);
        if (isRecording) recording.RecordAreaChangeMethod(AREA_CHANGE_METHOD.SET_AREA_CHANGE);
        SimulationMethods.SetMapChangeMode(1);
        if (isRecording) recording.RecordAreaChangeMethod(AREA_CHANGE_METHOD.SET_MAP_CHANGE_MODE);
        gWork.playArea = area;
        PlaceArea(area);
        SimulationMethods.SetGameStart(Define.PLAYER_1, area);
        SimulationMethods.SetMapChangeMode(0);
        if (isRecording) recording.RecordAreaChangeMethod(AREA_CHANGE_METHOD.GAME_START);
        gameplay.ChangedArea(area);
    }

    private void BuildHud() {
        GameObject canvas = new GameObject("HUDCanvas");
        gWork.manHUD.objUICanvas = canvas;
        gWork.manHUD.mCollectedPropName = UIBuild.Text(canvas.transform, "Text_CollectedPropName", 100, 980, "");
        gWork.textTimeTarget = new[] { UIBuild.Text(canvas.transform, "Text_TimeTarget", 1820, 100, "") };
        timerText = UIBuild.Text(canvas.transform, "Text_Timer", 1700, 1000, "");
        counterText = UIBuild.Text(canvas.transform, "Text_Counter", 1700, 940, "");
        sizeText = UIBuild.Text(canvas.transform, "Text_Size", 100, 1000, "");
        countdownText = UIBuild.Text(canvas.transform, "Text_Countdown", 960, 540, "");
        canvas.AddComponent<HUDController>().objUICanvas = canvas;
    }

    private void Update() {
        if (!isRunning) {
            return;
        }
        if (!isPaused) {
            if (gWork.playArea != placedArea) {
                ChangeArea(gWork.playArea);
            }
            if (gameplay.IsFreezeActive()) {
                if (gameplay.IsFrameAdvanceQueued()) {
                    gameplay.ConsumeFrameAdvance();
                    Tick();
                }
            } else {
                tickClock += TICKS_PER_SECOND * Time.deltaTime * gameplay.CurrentGameSpeedMultiplier();
                for (; tickClock >= 1f && isRunning; tickClock--) {
                    Tick();
                }
            }
        }
        if (isRunning) {
            // The game's HUD asks the mod for its timer and counter.
            timerText.text = gameplay.ShouldShowTimer(gWork.playMission) ? gameplay.TimerText() : "";
            counterText.text = gameplay.HudCounterValue()?.ToString() ?? "";
            // The size shows unless the mod hides it; the last minute counts down unless the mod turns that off.
            sizeText.gameObject.SetActive(!gameplay.ShouldHideCurrentSize());
            sizeText.text = StringHelper.ConvertSizeToStringNoSize(StringHelper.GetDiplayKatariSizeUnit((int)(gWork.katamariDiameter[0] * 10)));
            bool isLastMinute = gWork.s32RemainTime > 0 && gWork.s32RemainTime <= 60 * TICKS_PER_SECOND;
            countdownText.text = isLastMinute && gameplay.ShouldAnimate60SecondCountdown() ? (gWork.s32RemainTime / TICKS_PER_SECOND).ToString() : "";
        }
    }

    // One physics tick: the game's clock runs and its pad input goes to the simulation (playback
    // overwrites both), the simulation ticks, and the game reads the katamari back.
    private void Tick() {
        // During playback the mod runs the clock from the recording.
        if (gWork.u8State == GAMEINFO_STATE.GAMEINFO_STATE_PLAY && gWork.u8SwFreeze == 0 && recording.GetRecordingMode() != RECORDING_MODE.PLAYBACK) {
            sSubRemainTime(false);
        }
        WriteInput();
        SimulationMethods.SetGameTime((int)(gWork.u32GameTime * 1000 / TICKS_PER_SECOND), gWork.s32RemainTime, gWork.u8SwFreeze, gWork.player[0].u8SwChangeEffect);
        recording.UpdateBeforeSimulationTick();
        if (moveRequest.HasValue) {
            SimulationMethods.SetKatamariTranslation(Define.PLAYER_1, moveRequest.Value.x, moveRequest.Value.y, moveRequest.Value.z);
            moveRequest = null;
        }
        if (growRequest != 0f) {
            SimulationMethods.AddKatamariRadius(Define.PLAYER_1, growRequest);
            growRequest = 0f;
        }
        NativeSimulation.SimTick();
        // A "next" request takes the next prop not already asked for, so each takes another.
        for (int i = 0; i < collectRequests.Count; i++) {
            if (collectRequests[i] < 0) collectRequests[i] = NextUnattachedProp();
            NativeSimulation.SimCollectProp(collectRequests[i]);
        }
        collectRequests.Clear();
        if (keySkipRequest) {
            keySkipRequest = false;
            SingletonMonoBehaviour<EventBus>.Instance.Emit(VOID_EVENT.GAME_IS_KEY_SKIP);
            sMsgSys.SetKeySkip();
        }
        SyncFromSimulation();
        if (++ticks == START_DEMO_TICKS) {
            gWork.u8State = GAMEINFO_STATE.GAMEINFO_STATE_PLAY;
            demoStep = _DEMO_STEP._DEMO_STEP_WAIT;
            SingletonMonoBehaviour<EventBus>.Instance.Emit(VOID_EVENT.GAME_HUD_START);
        }
        recording.UpdateAfterSimulationTick();
        gameplay.AfterPhysicsTick();
        if (gWork.s32StartRemainTime > 0 && gWork.s32RemainTime <= 0) {
            EndAttempt();
        }
    }

    private void WriteInput() {
        bool l2 = pad.IsHeld(MyGame.InputStatus.KeyMap.L2), r2 = pad.IsHeld(MyGame.InputStatus.KeyMap.R2);
        SingletonMonoBehaviour<SimulationInputHelper>.Instance.WriteSinglePlayerInput(new TickInput {
            analog = new AnalogInput { lsX = Axis(pad.leftStick.x), lsY = Axis(-pad.leftStick.y), rsX = Axis(pad.rightStick.x), rsY = Axis(-pad.rightStick.y) },
            trigger = new TriggerInput { l2 = l2, l2Press = l2 && !wasL2, r2 = r2, r2Press = r2 && !wasR2, b = pad.IsHeld(MyGame.InputStatus.KeyMap.B) },
        });
        wasL2 = l2;
        wasR2 = r2;
    }

    private static sbyte Axis(float value) => (sbyte)MathF.Round(Mathf.Clamp(value, -1f, 1f) * 127f);

    private int NextUnattachedProp() {
        AttachableProp prop = gWork.monoCtrlIndex.FirstOrDefault(p => p != null && !p.IsAttachedToKatamari && !collectRequests.Contains(p.monoControlIndex));
        return prop != null ? prop.monoControlIndex : -1;
    }

    // The katamari, prince and camera follow the simulation, each tick and when the mod asks (after it moved them there).
    public void SyncKatamariToSimulation(int playerNo) {
        GlobalWork.PlayerWork player = gWork.player[playerNo];
        SimulationMethods.GetKatamariTranslation(Define.PLAYER_1, out float x, out float y, out float z, out float dir, out float roll, out float pitch);
        gWork.katamariPosition = new Vector3(x, y, z);
        player.katamari.transform.position = gWork.katamariPosition;
        gWork.katamariDiameter[0] = NativeSimulation.SimGetKatamariDiameter(Define.PLAYER_1);
        Transform ouji = player.objOuji.transform;
        int viewMode = 0, faceMode = 0, alMode = 0, alType = 0, hitWater = 0;
        float mapLoopRate = 0f;
        SimulationNativeMethods.GetPrinceTransform(Define.PLAYER_1, ref ouji, ref viewMode, ref faceMode, ref alMode, ref alType, ref hitWater, ref mapLoopRate);
        // The mod's noclip camera is left where it flies; in the prince's point of view it sits at the prince.
        GameObject camera = player.mFollowCamera;
        if (gameplay.IsPrincePov()) {
            camera.transform.position = ouji.position;
            camera.transform.rotation = ouji.rotation;
        } else if (!gameplay.IsNoclipActive()) {
            SimulationNativeMethods.GetCameraTransform(Define.PLAYER_1, ref camera);
        }
    }

    // Newly attached props are counted.
    private void SyncFromSimulation() {
        SyncKatamariToSimulation(Define.PLAYER_1);
        for (; syncedCollects < simulation.collectedProps.Count; syncedCollects++) {
            int index = simulation.collectedProps[syncedCollects];
            AttachableProp prop = index < gWork.monoCtrlIndex.Length ? gWork.monoCtrlIndex[index] : null;
            if (prop == null) {
                continue;
            }
            prop.IsAttachedToKatamari = true;
            Dictionary<int, int> collected = gWork.dicCollectedProps[0];
            collected[prop.u16MonoNameIdx] = collected.TryGetValue(prop.u16MonoNameIdx, out int count) ? count + 1 : 1;
            if (table.themeObject != 0 && prop.u16MonoNameIdx == table.themeObject) gWork.u16CatchCountB++;
            if (table.clearObject != 0 && prop.u16MonoNameIdx == table.clearObject) gWork.isGetClearMono = true;
            // A moving object the mod marked for the king's message: he comments unless the mod blocks his comments.
            if (prop.isCheck1StMessage && !gameplay.ShouldBlockKingComments()) sMsgSys.kingComments++;
            CountryScroller scroller = FindObjectOfType<CountryScroller>();
            if (scroller != null) scroller.attachedMonoCount++;
        }
        // Unattached props show unless the mod hides them.
        bool isHidingUnattached = gameplay.AreUnattachedPropsHidden();
        foreach (AttachableProp prop in gWork.monoCtrlIndex) {
            if (prop != null) prop.isDisp = prop.IsAttachedToKatamari || !isHidingUnattached;
        }
        gWork.player[0].oujiState[5] = SingletonMonoBehaviour<SimulationInputHelper>.Instance.ReadInput(0).trigger.b ? 1 : 0;
    }

    // The attempt ends (time up, cleared, or quit): physics stop and the mod's fast exit leaves the scene.
    public void EndAttempt() {
        if (!isRunning) {
            return;
        }
        isRunning = false;
        gameplay.StopPhysics();
        gameplay.FastGameplayExit();
    }

    // The mission is over with the goal reached.
    public void Finish() {
        gWork.u8State = GAMEINFO_STATE.GAMEINFO_STATE_GAMECLEAR;
        EndAttempt();
    }

    public void Pause() {
        if (!isRunning || isPaused) {
            return;
        }
        isPaused = true;
        if (pauseMenu == null) {
            pauseMenu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
            pauseMenu.canvas = pauseMenu.transform;
            UIBuild.Text(UIBuild.Node(UIBuild.Node(pauseMenu.transform, "Canvas"), "Guide"), "Text_PrinceStar", 960, 200, "");
        }
        pauseMenu.gameObject.SetActive(true);
        gameplay.PauseGame(pauseMenu);
    }

    public void Unpause() {
        if (!isPaused) {
            return;
        }
        isPaused = false;
        pauseMenu.gameObject.SetActive(false);
        gameplay.UnpauseGame();
    }

    // Quit from the pause menu: the menu closes as the game leaves the mission.
    public void Quit() {
        Pause();
        gameplay.QuitGame();
        Unpause();
        EndAttempt();
    }

    public PS2KatamariSimulation GetSimulation() {
        return simulation;
    }

    public _DEMO_STEP GetDemoStep() {
        return demoStep;
    }

    public void GenerateMono(int monoCtrlIndex, int u16MonoNameIdx) {
    }

    public int GetMotionEnd(int playerNo) {
        return motionEnd[playerNo];
    }

    public void SetRecover() {
        recoverRequested = true;
    }

    public void gYm_VsDispRequestVolumeDiff(int f1, int f2, int f3) {
    }

    public void gYm_SepaRequest(float ratio, int time) {
    }

    // One frame of game time passes (flag: the mod's call during playback).
    public void sSubRemainTime(bool flag) {
        gWork.u32GameTime++;
        gWork.s32RemainTime--;
    }
}

public class GlobalManager : SingletonMonoBehaviour<GlobalManager> {
    // Variant objects map to their base object's name index; the stand-in has no variants.
    public int gYm_MonoGetTrueNameIndex(int u16MonoNameIdx) {
        return u16MonoNameIdx;
    }
}

public class MsgSys : MonoBehaviour {
    // The king's first-time messages said, and those the mod held back.
    public List<GAMEMSG_1ST> firstMessages = new List<GAMEMSG_1ST>();
    public int heldBackMessages;
    public int kingComments;
    public int forceEndCount;
    public int keySkipCount;

    public void gYm_GameMsg_1st(GAMEMSG_1ST msg) {
        if (SingletonMonoBehaviour<PModGameplay>.Instance.TryTriggerKing1stMessage(msg)) {
            firstMessages.Add(msg);
        } else {
            heldBackMessages++;
        }
    }

    public void gYm_MessageForceEnd() {
        forceEndCount++;
    }

    public void SetKeySkip() {
        keySkipCount++;
    }
}

public class PS2KatamariSimulation : MonoBehaviour {
    public List<int> collectedProps = new List<int>();
    public int lastAnimationID = -1;
    public float lastAnimationSpeed;

    public void PlayAnimation(int playerNo, int animationID, float speed, int repeat) {
        lastAnimationID = animationID;
        lastAnimationSpeed = speed;
    }

    public void LogPropCollected(int monoControlIndex) {
        collectedProps.Add(monoControlIndex);
    }
}

public class ParticleManager : MonoBehaviour {
    public int lastVfxID = -1;
    public Vector3 lastVfxPosition;

    public void PlayVisualFX(int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID) {
        lastVfxID = vfxID;
        lastVfxPosition = new Vector3(posX, posY, posZ);
    }
}
