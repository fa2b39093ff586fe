/*
 * Shows a mission title caption low in the centre of the screen when an overworld mission is
 * confirmed, and fades it out once the game reaches its demo wait step. Overworld start prepares
 * the font, style and anchor point. Mission confirm picks the text: from the recording header when
 * the next recording mode is playback, otherwise from the run ID only when it differs from the
 * last one. OnGUI runs a three-state cycle from HIDDEN to SHOWN to FADEOUT and back, drawing the
 * label while shown and lowering its alpha linearly over FADEOUT_DURATION.
 */
using System;
using UnityEngine;
using PMod.UI;
using PMod.Recording;

namespace PMod.Overworld
{
    
    internal class MissionTitlePreview : SingletonMonoBehaviour<MissionTitlePreview>
    {
        private enum RENDER_STATE
        {
            HIDDEN,
            SHOWN,
            FADEOUT,   
        }

        private const float FADEOUT_DURATION = 0.44f;  // seconds
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        private RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;
        private RunID lastRunId = null;
        private RENDER_STATE renderState = RENDER_STATE.HIDDEN;
        private DateTime fadeoutStartTime;
        private Font font;
        private GUIStyle guiStyle;
        private Rect position;
        private string text;

        public MissionTitlePreview()
        {
            String id = GetType().ToString();

            eventBus.On<StartsMover>(STARTS_MOVER_EVENT.OVERWORLD_START, id, 0, OnOverworldStart);
            eventBus.On<RunID>(RUN_ID_EVENT.OVERWORLD_MISSION_CONFIRM, id, 0, OnOverworldMissionConfirm);
        }

        private void OnOverworldStart(StartsMover startsMover)
        {
            font = ui.GetOverworldTextFont();
            guiStyle = new GUIStyle();
            guiStyle.font = font;
            // Font size scales with screen width by integer division: a 1920 pixel wide screen
            // gives 38.
            guiStyle.fontSize = Screen.width / 50;
            guiStyle.normal.textColor = Color.white;
            guiStyle.alignment = TextAnchor.MiddleCenter;

            float fWidth = Screen.width;
            float fHeight = Screen.height;
            // A zero-size rect centred horizontally and four fifths of the way down; with
            // MiddleCenter alignment the text centres on this point, for example (960, 864) on a
            // 1920 by 1080 screen.
            this.position = new Rect(fWidth / 2, Screen.height - fHeight / 5, 0, 0);
        }

        private void OnOverworldMissionConfirm(RunID runId)
        {
            // ENDING confirmations neither show text nor update lastRunId.
            if (runId.mission == DefineEnum.GAMEINFO_MIS.ENDING)
            {
                return;
            }

            string previewText = null;
            if (recordingManager.GetNextRecordingMode() == RECORDING_MODE.PLAYBACK)
            {
                previewText = recordingManager.GetRecordingData().header.MissionPreviewString();
            }
            else if (lastRunId == null || !lastRunId.Equals(runId))
            {
                previewText = runId.MissionPreviewString();
            }

            lastRunId = runId;

            if (previewText != null)
            {
                renderState = RENDER_STATE.SHOWN;
                // Restores full opacity, since the fade lowers the alpha stored on this same
                // style.
                guiStyle.normal.textColor = Color.white;
                text = previewText;
            }
        }

        private bool ShouldStartFadeout()
        {
            if (gWork.manGame == null)
            {
                // With no game manager there is no demo step to check, so the caption stays shown.
                return false;
            }

            return gWork.manGame.GetDemoStep() == GameManager._DEMO_STEP._DEMO_STEP_WAIT;
        }

        public void OnGUI()
        {
            switch (renderState)
            {
                case RENDER_STATE.HIDDEN:
                    break;

                case RENDER_STATE.SHOWN:
                    GUI.Label(position, text, guiStyle);
                    if (ShouldStartFadeout()) {
                        fadeoutStartTime = DateTime.UtcNow;
                        renderState = RENDER_STATE.FADEOUT;
                    }
                    break;

                case RENDER_STATE.FADEOUT:
                    float elapsedSeconds = (float)(DateTime.UtcNow - fadeoutStartTime).TotalSeconds;
                    Color textColor = guiStyle.normal.textColor;
                    // Linear fade: at 0.22 seconds the alpha is 1 - 0.22 / 0.44 = 0.5; past 0.44
                    // seconds it goes to zero or below, and the state becomes HIDDEN after that
                    // frame's draw.
                    textColor.a = 1f - elapsedSeconds / FADEOUT_DURATION;
                    guiStyle.normal.textColor = textColor;
                    GUI.Label(position, text, guiStyle);

                    if (textColor.a <= 0)
                    {
                        renderState = RENDER_STATE.HIDDEN;
                    }
                    break;
            }
        }
    }   
}
