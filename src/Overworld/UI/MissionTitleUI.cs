/*
 * Holds one overworld text label, created hidden, that Show fills with the run's local mission
 * name and reveals, and Hide conceals again.
 */
using PMod.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    // The shown mission's name, above its stats
    public class MissionTitleUI : OverworldUI {
        Text title;

        UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;

        public MissionTitleUI() {
            title = ui.CreateOverworldText();
            title.fontSize = 35;
            title.alignment = TextAnchor.MiddleLeft;
            title.transform.position = ui.GetOverworldPosition(0f, 0.97f);
            title.enabled = false;
        }

        public void Show(RunID runId) {
            // Only the mission is read, so every category of a mission shows the same title.
            title.text = PModStrings.GetLocalMissionName(runId.mission);
            title.enabled = true;
        }

        public void Hide() {
            title.enabled = false;
        }
    }
}
