/*
 * Draws a two-state indicator: a fixed light-grey frame, an inner box filled with one of two
 * colors chosen by the stored flag, and optional centered text on top. The constructor derives the
 * inner rectangle and builds every texture once. After that, SetValue only flips the flag and
 * OnGUI redraws from that flag on each GUI pass.
 */
using UnityEngine;

namespace PMod.UI {

    class GuiBinaryIndicator {
        private const int PADDING = 2;
        private const int MIN_WIDTH = 0;

        protected Rect outerBgRect;
        protected Rect innerBgRect;
        
        protected Texture2D outerBgTexture = null;
        protected Texture2D offTexture = null;
        protected Texture2D onTexture = null;
        protected Texture2D textTexture = null;

        protected Color offColor;
        protected Color onColor;

        private readonly Color OUTER_BG_COLOR = new Color(0.8f, 0.8f, 0.8f, 1.0f);

        public string text = "";
        public int fontSize = 0;

        private bool value = false;

        public GuiBinaryIndicator(Rect outerBgRect, Color offColor, Color onColor) {
            this.outerBgRect = outerBgRect;
            this.offColor = offColor;
            this.onColor = onColor;

            // The inner box is inset by PADDING on every side, so an outer rect of 100 by 30 at
            // (10, 10) gives an inner rect of 96 by 26 at (12, 12), leaving a 2-pixel visible
            // frame.
            this.innerBgRect = new Rect(
                outerBgRect.x + GuiBinaryIndicator.PADDING,
                outerBgRect.y + GuiBinaryIndicator.PADDING,
                outerBgRect.width - GuiBinaryIndicator.PADDING * 2,
                outerBgRect.height - GuiBinaryIndicator.PADDING * 2
            );
            
            InitTextures();
        }

        private void InitTextures() {
            // Texture sizes come from the rects as fixed at construction, truncated to whole
            // pixels.
            this.outerBgTexture = UnityGUI.CreateSolidTexture(this.OUTER_BG_COLOR, (int) this.outerBgRect.width, (int) this.outerBgRect.height);
            this.offTexture = UnityGUI.CreateSolidTexture(this.offColor, (int) this.innerBgRect.width, (int) this.innerBgRect.height);
            this.onTexture = UnityGUI.CreateSolidTexture(this.onColor, (int) this.innerBgRect.width, (int) this.innerBgRect.height);
            // The fill is fully transparent so the label's box style lets the colored box beneath
            // show through instead of the skin's default box background.
            this.textTexture = UnityGUI.CreateSolidTexture(new Color(0, 0, 0, 0), (int) this.innerBgRect.width, (int) this.innerBgRect.height);
        }

        public void SetValue(bool value) {
            this.value = value;
        }

        public void OnGUI() {
            
            GUI.Box(this.outerBgRect, "", UnityGUI.GetBoxStyle(this.outerBgTexture));
            
            if(value) {
                GUI.Box(this.innerBgRect, "", UnityGUI.GetBoxStyle(this.onTexture));
            } else {
                GUI.Box(this.innerBgRect, "", UnityGUI.GetBoxStyle(this.offTexture));
            }
            
            // An empty string skips the label call entirely.
            if(text != "") {
                GUI.Label(this.innerBgRect, text, this.GetTextStyle());
            }
        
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
