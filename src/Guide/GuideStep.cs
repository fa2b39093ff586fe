/*
 * Groups hints with the conditions that end a step, and builds the common step that tints a list
 * of objects, draws a path through them and ends on an ObjectsCondition over the same indices.
 * Start, Update and Stop forward to each hint in list order.
 */
using System.Linq;
using System.Collections.Generic;

namespace PMod.Guide
{
    public class GuideStep
    {

        List<GuideHint> hints;
        List<GameCondition> conditions;

        /// <summary>
        /// Both sequences are copied into new lists, so later changes to the caller's collections
        /// are not seen here.
        /// </summary>
        public GuideStep(IEnumerable<GuideHint> hints, IEnumerable<GameCondition> conditions)
        {
            this.hints = hints.ToList();
            this.conditions = conditions.ToList();
        }

        public GuideStep(IEnumerable<GuideHint> hints, GameCondition condition): this(hints, new List<GameCondition>() { condition }) { }
        public GuideStep(GuideHint hint, IEnumerable<GameCondition> conditions): this(new List<GuideHint>() { hint }, conditions) { }
        public GuideStep(GuideHint hint, GameCondition condition): this(new List<GuideHint> () { hint }, new List<GameCondition> () { condition }) { }

        /// <summary>
        /// Appends the other step's hint and condition objects themselves, so both steps then share
        /// them.
        /// </summary>
        public void MergeStep(GuideStep otherStep)
        {
            hints.AddRange(otherStep.hints);
            conditions.AddRange(otherStep.conditions);
        }

        public void Start() {
            hints.ForEach((hint) => hint.ShowHint());
        }

        public void Update() {
            hints.ForEach((hint) => hint.UpdateHint());
        }

        /// <summary>
        /// One satisfied condition is enough; with no conditions the step never completes.
        /// </summary>
        public bool IsComplete() {
            return conditions.Any((c) => c.IsSatisfied());
        }

        public void Stop() {
            hints.ForEach((hint) => hint.HideHint());
        }
    }

    static class GuideStepHelper
    {
        public static IEnumerable<GuideHint> ObjectsHints(IEnumerable<int> monoCtrlIndices, IEnumerable<int> omitFromPath=null) {
            // Except also drops duplicate indices. The tint and the ObjectsCondition still use the
            // full list, including the omitted indices.
            IEnumerable<int> pathIndices = omitFromPath == null ? monoCtrlIndices : monoCtrlIndices.Except(omitFromPath);
            var hints = new List<GuideHint>
            {
                new TintedObjectsGuideHint(monoCtrlIndices),
                new ObjectPathGuideHint(pathIndices)
            };
            return hints;
        }

        public static GuideStep ObjectsStep(IEnumerable<int> monoCtrlIndices, IEnumerable<int> omitFromPath = null)
        {
            GuideStep step = new GuideStep(
                ObjectsHints(monoCtrlIndices, omitFromPath),
                new ObjectsCondition(monoCtrlIndices)
            );
            return step;
        }
    }
}
