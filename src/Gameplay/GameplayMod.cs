/*
 * Base class for gameplay mods: subclasses supply a tag, name, abbreviation and description and
 * override only the hooks they need. OnEnable and OnDisable follow the mod's enabled state, while
 * the OnPhysics hooks run only for attempts in which the manager activates the mod.
 */
using PMod.Simulation;

namespace PMod.Gameplay {
    internal abstract class GameplayMod {
        protected static SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        protected static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        public abstract GAMEPLAY_MOD_TAG GetTag();
        public abstract string GetName();
        public abstract string GetAbbrev();
        public abstract string GetDescription();

        /// <summary>
        /// Two mods count as equal when their tags match, whatever else differs.
        /// </summary>
        public bool Equals(GameplayMod other) {
            return GetTag() == other.GetTag();
        }

        public virtual void OnEnable() {
        }

        public virtual void OnDisable() {
        }

        public virtual void OnPhysicsStart() {
        }

        public virtual void OnPhysicsTick() {
        }

        public virtual void OnPhysicsStop() {
        }
    }
}
