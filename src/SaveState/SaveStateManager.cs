using System.Collections.Generic;
using UnityEngine;
using PMod.Gameplay;
using PMod.Simulation;

namespace PMod.SaveState
{
    public struct PropTransformData
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// One temporary state per attempt: the simulation's memory, the game timer and every prop's
    /// transform and attached state. A state only loads in the attempt and area it was saved in; each load counts as a
    /// rerecord of the attempt. Separately, the props' placements from the first attempt of a
    /// mission are kept so later attempts can start them in the same place.
    /// </summary>
    class SaveStateManager : SingletonMonoBehaviour<SaveStateManager>
    {
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        private byte[] savedMemory = null;
        private uint savedGameTime;
        private int savedRemainTime;
        private Dictionary<int, PropTransformData> savedProps = new Dictionary<int, PropTransformData>();
        // The game's tally of attached props by name index, and which props were attached.
        private Dictionary<int, int> savedCollected = new Dictionary<int, int>();
        private HashSet<int> savedAttached = new HashSet<int>();
        private int attemptRerecords = 0;

        private DefineEnum.GAMEINFO_MIS initialPropMission;
        private Dictionary<int, PropTransformData> initialProps = new Dictionary<int, PropTransformData>();

        public SaveStateManager()
        {
            var receiver = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, receiver, 0, OnPhysicsStart);
            eventBus.On(VOID_EVENT.GAME_AREA_CHANGED, receiver, 0, ClearState);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_STOP, receiver, 0, ClearState);
        }

        private void OnPhysicsStart()
        {
            ClearState();
            attemptRerecords = 0;
        }

        private void ClearState()
        {
            savedMemory = null;
            savedProps.Clear();
        }

        public int GetAttemptRerecords()
        {
            return attemptRerecords;
        }

        public bool SaveCurrentState()
        {
            if (!gameplay.ArePhysicsActive())
            {
                return false;
            }
            byte[] memory = simulationMemory.Read(SimulationValues.DATA_SEGMENT);
            if (memory == null)
            {
                return false;
            }

            savedMemory = memory;
            savedGameTime = gWork.u32GameTime;
            savedRemainTime = gWork.s32RemainTime;
            savedProps.Clear();
            savedAttached.Clear();
            savedCollected = new Dictionary<int, int>(gWork.dicCollectedProps[0]);
            foreach (AttachableProp prop in gWork.listProp ?? new AttachableProp[0])
            {
                if (prop != null)
                {
                    savedProps[prop.monoControlIndex] = new PropTransformData { position = prop.transform.position, rotation = prop.transform.rotation };
                    if (prop.IsAttachedToKatamari) savedAttached.Add(prop.monoControlIndex);
                }
            }
            return true;
        }

        public bool LoadState()
        {
            if (savedMemory == null || !gameplay.ArePhysicsActive())
            {
                return false;
            }

            simulationMemory.Write(SimulationValues.DATA_SEGMENT, savedMemory);
            gWork.u32GameTime = savedGameTime;
            gWork.s32RemainTime = savedRemainTime;
            foreach (var kv in savedProps)
            {
                AttachableProp prop = kv.Key < gWork.listProp.Length ? gWork.listProp[kv.Key] : null;
                if (prop != null)
                {
                    prop.transform.position = kv.Value.position;
                    prop.transform.rotation = kv.Value.rotation;
                    prop.IsAttachedToKatamari = savedAttached.Contains(kv.Key);
                }
            }
            gWork.dicCollectedProps[0].Clear();
            foreach (var kv in savedCollected)
            {
                gWork.dicCollectedProps[0][kv.Key] = kv.Value;
            }
            // The katamari, prince and camera are read back now, not at the next tick.
            gameplay.SyncPlayerToSimulation();
            attemptRerecords++;
            return true;
        }

        /// <summary>
        /// Null until the prop was placed in an earlier attempt of the current mission.
        /// </summary>
        public PropTransformData? GetInitialPropData(int monoControlIndex)
        {
            PropTransformData data;
            if (initialPropMission != gWork.playMission || !initialProps.TryGetValue(monoControlIndex, out data))
            {
                return null;
            }
            return data;
        }

        /// <summary>
        /// Another mission's placements are dropped first.
        /// </summary>
        public void RecordInitialPropData(int monoControlIndex, Transform transform)
        {
            if (initialPropMission != gWork.playMission)
            {
                initialProps.Clear();
                initialPropMission = gWork.playMission;
            }
            initialProps[monoControlIndex] = new PropTransformData { position = transform.position, rotation = transform.rotation };
        }
    }
}
