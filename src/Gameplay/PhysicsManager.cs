using System;
using PMod.Simulation;
using UnityEngine;

namespace PMod.Gameplay {
    /// <summary>
    /// Whether an attempt's physics run, the katamari's observed velocity, and the boost and huff
    /// starts, which it announces on the event bus.
    /// </summary>
    internal class PhysicsManager {
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        public bool arePhysicsActive = false;
        // Katamari displacement over the last tick.
        public Vector3 lastVelocity = Vector3.zero;

        private Vector3 lastPosition;
        private bool wasBoosting = false;
        private bool wasHuffing = false;

        public void OnPhysicsStart() {
            arePhysicsActive = true;
            lastVelocity = Vector3.zero;
            lastPosition = gWork.katamariPosition;
            wasBoosting = false;
            wasHuffing = false;
        }

        public void AfterPhysicsTick() {
            Vector3 position = gWork.katamariPosition;
            lastVelocity = position - lastPosition;
            lastPosition = position;

            // PModGameplay is still being built when this manager is.
            bool isBoosting = SingletonMonoBehaviour<PModGameplay>.Instance.IsBoosting();
            bool isHuffing = BitConverter.ToInt16(simMemory.Read(SimulationValues.IS_HUFFING), 0) > 0;
            if (isBoosting && !wasBoosting) {
                eventBus.Emit(VOID_EVENT.GAME_START_BOOST);
            }
            if (isHuffing && !wasHuffing) {
                eventBus.Emit(VOID_EVENT.GAME_PLAYER_HUFF);
            }
            wasBoosting = isBoosting;
            wasHuffing = isHuffing;
        }

        public void OnPhysicsStop() {
            arePhysicsActive = false;
        }
    }
}
