/*
 * Draws a continuous gauge: a light frame, a dark inner track, a colored bar sized from a 0-to-1
 * ratio, optional tick marks and centered text. The constructor fixes the rects and textures.
 * SetGaugeRatio then only moves and resizes the bar rect, and OnGUI draws everything in layer
 * order on each GUI pass. The bar either grows from one end (ZERO) or extends from the track's
 * midpoint (CENTER), horizontally or vertically, and AddTick computes each mark's rect and texture
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PMod.UI {

    internal struct GaugeTick {
        public float centerRatio;
        public int thickness;
        public Color color;
        public Rect rect;
        public Texture2D texture;

    }
    
    class GuiGauge {
        private const int PADDING = 2;
        private const int MIN_WIDTH = 0;

        protected Rect outerBgRect;
        protected Rect innerBgRect;
        /// <summary>
        /// The bar starts with zero length along the gauge axis, so nothing shows until
        /// SetGaugeRatio is called.
        /// </summary>
        protected Rect gaugeRect;
        
        protected Texture2D outerBgTexture = null;
        protected Texture2D innerBgTexture = null;
        public Texture2D gaugeTexture = null;
        protected Texture2D textTexture = null;

        private bool horizontal = false;
        private ORIGIN_KIND originKind = ORIGIN_KIND.ZERO;

        private readonly Color OUTER_BG_COLOR = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        private readonly Color INNER_BG_COLOR = new Color(0.4f, 0.4f, 0.4f, 1.0f);
        public string text = "";
        public int fontSize = 0;

        public List<GaugeTick> gaugeTicks = new List<GaugeTick>();

        public GuiGauge(Rect outerBgRect, Color gaugeColor, bool horizontal = true, ORIGIN_KIND originKind = ORIGIN_KIND.ZERO) {
            this.outerBgRect = outerBgRect;
            this.horizontal = horizontal;
            this.originKind = originKind;

            this.innerBgRect = new Rect(
                outerBgRect.x + GuiGauge.PADDING,
                outerBgRect.y + GuiGauge.PADDING,
                outerBgRect.width - GuiGauge.PADDING * 2,
                outerBgRect.height - GuiGauge.PADDING * 2
            );

            if(horizontal) {
                this.gaugeRect = new Rect(innerBgRect.x, innerBgRect.y, 0, innerBgRect.height);
            } else {
                this.gaugeRect = new Rect(innerBgRect.x, innerBgRect.y, innerBgRect.width, 0);
            }

            InitTextures();
            SetGaugeColor(gaugeColor);
        }

        private void InitTextures() {
            this.outerBgTexture = UnityGUI.CreateSolidTexture(this.OUTER_BG_COLOR, (int) this.outerBgRect.width, (int) this.outerBgRect.height);
            this.innerBgTexture = UnityGUI.CreateSolidTexture(this.INNER_BG_COLOR, (int) this.innerBgRect.width, (int) this.innerBgRect.height);
            this.textTexture = UnityGUI.CreateSolidTexture(new Color(0, 0, 0, 0), (int) this.innerBgRect.width, (int) this.innerBgRect.height);
        }
        
        public void SetGaugeRatio(float ratio) {
            
            switch (originKind) {
                
                case ORIGIN_KIND.ZERO:
                    
                    // horizontal gauge increases from left to right.
                    if (horizontal) {
                        // Clamping keeps at least 1 pixel visible and stops overflow: with a
                        // 100-pixel track, ratio 0.3 gives 30, ratio 0 gives 1 and ratio 1.5 gives
                        // 100.
                        this.gaugeRect.width = Mathf.Clamp(innerBgRect.width * ratio, 1, innerBgRect.width);
                    } else {
                        // vertical gauge grows from bottom to top.
                        this.gaugeRect.height = Mathf.Clamp(innerBgRect.height * ratio, 1, innerBgRect.height);
                        // GUI y grows downward, so y is moved up by the new height to keep the
                        // bar's bottom edge on the track's bottom.
                        this.gaugeRect.y = innerBgRect.y + innerBgRect.height - gaugeRect.height;
                    }
                    
                    break;
                case ORIGIN_KIND.CENTER:
                    
                    // horizontal gauge expands from center, left or right depending on value.
                    if (horizontal) {
                        
                        // Ratio 0.5 is the midpoint. With a 100-pixel track, 0.8 draws from 50 to
                        // 80 and 0.2 draws from 20 to 50, both 30 pixels long; ratio is not
                        // clamped in this mode.
                        if (ratio > 0.5f) {
                            this.gaugeRect.x = innerBgRect.x + innerBgRect.width * 0.5f;
                            this.gaugeRect.width = Mathf.Max(innerBgRect.width * (ratio - 0.5f), 1);
                        } else {
                            this.gaugeRect.x = innerBgRect.x + innerBgRect.width * ratio;
                            this.gaugeRect.width = Mathf.Max(innerBgRect.width * (0.5f - ratio), 1);
                        }
                        
                    } else {
                        // vertical gauge grows from center to top or bottom depending on value.
                        
                        if (ratio >= 0.5f) {
                            // Above the midpoint the top edge sits at (1 - ratio) of the height,
                            // so ratio 0.8 on a 100-pixel track spans 20 to 50 from the top and
                            // ends at the center line.
                            this.gaugeRect.y = innerBgRect.y + innerBgRect.height * (1 - ratio);
                            this.gaugeRect.height = Math.Max(innerBgRect.height * (ratio - 0.5f), 1);
                        } else {
                            // Below the midpoint the bar hangs down from the center line, so ratio
                            // 0.2 spans 50 to 80 from the top.
                            this.gaugeRect.y = innerBgRect.y + innerBgRect.height * 0.5f;
                            this.gaugeRect.height = Mathf.Max(innerBgRect.height * (0.5f - ratio), 1);
                        }
                        
                    }
                    
                    break;
            }
            
        }

        public void SetGaugeColor(Color newColor) {
            // Allocates a new texture on each call, sized to the inner rect.
            gaugeTexture = UnityGUI.CreateSolidTexture(newColor, (int) this.innerBgRect.width, (int) this.innerBgRect.height);
        }

        public void AddTick(float centerRatio, int thickness, Color color) {

            Rect tickRect;

            if (horizontal) {
                var x = (innerBgRect.x + innerBgRect.width * centerRatio);
                // Integer division halves the thickness before centering, so thickness 3 at x = 50
                // gives a rect from 49 to 52.
                tickRect = new Rect(x - (thickness / 2), innerBgRect.y, thickness, innerBgRect.height);
            } else {
                // Vertical ratios run bottom to top, hence 1 - centerRatio: ratio 0.25 on a
                // 100-pixel track centers the tick 75 pixels below the top.
                tickRect = new Rect(innerBgRect.x, innerBgRect.y + (1-centerRatio) * innerBgRect.height - thickness / 2, innerBgRect.width, thickness);
            }
            
            
            // Each tick gets its own texture sized to its rect, and ticks are drawn in insertion
            // order, so later ones land on top.
            gaugeTicks.Add(new GaugeTick {
                centerRatio = centerRatio,
                thickness = thickness,
                color = color,
                rect = tickRect,
                texture = UnityGUI.CreateSolidTexture(color, (int) tickRect.width, (int) tickRect.height)
            });

        }

        /// <summary>
        /// Layers are drawn back to front: frame, track, bar, then ticks over the bar, then the
        /// label with its transparent background on top.
        /// </summary>
        public void OnGUI() {
            
            GUI.Box(this.outerBgRect, GUIContent.none, UnityGUI.GetBoxStyle(this.outerBgTexture));
            GUI.Box(this.innerBgRect, GUIContent.none, UnityGUI.GetBoxStyle(this.innerBgTexture));
            GUI.Box(this.gaugeRect, GUIContent.none, UnityGUI.GetBoxStyle(this.gaugeTexture));

            foreach(GaugeTick tick in gaugeTicks) {
                GUI.Box(tick.rect, GUIContent.none, UnityGUI.GetBoxStyle(tick.texture));
            }
            
            GUI.Label(this.innerBgRect, text, GetTextStyle());
        }

        protected GUIStyle GetTextStyle() {
            var textStyle = new GUIStyle(GUI.skin.box);
            textStyle.fontSize = fontSize;
            textStyle.normal.background = this.textTexture;
            textStyle.alignment = TextAnchor.MiddleCenter;
            textStyle.padding = new RectOffset(0, 0, 0, 0);
            return textStyle;
        }

        
    }
}
