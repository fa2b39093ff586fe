using PMod.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    // Names the last played run while another one is shown, so the way back to it stays in view
    public class ReplayLastMissionUI : ImportPbUI {
        Text text;

        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;

        public ReplayLastMissionUI(StartsMover startsMover) {
            // A sibling of the earth title, with its look.
            text = ui.CloneText(startsMover._uiCommon._text_title);
            text.fontSize = 25;
            text.alignment = TextAnchor.MiddleCenter;
            text.transform.position = ui.GetOverworldPosition(1.27f, 0f);
            text.enabled = false;
        }

        public void Show(RunID runId) {
            var lastRun = overworld.LastPlayedRun();
            if (lastRun == null || lastRun.Equals(runId)) {
                Hide();
                return;
            }
            text.text = string.Format("{0}: {1}", PModStrings.GetLocalString("PMOD_042"), PModStrings.GetLocalRunIDName(lastRun));
            text.enabled = true;
        }

        public void Hide() {
            text.enabled = false;
        }

        // Out of the way while a PB is typed, back once the import ends.
        public void StartPbImport(RunID runId) {
            Hide();
        }

        public void PbImportValueChange(StringEventData data) {
            Hide();
        }

        public void ConfirmPbImport(RunID runId) {
            Show(runId);
        }

        public void CancelPbImport(RunID runId) {
            Show(runId);
        }
    }
}
