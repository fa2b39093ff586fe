/*
 * Shows the active category's name in the overworld in place of two existing button labels, one
 * for the moon mode and one for the dialog mode, and switches their button icons to the Y key. On
 * overworld start it locates those objects under the title text's parent and keeps them. After
 * that, hover and category-change events rewrite the text. PB import events hide the four objects
 * when an import starts and show them again on confirm or cancel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.Overworld.UI {
    public class CategoryDisplay : SingletonMonoBehaviour<CategoryDisplay> {
        Text categoryText;
        Text dialogCategoryText;

        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        /// <summary>
        /// The four label and icon objects toggled by Hide and Show; null until the overworld has
        /// started.
        /// </summary>
        List<GameObject> shownObjects;

        public CategoryDisplay() {
            var id = GetType().ToString();
            eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, id, OnOverworldStart);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_MISSION_HOVER, id, SyncCategoryUIText);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, id, SyncCategoryUIText);
            
            // Hide/show on PB import
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_START, id, OnPbImportStart);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CONFIRM, id, OnPbImportConfirm);
            eventBus.On(RUN_ID_EVENT.OVERWORLD_PB_IMPORT_CANCEL, id, OnPbImportCancel);
            eventBus.On(STRING_EVENT.OVERWORLD_PB_IMPORT_VALUE_CHANGE, id, OnPbImportValueChange);
        }

        private void OnOverworldStart(StartsMover startsMover) {
            
            shownObjects = new List<GameObject>();
            var parent = startsMover._uiCommon._text_title.transform.parent;

            float earthBottomTextDx = OverworldUIManager.earthBottomTextDx;
            
            var found = parent.Find("go_earchUI/GO_moonMode/Text_kettei/Image_aButton");
            shownObjects.Add(found.gameObject);
            found.GetComponent<KeyImageCheck>().iconKeyType = MyGame.InputStatus.KeyMap.Y;

            found = parent.Find("go_earchUI/GO_moonMode/Text_kettei");
            shownObjects.Add(found.gameObject);
            // The label's localizer is disabled, and the Text taken next then receives the
            // category name instead.
            found.GetComponent<UITextLocalizer>().SetEnabled(false);
            categoryText = found.GetComponent<Text>();
            
            found = parent.Find("go_earchUI/GO_dialogMode/Text_kettei/Image_aButton");
            shownObjects.Add(found.gameObject);
            found.GetComponent<KeyImageCheck>().iconKeyType = MyGame.InputStatus.KeyMap.Y;
            

            found = parent.Find("go_earchUI/GO_dialogMode/Text_kettei");
            shownObjects.Add(found.gameObject);
            found.GetComponent<UITextLocalizer>().SetEnabled(false);
            dialogCategoryText = found.GetComponent<Text>();

            // Fills both labels at once for the run that is active when the overworld opens.
            SyncCategoryUIText(overworld.ActiveRunID());
        }

        void SyncCategoryUIText(RunID runId) {
            var categoryName = PModStrings.GetLocalCategoryName(runId);
            // Either label is null until OnOverworldStart has run, so events arriving earlier are
            // skipped.
            if (categoryText != null) {
                categoryText.text = categoryName;
            }
            if (dialogCategoryText != null) {
                dialogCategoryText.text = categoryName;
            }
        }

        void Hide() {
            // Null-conditional for the same reason: import events may come before the objects are
            // found.
            shownObjects?.ForEach(obj => obj.SetActive(false));
        }

        void Show() {
            shownObjects?.ForEach(obj => obj.SetActive(true));
        }

        void OnPbImportStart(RunID runId) {
            Hide();
        }

        void OnPbImportConfirm(RunID runId) {
            Show();
        }

        void OnPbImportCancel(RunID runId) {
            Show();
        }

        void OnPbImportValueChange(StringEventData data) {
        }
    }

}
