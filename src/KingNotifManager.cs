using System;
using UnityEngine;
using PMod.UI;

namespace PMod {
    /// <summary>
    /// Shows one notice at a time on the HUD. A new notice replaces the shown one; each slides from
    /// the "from" position to the "to" position and then stays until its time is up.
    /// </summary>
    public class KingNotifManager : SingletonMonoBehaviour<KingNotifManager> {
        private const float SHOW_SECONDS = 2.5f;
        private const float SLIDE_SECONDS = 0.25f;
        private const int WIDTH_PX = 520;
        private const int MIN_HEIGHT_PX = 40;
        private const int FONT_SIZE = 22;

        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private PModStrings strings = SingletonMonoBehaviour<PModStrings>.Instance;

        // GUI pixels; z is unused.
        private Vector3 from = new Vector3(20, -MIN_HEIGHT_PX, 0);
        private Vector3 to = new Vector3(20, 20, 0);

        private string shownText = null;
        private Color shownColor = Color.white;
        private float shownSeconds = 0;
        private Texture2D backgroundTexture;

        public KingNotifManager() {
            backgroundTexture = UnityGUI.CreateSolidTexture(new Color(0, 0, 0, 0.6f), WIDTH_PX, MIN_HEIGHT_PX);
        }

        /// <summary>
        /// Sets where notices slide in from and where they come to rest, in GUI pixels.
        /// </summary>
        public void Move(Vector3 from, Vector3 to) {
            this.from = from;
            this.to = to;
        }

        public void SendNotif(KingNotif notif) {
            shownText = notif.text ?? LocalText(notif.textId);
            shownColor = IntentColor(notif.intent);
            shownSeconds = 0;
        }

        /// <summary>
        /// Mod string ids come from the mod's table, any other id from the game's text.
        /// </summary>
        private string LocalText(string textId) {
            return strings.HasStringId(textId)
                ? strings.GetString(textId, (int)gWork.language)
                : PModStrings.GetLocalString(textId);
        }

        private static Color IntentColor(KingNotif.INTENT intent) {
            switch (intent) {
                case KingNotif.INTENT.POSITIVE:
                    return new Color(0.55f, 1f, 0.55f, 1f);
                case KingNotif.INTENT.NEGATIVE:
                    return new Color(1f, 0.5f, 0.5f, 1f);
                default:
                    return Color.white;
            }
        }

        private void Update() {
            if (shownText == null) {
                return;
            }

            shownSeconds += Time.deltaTime;
            if (shownSeconds >= SHOW_SECONDS) {
                shownText = null;
            }
        }

        private void OnGUI() {
            if (shownText == null) {
                return;
            }

            GUIStyle style = UnityGUI.GetBoxStyle(backgroundTexture);
            style.fontSize = FONT_SIZE;
            style.alignment = TextAnchor.MiddleLeft;
            style.wordWrap = true;
            style.normal.textColor = shownColor;

            float slide = Math.Min(shownSeconds / SLIDE_SECONDS, 1f);
            float x = from.x + (to.x - from.x) * slide;
            float y = from.y + (to.y - from.y) * slide;
            float height = Math.Max(MIN_HEIGHT_PX, style.CalcHeight(new GUIContent(shownText), WIDTH_PX));
            GUI.Box(new Rect(x, y, WIDTH_PX, height), shownText, style);
        }
    }
}
