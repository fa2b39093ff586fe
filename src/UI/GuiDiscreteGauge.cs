/*
 * Draws a gauge split into equal segments and fills one segment per unit of the current value, up
 * to the maximum. It reuses the frame, inner rect, textures and text style of GuiGauge.
 */
using System;
using UnityEngine;

namespace PMod.UI {

    class GuiDiscreteGauge : GuiGauge {
        
        private const int SEGMENT_PADDING = 2;

        private int maxValue;
        private int currentValue;

        Rect[] segmentRects;

        public GuiDiscreteGauge(Rect outerBgRect, Color gaugeColor, int maxValue) : base(outerBgRect, gaugeColor) {
            SetMaxValue(maxValue);
        }

        public void SetMaxValue(int maxValue) {
            this.maxValue = maxValue;
            // Each slot is innerWidth / maxValue wide, with SEGMENT_PADDING taken off as a gap. An
            // inner width of 100 and maxValue 5 give 18-pixel segments at offsets 0, 20, 40, 60
            // and 80.
            var segmentWidth = (innerBgRect.width / maxValue) - SEGMENT_PADDING;
            segmentRects = new Rect[maxValue];
            
            var segmentX = innerBgRect.x;
            
            for(var i = 0; i < maxValue; i++) {
                segmentRects[i] = new Rect(segmentX, innerBgRect.y, segmentWidth, innerBgRect.height);
                segmentX += segmentWidth + SEGMENT_PADDING;
            }
        }

        public void SetValue(int value) {
            this.currentValue = value;
        }

        /// <summary>
        /// Hides rather than overrides the base OnGUI, so a call through a GuiGauge reference draws
        /// the continuous bar instead; tick marks are not drawn here.
        /// </summary>
        public new void OnGUI() {
            
            GUI.Box(this.outerBgRect, "", UnityGUI.GetBoxStyle(this.outerBgTexture));
            GUI.Box(this.innerBgRect, "", UnityGUI.GetBoxStyle(this.innerBgTexture));

            // Min keeps the index inside segmentRects when the value exceeds the maximum; a zero
            // or negative value draws no segments.
            for (var i = 0; i < Math.Min(currentValue, maxValue); i++) {
                GUI.Box(segmentRects[i], "", UnityGUI.GetBoxStyle(gaugeTexture));
            }

            GUI.Label(this.innerBgRect, text, GetTextStyle());

        }

    }
}
