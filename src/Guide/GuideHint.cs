/*
 * Defines the three kinds of hint a guide step shows: a fixed line through world points, a tint on
 * a set of props, and a line through prop positions that shortens as props attach. GuideStep
 * drives each hint through ShowHint, then UpdateHint on every update, then HideHint. Props are
 * found by control index in GlobalWork.listProp.
 */
using System.Linq;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace PMod.Guide
{
    // Something shown to the player during a guide step.
    public interface GuideHint
    {
        void ShowHint();
        void HideHint();
        void UpdateHint();
    }

    // not updated on path change
    class PathGuideHint: GuideHint
    {
        Vector3[] points;
        GuideLineConfig lineConfig;
        GameObject obj;
        LineRenderer lineRenderer;

        public PathGuideHint(IEnumerable<Vector3> points, GuideLineConfig? lineConfig = null)
        {
            this.points = points.ToArray();
            this.lineConfig = lineConfig ?? GuideLineConfig.DEFAULT;
        }

        public void ShowHint() {
            // Each call creates a new GameObject and renderer, while HideHint only disables the
            // current renderer. Calling HideHint or UpdateHint before the first ShowHint finds
            // lineRenderer null.
            obj = new GameObject();
            lineRenderer = obj.AddComponent<LineRenderer>();
            lineRenderer.positionCount = points.Length;
            lineRenderer.SetPositions(points);
            lineConfig.ApplyToRenderer(lineRenderer);
        }

        public void HideHint() {
            lineRenderer.enabled = false;
        }

        public void UpdateHint() {
            lineConfig.ApplyToRenderer(lineRenderer);
        }
    }

    public class TintedObjectsGuideHint: GuideHint
    {
        /// <summary>
        /// Unity's Color multiply scales every channel, giving (0, 4, 0, 4); channels above 1 are
        /// passed to GuideTint as they are.
        /// </summary>
        private static readonly Color DEFAULT_HIGHLIGHT_COLOR = Color.green * 4.0f;

        int[] monoCtrlIndices;
        AttachableProp[] props;

        bool[] lastAttachStates;
        bool[] attachStates;
        Color highlightColor;

        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

        public TintedObjectsGuideHint(IEnumerable<int> monoCtrlIndices, Color? highlightColor = null)
        {
            this.monoCtrlIndices = monoCtrlIndices.ToArray();
            this.highlightColor = highlightColor ?? DEFAULT_HIGHLIGHT_COLOR;
        }

        /// <summary>
        /// Props are resolved lazily on the first ShowHint; an empty slot at any requested index
        /// throws through ThrowNullPropException. Both state arrays start all false.
        /// </summary>
        void InitProps() {
            props = monoCtrlIndices.Select((idx) => gWork.listProp[idx]).ToArray();
            for (int i = 0; i < props.Length; i++) {
                if (props[i] == null) {
                    ThrowNullPropException(monoCtrlIndices[i]);
                }
            }
            attachStates = new bool[monoCtrlIndices.Length];
            lastAttachStates = new bool[monoCtrlIndices.Length];
        }

        public void ShowHint()
        {
            // HideHint and UpdateHint depend on props being set here, so ShowHint must run before
            // either of them.
            if (props == null) {
                InitProps();
            }

            foreach (AttachableProp prop in props) {
                prop.GuideTint(highlightColor);
            }
        }

        
        public void HideHint()
        {
            // Tints white rather than calling RemoveGuideTint.
            foreach (AttachableProp prop in props) {
                prop.GuideTint(Color.white);
            }
        }

        /// <summary>
        /// Only changes in attachment since the previous call have an effect: a prop that became
        /// attached loses its tint, and one that came off is tinted again. Because both arrays
        /// start false, the first call removes the tint from props that were already attached when
        /// the hint was shown.
        /// </summary>
        public void UpdateHint() {
            for (int i = 0; i < props.Length; i++) {
                lastAttachStates[i] = attachStates[i];
                attachStates[i] = props[i].IsAttachedToKatamari;
            }
            for (int i = 0; i < props.Length; i++) {
                AttachableProp prop = props[i];
                if (attachStates[i] == lastAttachStates[i]) {
                    continue;
                }
                if (attachStates[i]) {
                    prop.RemoveGuideTint();
                } else {
                    prop.GuideTint(highlightColor);
                }
            }
        }

        void ThrowNullPropException(int ctrlIndex) {
            throw new Exception($"Error creating PropsPathPoint: prop with control index {ctrlIndex} is null.");
        }
    }


    // hint that points toward the location of an object
    class ObjectPathGuideHint: GuideHint
    {
        static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

        List<int> monoCtrlIndices;
        GuideLineConfig lineConfig;
        GameObject obj;
        LineRenderer lineRenderer;
        bool eraseAttachedSegments;

        public ObjectPathGuideHint(IEnumerable<int> monoCtrlIndices, GuideLineConfig? lineConfig = null, bool eraseAttachedSegments = true)
        {
            this.monoCtrlIndices = monoCtrlIndices.ToList();
            this.lineConfig = lineConfig ?? GuideLineConfig.DEFAULT;
            this.eraseAttachedSegments = eraseAttachedSegments;
            // The renderer is created up front and kept disabled until ShowHint, so HideHint and
            // UpdateHint can run before the hint is shown.
            obj = new GameObject();
            lineRenderer = obj.AddComponent<LineRenderer>();
            lineRenderer.enabled = false;
        }

        public void ShowHint() {
            lineConfig.ApplyToRenderer(lineRenderer);
            RenderPoints();
            lineRenderer.enabled = true;
        }

        public void HideHint() {
            lineRenderer.enabled = false;
        }

        public void UpdateHint() {
            lineConfig.ApplyToRenderer(lineRenderer);

            if (!eraseAttachedSegments) {
                return;
            }

            // Only the leading run of attached props is trimmed. With [162, 170, 161, 311] and the
            // first two attached, two entries go and the line starts at 161; if only 161 were
            // attached, nothing is removed. The trim changes the list itself, so a later ShowHint
            // draws the shorter line.
            int attachedLength = 0;
            for (int i = 0; i < monoCtrlIndices.Count(); i++) {
                int idx = monoCtrlIndices[i];
                if (gWork.listProp[idx].IsAttachedToKatamari) {
                    attachedLength += 1;
                } else {
                    break;
                }
            }
            if (attachedLength > 0) {
                monoCtrlIndices.RemoveRange(0, attachedLength);
                RenderPoints();
            }
        }

        /// <summary>
        /// Positions are read at call time. This runs only on show and after a trim, so a moving
        /// prop is not followed in between.
        /// </summary>
        void RenderPoints() {
            Vector3[] pathPoints = monoCtrlIndices.Select((idx) => gWork.listProp[idx].gameObject.transform.position).ToArray();
            lineRenderer.positionCount = pathPoints.Length;
            lineRenderer.SetPositions(pathPoints);
        }
    }
}
