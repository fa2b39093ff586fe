/*
 * Checks the guide polls to see whether a goal has been met. Each IsSatisfied reads live game
 * state on every call, so its result follows play as it happens and nothing is cached. The leaf
 * conditions read size, attached objects or position through singletons captured in static fields,
 * and OneOfCondition combines other conditions so that any one of them suffices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PMod.Gameplay;

namespace PMod.Guide {
    // A condition on the game that can be satisfied.
    public interface GameCondition {
        bool IsSatisfied();
    }

    // Condition that the katamari reached a certain size
    class SizeCondition : GameCondition {
        /// <summary>
        /// Captured once, when the class is first used, and shared by every SizeCondition.
        /// </summary>
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        float diamCm;

        public SizeCondition(float diamCm) {
            this.diamCm = diamCm;
        }

        public bool IsSatisfied() {
            // Inclusive: a 100 cm target is met as soon as the diameter reads exactly 100.
            return gameplay.CurrentDiameterCm() >= diamCm;
        }
    }

    // Condition that the katamari has enough attached objects of each given type.
    class ObjectTypesCondition : GameCondition {
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        Dictionary<int, int> nameIndexCounts; // type index -> required count

        public ObjectTypesCondition(Dictionary<int, int> nameIndexCounts) {
            this.nameIndexCounts = nameIndexCounts;
        }

        /// <summary>
        /// Requires one object of each listed type; a repeated index makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public ObjectTypesCondition(IEnumerable<int> objectTypes) : this(objectTypes.ToDictionary(idx => idx, _ => 1)) { }

        public bool IsSatisfied() {
            var attachedObjectCounts = gameplay.AttachedObjectsByType();
            foreach (var pair in nameIndexCounts) {
                // Fails on the first type below its required count; an empty requirement map is
                // always satisfied.
                if (attachedObjectCounts[pair.Key] < pair.Value) {
                    return false;
                }
            }
            return true;
        }
    }

    // Condition that the katamari contains some objects with specific ctrl indexes
    class ObjectsCondition : GameCondition {
        static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private List<int> monoCtrlIndices;

        public ObjectsCondition(IEnumerable<int> monoCtrlIndices) {
            this.monoCtrlIndices = monoCtrlIndices.ToList();
        }
        public ObjectsCondition(int ctrlIndex): this(new[] { ctrlIndex }) { }

        public bool IsSatisfied() {
            // A null slot in listProp counts as not attached; with no indices given, All returns
            // true.
            return monoCtrlIndices.All((ctrlIndex) => gWork.listProp[ctrlIndex]?.IsAttachedToKatamari == true);
        }
    }

    // Condition that the katamari gets to a certain location
    class PositionCondition : GameCondition {
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

        Vector3 target;
        float radius;

        public PositionCondition(Vector3 target, float radius) {
            this.target = target;
            this.radius = radius;
        }

        public bool IsSatisfied() {
            // Distance across all three axes, with the radius boundary counted as inside.
            return (gameplay.CurrentKatamariPosition() - target).magnitude <= radius;
        }
    }

    //meta-conditions
    class OneOfCondition : GameCondition {
        private IEnumerable<GameCondition> conditions;

        public OneOfCondition(IEnumerable<GameCondition> conditions) {
            this.conditions = conditions;
        }

        public bool IsSatisfied() {
            // An empty list is never satisfied; evaluation stops at the first satisfied condition.
            return conditions.Any(c => c.IsSatisfied());
        }
    }
}
