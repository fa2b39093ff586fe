/*
 * Implements a themed button drawn with immediate-mode GUI, with an optional two-step
 * confirmation. OnGUI reads the mouse, runs the click logic, then draws the label over one of four
 * prebuilt textures picked by state. With confirmation on, a first click arms a timer, and a
 * second click counts only after CONFIRM_WAIT_SEC and before CONFIRM_CANCEL_SEC have passed.
 * Meanwhile the label shows a countdown and then a localized prompt.
 */
using System;
using UnityEngine;

namespace PMod.UI {

    class GuiButton {
        /// <summary>
        /// This is the number of seconds after arming before a confirming click is accepted;
        /// CONFIRM_CANCEL_SEC is when the armed state lapses, and both are measured from the first
        /// click.
        /// </summary>
        private const int CONFIRM_WAIT_SEC = 2;
        private const int CONFIRM_CANCEL_SEC = 5;
        
        private Texture2D normalTexture = null;
        private Texture2D hoveredTexture = null;
        private Texture2D clickedTexture = null;
        private Texture2D unclickableTexture = null;

        /// <summary>
        /// These are fixed from the constructor's rect, so changing rect later does not resize the
        /// textures SetTheme builds.
        /// </summary>
        private int textureWidth = 0;
        private int textureHeight = 0;

        public Rect rect;
        public Action onClick;
        public string text;
        public GuiButtonTheme theme;

        public bool isClickable = true;
        private bool isHovered = false;
        private bool isClicked = false;

        private bool needsConfirm = false;
        private bool awaitingConfirm = false;
        private DateTime waitForConfirmTime;
        private DateTime cancelConfirmTime;

        public GuiButton(Rect rect, string text, Action onClick, bool needsConfirm = false, GuiButtonTheme? theme = null) {
            this.rect = rect;
            this.text = text;
            this.needsConfirm = needsConfirm;
            this.onClick = onClick;

            this.textureWidth = (int) rect.width;
            this.textureHeight = (int) rect.height;

            // On this first call the theme field still holds the default struct, so any of the
            // presets differs from it and all four textures get built.
            SetTheme(theme ?? GuiButtonTheme.BLUE);
        }

        public void OnGUI() {
            
            HandleInput();
            
            // Input is handled before drawing so the background reflects this pass's hover and
            // click state.
            GUI.Label(this.rect, this.GetText(), this.GetBackgroundStyle());
            
            // cancel confirm offer if it has not been accepted within the cancel timeout.
            if(awaitingConfirm && DateTime.Now > cancelConfirmTime) {
                awaitingConfirm = false;
            }
            
        }

        public void SetTheme(GuiButtonTheme theme) {
            // Skipping an equal theme avoids allocating four new textures when SetTheme is called
            // repeatedly with the same colors.
            if (this.theme.Equals(theme)) return;
            this.theme = theme;
            this.normalTexture = UnityGUI.CreateSolidTexture(theme.normal, textureWidth, textureHeight);
            this.hoveredTexture = UnityGUI.CreateSolidTexture(theme.hovered, textureWidth, textureHeight);
            this.clickedTexture = UnityGUI.CreateSolidTexture(theme.clicked, textureWidth, textureHeight);
            this.unclickableTexture = UnityGUI.CreateSolidTexture(theme.unclickable, textureWidth, textureHeight);
        }
        
        private String GetText() {

            if (!awaitingConfirm) {
                return text;
            } else {

                var now = DateTime.Now;
                var confirmText = PModStrings.GetLocalString("PMOD_090");

                if(now > waitForConfirmTime) {
                    return confirmText;
                } else {
                    // While armed and still waiting, span is negative and its Seconds part
                    // truncates toward zero, so the label counts down. With 1.5 s left, Seconds is
                    // -1 and the label reads 2 - (-1) - 1 = 2; with 0.5 s left it reads 1.
                    var span = DateTime.Now - waitForConfirmTime;
                    return $"{CONFIRM_WAIT_SEC - span.Seconds - 1}";
                }
                
            }

        }
        
        private void HandleInput() {

            // Input.mousePosition has its origin at the bottom-left of the screen while GUI rects
            // use the top-left, so y is flipped before the hit test.
            var inputPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            
            this.isHovered = rect.Contains(inputPosition);
            
            var current = Event.current;
            
            // Only a MouseDown event triggers a click; other event types in the same pass do not
            // invoke anything.
            if(current.type == EventType.MouseDown && isHovered && isClickable) {    // MOUSE DOWN (click)
            
                HandleClick();
                
            } else if (current.type == EventType.MouseUp || !isHovered) {    // MOUSE UP (not clicked)
            
                this.isClicked = false;
                
            }
            
        }

        private void HandleClick() {
            
            // In confirm mode isClicked is never set, so the pressed texture appears only for
            // plain buttons.
            if (!needsConfirm) {
                
                this.isClicked = true;
                this.onClick.Invoke();
                
            } else {
                
                // if not already awaiting confirmation, activate confirmation state for the specified wait time.
                if (!awaitingConfirm) {
                    awaitingConfirm = true;
                    waitForConfirmTime = DateTime.Now.AddSeconds(CONFIRM_WAIT_SEC);
                    cancelConfirmTime =  DateTime.Now.AddSeconds(CONFIRM_CANCEL_SEC);
                } else {
                    
                    // if awaitingConfirm and after the wait timeout, continue with the click action.
                    if (DateTime.Now > waitForConfirmTime) {
                        // Disarming before invoking means the next click starts a fresh
                        // confirmation cycle; clicks during the wait window leave the armed state
                        // and both deadlines unchanged.
                        awaitingConfirm = false;
                        this.onClick.Invoke();
                    }
                    
                }
                
            }
            
        }

        private GUIStyle GetBackgroundStyle() {

            Texture2D backgroundTexture;
            
            // && binds tighter than ||, so the grey texture shows when the button is disabled, or
            // while it is armed and the wait has not yet elapsed. Once the wait passes, the usual
            // hover and click textures return.
            if(!this.isClickable || awaitingConfirm && DateTime.Now < waitForConfirmTime) {
                backgroundTexture = this.unclickableTexture;
            } else if(this.isClicked) {
                backgroundTexture = this.clickedTexture;
            } else if(this.isHovered) {
                backgroundTexture = this.hoveredTexture;
            } else {
                backgroundTexture = this.normalTexture;
            }
            
            var style = new GUIStyle(GUI.skin.box);

            style.normal.background = backgroundTexture;
            // Text color depends only on isClickable, so an armed button in its waiting window
            // keeps black text on the grey background.
            style.normal.textColor = isClickable ? Color.black : Color.grey;
            style.alignment = TextAnchor.MiddleCenter;
            style.fontStyle = FontStyle.Bold;
            style.padding = new RectOffset(0, 0, 0, 0);


            return style;
        }
        
    }
    
    /// <summary>
    /// Holds the four background colors of a button; every preset shares the same grey unclickable
    /// color and 0.9 alpha.
    /// </summary>
    struct GuiButtonTheme {
        public Color normal;
        public Color hovered;
        public Color clicked;
        public Color unclickable;

        public static readonly GuiButtonTheme BLUE = new GuiButtonTheme {
            normal = new Color(0.3f, 0.3f, 0.5f, 0.9f),
            hovered = new Color(0.3f, 0.3f, 0.7f, 0.9f),
            clicked = new Color(0.2f, 0.2f, 0.9f, 0.9f),
            unclickable = new Color(0.6f, 0.6f, 0.6f, 0.9f),
        };
        
        public static readonly GuiButtonTheme GREEN = new GuiButtonTheme {
            normal = new Color(0.3f, 0.5f, 0.3f, 0.9f),
            hovered = new Color(0.3f, 0.7f, 0.3f, 0.9f),
            clicked = new Color(0.5f, 0.9f, 0.2f, 0.9f),
            unclickable = new Color(0.6f, 0.6f, 0.6f, 0.9f),
        };
        
        public static readonly GuiButtonTheme RED = new GuiButtonTheme {
            normal = new Color(0.5f, 0.3f, 0.3f, 0.9f),
            hovered = new Color(0.7f, 0.3f, 0.3f, 0.9f),
            clicked = new Color(0.9f, 0.3f, 0.2f, 0.9f),
            unclickable = new Color(0.6f, 0.6f, 0.6f, 0.9f),
        };
        
        public static readonly GuiButtonTheme YELLOW = new GuiButtonTheme {
            normal = new Color(0.5f, 0.5f, 0.3f, 0.9f),
            hovered = new Color(0.7f, 0.7f, 0.3f, 0.9f),
            clicked = new Color(0.9f, 0.9f, 0.2f, 0.9f),
            unclickable = new Color(0.6f, 0.6f, 0.6f, 0.9f),
        };
        
        /// <summary>
        /// Compares field by field with Color.Equals; SetTheme relies on it to decide whether the
        /// textures need rebuilding.
        /// </summary>
        public bool Equals(GuiButtonTheme other) {
            return normal.Equals(other.normal) && hovered.Equals(other.hovered) && clicked.Equals(other.clicked) && unclickable.Equals(other.unclickable);
        }
    }
    
}
