/*
 * Holds a colour and a relative thickness for the guide line and pushes them onto a LineRenderer,
 * scaling the width with the katamari's current diameter so the line keeps its proportion as the
 * katamari grows.
 */
using System;
using UnityEngine;

namespace PMod.Guide {
    // Customize the appearance of the guide line
    struct GuideLineConfig {

        const float THICKNESS_MULTIPLIER = 5e-4f;

        static PMod.Gameplay.PModGameplay gameplay = SingletonMonoBehaviour<PMod.Gameplay.PModGameplay>.Instance;

        public static GuideLineConfig DEFAULT = new GuideLineConfig() {
            color = Color.red,
            thickness = 1f,
        };


        public Color color;
        // length multiplier normalized for katamari diameter
        public float thickness;

        public void ApplyToRenderer(LineRenderer lr) {
            //color
        if (!lr.material.color.Equals(color)) {
                lr.material.color = color;
            }

            //size
            float diameterCm = gameplay.CurrentDiameterCm();
            // For a 200 cm katamari at thickness 1: 200 × 5e-4 × 1 = 0.1.
            float width = diameterCm * THICKNESS_MULTIPLIER * thickness;

            // Widths are written only when they change by more than 1e-5.
            if (Math.Abs(width - lr.startWidth) > 1e-5) {
                lr.startWidth = width;
            }
            if (Math.Abs(width - lr.endWidth) > 1e-5) {
                lr.endWidth = width;
            }
        }
    }
}
