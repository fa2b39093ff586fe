
/*
 * A console command for recording playback, saving and preferences. Run splits the argument on
 * whitespace and dispatches on the first word, and an empty argument prints the current status.
 * Playback and recorded data live in RecordingManager, and files are written by
 * RecordingFileManager. RecordingSave holds the player name, autosave preference and enabled flag,
 * and RecordingFileUI is the browser window.
 */
using PMod.Recording;
using PMod.Save;
using PMod.Gameplay;

namespace PMod.Console.Commands {
    internal class RecordingCommand : ConsoleCommand {

        private static RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;
        private static RecordingFileManager recordingFileManager = SingletonMonoBehaviour<RecordingFileManager>.Instance;
        private static RecordingSave recordingSave = SingletonMonoBehaviour<RecordingSave>.Instance;
        private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        private static RecordingFileUI recordingFileUI = SingletonMonoBehaviour<RecordingFileUI>.Instance;

        /// <summary>
        /// These highlighted mode names are shared by the help text and both autosave error
        /// messages.
        /// </summary>
        private readonly string PREFS = $"{C.Hi("none")}, {C.Hi("PB")}, {C.Hi("completion")}, {C.Hi("all")}";

        public string GetName() { return "recording"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("recording stop") + ": stops recording playback and gives you control back.",
                C.Hi("recording save") + ": makes a recording file of the last attempt (if recorded).",
                C.Hi("recording player [name]") + $": sets the player name for your recordings to {C.Hi("[name]")}.",
                C.Hi("recording autosave [mode]") + $": sets recording autosave preferences (modes: {PREFS}).",
                C.Hi("recording off") + ": disables all recording.",
                C.Hi("recording on") + ": enables recording.",
                C.Hi("recording browser") + ": opens the recordings browser, or closes it when open."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // split[0] always exists, because Split returns one empty element for an empty
            // argument. A leading space also makes split[0] empty, so " stop" prints the status
            // instead of stopping.
            string[] split = argument.Split();

            switch (split[0]) {

                case "stop":
                    bool isPlayback = recordingManager.GetRecordingMode() == RECORDING_MODE.PLAYBACK;
                    if (!isPlayback) {
                        output.WriteError("no playback in progress.");
                    } else {
                        recordingManager.EndPlayback();
                        output.WriteLine("Recording playback ended.");
                    }
                    break;

                case "save":
                    var recordingData = recordingManager.GetRecordingData();
                    // Any result other than NO_DATA or ALREADY_SAVED counts as success.
                    var resultType = recordingFileManager.WriteRecording(recordingData);

                    switch (resultType) {
                        case WRITE_REC_RESULT.NO_DATA:
                            output.WriteError("the last attempt was not being recorded.");
                            break;

                        case WRITE_REC_RESULT.ALREADY_SAVED:
                            output.WriteError("the last attempt was already saved to a file.");
                            break;

                        default:
                            output.WriteLine("Saved the last attempt to a file.");
                            break;

                    }

                    break;

                case "player":
                    // split[1] is also empty when two spaces follow "player", and that case is
                    // refused here.
                    bool hasNoName = split.Length < 2 || split[1].Length == 0;
                    if (hasNoName) {
                        output.WriteError("Invalid player name.");
                        return;
                    }

                    // Substring(7) drops "player" and one space, so the stored name keeps inner
                    // and trailing spaces. For example, "player big cat" stores "big cat", while
                    // the confirmation shows only split[1], "big".
                    var nameArg = argument.Substring(7);
                    recordingSave.SetPlayerName(nameArg);

                    output.WriteLine($"Recording player name set to {C.Hi(split[1])}.");
                    break;

                case "autosave":
                    bool hasNoMode = split.Length < 2 || split[1].Length == 0;
                    if (hasNoMode) {
                        output.WriteError($"Invalid mode. (Valid: {PREFS})");
                        return;
                    }

                    // StringToPref returns null for an unknown word. Only split[1] is read, so any
                    // words after the mode are ignored.
                    var maybePref = RecAutosavePref.StringToPref(split[1]);
                    var isValid = maybePref.HasValue;
                    if (!isValid) {
                        output.WriteError($"Invalid mode: {C.Hi(split[1])}. (Valid: {PREFS})");
                        return;
                    }

                    // The printed name comes from PrefToString, not from the word as typed.
                    var modeName = RecAutosavePref.PrefToString(maybePref.Value);
                    recordingSave.SetAutosavePref(maybePref.Value);

                    output.WriteLine($"Recording autosave mode set to {C.Hi(modeName)}.");
                    break;

                case "on":
                    recordingSave.SetRecEnabled(true);

                    output.WriteLine($"Recordings are {C.OnOff(true)}.");

                    // Recording is enabled either way. The missing-name warning only follows the
                    // success line.
                    bool hasPlayerName = recordingSave.IsPlayerNameNull() == false;
                    if (!hasPlayerName)
                        output.WriteWarning($" set your player name with {C.Hi("recording player [name]")}.");

                    break;

                case "off":
                    recordingSave.SetRecEnabled(false);
                    output.WriteLine($"Recordings are {C.OnOff(false)}.");

                    break;

                case "browser":
                    // The component's enabled flag is read before Show or Hide runs, so isOpen
                    // holds the old state and picks the "closed" or "opened" word.
                    bool isOpen = recordingFileUI.enabled;
                    if (isOpen) {
                        recordingFileUI.Hide();
                    } else {
                        recordingFileUI.Show();
                    }
                    output.WriteLine($"{C.Hi(PModStrings.GetLocalString("PMOD_095"))} {(isOpen ? "closed" : "opened")}.");
                    break;



                // The autosave mode and player name are shown only when recording is enabled. A
                // null player name shows as a red "none".
                case "":
                    bool enabled = recordingSave.GetRecEnabled();
                    string status = $"Enabled: {C.OnOff(enabled)}";

                    if (enabled) {
                        string username = recordingSave.IsPlayerNameNull()
                                                    ? "<color=red>none</color>"
                                                    : C.Hi(recordingSave.GetPlayerName());
                        string details = $"Player name: {username}";

                        string autosave = $"Autosave: {C.Hi(RecAutosavePref.PrefToString(recordingSave.GetAutosavePref()))}";
                        output.WriteLine($"{status}. {autosave}. {details}.");
                    } else {
                        output.WriteLine($"{status}.");
                    }
                    break;

                default:
                    // split[0] is shown as typed, without the rest of the argument.
                    output.WriteError($"Unrecognized action: {C.Hi(split[0])}.");
                    break;
            }

        }

    }

}
