using System.Collections.Generic;
using MyGame;
using PMod.Category;
using PMod.Recording;
using PMod.Save;
using PMod.Splits;

namespace PMod.Overworld
{
    /// <summary>
    /// The overworld's entry points. The game calls one method per moment (the star screen
    /// starting, a planet change, a mission hovered, confirmed or left); this keeps the active
    /// category and mission through its ActiveCategoryManager and tells the mod's parts through
    /// the overworld events.
    /// </summary>
    public class PModOverworld : SingletonMonoBehaviour<PModOverworld>
    {
        // Only the swirl collection has split sets (SplitConditionsDB).
        private const SPLITS_COLL_TAG SPLITS_COLLECTION = SPLITS_COLL_TAG.SWIRL_SIZES;

        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        // Reached on use: these reach back to this singleton while they are built.
        private SplitsSave splitsSave => SingletonMonoBehaviour<SplitsSave>.Instance;
        private RecordingManager recordingManager => SingletonMonoBehaviour<RecordingManager>.Instance;
        private EarthMovementTimer earthMovementTimer => SingletonMonoBehaviour<EarthMovementTimer>.Instance;
        private ImportPbManager importPbManager => SingletonMonoBehaviour<ImportPbManager>.Instance;
        private InputController input => SingletonMonoBehaviour<InputController>.Instance;

        // Built on first use, as it reads the categories and the save file.
        private ActiveCategoryManager activeCategoryManager;
        private ActiveCategoryManager categories => activeCategoryManager ??= new ActiveCategoryManager();

        public StartsMover.STAR_KIND startingPlanet;
        private StartsMover.STAR_KIND currentPlanet;
        private StartsMover startsMover;
        private bool onOverworld = false;

        // The speed the game moves across the earth at; the earth timer slows it for timed moves.
        public float EarthMovementSpeed { get; private set; } = 140f;

        /// <summary>
        /// The star screen has started on startingPlanet. A playback's category is put back first,
        /// so every listener sees the overworld's own selection.
        /// </summary>
        public void StartOverworld(StartsMover startsMover, StartsMover.STAR_KIND startingPlanet)
        {
            this.startsMover = startsMover;
            this.startingPlanet = startingPlanet;
            currentPlanet = startingPlanet;
            onOverworld = true;
            categories.OnOverworldStart();
            eventBus.Emit(STARTS_MOVER_EVENT.OVERWORLD_START, startsMover);
        }

        /// <summary>
        /// The move to starKind has landed, so a timed move to the earth starts timing here.
        /// </summary>
        public void ChangePlanet(StartsMover.STAR_KIND starKind, bool fastest)
        {
            currentPlanet = starKind;
            eventBus.Emit(PLANET_CHANGE_EVENT.OVERWORLD_PLANET_CHANGE, new PlanetChangeEventData { starKind = starKind, fastest = fastest });
            if (earthMovementTimer.IsFlyingBeforeTimer())
            {
                earthMovementTimer.EndFlyingWait();
            }
        }

        public void HoverMission(DefineEnum.GAMEINFO_MIS mission)
        {
            categories.OnMissionHover(mission);
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_MISSION_HOVER, ActiveRunID());
        }

        public void ExitEarchObject(EarchObject earchObject)
        {
            categories.OnEarchObjectExit();
            eventBus.Emit(EARCH_OBJECT_EVENT.OVERWORLD_EARCH_OBJ_EXIT, earchObject);
        }

        /// <summary>
        /// Returns true when the mission starts. While the earth timer runs, the confirm ends the
        /// timer instead and the mission does not start. A PB being typed withholds the confirm.
        /// </summary>
        public bool ConfirmMission(DefineEnum.GAMEINFO_MIS mission)
        {
            if (importPbManager.importingPb)
            {
                return false;
            }
            if (earthMovementTimer.IsRunning())
            {
                earthMovementTimer.EndTimer(mission);
                return false;
            }
            StartMission(mission);
            return true;
        }

        /// <summary>
        /// The recording becomes the next attempt: its mission is confirmed under the mission's
        /// endless category, and the overworld's own category returns at the next overworld start.
        /// </summary>
        public void PlayRecordingData(RecordingData data)
        {
            DefineEnum.GAMEINFO_MIS mission = data.header.runId.mission;
            recordingManager.SetNextModePlayback(data);
            categories.StartPlayback(mission);
            StartMission(mission);
        }

        public RunID ActiveRunID()
        {
            return categories.ActiveRunID();
        }

        public CATEGORY_TAG ActiveCategoryTag()
        {
            return categories.ActiveCategoryTag();
        }

        public AbstractCategory ActiveCategory()
        {
            return CategoryHelper.GetCategoryInstance(ActiveCategoryTag());
        }

        public List<CATEGORY_GROUP_TAG> ActiveCategoryGroupTags()
        {
            return categories.ActiveCategoryGroupTags();
        }

        public StartsMover.STAR_KIND CurrentPlanet()
        {
            return currentPlanet;
        }

        // The splits of the last attempt played (or being played); null before any.
        public SplitTimes LastPlayedSplits()
        {
            return splitsSave.LastPlayedSplits();
        }

        public RunID LastPlayedRun()
        {
            return LastPlayedSplits()?.runId;
        }

        public DefineEnum.GAMEINFO_MIS? LastPlayedMission()
        {
            return LastPlayedRun()?.mission;
        }

        public SPLITS_COLL_TAG ActiveSplitsCollectionTag()
        {
            return SPLITS_COLLECTION;
        }

        public void SetEarthMovementSpeed(float speed)
        {
            EarthMovementSpeed = speed;
        }

        /// <summary>
        /// While on the overworld: a PB being typed takes the input, otherwise Y on the earth
        /// cycles the category, as the category label's button icon shows.
        /// </summary>
        private void Update()
        {
            if (!onOverworld || startsMover == null)
            {
                return;
            }
            bool isImporting = importPbManager.UpdatePbImport(input);
            if (!isImporting && currentPlanet == StartsMover.STAR_KIND.EARCH && input.Pad(0).IsDown(InputStatus.KeyMap.Y))
            {
                categories.AdvanceActiveCategory();
            }
        }

        private void StartMission(DefineEnum.GAMEINFO_MIS mission)
        {
            categories.OnMissionConfirm(mission);
            onOverworld = false;
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_MISSION_CONFIRM, ActiveRunID());
        }
    }
}
