/*
 * Coordinates one gameplay session for the mod. A singleton passes physics lifecycle calls (start,
 * each tick, stop) to the sub-managers it owns and to other mod singletons, and answers queries
 * over the shared game state in gWork and the saved mod options. It also keeps per-session toggles
 * for player and stage visibility, camera lock, prince POV and king comments. RunState is rebuilt
 * from the active category on every OnPhysicsStart and updated after each tick to track
 * disqualification, completion and best score. AfterPhysicsTick uses runState without a null
 * check, so OnPhysicsStart must run first. FastGameplayExit records the run and picks the next
 * scene from that RunState.
 */
using System.Collections.Generic;
using System.Linq;
using PModCategory = PMod.Category;
using PModGuide = PMod.Guide;
using PModNoclip = PMod.Gameplay.Noclip;
using PModOverworld = PMod.Overworld;
using PModSave = PMod.Save;
using PModSimulation = PMod.Simulation;
using PModSaveState = PMod.SaveState;
using PModScore = PMod.Score;
using PModStats = PMod.Stats;
using PModRecording = PMod.Recording;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PMod.Gameplay {
    /// <summary>
    /// One instance per scene, reached through SingletonMonoBehaviour; most public methods are thin
    /// wrappers so other mod code needs only this entry point.
    /// </summary>
    public class PModGameplay : SingletonMonoBehaviour<PModGameplay> {
        public enum VERSION {
            v0_1,
            v0_2_0,
            v0_2_1,
            v0_3_0,
            v0_4_0
        }

        /// <summary>
        /// The current mod version, always the last member of VERSION here.
        /// </summary>
        public const VERSION version = VERSION.v0_4_0;

        /// <summary>
        /// These singleton references are read once, when the field initializers run, so the
        /// instance held is whichever one existed at construction.
        /// </summary>
        private GlobalManager gMan = SingletonMonoBehaviour<GlobalManager>.Instance;
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private PModSave.XmlSaveFile saveFile = SingletonMonoBehaviour<PModSave.XmlSaveFile>.Instance;
        private PModOverworld.PModOverworld overworld = SingletonMonoBehaviour<PModOverworld.PModOverworld>.Instance;
        private PModStats.ScoreRecorder scoreRecorder = SingletonMonoBehaviour<PModStats.ScoreRecorder>.Instance;
        private PModSave.ObjectCountsSave objectCountsSave = SingletonMonoBehaviour<PModSave.ObjectCountsSave>.Instance;
        private PModSimulation.SimulationRng simulationRngManager = SingletonMonoBehaviour<PModSimulation.SimulationRng>.Instance;
        private PModSaveState.SaveStateManager saveStateManager = SingletonMonoBehaviour<PModSaveState.SaveStateManager>.Instance;
        private PModNoclip.NoclipModeManager noclipModeManager = SingletonMonoBehaviour<PModNoclip.NoclipModeManager>.Instance;
        private PModRecording.RecordingManager recordingManager = SingletonMonoBehaviour<PModRecording.RecordingManager>.Instance;

        /// <summary>
        /// These sub-managers are created once with this object and never replaced; OnPhysicsStart
        /// and AfterPhysicsTick drive them instead of building new ones per attempt.
        /// </summary>
        private PhysicsManager physicsManager = new PhysicsManager();
        private GameTimeManager gameTimeManager = new GameTimeManager();
        private ScoreManager scoreManager = new ScoreManager();
        private King1stMsgManager king1stMsgManager = new King1stMsgManager();
        private LoadedAreasManager loadedAreasManager = new LoadedAreasManager();
        private GameSpeedManager gameSpeedManager = new GameSpeedManager();
        private OverallStatsManager overallStatsManager = new OverallStatsManager();
        public GameplayModManager modManager = new GameplayModManager();

        public bool isPaused = false;
        public bool isQuitting = false;
        public bool showBoostGauge = false;
        public bool showTurnGauge = false;
        public bool enableEndingSpeedrun = true;

        // run state
        private RunState runState;
        /// <summary>
        /// Reset to 0 at every physics start, so a value set through SetCheatedRadius lasts only
        /// for the current attempt.
        /// </summary>
        private float cheatedRadius = 0f;
        /// <summary>
        /// Non-null means camera lock is on; IsCameraLockActive tests only for null, so a zero
        /// vector still counts as locked. Cleared on each physics start.
        /// </summary>
        public Vector3? cameraLockRelativePos = null;

        /// <summary>
        /// The alphas persist across attempts; they are applied when set during physics and again
        /// at each attempt's first control frame.
        /// </summary>
        private float katamariAlpha = 1.0f;
        private float attachedPropAlpha = 1.0f;
        /// <summary>
        /// Cleared in StopPhysics, unlike the alphas, stage visibility and king-comment toggle,
        /// which carry over between attempts.
        /// </summary>
        private bool areUnattachedPropsHidden = false;
        private bool isPrincePov = false;
        /// <summary>
        /// The raw toggle; it only has an effect through ShouldBlockKingComments, which also
        /// requires an endless category.
        /// </summary>
        private bool blockKingComments = false;
        /// <summary>
        /// Applied at once only while physics are active; otherwise the value is only stored.
        /// </summary>
        private bool stageLayerVisibility = true; // Ground, Clipping, and default zone2 single-disc objects and textures.

        public bool isAfterFirstAttempt = true;

        /// <summary>
        /// Ignored in endless categories. Elsewhere it only queues the DQ, which RunState applies
        /// on its next tick; before the first physics start runState is null and the call does
        /// nothing.
        /// </summary>
        public void ForceDq() {
            bool isEndless = IsEndlessCategoryActive();
            if (!isEndless) {
                runState?.ForceDq();
            }
        }

        /// <summary>
        /// The loaded-area manager is updated before the event is emitted, so listeners that query
        /// it during the event see the new area.
        /// </summary>
        public void ChangedArea(int area) {
            loadedAreasManager.LoadArea(area);
            eventBus.Emit(VOID_EVENT.GAME_AREA_CHANGED);
        }
        
        /// <summary>
        /// The RNG reset runs first, before the category initializes and the recording manager
        /// prepares for simulation init. The RunState is built after every manager has reset, and
        /// the start event is emitted last so listeners see only fresh state.
        /// </summary>
        public void OnPhysicsStart() {
            TryApplyInitialRng();
            ActiveCategory().InitializeCategory();
            recordingManager.UpdateBeforeSimulationInit();
            physicsManager.OnPhysicsStart();
            gameTimeManager.OnPhysicsStart();
            scoreManager.OnPhysicsStart();
            king1stMsgManager.OnPhysicsStart();
            loadedAreasManager.OnPhysicsStart();
            overallStatsManager.OnPhysicsStart();
            modManager.OnPhysicsStart();
            runState = new RunState(overworld.ActiveCategoryTag());
            cheatedRadius = 0f;
            cameraLockRelativePos = null;
            isQuitting = false;
            eventBus.Emit(VOID_EVENT.GAME_PHYSICS_START);
        }

        public void AfterPhysicsTick() {
            // Re-applies the stored alphas on the tick where katamariControlFrames equals 1, so
            // values chosen while physics were stopped reach the new attempt's katamari.
            if (CurrentGameTime().katamariControlFrames == 1) {
                ApplyPlayerVisibility();
            }
            physicsManager.AfterPhysicsTick();
            // Game time is advanced before runState ticks, so a dqTime captured during this tick
            // reflects the current frame.
            gameTimeManager.AfterPhysicsTick();
            scoreManager.AfterPhysicsTick();
            runState.AfterPhysicsTick();
            noclipModeManager.AfterPhysicsTick();
            modManager.AfterPhysicsTick();
            eventBus.Emit(VOID_EVENT.GAME_PHYSICS_TICK);
        }

        /// <summary>
        /// Adds this attempt's attached-object counts to the saved totals before the stop event is
        /// emitted.
        /// </summary>
        public void StopPhysics() {
            physicsManager.OnPhysicsStop();
            modManager.OnPhysicsStop();
            objectCountsSave.AddCounts(AttachedObjectsByType());
            areUnattachedPropsHidden = false;
            isPrincePov = false;
            eventBus.Emit(VOID_EVENT.GAME_PHYSICS_STOP);
            isAfterFirstAttempt = true;
        }

        /// <summary>
        /// The pause event is emitted before player 0 is told to pause, so listeners run first;
        /// only player 0 is notified.
        /// </summary>
        public void PauseGame(PauseMenu pauseMenu) {
            isPaused = true;
            eventBus.Emit(PAUSE_MENU_EVENT.GAME_PAUSED, pauseMenu);
            gWork.player[0].OnPause();
        }

        public void UnpauseGame() {
            isPaused = false;
            eventBus.Emit(VOID_EVENT.GAME_UNPAUSED);
            gWork.player[0].OnUnpause();
        }

        public void QuitGame() {
            isQuitting = true;
            eventBus.Emit(VOID_EVENT.GAME_QUIT_FROM_PAUSE);
        }

        public bool ArePhysicsActive() {
            return physicsManager.arePhysicsActive;
        }

        public DefineEnum.GAMEINFO_MIS ActiveMission() {
            return gWork.playMission;
        }

        public DefineEnum.GI_GAMETYPE ActiveMissionGameType() {
            return gWork.u8GameType;
        }

        /// <summary>
        /// A game type defined by the category takes priority; if it returns null, the mission's
        /// own type is used.
        /// </summary>
        public DefineEnum.GI_GAMETYPE ActiveCategoryGameType() {
            return ActiveCategory().GetGameType() ?? ActiveMissionGameType();
        }

        public PModCategory.CATEGORY_TAG ActiveCategoryTag() {
            return overworld.ActiveCategoryTag();
        }

        /// <summary>
        /// A new category instance comes from the helper on every call, so per-call state on it is
        /// not kept between calls.
        /// </summary>
        public PModCategory.AbstractCategory ActiveCategory() {
            // instantiate during get, because active category can change at any time (e.g. at category select screen)
            return PModCategory.CategoryHelper.GetCategoryInstance(ActiveCategoryTag());
        }

        public RunID ActiveRunID() {
            return overworld.ActiveRunID();
        }

        /// <summary>
        /// Compares player 0's diameter against the unlock size stored for the active mission. The
        /// boundary counts as reached: a diameter equal to the threshold returns true.
        /// </summary>
        public bool ReachedEternalUnlockSize() {
            return CurrentDiameterCm() >= PModConstants.ETERNAL_UNLOCK_SIZES[ActiveMission()];
        }

        /// <summary>
        /// Index 0 is player 0, used throughout this class.
        /// </summary>
        public float CurrentDiameterCm() {
            return gWork.katamariDiameter[0];
        }

        public float CurrentClearDiameterCm() {
            return gWork.f32ClearDiameter;
        }

        public Vector3 CurrentObservedVelocity() {
            return physicsManager.lastVelocity;
        }

        public Vector3 CurrentKatamariPosition() {
            return gWork.katamariPosition;
        }

        public RunState CurrentRunState() {
            return runState;
        }

        public RunOverallStats CurrentRunOverallStats() {
            return overallStatsManager.CurrentRunOverallStats();
        }

        public PModScore.GameTime CurrentGameTime() {
            return gameTimeManager.CurrentGameTime();
        }

        public int CurrentPhysicsTicks() {
            return gameTimeManager.CurrentPhysicsTicks();
        }

        public PModScore.TimeScore CurrentTimeScore() {
            return scoreManager.time;
        }

        public PModScore.SizeScore CurrentSizeScore() {
            return scoreManager.size;
        }

        public PModScore.CountScore CurrentMaxObjectsScore() {
            return scoreManager.maxObjCount;
        }

        public PModScore.CountScore CurrentMinObjectsScore() {
            return scoreManager.minObjCount;
        }

        public PModScore.CountScore CurrentMaxTypesScore() {
            return scoreManager.maxObjTypes;
        }

        public PModScore.CountScore CurrentMinTypesScore() {
            return scoreManager.minObjTypes;
        }

        public void SetLoadout(PModSave.KATAMARI_MODEL_TAG katamariModel, PModSave.COUSIN_TAG cousin, IEnumerable<PModSave.PRESENT_TAG> presents) {
            overallStatsManager.SetLoadout(katamariModel, cousin, presents);
        }

        public bool IsFreezeEnabled() {
            return gameSpeedManager.IsFreezeEnabled();
        }

        public bool IsFreezeActive() {
            return gameSpeedManager.IsFreezeActive();
        }

        public void SetPhysicsFreeze(bool freezeEnabled) {
            gameSpeedManager.SetPhysicsFreeze(freezeEnabled);
        }

        public float CurrentGameSpeedMultiplier() {
            return gameSpeedManager.GetSpeedMultiplier();
        }

        public void SetGameSpeedMultiplier(float multiplier) {
            gameSpeedManager.SetSpeedMultiplier(multiplier);
        }

        public void QueueFrameAdvances(int advances) {
            gameSpeedManager.QueueFrameAdvances(advances);
        }

        public bool IsFrameAdvanceQueued() {
            return gameSpeedManager.IsFrameAdvanceQueued();
        }

        public void ConsumeFrameAdvance() {
            gameSpeedManager.ConsumeFrameAdvance();
        }

        public int CurrentAttemptRerecords() {
            return saveStateManager.GetAttemptRerecords();
        }
        
        /// <summary>
        /// The area index is the stage's start area plus the area reached in play; for example,
        /// start 1 and playArea 2 give area 3.
        /// </summary>
        public int CurrentLoadArea() {
            return gWork.startAreaNo + gWork.playArea;
        }

        public int FurthestLoadedArea() {
            return loadedAreasManager.furthestLoadedArea;
        }

        public void ChangeLoadedArea(int delta) {
            loadedAreasManager.ChangeLoadedArea(delta);
        }

        public void SetLoadedArea(int area) {
            loadedAreasManager.SetLoadedArea(area);
        }

        public void SetGameTime(int igtFrames) {
            gameTimeManager.SetGameTime(igtFrames);
        }

        public bool IsEndlessCategoryActive() {
            return PModCategory.CategoryHelper.IsCategoryEndless(ActiveCategoryTag());
        }

        /// <summary>
        /// The console is allowed whenever physics are stopped, and during play only in endless
        /// categories.
        /// </summary>
        public bool CanUseConsole() {
            return !ArePhysicsActive() || IsEndlessCategoryActive();
        }

        public PModGuide.RouteGuideData? ActiveGuideData() {
            return ActiveCategory().ActiveRouteGuide(ActiveMission());
        }

        public PModScore.AbstractScore ActiveCategoryScore() {
            return ActiveCategory().GetScore();
        }

        public PModScore.AbstractScore OverwrittenPBScore() {
            return scoreRecorder.GetOverwrittenPbScore();
        }

        /// <summary>
        /// Returns null in two cases: the category is not a FixedObjectTypes, or it has no list for
        /// the current mission. Callers must handle both.
        /// </summary>
        public IEnumerable<int> ActiveRequiredObjectList() {
            var fixedCategory = ActiveCategory() as PModCategory.FixedObjectTypes;
            if (fixedCategory == null) { return null; }
            var mission = ActiveMission();
            var lists = fixedCategory.GetMonoNameIdxLists();
            return lists.ContainsKey(mission) ? lists[mission] : null;
        }

        /// <summary>
        /// Returns player 0's collected-props dictionary itself, with no copy made here, or null
        /// when the container is missing. Keys are name indices and values are counts.
        /// </summary>
        public Dictionary<int, int> AttachedObjectsByType() {
            return gWork.dicCollectedProps?[0];
        }

        public IEnumerable<int> AttachedObjectOrder() {
            return PModSimulation.ControlProps.CollectedControlIndexOrder();
        }

        /// <summary>
        /// Sums counts over every key except 0. For {0:3, 12:2, 40:1} this gives 3.
        /// </summary>
        public int AttachedObjectCount() {
            var dic = AttachedObjectsByType();
            if (dic == null) { return 0; }
            int count = 0;
            foreach (KeyValuePair<int, int> entry in dic) {
                if (entry.Key != 0) { count += entry.Value; }
            }
            return count;
        }

        /// <summary>
        /// Counts keys with a positive count, including key 0, unlike AttachedObjectCount. For
        /// {0:3, 12:2, 40:0} this gives 2.
        /// </summary>
        public int AttachedObjectTypeCount() {
            var dic = AttachedObjectsByType();
            if (dic == null) { return 0; }
            int count = 0;
            foreach (KeyValuePair<int, int> entry in dic) {
                if (entry.Value > 0) { count += 1; }
            }
            return count;
        }

        /// <summary>
        /// Uses the same positive-count filter as AttachedObjectTypeCount, and returns null rather
        /// than an empty list when there is no dictionary. The order follows dictionary
        /// enumeration.
        /// </summary>
        public List<int> AttachedObjectTypes() {
            var dic = AttachedObjectsByType();
            if (dic == null) { return null; }
            List<int> objs = new List<int>();
            foreach (KeyValuePair<int, int> entry in dic) {
                if (entry.Value > 0) { objs.Add(entry.Key); }
            }
            return objs;
        }

        /// <summary>
        /// Non-negative arguments are plain name indices. Negative ones identify a union resolved
        /// by UnionObjectTypes, which is attached when any member is attached. For example, a union
        /// with members {5, 9} is true if 5 or 9 has a count above 0. Members are checked through
        /// this same method, so negative members resolve recursively.
        /// </summary>
        public bool HasObjectTypeAttached(int u16MonoNameIdx) {
            if (u16MonoNameIdx >= 0) {
                var dic = gWork.dicCollectedProps?[0];
                return dic != null && dic.ContainsKey(u16MonoNameIdx) && dic[u16MonoNameIdx] > 0;
            } else {
                var u = PModCategory.UnionObjectTypes.GetUnion(u16MonoNameIdx);
                return u != null && u.Value.nameIndexMembers.Any(HasObjectTypeAttached);
            }
        }

        public int AttachedThemeObjectCount() {
            return gWork.u16CatchCountB; // note: active under any mode that counts discs, which might be undesired
        }

        /// <summary>
        /// Missions without an entry in themeObjectGoals give 0.
        /// </summary>
        public int ThemeObjectGoal() {
            return PModConstants.themeObjectGoals.ContainsKey(ActiveMission()) ? PModConstants.themeObjectGoals[ActiveMission()] : 0;
        }

        public bool AttachedClearObject() {
            return gWork.isGetClearMono;
        }

        public bool IsBoosting() {
            return gWork.player[0].oujiState[5] > 0;
        }

        // return null to hidden HUD entirely
        // 0xFFFFFFFF is hidden by game
        public int? HudCounterValue() {
            return ActiveCategory().GetHudCounterValue();
        }

        public TIMER_FORMAT_TAG TimerFormat() {
            return saveFile.saveData.modOptions.timerFormat;
        }

        public bool ShouldShowInGameSplits() {
            return saveFile.saveData.modOptions.showInGameSplits;
        }

        public bool CanApplyUnforcedMods() {
            return IsEndlessCategoryActive();
        }

        /// <summary>
        /// All five conditions must hold. Requiring igtFrames above 0 hides the tools until in-game
        /// time has started, even when physics are already active.
        /// </summary>
        public bool CanShowGameplayTools() {
            return (
                ArePhysicsActive()
                && CurrentGameTime().igtFrames > 0
                && !isPaused
                && !isQuitting
                && IsEndlessCategoryActive()
            );
        }

        public bool ShouldShowBoostGauge() {
            return CanShowGameplayTools() && showBoostGauge;
        }

        public bool ShouldShowTurnGauge() {
            return CanShowGameplayTools() && showTurnGauge;
        }

        /// <summary>
        /// The countdown animates only in the TIMER format and only when in-game splits are off.
        /// </summary>
        public bool ShouldAnimate60SecondCountdown() {
            return TimerFormat() == TIMER_FORMAT_TAG.TIMER && !ShouldShowInGameSplits();
        }

        public bool ShouldShowClock(DefineEnum.GAMEINFO_MIS mission) {
            return !PModConstants.missionsWithoutClock.Contains(mission);
        }

        /// <summary>
        /// Formats other than TIMER always show the timer; TIMER shows it only on missions that
        /// have a clock.
        /// </summary>
        public bool ShouldShowTimer(DefineEnum.GAMEINFO_MIS mission) {
            return TimerFormat() != TIMER_FORMAT_TAG.TIMER || ShouldShowClock(mission);
        }

        /// <summary>
        /// Endless categories still show the size on NORTH_STAR; every other category hides it
        /// there.
        /// </summary>
        public bool ShouldHideCurrentSize() {
            return ActiveMission() == DefineEnum.GAMEINFO_MIS.NORTH_STAR && !IsEndlessCategoryActive();
        }

        /// <summary>
        /// A non-null category override wins over the player's spawnCousins option.
        /// </summary>
        public bool ShouldSpawnCousins() {
            return (ActiveCategory().OverrideCousinSpawn() ?? saveFile.saveData.modOptions.spawnCousins);
        }

        public bool ShouldSpawnPresents() {
            return saveFile.saveData.modOptions.spawnPresents;
        }

        /// <summary>
        /// Non-negative choices are cast straight to the enum, and -2 picks a random gameplay
        /// track. Any other negative value, -1 for example, returns null.
        /// </summary>
        public DefineEnum.BGM_M? CurrentBgmIndex() {
            int choice = saveFile.saveData.modOptions.bgm;
            if (choice >= 0) {
                return (DefineEnum.BGM_M) choice;
            } else if (choice == -2) {
                return PModAudio.RandomGameplayBgm();
            }
            return null;
        }

        public string TimerText() {
            // run states only shown when ticks > 0, i.e. physics are active
            var timerMode = TimerFormat();
            // The text is built from in-game frames in the chosen format and turns red once the
            // run is disqualified. CurrentRunState is dereferenced directly, so this needs a
            // RunState to exist.
            string text = PModStrings.ConvertFramesToString(CurrentGameTime().igtFrames, timerMode);
            if (CurrentRunState().dq) {
                text = PModStrings.AddColor("red", text);
            }
            return text;
        }

        // inform board king to say things
        public bool TryTriggerKing1stMessage(DefineEnum.GAMEMSG_1ST msg) {
            return king1stMsgManager.TryTriggerKing1stMessage(msg);
        }

        /// <summary>
        /// The RNG is reset only when the alwaysResetRng option is set; otherwise the simulation
        /// keeps its current RNG state across attempts.
        /// </summary>
        private void TryApplyInitialRng() {
            if (saveFile.saveData.modOptions.alwaysResetRng) {
                simulationRngManager.ResetSimulationRng();
            }
        }

        public bool ShouldSkipResultsScene() {
            // this is always true now, but it used to be settable
            // keeping this function in case we need it again
            return true;
        }

        /// <summary>
        /// Ends any game message, records the run, then loads a scene. Only a run that exists, can
        /// complete, and finished without a DQ goes to UI_GameBreak; every other case goes to
        /// UI_MainMenu. The result of RecordCurrentRun is not used here.
        /// </summary>
        public void FastGameplayExit() {
            {
                // a-press replay skip message save timings
                gWork.manGame.sMsgSys.gYm_MessageForceEnd();
            }
            RecordCurrentRun();
            bool runCompleted = runState != null && runState.canComplete && runState.IsValidCompletion();
            var targetScene = "UI_MainMenu";
            if (runCompleted) {
                // GameBreak uses this to show timer only, skipping rank flask
                GameBreak.isStarDust = false;
                targetScene = "UI_GameBreak";
            }
            SceneManager.LoadScene(targetScene);
        }

        /// <summary>
        /// Nothing is recorded while a recording plays back, so playback never writes run records;
        /// false is returned in that case.
        /// </summary>
        public bool RecordCurrentRun() {
            if (recordingManager.GetRecordingMode() == PModRecording.RECORDING_MODE.PLAYBACK) {
                return false;
            }
            return scoreRecorder.RecordCurrentRun();
        }

        /// <summary>
        /// Values are stored even while physics are stopped; AfterPhysicsTick applies them at the
        /// next attempt's first control frame.
        /// </summary>
        public void SetPlayerVisibility(float katamariAlpha, float attachedPropAlpha) {
            this.katamariAlpha = katamariAlpha;
            this.attachedPropAlpha = attachedPropAlpha;
            if (ArePhysicsActive()) {
                ApplyPlayerVisibility();
            }
        }

        /// <summary>
        /// Only props attached at the moment of the call are changed; props attached later keep
        /// their alpha until the next application.
        /// </summary>
        private void ApplyPlayerVisibility() {
            SetRenderersAlpha(gWork.player[0].katamari, katamariAlpha);
            foreach (AttachableProp prop in gWork.listProp) {
                if (prop != null && prop.IsAttachedToKatamari) {
                    SetRenderersAlpha(prop.gameObject, attachedPropAlpha);
                }
            }
        }

        /// <summary>
        /// Unity's Renderer.material gives each renderer its own material instance, so the alpha
        /// change does not reach other objects that share the material.
        /// </summary>
        private static void SetRenderersAlpha(GameObject obj, float alpha) {
            if (obj == null) {
                return;
            }
            foreach (UnityEngine.Renderer renderer in obj.GetComponentsInChildren<UnityEngine.Renderer>()) {
                Color color = renderer.material.color;
                color.a = alpha;
                renderer.material.color = color;
            }
        }

        public GameObject GetPlayerCamera() {
            return gWork.player[0].mFollowCamera;
        }

        /// <summary>
        /// Any camera lock is ended before noclip toggles, so the lock does not carry into or out
        /// of noclip.
        /// </summary>
        public void ToggleNoclipMode() {
            if (IsCameraLockActive()) {
                EndCameraLock();
            }
            noclipModeManager.ToggleNoclipMode();
        }

        public bool IsNoclipEnabled() {
            return noclipModeManager.IsEnabled();
        }

        public bool IsNoclipActive() {
            return noclipModeManager.IsActive();
        }

        public bool IsCameraLockActive() {
            return cameraLockRelativePos != null;
        }

        public void StartCameraLock(Vector3 relativePos) {
            cameraLockRelativePos = relativePos;
        }

        public void EndCameraLock() {
            cameraLockRelativePos = null;
        }

        /// <summary>
        /// The katamari is synced to the simulation before player 0 updates, so the player update
        /// reads the synced state.
        /// </summary>
        public void SyncPlayerToSimulation() {
            gWork.manGame.SyncKatamariToSimulation(0);
            gWork.player[0].UpdatePlayer();
        }

        public PS2KatamariSimulation GetSimulation() {
            return gWork.manGame.GetSimulation();
        }

        public float GetCheatedRadius() {
            return cheatedRadius;
        }

        public void SetCheatedRadius(float cheatedRadius) {
            this.cheatedRadius = cheatedRadius;
        }

        public bool AreUnattachedPropsHidden() {
            return areUnattachedPropsHidden;
        }

        public void SetUnattachedPropsHidden(bool value) {
            areUnattachedPropsHidden = value;
        }

        public bool IsPrincePov() {
            return isPrincePov;
        }

        public void SetPrincePov(bool value) {
            isPrincePov = value;
        }

        public bool IsBlockingKingComments() {
            return blockKingComments;
        }

        /// <summary>
        /// IsBlockingKingComments reports the raw toggle; this method adds the endless-category
        /// requirement that decides whether comments are actually blocked.
        /// </summary>
        public bool ShouldBlockKingComments() {
            return blockKingComments && IsEndlessCategoryActive();
        }

        public void ToggleBlockKingComments() {
            blockKingComments = !blockKingComments;
        }

        /// <summary>
        /// The spelling of the name is as written. The value is always stored but applied to
        /// renderers only while physics are active.
        /// </summary>
        public void SetStageLayerVisiblity(bool visibility) {
            stageLayerVisibility = visibility;
            if (ArePhysicsActive()) {
                SetStageMeshRenderersEnabled(visibility);
            }
        }

        public bool GetStageLayerVisibility() {
            return stageLayerVisibility;
        }

        /// <summary>
        /// Walks every loaded stage object, skipping null ones. For each MeshRenderer found by
        /// GetComponentsInChildren, which by default skips inactive objects, it leaves alone any
        /// object with a HitAttribute and any object without a MeshFilter, and sets enabled on the
        /// rest.
        /// </summary>
        public void SetStageMeshRenderersEnabled(bool enabled) {
            // this is a list of different stages that are loaded
            foreach (GameObject stage in gWork.objStage) {
                if (stage == null)
                    continue;
                MeshRenderer[] fullActiveObjs = stage.GetComponentsInChildren<MeshRenderer>();
                foreach (MeshRenderer fullObj in fullActiveObjs) {
                    if (fullObj != null) {
                        HitAttribute activeObjHit = fullObj.gameObject.GetComponent<HitAttribute>();
                        if (activeObjHit == null) {
                            MeshFilter mesh = fullObj.gameObject.GetComponent<MeshFilter>();
                            if (mesh == null) {
                                continue;
                            }
                            fullObj.enabled = enabled;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The record of a single attempt. Its category instance is created once here and kept, unlike
    /// PModGameplay.ActiveCategory, which creates one per call; canComplete is fixed at
    /// construction.
    /// </summary>
    public class RunState {
        public PModCategory.AbstractCategory category;

        private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public bool canComplete = false;
        public bool dq = false;
        public bool completed = false;
        /// <summary>
        /// Set by ForceDq and consumed by the next UpdateValidity, whether or not it causes a DQ.
        /// </summary>
        private bool queuedForcedDq = false;
        /// <summary>
        /// Captured once, on the tick the DQ happens, and not changed afterwards.
        /// </summary>
        public PModScore.GameTime dqTime = null;
        public PModScore.AbstractScore score = null;

        public RunState(PModCategory.CATEGORY_TAG categoryTag) {
            category = PModCategory.CategoryHelper.GetCategoryInstance(categoryTag);
            canComplete = category.CanComplete();
        }

        /// <summary>
        /// Validity is checked before completion, so a tick that both fails validity and completes
        /// leaves dq and completed both true, and IsValidCompletion is false. The score still
        /// updates for any completed run that can complete, including a disqualified one.
        /// </summary>
        public void AfterPhysicsTick() {
            UpdateValidity(category.CheckValidity());
            UpdateCompleted(category.CheckCompleted());
            if (completed && canComplete) {
                UpdateScore(category.GetScore());
            }
        }

        public bool IsValidCompletion() {
            return completed && !dq;
        }

        public void ForceDq() {
            queuedForcedDq = true;
        }

        /// <summary>
        /// A queued forced DQ overrides the category's answer for this tick. dq is never cleared
        /// once set, and no DQ occurs while completed is true. For example, ForceDq after
        /// completion is consumed on the next tick without effect.
        /// </summary>
        private void UpdateValidity(bool nextValidity) {
            if (queuedForcedDq) {
                queuedForcedDq = false;
                nextValidity = false;
            }
            if (!dq && !nextValidity && !completed) {
                dq = true;
                queuedForcedDq = false;
                dqTime = gameplay.CurrentGameTime();
            }
        }

        /// <summary>
        /// Completion latches on once reached. A category that re-enforces completion instead has
        /// completed follow each tick's check, so it can fall back to false and a DQ becomes
        /// possible again.
        /// </summary>
        private void UpdateCompleted(bool nextCompleted) {
            if (nextCompleted && !completed) {
                completed = true;
            }
            if (category.ReEnforceCompletion() && completed && !nextCompleted) {
                completed = false;
            }
        }

        /// <summary>
        /// Keeps the best score by CompareTo: the new score replaces the current one only when the
        /// current compares lower. An equal score keeps the earlier one, and a null score is
        /// ignored.
        /// </summary>
        private void UpdateScore(PModScore.AbstractScore nextScore) {
            if (nextScore == null) {
                return;
            }
            if (score == null || score.CompareTo(nextScore) < 0) {
                score = nextScore;
            }
        }
    }
}

namespace PMod.Gameplay.Noclip {
    /// <summary>
    /// A holder for one snapshot of noclip key and mouse state.
    /// </summary>
    internal class NoclipInput {
        public bool w = false;
        public bool a = false;
        public bool s = false;
        public bool d = false;
        public bool space = false;
        public bool shift = false;
        public bool mouseLeft = false;
        public bool mouseRight = false;
        public float mouseSpeedX = 0.0f;
        public float mouseSpeedY = 0.0f;
        public float mouseScroll = 0.0f;

        /// <summary>
        /// Keys and mouse buttons are encoded as T/F in a fixed order. W and D pressed gives
        /// "TFFT", and left button only gives "TF". mouseScroll is not included in the text.
        /// </summary>
        public override string ToString() {
            string keys = "";
            foreach (var key in new[] { w, a, s, d }) {
                keys += key ? 'T' : 'F';
            }

            var mouse = "";
            mouse += mouseLeft ? 'T' : 'F';
            mouse += mouseRight ? 'T' : 'F';

            return $"wasd={keys}, space={space}, shift={shift}, mouse={mouse}, mouseSpeed=({mouseSpeedX},{mouseSpeedY})";
        }
    }

    /// <summary>
    /// The speed settings for noclip scrolling; each zone array is listed in ascending maxSpeed
    /// order.
    /// </summary>
    internal struct ScrollSpeedParams {
        // empirically, scrolling the min amount seems to make sense for 5 ticks
        public float scrollChange;
        /// <summary>
        /// In every entry, minSpeed is below maxSpeed.
        /// </summary>
        public float minSpeed;
        public float maxSpeed;
        /// <summary>
        /// shiftMulti never decreases from one entry to the next within an array.
        /// </summary>
        public float shiftMulti;

        /// <summary>
        /// HOUSE has two entries with the smallest speed ranges of the three arrays.
        /// </summary>
        public static ScrollSpeedParams[] HOUSE = {
            new ScrollSpeedParams {
                scrollChange = 0.05f, minSpeed = 6.0f, maxSpeed = 8.0f, shiftMulti = 2.0f
            },
            new ScrollSpeedParams {
                scrollChange = 0.05f, minSpeed = 6.0f, maxSpeed = 20.0f, shiftMulti = 3.0f
            },
        };

        /// <summary>
        /// TOWN has three entries; minSpeed stays at 10 while maxSpeed rises to 600.
        /// </summary>
        public static ScrollSpeedParams[] TOWN = {
            new ScrollSpeedParams {
                scrollChange = 0.08f, minSpeed = 10.0f, maxSpeed = 60.0f, shiftMulti = 3.0f
            },
            new ScrollSpeedParams {
                scrollChange = 0.05f, minSpeed = 10.0f, maxSpeed = 200.0f, shiftMulti = 3.0f
            },
            new ScrollSpeedParams {
                scrollChange = 0.033f, minSpeed = 10.0f, maxSpeed = 600.0f, shiftMulti = 4.0f
            },
        };

        /// <summary>
        /// WORLD has four entries and the largest ranges, with both minSpeed and maxSpeed rising
        /// from entry to entry.
        /// </summary>
        public static ScrollSpeedParams[] WORLD = {
            new ScrollSpeedParams {
                scrollChange = 0.05f, minSpeed = 50.0f, maxSpeed = 400.0f, shiftMulti = 3.5f
            },
            new ScrollSpeedParams {
                scrollChange = 0.05f, minSpeed = 200.0f, maxSpeed = 600.0f, shiftMulti = 3.5f
            },
            new ScrollSpeedParams {
                scrollChange = 0.033f, minSpeed = 1000.0f, maxSpeed = 5000.0f, shiftMulti = 5.0f
            },
            new ScrollSpeedParams {
                scrollChange = 0.033f, minSpeed = 15000.0f, maxSpeed = 60000.0f, shiftMulti = 5.0f
            },
        };
    }
}
