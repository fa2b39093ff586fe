/*
 * Lets the player type in a personal best for the overworld's active run from the keyboard. Event
 * subscriptions keep the prompt in step: overworld start finds and repurposes the existing
 * moon-mode and dialog-mode prompt texts, mission hover and category change show the prompt only
 * when the category can be completed, and leaving an EARCH object hides it. UpdatePbImport is
 * polled with the controller: Back starts or cancels, X parses importedValue and records it
 * through ScoreRecorder, and any other frame gathers typed keys. A planet change cancels an import
 * in progress, and each transition emits a PB import event carrying the run ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PMod.Score;
using PMod.Stats;
using PMod.Debug;
using PMod.Category;

using UnityEngine;
using UnityEngine.UI;

using MyGame;

namespace PMod.Overworld
{
    
    internal class ImportPbManager : SingletonMonoBehaviour<ImportPbManager>
    {
        /// <summary>
        /// Maps each accepted key to the text it appends; Backspace maps to an empty string, so on
        /// an empty value it appends nothing.
        /// </summary>
        private static Dictionary<KeyCode,string> listenableKeyStrings;
        /// <summary>
        /// Key list built once from the map so the per-frame scan need not rebuild it.
        /// </summary>
        private static List<KeyCode> listenableKeyCodes;
        private const string START_IMPORT_STRINGID = "PMOD_043";
        private const string CANCEL_IMPORT_STRINGID = "PMOD_046";
        /// <summary>
        /// Start and cancel share the Back key; UpdatePbImport checks CanStartPbImport first, which
        /// is false while importing, so a second press reaches the cancel branch instead.
        /// </summary>
        private const InputStatus.KeyMap START_IMPORT_KEY = InputStatus.KeyMap.Back;
        private const InputStatus.KeyMap CANCEL_IMPORT_KEY = InputStatus.KeyMap.Back;
        private const InputStatus.KeyMap CONFIRM_IMPORT_KEY = InputStatus.KeyMap.X;
        private GameObject importUiText;
        private GameObject importUiButton;
        private GameObject dialogImportUiText;
        private GameObject dialogImportUiButton;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        private ScoreRecorder scoreRecorder = SingletonMonoBehaviour<ScoreRecorder>.Instance;
        /// <summary>
        /// True from StartPbImport until ConfirmPbImport or CancelPbImport; while it holds,
        /// UpdatePbImport returns true.
        /// </summary>
        public bool importingPb = false;
        public string importedValue ;

        static ImportPbManager()
        {
            listenableKeyStrings = new Dictionary<KeyCode, string>() {
                {KeyCode.Alpha0, "0"}, {KeyCode.Alpha1, "1"}, {KeyCode.Alpha2, "2"},
                {KeyCode.Alpha3, "3"}, {KeyCode.Alpha4, "4"}, {KeyCode.Alpha5, "5"},
                {KeyCode.Alpha6, "6"}, {KeyCode.Alpha7, "7"}, {KeyCode.Alpha8, "8"},
                {KeyCode.Alpha9, "9"}, {KeyCode.C, "c"}, {KeyCode.M, "m"},
                {KeyCode.Semicolon, ":"}, {KeyCode.Period, "."}, {KeyCode.Backspace, ""}
            };
            listenableKeyCodes = listenableKeyStrings.Keys.ToList();
        }
        
        public ImportPbManager()
        {
            String id = GetType().ToString();

            eventBus.On<StartsMover>(STARTS_MOVER_EVENT.OVERWORLD_START, id, 0, OnOverworldStart);
            eventBus.On<PlanetChangeEventData>(PLANET_CHANGE_EVENT.OVERWORLD_PLANET_CHANGE, id, 0, OnPlanetChange);
            eventBus.On<RunID>(RUN_ID_EVENT.OVERWORLD_MISSION_HOVER, id, 0, OnMissionChange);
            eventBus.On<RunID>(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, id, 0, OnMissionChange);
            eventBus.On<EarchObject>(EARCH_OBJECT_EVENT.OVERWORLD_EARCH_OBJ_EXIT, id, 0, OnEarchObjectExit);
        }

        
        public bool UpdatePbImport(InputController input)
        {
            // Parsing, recording and every emitted event use the StatRunID form of the active run
            // ID, not the ID itself.
            RunID runId = overworld.ActiveRunID().StatRunID();
            InputPadBase pad = input.Pad(0);

            if (pad.IsDown(START_IMPORT_KEY) && CanStartPbImport())
            {
                StartPbImport(runId);
            }
            else if (importingPb)
            {
                if (pad.IsDown(CANCEL_IMPORT_KEY))
                {
                    PModAudio.PlaySFX(SOUND.COMMON_ACK_NEGATIVE,1f,1f);
                    CancelPbImport(runId);
                }
                else if (pad.IsDown(CONFIRM_IMPORT_KEY))
                {
                    // An empty value or a null parse result plays the brake sound and leaves the
                    // import open, so the player can keep editing.
                    AbstractScore score = AbstractScore.ParseImport(runId.GetScoreTag(), importedValue);
                    if (importedValue.Length > 0 && score != null)
                    {
                        PModAudio.PlaySFX(SOUND.COMMON_ACK_NEUTRAL,1f,1f);
                        ConfirmPbImport(runId, score);
                    }
                    else
                    {
                        PModAudio.PlaySFX(SOUND.GAME_BRAKE,1f,1f);
                    }
                }
                else
                {
                    HandlePbImportInput(runId);
                }

                // Every frame spent importing reports true, including the frame that confirms or
                // cancels.
                return true;
            }

            // Also reached on the start frame, where StartPbImport has just set importingPb, so
            // that frame reports true too; with no import it is false.
            return importingPb;
        }

        private bool CanStartPbImport()
        {
            // Import can start only while the moon-mode prompt is visible, which OnMissionChange
            // allows only for categories that can be completed.
            return importUiText.activeSelf && !importingPb;
        }

        private void StartPbImport(RunID runId)
        {
            importingPb = true;
            importedValue = "";
            PModAudio.PlaySFX(SOUND.COMMON_ACK_NEUTRAL,1f,1f);
            SetImportUiTextValue(PModStrings.GetLocalString(CANCEL_IMPORT_STRINGID));
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_START, runId);
        }

        private void HandlePbImportInput(RunID runId)
        {
            bool valueChanged = false;

            // Every listened key pressed this frame is applied in list order, so several keys in
            // one frame append in that order.
            listenableKeyCodes.ForEach((keyCode) => {
                if (Input.GetKeyDown(keyCode))
                {
                    // Backspace on an empty value falls to the else branch and appends its empty
                    // mapping, so the value stays empty but valueChanged is still set and an event
                    // is sent.
                    if (keyCode == KeyCode.Backspace && importedValue.Length >= 1)
                    {
                        importedValue = importedValue.Substring(0, importedValue.Length - 1);
                    }
                    else
                    {
                        // For example pressing 1, semicolon, 2, 3 builds 1:23.
                        importedValue += listenableKeyStrings[keyCode];
                    }

                    valueChanged = true;
                }
            });

            if (valueChanged)
            {
                // The valid flag uses the same parse as confirmation, so listeners can mark the
                // input before the player presses X.
                StringEventData data = new StringEventData {
                    value = importedValue,
                    valid = AbstractScore.ParseImport(runId.GetScoreTag(), importedValue) != null
                };
                eventBus.Emit(STRING_EVENT.OVERWORLD_PB_IMPORT_VALUE_CHANGE, data);
            }
        }

        private void ConfirmPbImport(RunID runId, AbstractScore score)
        {
            importingPb = false;
            SetImportUiTextValue(PModStrings.GetLocalString(START_IMPORT_STRINGID));
            // Reached only with a non-null parsed score and a non-empty value.
            scoreRecorder.RecordImportedRun(runId, score);
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CONFIRM, runId);
        }
        
        private void CancelPbImport(RunID runId)
        {
            importingPb = false;
            SetImportUiTextValue(PModStrings.GetLocalString(START_IMPORT_STRINGID));
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CANCEL, runId);
        }

        private void OnPlanetChange(PlanetChangeEventData data)
        {
            if (importingPb)
            {
                // The planet change carries no run, so the current active run ID is used for the
                // cancel event.
                CancelPbImport(overworld.ActiveRunID().StatRunID());
            }
        }

        private void OnMissionChange(RunID runId)
        {
            // Before OnOverworldStart has found the prompt there is nothing to show or hide.
            if (importUiText == null)
            {
                return;
            }
            // Only the category decides visibility; the mission in the run ID is not consulted.
            bool show = CategoryHelper.CanCompleteCategory(runId.category);
            if (show)
            {
                ShowUi();
            }
            else
            {
                HideUi();
            }
        }

        /// <summary>
        /// HideUi touches only the moon-mode objects; the dialog-mode prompt is left as it is.
        /// </summary>
        private void OnEarchObjectExit(EarchObject earchObject)
        {
            HideUi();
        }

        private void OnOverworldStart(StartsMover startsMover)
        {
            // All prompt objects are found by path under the title text's parent; a path that
            // finds nothing makes the .gameObject access throw.
            Transform parent = startsMover._uiCommon._text_title.transform.parent;
            importUiText = parent.Find("go_earchUI/GO_moonMode/Text_sentaku").gameObject;
            importUiButton = parent.Find("go_earchUI/GO_moonMode/Text_sentaku/Image_leftStick").gameObject;
            HijackLeftStickUi(importUiText, importUiButton);

            dialogImportUiText = parent.Find("go_earchUI/GO_dialogMode/Text_sentaku").gameObject;
            dialogImportUiButton = parent.Find("go_earchUI/GO_dialogMode/Text_sentaku/Image_leftStick").gameObject;
            HijackLeftStickUi(dialogImportUiText, dialogImportUiButton);

            // Both prompt texts start out showing the start string.
            SetImportUiTextValue(PModStrings.GetLocalString(START_IMPORT_STRINGID));
            DisableWasdImages(parent);
            // The prompt stays hidden until a hover or category change shows it.
            HideUi();
        }

        
        private void ShowUi()
        {
            importUiText.SetActive(true);
            importUiButton.SetActive(true);
        }

        private void HideUi()
        {
            importUiText.SetActive(false);
            importUiButton.SetActive(false);
        }

        private void HijackLeftStickUi(GameObject text, GameObject image)
        {
            // The localizer is switched off and the icon is set to the Back key, matching
            // START_IMPORT_KEY and CANCEL_IMPORT_KEY.
            text.GetComponent<UITextLocalizer>().SetEnabled(false);
            text.GetComponent<Text>().lineSpacing = 0.5f;
            KeyImageCheck keyImageCheck = image.GetComponent<KeyImageCheck>();
            keyImageCheck.iconKeyType = InputStatus.KeyMap.Back;
            keyImageCheck.visibleType = KeyImageCheck.eVisibleType.All;
        }

        private void SetImportUiTextValue(string value)
        {
            DebugUtil.ExceptionLog(() => {
                // Text might be null in dialog mode
                importUiText.GetComponent<Text>().text = value;
                // If the assignment above throws, this line is not reached and the dialog text
                // keeps its old value.
                dialogImportUiText.GetComponent<Text>().text = value;
            });
        }
        
        private void DisableWasdImages(Transform canvas)
        {
            // Hides the four direction icons under both prompts, eight objects in all.
            List<string> dirs = new List<string>{ "up", "down", "left", "right" };

            dirs.ForEach((dir) => {
                canvas.Find($"go_earchUI/GO_moonMode/Text_sentaku/Image_icon_{dir}").gameObject.SetActive(false);
                canvas.Find($"go_earchUI/GO_dialogMode/Text_sentaku/Image_icon_{dir}").gameObject.SetActive(false);
            });
        }
    }
}
