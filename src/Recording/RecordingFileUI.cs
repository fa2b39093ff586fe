/*
 * Shows an immediate-mode GUI browser over saved recordings: a header bar holding a row of
 * buttons, a sortable table of recording headers, a text field for editing a comment or the player
 * name, and a small popup. Headers from RecordingFileManager become table rows through
 * MakeHeaderTableRow and WriteValuesToRowArray, with each row id set to its header guid. Row
 * actions use that id to look up the cached header, change it, write it back through the file
 * manager, and then rewrite that row's values in place. Show syncs the table and buttons and
 * enables the component so OnGUI runs, and Hide turns that off again. Table selection callbacks
 * decide which buttons can be clicked, and table input is switched off while the text field is
 * open.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using PMod.UI;
using PMod.Save;
using PMod.Overworld;
using PMod.Gameplay;
using PMod.Debug;
using PMod.Score;

namespace PMod.Recording
{
    /// <summary>
    /// Fetched through SingletonMonoBehaviour. Every piece of UI state lives in fields, because
    /// OnGUI redraws the whole screen from them on each pass.
    /// </summary>
    class RecordingFileUI : SingletonMonoBehaviour<RecordingFileUI>
    {
        /// <summary>
        /// Each row's id is a recording header guid. OnGUI stays null-safe if building the table
        /// failed.
        /// </summary>
        GuiTable table;

        /// <summary>
        /// Row-dependent buttons are switched on and off together by SetRowButtonsClickable.
        /// btnsOther holds buttons with their own clickability rules: play depends on gameplay
        /// state and save-last-attempt on unsaved data. OnGUI draws all three groups.
        /// </summary>
        GuiButton[] btnsActiveWithRowSelected;
        GuiButton[] btnsAlwaysActive;
        GuiButton[] btnsOther;

        /// <summary>
        /// Kept as fields because their text, theme or clickability changes after creation, through
        /// UpdateButtons and related methods.
        /// </summary>
        GuiButton
            btnPlay, btnAutosavePref, btnRecEnabled, btnRecDownload, btnSetName, btnToggleLock, btnSaveLastAttempt;

        /// <summary>
        /// Row height is tableRect.height / NUM_ROWS; on a 1920x1080 screen that is 885.6 / 30 =
        /// 29.52 px.
        /// </summary>
        const int NUM_ROWS = 30;

        Texture2D headerTexture;

        /// <summary>
        /// Passed to GUI.TextArea through textFieldMaxLen, so longer input is cut off while typing
        /// rather than after saving.
        /// </summary>
        const int EDIT_COMMENT_MAX_STRLEN = 80;

        const int SET_NAME_MAX_STRLEN = 10;

        /// <summary>
        /// Lets GUI.FocusControl target the text area drawn in DrawTextField.
        /// </summary>
        const string TEXT_FIELD_CTRL_NAME = "textfield";
        Texture2D textFieldTexture;

        /// <summary>
        /// Computed once in InitButtons, so download result messages appear just right of the
        /// download button.
        /// </summary>
        Vector2 downloadPopupPos;

        Texture2D popupTexture;

        /// <summary>
        /// These initializers run before the constructor body, so the constructor can already
        /// subscribe through eventBus.
        /// </summary>
        RecordingFileManager recordingFileManager = SingletonMonoBehaviour<RecordingFileManager>.Instance;
        RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;
        RecordingSave recordingSave = SingletonMonoBehaviour<RecordingSave>.Instance;
        PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
        PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        /// <summary>
        /// Built from the screen size at construction time and never updated. At 1920x1080 the
        /// table sits at (192, 108) with a size of 1536x885.6.
        /// </summary>
        readonly Rect tableRect = new Rect(Screen.width * .1f, Screen.height * .1f, Screen.width * .8f, Screen.height * 0.82f);
        readonly Vector2 tablePadding = new Vector2(Screen.width * 0.017f, Screen.height * 0.01f);

        readonly Color HEADER_BAR_COLOR = new Color(.4f, .4f, .4f, 0.9f);
        readonly Rect headerRect = new Rect(Screen.width * 0.1f, Screen.height * 0.05f, Screen.width * 0.8f, Screen.height * 0.05f);

        /// <summary>
        /// At 1080 px height the buttons are 32.4 px tall at y 64.8, ending at 97.2. That fits
        /// inside the header bar, which spans y 54 to 108. The buttons run left to right from 0.105
        /// to 0.895 of the screen width.
        /// </summary>
        static readonly float btnH = Screen.height * .03f;
        static readonly float btnY = Screen.height * .06f;
        readonly Rect btnPlayRect = new Rect(Screen.width * 0.105f, btnY, Screen.width * 0.04f, btnH);
        readonly Rect btnToggleLockRect = new Rect(Screen.width * 0.15f, btnY, Screen.width * 0.04f, btnH);
        readonly Rect btnEditCommentRect = new Rect(Screen.width * 0.195f, btnY, Screen.width * 0.07f, btnH);
        readonly Rect btnDeleteRecRect = new Rect(Screen.width * 0.27f, btnY, Screen.width * 0.04f, btnH);
        readonly Rect btnOpenRecFolderRect = new Rect(Screen.width * 0.315f, btnY, Screen.width * 0.06f, btnH);
        readonly Rect btnSaveLastAttemptRect = new Rect(Screen.width * .38f, btnY, Screen.width * 0.05f, btnH);
        readonly Rect btnRecDownloadRect = new Rect(Screen.width * 0.435f, btnY, Screen.width * 0.075f, btnH);
        readonly Rect btnSetNameRect = new Rect(Screen.width * .515f, btnY, Screen.width * 0.1f, btnH);
        readonly Rect btnRecEnabledRect = new Rect(Screen.width * 0.62f, btnY, Screen.width * 0.09f, btnH);
        readonly Rect btnAutosavePrefRect = new Rect(Screen.width * 0.715f, btnY, Screen.width * 0.09f, btnH);
        readonly Rect btnDeleteUnlockedRect = new Rect(Screen.width * 0.81f, btnY, Screen.width * 0.085f, btnH);

        readonly Color TEXT_FIELD_BG_COLOR = new Color(.35f, .35f, .35f, 1f);
        readonly Color TEXT_FIELD_BORDER_COLOR = Color.white;

        /// <summary>
        /// Spans 0.3 to 0.7 of the screen width, which centers it horizontally.
        /// </summary>
        readonly Rect textFieldRect = new Rect(Screen.width * 0.3f, Screen.height * 0.3f, Screen.width * 0.4f, Screen.height * 0.045f);

        /// <summary>
        /// Set by StartSetName or StartEditComment before the field opens.
        /// </summary>
        int textFieldMaxLen = 0;
        /// <summary>
        /// While CLOSED, DrawTextField draws nothing and the table handles input.
        /// </summary>
        TEXT_FIELD_CONTEXT textFieldContext = TEXT_FIELD_CONTEXT.CLOSED;

        /// <summary>
        /// Counts down once per DrawTextField pass; each pass while it is positive asks for focus
        /// again. Both start methods reset it to 5.
        /// </summary>
        int openTextFieldTimer = 2; // hack to successfully focus on the new TextField which was just shown

        string textFieldStr = "";

        readonly Color POPUP_BG_COLOR = new Color(.35f, .35f, .35f, 1f);
        readonly Color POPUP_BORDER_COLOR = Color.white;
        /// <summary>
        /// Both sides scale with the screen width: at 1920 px wide the popup is 288x76.8.
        /// </summary>
        readonly Vector2 popupRectSize = new Vector2(Screen.width * 0.15f, Screen.width * 0.04f);

        POPUP_CONTEXT popupContext = POPUP_CONTEXT.CLOSED;
        /// <summary>
        /// Set by every popup opener before popupContext leaves CLOSED, so DrawPopup can read
        /// .Value.
        /// </summary>
        Vector2? popupPos = null;

        /// <summary>
        /// Only checked for DOWNLOAD popups; comment and mod popups close on hover changes instead.
        /// </summary>
        DateTime popupCloseTime;

        string popupStr = "";

        /// <summary>
        /// The array order is the display order and the index into each row's values array. The
        /// width ratios add up to 0.765 of the screen width, inside the table's 0.8.
        /// </summary>
        readonly RecordingTableCol[] allColParams =
        {
            new RecordingTableCol() { id = TABLE_COL.PLAYER, stringId = "PMOD_081", screenWidthRatio = .1f },
            new RecordingTableCol() { id = TABLE_COL.LEVEL, stringId = "PMOD_082", screenWidthRatio = .1f },
            new RecordingTableCol() { id = TABLE_COL.CATEGORY, stringId = "PMOD_066", screenWidthRatio = .12f },
            new RecordingTableCol() { id = TABLE_COL.SCORE, stringId = "PMOD_083", screenWidthRatio = .11f },
            new RecordingTableCol() { id = TABLE_COL.DURATION, stringId = "PMOD_084", screenWidthRatio = .07f },
            new RecordingTableCol() { id = TABLE_COL.DATETIME, stringId = "PMOD_085", screenWidthRatio = .1f },
            new RecordingTableCol() { id = TABLE_COL.GAMEPLAY_MODS, stringId = "PMOD_116", screenWidthRatio = .05f },
            new RecordingTableCol() { id = TABLE_COL.COMMENT, stringId = "PMOD_086", screenWidthRatio = .065f },
            new RecordingTableCol() { id = TABLE_COL.LOCKED, stringId = "PMOD_089", screenWidthRatio = .05f },
        };
        /// <summary>
        /// Needed because TABLE_COL is declared alphabetically, not in display order; for example,
        /// SCORE maps to 3 here.
        /// </summary>
        Dictionary<TABLE_COL, int> colIndicesByType = new Dictionary<TABLE_COL, int>();

        /// <summary>
        /// Starts disabled so Unity skips OnGUI until Show. The table's selection callbacks refer
        /// to button fields that InitButtons fills later, which works because those callbacks only
        /// fire after construction.
        /// </summary>
        public RecordingFileUI() : base()
        {
            enabled = false;
            InitTable();
            InitHeaderBar();
            InitEditCommentInput();
            InitPopup();
            InitButtons();
            eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, GetType().ToString(), 0, OnOverworldStart);
        }

        private void OnOverworldStart(StartsMover _)
        {
            // With the selection cleared, the next Show falls through to SelectLastAttemptRow.
            table.ForceDeselect();
        }

        /// <summary>
        /// IMGUI paints in call order, so the text field and popup come last to overlay the table
        /// and buttons.
        /// </summary>
        public void OnGUI()
        {
            if (table == null) return; // an exception occurred during InitTable() so we cannot render the file UI

            DrawHeaderBar();

            table.OnGUI();

            for (int i = 0; i < btnsActiveWithRowSelected.Length; i++) btnsActiveWithRowSelected[i].OnGUI();
            for (int i = 0; i < btnsAlwaysActive.Length; i++) btnsAlwaysActive[i].OnGUI();
            for (int i = 0; i < btnsOther.Length; i++) btnsOther[i].OnGUI();

            DrawTextField();
            DrawPopup();
        }

        public void Show()
        {
            SyncTableData(); // sync the table w/ recording data in case new recordings were saved since the last time the file UI was active
            UpdateButtons(); // sync button data as well
            enabled = true;
            // A sorted column index of -1 means the table is unsorted. In that case it falls back
            // to sorting by date, newest first.
            if (table.GetSortedColIdx() == -1) table.SortRowsByColumn(colIndicesByType[TABLE_COL.DATETIME], false); // if the table sort state is currently "unsorted", then sort by date (initial sort state)
            // A selection that survived Hide gets its row buttons switched back on, since Hide
            // turned them off.
            if (table.GetSelectedRow() != null)
            {
                SetRowButtonsClickable(true, table.GetSelectedRow());
            }
            else
            {
                SelectLastAttemptRow();
            }
        }

        /// <summary>
        /// Selects by guid, which matches the row ids set in MakeHeaderTableRow. Nothing changes if
        /// no recording has been saved yet.
        /// </summary>
        private void SelectLastAttemptRow()
        {
            RecordingDataHeader lastHeader = recordingFileManager.GetLastSavedHeader();
            if (lastHeader == null)
            {
                return;
            }
            table.SelectRowById(lastHeader.guid);
        }

        /// <summary>
        /// Keeps the table selection, so the next Show can restore the row buttons for it.
        /// </summary>
        public void Hide()
        {
            SetRowButtonsClickable(false);
            enabled = false;
        }

        void InitTable()
        {
            int scoreCol;

            // Rows have a fixed size and count, while each column width is its ratio times
            // Screen.width.
            TableAxisDimension y = new FixedAxis(tableRect.height / NUM_ROWS, NUM_ROWS);
            TableAxisDimension x = new VariableAxis(allColParams.Select(cp => cp.screenWidthRatio * Screen.width).ToArray());
            table = new GuiTable(
                tableRect,
                tablePadding,
                y,
                x
            );
            // These callbacks keep the row-dependent buttons and the lock text in step with the
            // selection.
            table.onRowSelect = row =>
            {
                SetRowButtonsClickable(true, row);
            };
            table.onRowDeselect = () =>
            {
                SetRowButtonsClickable(false);
            };
            // Titles are localized once here, so they won't follow a later language change.
            table.SetColTitles(allColParams.Select(cp => PModStrings.GetLocalString(cp.stringId)).ToArray());

            table.onCellHover = OnCellHover;
            table.onCellDehover = OnCellDehover;

            // populate dictionary containing indices of columns indexed by TABLE_COL enum
            for (int i = 0; i < allColParams.Length; i++)
            {
                colIndicesByType[allColParams[i].id] = i;
            }

            // Captured by the lambda below, which indexes each row's values with it.
            scoreCol = colIndicesByType[TABLE_COL.SCORE];
            // Null scores go last in either direction. For example, rows with scores [null, A, B]
            // where A < B come out ascending as [A, B, null] and descending as [B, A, null].
            // Scored rows are ordered by Comparer<AbstractScore>.Default.
            table.customColSorts[scoreCol] = (rows, ascending) =>
            {
                 // we override the default sorting algorithm to comprehend recordings w/ no scores ("incomplete")
                return (ascending ?
                        rows.Where(row => row.values[scoreCol].value != null)
                        .OrderBy(row => (AbstractScore)row.values[scoreCol].value) :
                        rows.Where(row => row.values[scoreCol].value != null)
                        .OrderByDescending(row => (AbstractScore)row.values[scoreCol].value)
                    )
                    .Concat(rows.Where(row => row.values[scoreCol].value == null))
                    .ToList();
            };
        }

        /// <summary>
        /// A null argument rereads the headers through ReadRecordingHeaders. Callers that pass
        /// GetCachedRecordingHeaders skip that read. Null headers are dropped, and SetRows replaces
        /// every row.
        /// </summary>
        void SyncTableData(IEnumerable<RecordingDataHeader> headers = null)
        {
            headers = headers ?? recordingFileManager.ReadRecordingHeaders();
            IEnumerable<TableRow> rows = headers.Where(h => h != null).Select(MakeHeaderTableRow);
            table.SetRows(rows);
        }

        /// <summary>
        /// The row id is the header guid; FindCachedHeaderWithId later uses it to map a row back to
        /// its header.
        /// </summary>
        TableRow MakeHeaderTableRow(RecordingDataHeader header)
        {
            TableRow row = new TableRow()
            {
                id = header.guid,
                values = new TableValue[allColParams.Length]
            };
            WriteValuesToRowArray(header, row.values);
            return row;
        }

        /// <summary>
        /// Unity calls this when the window gains or loses focus. The clipboard can change while
        /// another program has focus, so the download button's colour is refreshed.
        /// </summary>
        void OnApplicationFocus()
        {
            UpdateDownloadButton();
        }

        /// <summary>
        /// Green only when the clipboard holds a well-formed absolute URI. A relative path or null
        /// text fails the check, so the button turns red.
        /// </summary>
        void UpdateDownloadButton()
        {
            string clipboardText = WindowsClipboard.GetText();
            bool clipboardStrIsUri = Uri.IsWellFormedUriString(clipboardText, UriKind.Absolute);
            if (clipboardStrIsUri)
            {
                btnRecDownload.SetTheme(GuiButtonTheme.GREEN);
            }
            else
            {
                btnRecDownload.SetTheme(GuiButtonTheme.RED);
            }
        }

        /// <summary>
        /// The rec-enabled, autosave and set-name buttons start with empty or null text;
        /// UpdateButtons fills it in at the end of this method.
        /// </summary>
        void InitButtons()
        {
            btnPlay = new GuiButton(
                btnPlayRect,
                PModStrings.GetLocalString("PMOD_091"),
                PlayRecording,
                false,
                GuiButtonTheme.GREEN
            );
            btnToggleLock = new GuiButton(
                btnToggleLockRect,
                PModStrings.GetLocalString("PMOD_092"),
                ToggleLock,
                false
            );
            GuiButton btnEditComment = new GuiButton(
                btnEditCommentRect,
                PModStrings.GetLocalString("PMOD_100"),
                StartEditComment,
                false
            );
            btnRecDownload = new GuiButton(
                btnRecDownloadRect,
                PModStrings.GetLocalString("PMOD_101"),
                DownloadClipboardUrl,
                false,
                GuiButtonTheme.RED
            );
            // Placed just right of the download button and vertically centered on it. At
            // 1920x1080: x = 835.2 + 144 + 9.6 = 988.8, and y = (64.8 + 16.2) - 38.4 = 42.6.
            downloadPopupPos = new Vector2
            (
                btnRecDownloadRect.x + btnRecDownloadRect.width + Screen.width * 0.005f,
                (btnRecDownloadRect.y + btnRecDownloadRect.height / 2) - popupRectSize.y / 2
            );
            // Sets the starting theme from whatever is on the clipboard now.
            UpdateDownloadButton();

            GuiButton btnDeleteRec = new GuiButton(
                btnDeleteRecRect,
                PModStrings.GetLocalString("PMOD_114"),
                DeleteSelectedRec,
                true,
                GuiButtonTheme.RED
            );
            GuiButton btnOpenRecFolder = new GuiButton
            (
                btnOpenRecFolderRect,
                PModStrings.GetLocalString("PMOD_093"),
                OpenRecordingFolder,
                false
            );
            GuiButton btnDeleteUnlocked = new GuiButton
            (
                btnDeleteUnlockedRect,
                PModStrings.GetLocalString("PMOD_094"),
                DeleteAllUnlocked,
                true,
                GuiButtonTheme.RED
            );
            btnRecEnabled = new GuiButton(
                btnRecEnabledRect,
                "",
                ToggleRecEnabled,
                false
            );
            btnAutosavePref = new GuiButton(
                btnAutosavePrefRect,
                "",
                AdvanceAutosavePref,
                false
            );
            btnSetName = new GuiButton(
                btnSetNameRect,
                null,
                StartSetName,
                false,
                GuiButtonTheme.GREEN
            );
            btnSaveLastAttempt = new GuiButton(
                btnSaveLastAttemptRect,
                PModStrings.GetLocalString("PMOD_117"),
                SaveLastAttempt,
                false
            );

            // These groupings decide which flags SetRowButtonsClickable and UpdateButtons control.
            btnsActiveWithRowSelected = new GuiButton[] { btnToggleLock, btnEditComment, btnDeleteRec };
            btnsAlwaysActive = new GuiButton[] { btnRecDownload, btnRecEnabled, btnAutosavePref, btnOpenRecFolder, btnDeleteUnlocked, btnSetName };
            btnsOther = new GuiButton[] { btnPlay, btnSaveLastAttempt };

            // Nothing is selected yet, so the row buttons and play start out unclickable.
            SetRowButtonsClickable(false);
            UpdateButtons();
        }

        /// <summary>
        /// The data is checked again at click time, so a stale click does nothing. After writing,
        /// the table is rebuilt from the cached headers and the last saved header is selected. The
        /// button is then re-evaluated from the attempt's savedToFile flag.
        /// </summary>
        void SaveLastAttempt()
        {
            RecordingData data = recordingManager.GetLastUnsavedAttemptData();
            if (data == null || data.savedToFile) return;
            recordingFileManager.WriteRecording(data);
            SyncTableData(recordingFileManager.GetCachedRecordingHeaders());
            SelectLastAttemptRow();
            UpdateSaveLastAttemptButton();
        }

        /// <summary>
        /// With no selection this does nothing. After deletion the rows are rebuilt from the cached
        /// headers, not by reading the folder again.
        /// </summary>
        void DeleteSelectedRec()
        {
            var selectedHeader = SelectedHeader();
            if (selectedHeader == null) return;
            recordingFileManager.DeleteRecording(selectedHeader);
            SyncTableData(recordingFileManager.GetCachedRecordingHeaders());
        }

        /// <summary>
        /// Prefills the current name, or an empty string when none is set. Table input is turned
        /// off so keystrokes reach the field instead of the table.
        /// </summary>
        void StartSetName()
        {
            textFieldStr =
                recordingSave.IsPlayerNameNull() ?
                "" :
                recordingSave.GetPlayerName();
            textFieldContext = TEXT_FIELD_CONTEXT.SET_NAME;
            openTextFieldTimer = 5;
            textFieldMaxLen = SET_NAME_MAX_STRLEN;
            table.handleInput = false;
        }
        /// <summary>
        /// The field closes and table input comes back before the save check, so Escape restores
        /// the table too. An empty entry is stored as null, which sends the button back to its red
        /// prompt state.
        /// </summary>
        void EndSetName(bool save)
        {
            textFieldContext = TEXT_FIELD_CONTEXT.CLOSED;
            table.handleInput = true;
            if (!save) return;
            recordingSave.SetPlayerName(textFieldStr.Length == 0 ? null : textFieldStr);
            UpdateSetNameButton();
        }

        /// <summary>
        /// value holds the raw datum and rendered holds the display text. Because the row is
        /// rewritten in place, ToggleLock and EndEditComment can refresh one row without rebuilding
        /// the table.
        /// </summary>
        void WriteValuesToRowArray(RecordingDataHeader header, TableValue[] values)
        {
            for (int i = 0; i < allColParams.Length; i++)
            {
                switch (allColParams[i].id)
                {
                    case TABLE_COL.PLAYER:
                        {
                            values[i] = new TableValue()
                            {
                                value = header.player,
                                rendered = header.player
                            };
                            break;
                        }
                    case TABLE_COL.LOCKED:
                        {
                            // Stores the bool so the column sorts by lock state, while only locked
                            // rows show a check mark.
                            values[i] = new TableValue()
                            {
                                value = header.doNotDelete,
                                rendered = header.doNotDelete ? "✓" : ""
                            };
                            break;
                        }
                    case TABLE_COL.LEVEL:
                        {
                            var mis = header.runId.mission;
                            values[i] = new TableValue()
                            {
                                value = mis,
                                rendered = PModStrings.GetLocalMissionName(mis)
                            };
                            break;
                        }
                    case TABLE_COL.CATEGORY:
                        {
                            var cat = header.runId.category;
                            values[i] = new TableValue()
                            {
                                value = cat,
                                rendered = PModStrings.GetLocalCategoryBaseName(cat)
                            };
                            break;
                        }
                    case TABLE_COL.SCORE:
                        {
                            // value keeps the score even for an incomplete run, but the text falls
                            // back to a localized string unless the run completed with a score. So
                            // an incomplete run that has a score still sorts among the scored
                            // rows.
                            bool completedLevel = header.completed;
                            AbstractScore score = header.score;
                            values[i] = new TableValue()
                            {
                                value = score,
                                rendered = completedLevel && score != null ? score.ToString() : PModStrings.GetLocalString("PMOD_014")
                            };
                            break;
                        }
                    case TABLE_COL.DURATION:
                        {
                            int ticks = header.ticks;
                            // The raw tick count stays as value so sorting is numeric rather than
                            // by formatted text.
                            values[i] = new TableValue()
                            {
                                value = ticks,
                                rendered = PModStrings.ConvertFramesToString(ticks)
                            };
                            break;
                        }
                    case TABLE_COL.DATETIME:
                        {
                            var time = header.time;
                            // Shows a two-digit year and a 24-hour clock; sorting uses the
                            // DateTime itself.
                            values[i] = new TableValue()
                            {
                                value = time,
                                rendered = time.ToString("MM/dd/yy HH:mm")
                            };
                            break;
                        }
                    case TABLE_COL.COMMENT:
                        {
                            // Only whether a comment exists is stored; OnCellHover fetches the
                            // full text from the header when the check mark is non-empty.
                            string comment = header.comment == null || header.comment.Length == 0 ? "" : "✓";
                            values[i] = new TableValue()
                            {
                                value = comment,
                                rendered = comment
                            };
                            break;
                        }
                    case TABLE_COL.GAMEPLAY_MODS:
                        {
                            // The mod count is the sort value, and a check mark shows only when at
                            // least one mod is present.
                            var len = header.gameplayMods.Length;
                            var rendered = len == 0 ? "" : "✓";
                            values[i] = new TableValue()
                            {
                                value = len,
                                rendered = rendered
                            };
                            break;
                        }
                }
            }
        }

        void InitHeaderBar()
        {
            // The texture is sized to the header rect, so the box style fills it without scaling.
            headerTexture = UnityGUI.CreateSolidTexture(HEADER_BAR_COLOR, (int)headerRect.width, (int)headerRect.height);
        }

        void DrawHeaderBar()
        {
            // A label with empty text simply paints the bar texture.
            GUI.Label(headerRect, "", UnityGUI.GetBoxStyle(headerTexture));
        }

        void InitEditCommentInput()
        {
            textFieldStr = "";
            // Resets the text buffer and builds a bordered background at the text field's pixel
            // size.
            textFieldTexture = UnityGUI.CreateSolidTexture(TEXT_FIELD_BG_COLOR, (int)textFieldRect.width, (int)textFieldRect.height, TEXT_FIELD_BORDER_COLOR);
        }

        void InitPopup()
        {
            popupStr = "";
            popupPos = null;
            // The popup texture has the popup's fixed size, and popupPos is cleared until an
            // opener sets it.
            popupTexture = UnityGUI.CreateSolidTexture(POPUP_BG_COLOR, (int)popupRectSize.x, (int)popupRectSize.y, POPUP_BORDER_COLOR);
        }

        /// <summary>
        /// Download popups expire by time, on the first pass after popupCloseTime. Comment and mod
        /// popups stay until OnCellHover or OnCellDehover closes them.
        /// </summary>
        void DrawPopup()
        {
            if (popupContext == POPUP_CONTEXT.CLOSED) return;
            if (popupContext == POPUP_CONTEXT.DOWNLOAD && DateTime.Now > popupCloseTime)
            {
                popupContext = POPUP_CONTEXT.CLOSED;
                return;
            }
            // Built every pass from the shared texture, with centered, wrapping text.
            GUIStyle pStyle = UnityGUI.GetBoxStyle(popupTexture);
            pStyle.alignment = TextAnchor.MiddleCenter;
            pStyle.wordWrap = true;
            GUI.Label(new Rect(popupPos.Value, popupRectSize), popupStr, pStyle);
        }

        /// <summary>
        /// Hovering a comment or mods cell that shows a check mark opens a popup to the right of
        /// the cell, vertically centered on it. For a cell at y 200 with height 30 on a 1920-wide
        /// screen, the popup's y is 215 - 38.4 = 176.6. Any other hover closes only a comment or
        /// mods popup, so a download message stays visible.
        /// </summary>
        void OnCellHover(TableRow row, int colIdx, Rect hoveredRect)
        {
            RecordingDataHeader header;
            string renderedVal;
            if (row != null)
            {
                if (colIdx == colIndicesByType[TABLE_COL.COMMENT])
                {
                    header = recordingFileManager.FindCachedHeaderWithId(row.id);
                    renderedVal = row.values[colIdx].rendered;
                    if (renderedVal.Length > 0)
                    {
                        popupContext = POPUP_CONTEXT.COMMENT;
                        popupStr = header.comment ?? "";
                        popupPos = new Vector2(hoveredRect.x + hoveredRect.width + Screen.width * 0.005f,
                            (hoveredRect.y + hoveredRect.height / 2) - popupRectSize.y / 2);
                        return;
                    }
                }
                else if (colIdx == colIndicesByType[TABLE_COL.GAMEPLAY_MODS])
                {
                    header = recordingFileManager.FindCachedHeaderWithId(row.id);
                    renderedVal = row.values[colIdx].rendered;
                    if (renderedVal.Length > 0)
                    {
                        // Each mod becomes a display name through GameplayModHelper, and the names
                        // are joined with commas for the popup.
                        var modStrings = header.gameplayMods.Select(GameplayModHelper.GetModName).ToArray();
                        popupContext = POPUP_CONTEXT.GAMEPLAY_MODS;
                        popupStr = string.Join(", ", modStrings);
                        popupPos = new Vector2(hoveredRect.x + hoveredRect.width + Screen.width * 0.005f,
                            (hoveredRect.y + hoveredRect.height / 2) - popupRectSize.y / 2);
                        return;
                    }
                }
            }
            if (popupContext == POPUP_CONTEXT.COMMENT || popupContext == POPUP_CONTEXT.GAMEPLAY_MODS)
            {
                popupContext = POPUP_CONTEXT.CLOSED;
            }
        }

        void OnCellDehover(TableRow row, int colIdx)
        {
            // As on a hover, a download popup is left in place.
            if (popupContext == POPUP_CONTEXT.COMMENT || popupContext == POPUP_CONTEXT.GAMEPLAY_MODS)
            {
                popupContext = POPUP_CONTEXT.CLOSED;
            }
        }

        /// <summary>
        /// Integer division sets the font size; at 1920 px wide that is 38.
        /// </summary>
        GUIStyle GetTextFieldStyle()
        {
            GUIStyle fStyle = UnityGUI.GetBoxStyle(textFieldTexture);
            fStyle.fontSize = Screen.width / 50;
            fStyle.normal.textColor = Color.black;
            fStyle.wordWrap = false;
            return fStyle;
        }

        /// <summary>
        /// Runs before the TextArea is drawn, and e.Use() marks the key event used, so the TextArea
        /// ignores Return and Escape. The current context decides which completion method runs.
        /// </summary>
        void HandleTextFieldInput()
        {
            Event e = Event.current;
            if (e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Return) // saves the input
                {
                    if (textFieldContext == TEXT_FIELD_CONTEXT.EDIT_COMMENT) EndEditComment(true);
                    else if (textFieldContext == TEXT_FIELD_CONTEXT.SET_NAME) EndSetName(true);
                    e.Use();
                }
                else if (e.keyCode == KeyCode.Escape) // discards the input
                {
                    if (textFieldContext == TEXT_FIELD_CONTEXT.EDIT_COMMENT) EndEditComment(false);
                    else if (textFieldContext == TEXT_FIELD_CONTEXT.SET_NAME) EndSetName(false);
                    e.Use();
                }
            }
        }

        /// <summary>
        /// After Return or Escape closes the field, the area is still drawn for the rest of this
        /// pass and disappears on the next one.
        /// </summary>
        void DrawTextField()
        {
            if (textFieldContext == TEXT_FIELD_CONTEXT.CLOSED) return;
            HandleTextFieldInput();
            GUIStyle fStyle = GetTextFieldStyle();
            GUI.SetNextControlName(TEXT_FIELD_CTRL_NAME);
            // The control name set just above lets the focus call below find this area.
            textFieldStr = GUI.TextArea(textFieldRect, textFieldStr, textFieldMaxLen, fStyle);
            if (openTextFieldTimer > 0)
            {
                openTextFieldTimer--;
                GUI.FocusControl(TEXT_FIELD_CTRL_NAME);
            }
        }

        /// <summary>
        /// Prefills the selected recording's stored comment and opens the same text field as
        /// StartSetName, with the comment length limit.
        /// </summary>
        void StartEditComment()
        {
            var row = table.GetSelectedRow();
            if (row == null) return;
            textFieldStr = recordingFileManager.FindCachedHeaderWithId(row.id).comment ?? "";
            textFieldContext = TEXT_FIELD_CONTEXT.EDIT_COMMENT;
            openTextFieldTimer = 5;
            textFieldMaxLen = EDIT_COMMENT_MAX_STRLEN;
            table.handleInput = false;
        }

        /// <summary>
        /// Returns null when no row is selected.
        /// </summary>
        RecordingDataHeader SelectedHeader()
        {
            TableRow row = table.GetSelectedRow();
            return row == null ? null : recordingFileManager.FindCachedHeaderWithId(row.id);
        }

        /// <summary>
        /// On save, the comment is written into the cached header and persisted. The selected row's
        /// comment check mark is then refreshed.
        /// </summary>
        void EndEditComment(bool saveComment)
        {
            textFieldContext = TEXT_FIELD_CONTEXT.CLOSED;
            table.handleInput = true;
            if (!saveComment) return;
            RecordingDataHeader header = SelectedHeader();
            header.comment = textFieldStr;
            recordingFileManager.WriteRecordingHeader(header);
            WriteValuesToRowArray(header, table.GetSelectedRow().values);
        }

        /// <summary>
        /// The autosave button only responds while recording is enabled, so it is refreshed
        /// together with the rec-enabled button. The method ends by refreshing the other
        /// status-dependent buttons.
        /// </summary>
        void UpdateButtons()
        {
            bool recEnabled = recordingSave.GetRecEnabled();
            btnRecEnabled.text = string.Format(PModStrings.GetLocalString("PMOD_099"), PModStrings.GetOnOffString(recEnabled));
            btnRecEnabled.SetTheme(recEnabled ? GuiButtonTheme.GREEN : GuiButtonTheme.RED);

            REC_AUTOSAVE_PREF autosavePref = recordingSave.GetAutosavePref();
            btnAutosavePref.isClickable = recEnabled; // disable if rec is off
            btnAutosavePref.text = string.Format(PModStrings.GetLocalString("PMOD_096"), RecAutosavePref.PrefToGuiString(autosavePref));
            // Red when autosave is NONE and green for any other preference.
            btnAutosavePref.SetTheme(autosavePref == REC_AUTOSAVE_PREF.NONE ? GuiButtonTheme.RED : GuiButtonTheme.GREEN);

            UpdateSaveLastAttemptButton();
            UpdateSetNameButton();
            UpdateDownloadButton();
        }

        /// <summary>
        /// Clickable only while an attempt exists that hasn't been saved to a file.
        /// </summary>
        void UpdateSaveLastAttemptButton()
        {
            RecordingData data = recordingManager.GetLastUnsavedAttemptData();
            btnSaveLastAttempt.isClickable = data != null && !data.savedToFile;
        }

        void UpdateSetNameButton()
        {
            bool nameIsNull = recordingSave.IsPlayerNameNull();
            btnSetName.SetTheme(nameIsNull ? GuiButtonTheme.RED : GuiButtonTheme.GREEN);
            // With no name set, shows a prompt string; otherwise the name is formatted into
            // another localized string.
            btnSetName.text = nameIsNull ?
                PModStrings.GetLocalString("PMOD_108")
                : string.Format(PModStrings.GetLocalString("PMOD_118"), recordingSave.GetPlayerName());
        }

        /// <summary>
        /// UpdateButtons runs afterwards because the autosave button's clickability depends on this
        /// setting.
        /// </summary>
        void ToggleRecEnabled()
        {
            recordingSave.ToggleRecEnabled();
            UpdateButtons();
        }

        void AdvanceAutosavePref()
        {
            REC_AUTOSAVE_PREF prevPref = recordingSave.GetAutosavePref();
            // RecAutosavePref supplies the preference that follows the current one.
            REC_AUTOSAVE_PREF nextPref = RecAutosavePref.NextGuiPref(prevPref);
            recordingSave.SetAutosavePref(nextPref);
            UpdateButtons();
        }

        /// <summary>
        /// On success the UI is hidden before playback starts. A null result only plays a sound and
        /// leaves the UI open. On an exception the path is logged and the headers are reread from
        /// disk, so the table reflects the files actually present.
        /// </summary>
        void PlayRecording()
        {
            TableRow row = table.GetSelectedRow();
            if (row == null) return;
            RecordingDataHeader info = recordingFileManager.FindCachedHeaderWithId(row.id);
            try
            {
                RecordingData data = recordingFileManager.ReadRecording(info.filePath);
                if (data != null)
                {
                    Hide(); // stop rendering this file UI
                    overworld.PlayRecordingData(data);
                }
                else
                {
                    PModAudio.PlaySFX(SOUND.GAME_BRAKE);
                }
            }
            catch
            {
                string fp = info == null ? "??" : info.filePath;
                DebugUtil.DebugLog(string.Format("Failed to play recording at path: {0}", fp));
                SyncTableData(null);
                PModAudio.PlaySFX(SOUND.GAME_BRAKE);
            }
        }

        /// <summary>
        /// Flips the lock flag and persists it in the header. The lock column and the button text
        /// are then updated to the new state.
        /// </summary>
        void ToggleLock()
        {
            TableRow row = table.GetSelectedRow();
            if (row == null) return;
            RecordingDataHeader header = recordingFileManager.FindCachedHeaderWithId(row.id);
            header.doNotDelete = !header.doNotDelete;
            recordingFileManager.WriteRecordingHeader(header);
            WriteValuesToRowArray(header, row.values);
            SyncLockButtonText(header.doNotDelete);
        }

        void SyncLockButtonText(bool isLocked)
        {
            // Switches between two localized texts depending on the lock state.
            btnToggleLock.text = PModStrings.GetLocalString(isLocked ? "PMOD_109" : "PMOD_092");
        }

        void OpenRecordingFolder()
        {
            // The selected header may be null when no row is selected; OpenRecordingDirectory
            // receives it as it is.
            recordingFileManager.OpenRecordingDirectory(SelectedHeader());
        }

        /// <summary>
        /// The clipboard is checked again at click time, because it may have changed since the
        /// button's colour was set. The callback adds and selects the new row on success. Any
        /// result other than success or duplicate falls to the parse-error message.
        /// </summary>
        void DownloadClipboardUrl()
        {
            string clipboardText = WindowsClipboard.GetText();
            bool clipboardStrIsUri = Uri.IsWellFormedUriString(clipboardText, UriKind.Absolute);
            if (!clipboardStrIsUri)
            {
                StartDownloadPopup(PModStrings.GetLocalString("PMOD_112"));
                return;
            }
            recordingFileManager.DownloadRecording(clipboardText, (dlResult) =>
            {
                switch (dlResult.type)
                {
                    case DOWNLOAD_REC_RESULT.SUCCESS:
                        table.AddRow(MakeHeaderTableRow(dlResult.header));
                        table.SelectRowById(dlResult.header.guid);
                        StartDownloadPopup(PModStrings.GetLocalString("PMOD_111"));
                        break;
                    case DOWNLOAD_REC_RESULT.DUPLICATE:
                        StartDownloadPopup(PModStrings.GetLocalString("PMOD_113"));
                        break;
                    case DOWNLOAD_REC_RESULT.PARSE_ERROR:
                    default:
                        StartDownloadPopup(PModStrings.GetLocalString("PMOD_115"));
                        break;
                }
            });
        }

        /// <summary>
        /// The message closes on the first DrawPopup pass after four seconds have passed.
        /// </summary>
        void StartDownloadPopup(string str)
        {
            popupContext = POPUP_CONTEXT.DOWNLOAD;
            popupStr = str;
            popupPos = downloadPopupPos;
            popupCloseTime = DateTime.Now.AddSeconds(4);
        }

        /// <summary>
        /// The table is rebuilt by rereading the headers from disk, not from the cache.
        /// </summary>
        void DeleteAllUnlocked()
        {
            recordingFileManager.DeleteAllUnsavedRecordings();
            SyncTableData(null);
        }

        /// <summary>
        /// Play also requires gameplay.isAfterFirstAttempt, while the other row buttons follow the
        /// flag directly. Passing clickable without a row leaves the lock text unchanged.
        /// </summary>
        void SetRowButtonsClickable(bool clickable, TableRow row = null)
        {
            int i;
            for (i = 0; i < btnsActiveWithRowSelected.Length; i++) btnsActiveWithRowSelected[i].isClickable = clickable;
            btnPlay.isClickable = clickable && gameplay.isAfterFirstAttempt; // even if we clicked a row, we should check if we are the first attempt of a run in case we respawned in a stage w/ a saved recording
            if (clickable && row != null)
            {
                RecordingDataHeader header = recordingFileManager.FindCachedHeaderWithId(row.id);
                if (header != null)
                {
                    SyncLockButtonText(header.doNotDelete);
                }
            }
        }

        /// <summary>
        /// Declared alphabetically; column positions come from allColParams through
        /// colIndicesByType, so this order has no effect on the layout.
        /// </summary>
        enum TABLE_COL
        {
            CATEGORY,
            COMMENT,
            DATETIME,
            DURATION,
            GAMEPLAY_MODS,
            LEVEL,
            LOCKED,
            PLAYER,
            SCORE,
        }

        /// <summary>
        /// Decides which completion method Return and Escape call; CLOSED hides the field.
        /// </summary>
        enum TEXT_FIELD_CONTEXT
        {
            CLOSED,
            SET_NAME,
            EDIT_COMMENT
        }

        /// <summary>
        /// Only DOWNLOAD has a timeout; COMMENT and GAMEPLAY_MODS follow hover changes.
        /// </summary>
        enum POPUP_CONTEXT
        {
            CLOSED,
            COMMENT,
            DOWNLOAD,
            GAMEPLAY_MODS,
        }

        /// <summary>
        /// Describes one column: its identity, the localized title id, and its width as a share of
        /// the screen width.
        /// </summary>
        struct RecordingTableCol
        {
            public TABLE_COL id;
            public string stringId;
            public float screenWidthRatio;
        }
    }
}
