/*
 * Draws a sortable, scrollable table of the active props over the screen while noclip is on, using
 * Unity's immediate-mode GUI. NoclipObjectList defines its columns as ObjectListColumn values,
 * builds rendered rows from the global prop list in Init and on each area change, and on every
 * OnGUI call reads the mouse, updates the cursor, the sort or the followed prop, and then draws
 * the page that starts at the cursor. Init must run before anything is drawn, because it creates
 * the textures, columns and rects, and OnGUI returns early while the columns are null.
 * NoclipSpeedIndicator draws a bar whose fill callers set, and it hides three seconds after the
 * last update. WindowsCursor wraps the Win32 calls that get and set the cursor position.
 */
using PMod.Simulation;
using PMod.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PMod.Gameplay.Noclip
{
    /// <summary>
    /// Row 0 of the table is the header, and screen rows 1 to 34 show allRows entries starting at
    /// index cursor.
    /// </summary>
    class NoclipObjectList : SingletonMonoBehaviour<NoclipObjectList>
    {
        /// <summary>
        /// While this is true, the constructor deactivates the GameObject without subscribing to
        /// events, and Init returns before building any layout.
        /// </summary>
        public static bool DISABLE_OBJECT_LIST = true;

        /// <summary>
        /// These static fields read each singleton's Instance once, when the class is first
        /// initialised, and then keep that object.
        /// </summary>
        private static PModGameplay gameplay = PModGameplay.Instance;
        private static GlobalWork gWork = GlobalWork.Instance;
        private static UIHelper ui = UIHelper.Instance;
        private static NoclipModeManager noclipModeManager = NoclipModeManager.Instance;
        private static EventBus eventBus = EventBus.Instance;
        private static SimulationMemory simMemory = SimulationMemory.Instance;

        // Resources.
        private Texture2D backgroundTexture, entryTexture, hoveredEntryTexture, followedEntryTexture, scrollBoxTexture;

        // Dimensions.
        private const int SMALL_FONT_SIZE = 11;
        private const int FONT_SIZE = 14;
        /// <summary>
        /// Counts the header row as well, so 34 data rows are visible at once.
        /// </summary>
        private const int ROWS = 35;
        /// <summary>
        /// Wheel ticks less than 100 ms apart build a combo, and from the fourth tick in a combo
        /// onward each scroll step is multiplied by 4.
        /// </summary>
        private const int COMBO_SCROLL_THRESHOLD = 3;
        private const int COMBO_SCROLL_SPEED_MULTIPLIER = 4;
        private readonly TimeSpan COMBO_SCROLL_BREAK = TimeSpan.FromMilliseconds(100);
        private Rect backgroundRect;
        /// <summary>
        /// Each rowRects entry spans the table width and each colRects entry spans its full height;
        /// hovering is found by testing these separately. entryRects holds (ROWS - 1) * cols data
        /// cells in row-major order, the same order in which DrawTableEntries consumes them.
        /// </summary>
        private Rect[] rowRects, colRects, headerRects, entryRects;
        private Rect scrollBoxRect;
        /// <summary>
        /// Set to 1% of the screen width; it is used for the row height and the scroll box
        /// geometry.
        /// </summary>
        private int tablePadding;

        // State.
        private int numObjects;
        /// <summary>
        /// Index in allRows of the first data row shown; ChangeCursor keeps it between 0 and max(0,
        /// numObjects - 34).
        /// </summary>
        private int cursor = 0;
        private ObjectListRow[] allRows;
        private ObjectListColumn[] allColumns;
        private int cols;
        /// <summary>
        /// -1 means the mouse is outside every row or column rect; row 0 is the header.
        /// </summary>
        private int hoveredRow = -1, hoveredCol = -1;
        private bool isTableHovered = false;
        private int sortedColIdx = 0;
        private bool sortedAscending = true;
        /// <summary>
        /// Set when the game is quit from the pause menu, and cleared again only by Init.
        /// </summary>
        private bool forceHide = false;
        private DateTime lastScrollTime = DateTime.MinValue;
        private int scrollCombo = 0;

        public NoclipObjectList()
        {
            if (DISABLE_OBJECT_LIST)
            {
                gameObject.SetActive(false);
                enabled = false;
                return;
            }

            // Both handlers are registered under the full type name as key.
            var key = GetType().ToString();
            eventBus.On(VOID_EVENT.GAME_AREA_CHANGED, key, 0, SyncObjectListData);
            eventBus.On(VOID_EVENT.GAME_QUIT_FROM_PAUSE, key, 0, OnQuitFromPause);
        }

        private void OnQuitFromPause()
        {
            forceHide = true;
        }

        /// <summary>
        /// Places the table at 55% and 12% of the screen, sized 40% by 80%. On a 1920x1080 screen
        /// that is x 1056, y 129, 768 by 864, with a padding of 19. The order matters: the columns
        /// need the width, the rects need the column count and widths, and building the rows needs
        /// the columns.
        /// </summary>
        public void Init()
        {
            if (DISABLE_OBJECT_LIST)
            {
                return;
            }
            forceHide = false;
            int tableX = (int)(Screen.width * 0.55f);
            int tableY = (int)(Screen.height * 0.12f);
            var tableWidth = (int)(Screen.width * 0.4f);
            var tableHeight = (int)(Screen.height * 0.8f);
            tablePadding = Screen.width / 100;
            InitGuiTextures(tableWidth, tableHeight);
            InitObjectListColumns(tableWidth);
            InitGuiRects(tableX, tableY, tableWidth, tableHeight);
            SyncObjectListData();
        }

        /// <summary>
        /// Rebuilds every row, then calls ChangeCursor(0), which leaves the cursor where it was but
        /// clamps it to the new object count.
        /// </summary>
        private void SyncObjectListData()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            allRows = ComputeObjectListData().ToArray();
            ChangeCursor(0);
        }

        /// <summary>
        /// Every texture is a single colour. The entry texture has alpha 0, so cells that are not
        /// highlighted show the table background through them.
        /// </summary>
        private void InitGuiTextures(int tableWidth, int tableHeight)
        {
            backgroundTexture = UnityGUI.CreateSolidTexture(new Color(0.5f, 0.5f, 0.5f, 0.7f), tableWidth, tableHeight);
            entryTexture = UnityGUI.CreateSolidTexture(new Color(0.5f, 0.5f, 0.5f, 0f), tableWidth, tableHeight);
            hoveredEntryTexture = UnityGUI.CreateSolidTexture(new Color(0.7f, 0.7f, 0.7f, 0.5f), tableWidth, tableHeight);
            followedEntryTexture = UnityGUI.CreateSolidTexture(new Color(0.3f, 0.3f, 0.3f, 0.5f), tableWidth, tableHeight);
            scrollBoxTexture = UnityGUI.CreateSolidTexture(new Color(0.3f, 0.3f, 0.3f, 1f), 50, 50);
        }

        /// <summary>
        /// Column widths are multiples of 1% of the table width. With a 768-pixel table, charWidth
        /// is 7.68, so the ID column is 61.44, which ObjectListColumn truncates to 61.
        /// Convert.ChangeType lets both renderers accept any boxed numeric type: renderMonoStat
        /// blanks -1 and renderMonoLink blanks 0.
        /// </summary>
        private void InitObjectListColumns(int tableWidth)
        {
            Func<IComparable, string> renderMonoStat = (IComparable v) =>
            {
                var monoStat = (short)Convert.ChangeType(v, typeof(short));
                return monoStat == -1 ? "" : monoStat.ToString();
            };

            Func<IComparable, string> renderMonoLink = (IComparable v) =>
            {
                var monoLink = (ushort)Convert.ChangeType(v, typeof(ushort));
                return monoLink == 0 ? "" : monoLink.ToString();
            };

            var charWidth = tableWidth * 0.01f;
            this.allColumns = new ObjectListColumn[]
            {
                new ObjectListColumn(name: "ID", width: charWidth * 8, getValue: (AttachableProp prop) => prop.monoControlIndex.ToString("X")),
                new ObjectListColumn(name: "Type", width: charWidth * 8, getValue: (AttachableProp prop) => prop.u16MonoNameIdx),
                new ObjectListColumn(name: "Type Name", width: charWidth * 24, getValue: (AttachableProp prop) => PModStrings.GetLocalPropName(prop.u16MonoNameIdx)),
                new ObjectListColumn(name: "Anim", width: charWidth * 10, getValue: (AttachableProp prop) => prop.s16MonoMoveTypeNo, shouldHideValue: (IComparable v) => (short)v == -1, renderValue: renderMonoStat),
                new ObjectListColumn(name: "Link", width: charWidth * 10, getValue: (AttachableProp prop) => prop.u8MonoLinkActNo, shouldHideValue: (IComparable v) => (ushort)Convert.ChangeType(v, typeof(ushort)) == 0, renderValue: renderMonoLink),
                new ObjectListColumn(name: "flags1", width: charWidth * 10, getValue: (AttachableProp prop) =>
                {
                    // Reads one byte of the prop's control data through a named field descriptor
                    // and shows it in lowercase hex without padding, so 0x0A becomes "a".
                    var byteGetter = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["flags1"];
                    var rawBytes = simMemory.ReadControlPropField(prop.monoControlIndex, byteGetter);
                    return Convert.ToString(rawBytes[0], 16);
                }),
                new ObjectListColumn(name: "flags2", width: charWidth * 10, getValue: (AttachableProp prop) =>
                {
                    var byteGetter = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["flags2"];
                    var rawBytes = simMemory.ReadControlPropField(prop.monoControlIndex, byteGetter);
                    return Convert.ToString(rawBytes[0], 16);
                }),
                new ObjectListColumn(name: "PmotAct", width: charWidth * 12, getValue: (AttachableProp prop) =>
                {
                    var byteGetter = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["pmotActionType"];
                    var rawBytes = simMemory.ReadControlPropField(prop.monoControlIndex, byteGetter);
                    // Returns the raw byte, so this column sorts numerically; rows with a value of
                    // 0 are treated as hidden when sorting.
                    return rawBytes[0];
                }, shouldHideValue: (IComparable v) => (byte)v == 0, renderValue: renderMonoLink),
            };
            cols = allColumns.Length;
        }

        /// <summary>
        /// The row height is (height - padding / 2) / ROWS, using integer division for the
        /// half-padding. With a height of 864 and a padding of 19 this is (864 - 9) / 35 = 24.
        /// Cells start 1% of the screen in from the table corner. The scroll box sits on the right
        /// edge, tablePadding - 4 wide and one and a half rows tall (36 here); only its y changes
        /// later, in DrawScrollBox.
        /// </summary>
        private void InitGuiRects(int tableX, int tableY, int tableWidth, int tableHeight)
        {
            backgroundRect = new Rect(tableX, tableY, tableWidth, tableHeight);

            var rowHeight = (int)(backgroundRect.height - tablePadding / 2) / ROWS;
            var startX = (int)backgroundRect.x + Screen.width / 100;
            var startY = (int)backgroundRect.y + Screen.height / 100;

            rowRects = new Rect[ROWS];
            headerRects = new Rect[cols];
            entryRects = new Rect[(ROWS - 1) * cols];
            scrollBoxRect = new Rect(tableX + tableWidth - tablePadding / 2, tableY + 2, tablePadding - 4, rowHeight * 3 / 2);

            int idx = 0;

            // Entry cells.
            for (int rowIdx = 0, y = startY; rowIdx < ROWS; rowIdx++)
            {
                int x = startX;
                rowRects[rowIdx] = new Rect(startX, y, backgroundRect.width, rowHeight);
                for (int colIdx = 0; colIdx < cols; colIdx++)
                {
                    var width = allColumns[colIdx].width;
                    var isHeader = rowIdx == 0;
                    if (isHeader)
                    {
                        headerRects[colIdx] = new Rect(x, y, width, rowHeight);
                    }
                    else
                    {
                        entryRects[idx++] = new Rect(x, y, width, rowHeight);
                    }
                    x += width;
                }
                y += rowHeight;
            }

            // Column cells.
            colRects = new Rect[cols];
            var posX = startX;
            for (int colIdx = 0; colIdx < cols; colIdx++)
            {
                var width = allColumns[colIdx].width;
                colRects[colIdx] = new Rect(posX, startY, width, backgroundRect.height);
                posX += width;
            }
        }

        /// <summary>
        /// Skips null slots and slots whose activeProp flag is false. Every cell is rendered once
        /// here and wrapped in black colour markup, so the text shown is a snapshot taken at sync
        /// time. Sorting, by contrast, calls getValue again.
        /// </summary>
        IEnumerable<ObjectListRow> ComputeObjectListData()
        {
            var allRows = new List<ObjectListRow>();

            Func<string, string> renderColor = (string str) => PModStrings.AddColor(Colors.BLACK, str);

            // Compute row data.
            for (int i = 0; i < gWork.listProp.Length; i++)
            {
                var prop = gWork.listProp[i];
                if (prop == null || !gWork.activeProp[i])
                {
                    continue;
                }
                var entries = new string[cols];
                for (int j = 0; j < cols; j++)
                {
                    entries[j] = renderColor(allColumns[j].RenderValue(prop));
                }
                var row = new ObjectListRow
                {
                    entries = entries,
                    prop = prop,
                };
                allRows.Add(row);
            }
            // numObjects controls the cursor clamp and the scroll box position.
            numObjects = allRows.Count;
            sortedColIdx = 0;
            sortedAscending = true;
            return allRows;
        }

        public bool IsTableHovered()
        {
            return isTableHovered;
        }

        // Offset the cursor from the given prop.
        public void CenterOnProp(AttachableProp prop)
        {
            for (int i = 0; i < allRows.Length; i++)
            {
                var rowProp = allRows[i].prop;
                if (prop == rowProp)
                {
                    ChangeCursor(delta: i - 17 - cursor);
                    break;
                }
            }
        }

        // Hack: use the Unity GUI to draw the table because I don't know how
        //       to do so in the built-in UI system.
        public void OnGUI()
        {
            // Nothing is drawn while the list is force-hidden, noclip is off, the game is paused,
            // Init hasn't built the columns, or the component is disabled.
            if (forceHide || !gameplay.IsNoclipActive() || gameplay.isPaused || allColumns == null || !enabled)
            {
                return;
            }

            GUI.Box(backgroundRect, "", GetBackgroundStyle()); // background

            // Input is handled before the entries are drawn, so hover highlighting and scrolling
            // take effect in the same event.
            HandleInput();
            DrawTableEntries();
            DrawScrollBox();
        }

        private void HandleInput()
        {
            // Input.mousePosition has its origin at the bottom left, while GUI rects use the top
            // left, so y is flipped.
            Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            hoveredRow = ComputeHoveredRowIdx(mousePos);
            hoveredCol = ComputeHoveredColIdx(mousePos);
            isTableHovered = hoveredRow >= 0 && hoveredCol >= 0;

            var ev = Event.current;

            // Scrolling works only over data rows. Each tick moves delta * 34 / 2 rows: 17 for a
            // normal tick, and 68 once the combo multiplier turns delta into 4.
            if (ev.type == EventType.ScrollWheel && hoveredRow >= 1 && hoveredCol >= 0)
            {
                int delta = ev.delta.y > 0 ? 1 : -1;

                // Track scrolling combo.
                var now = DateTime.Now;
                // A tick that comes 100 ms or more after the previous one restarts the combo at 1;
                // the multiplier applies only when the combo exceeds 3.
                if (now - lastScrollTime < COMBO_SCROLL_BREAK)
                {
                    scrollCombo++;
                    if (scrollCombo > COMBO_SCROLL_THRESHOLD)
                    {
                        delta *= COMBO_SCROLL_SPEED_MULTIPLIER;
                    }
                }
                else
                {
                    scrollCombo = 1;
                }
                lastScrollTime = now;
                ChangeCursor(delta * (ROWS - 1) / 2);
                // Marks the event as used so other GUI code in this event doesn't act on the same
                // wheel tick.
                ev.Use();
                return;
            }

            if (ev.type == EventType.MouseDown && isTableHovered)
            {
                if (hoveredRow > 0)
                {
                    // Clicked on a row, jump to object in noclip
                    var rowIdx = cursor + hoveredRow - 1;
                    if (rowIdx < allRows.Length)
                    {
                        OnObjectRowClick(rowIdx);
                    }
                }
                else
                {
                    // Clicked on header, sort table by this column
                    var colIdx = -1;
                    for (int i = 0; i < headerRects.Length; i++)
                    {
                        if (headerRects[i].Contains(mousePos))
                        {
                            colIdx = i;
                            break;
                        }
                    }
                    if (sortedColIdx == colIdx)
                    {
                        SortRowsByColumn(colIdx: colIdx, sortAscending: !sortedAscending);
                    }
                    else
                    {
                        SortRowsByColumn(colIdx: colIdx, sortAscending: true);
                    }
                }
            }
        }

        /// <summary>
        /// The loop stops at the first screen row beyond the end of allRows. Data cells take
        /// entryRects in order, and the header row doesn't advance entryRectIndex. The followed
        /// prop's style overrides the hover style.
        /// </summary>
        private void DrawTableEntries()
        {
            GUIStyle labelStyle = GetTextStyle();
            GUIStyle hoveredLabelStyle = GetHoveredTextStyle();
            GUIStyle followedLabelStyle = GetFollowedObjectTextStyle();
            int entryRectIndex = 0;

            // Rows past the last object are left empty.
            for (int rowIdx = 0; rowIdx < ROWS && cursor + rowIdx - 1 < allRows.Length; rowIdx++)
            {
                ObjectListRow? row = rowIdx > 0 ? allRows[cursor + rowIdx - 1] : (ObjectListRow?)null;

                int colIdx = 0;
                for (; colIdx < cols; colIdx++)
                {
                    Rect rect;
                    string text;
                    bool isHeader = rowIdx == 0;
                    if (isHeader)
                    {
                        rect = headerRects[colIdx];
                        text = allColumns[colIdx].renderedName;
                        if (colIdx == sortedColIdx)
                        {
                            var mark = sortedAscending ? " ↑" : " ↓";
                            text += $"<color=blue>{mark}</color>";
                        }
                        bool isHovered = hoveredRow == 0 && hoveredCol == colIdx;
                        GUI.Label(rect, text, isHovered ? hoveredLabelStyle : labelStyle);
                        continue;
                    }
                    rect = entryRects[entryRectIndex++];
                    text = row.Value.entries[colIdx];
                    bool isRowHovered = rowIdx == hoveredRow;
                    GUIStyle style;
                    // Props are matched by control index rather than by reference. When nothing is
                    // focused, the null-conditional yields null, the comparison is false, and the
                    // row is not highlighted.
                    bool isFocused =
                        row.Value.prop.monoControlIndex == noclipModeManager.FocusedProp()?.monoControlIndex;
                    if (isFocused)
                    {
                        style = followedLabelStyle;
                    }
                    else if (isRowHovered)
                    {
                        style = hoveredLabelStyle;
                    }
                    else
                    {
                        style = labelStyle;
                    }

                    if (allColumns[colIdx].name == "Name" && text.Length > 38)
                    {
                        text = $"<size=12>{text}</size>";
                    }
                    GUI.Label(rect, text, style);
                }
            }
        }

        /// <summary>
        /// The box moves in proportion to cursor / (numObjects - 34). At cursor 0 its bottom edge
        /// is 2 * padding below the table top, and at the maximum cursor it is at the table bottom.
        /// Example: with 100 objects, a height of 864 and a padding of 19, cursor 33 puts the
        /// bottom edge at top + 864 - 826 * 33 / 66 = top + 451.
        /// </summary>
        private void DrawScrollBox()
        {
            var moveWindow = numObjects - ROWS + 1;
            var scrollBoxTop = backgroundRect.y + backgroundRect.height - (backgroundRect.height - tablePadding * 2) * (moveWindow - cursor) / moveWindow;
            scrollBoxRect.y = scrollBoxTop - scrollBoxRect.height;
            GUI.Box(scrollBoxRect, "", GetScrollBoxStyle()); // background
        }

        /// <summary>
        /// Each style getter builds a new GUIStyle from the skin's box style on every call and
        /// swaps in this class's texture.
        /// </summary>
        private GUIStyle GetBackgroundStyle()
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.normal.background = backgroundTexture;
            return style;
        }

        private GUIStyle GetScrollBoxStyle()
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.normal.background = scrollBoxTexture;
            return style;
        }

        /// <summary>
        /// The padding is zero so the text fills its cell, and it is anchored at the upper left to
        /// line up with the header.
        /// </summary>
        private GUIStyle GetTextStyle(bool smallFont = false)
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.fontSize = smallFont ? SMALL_FONT_SIZE : FONT_SIZE;
            style.normal.background = entryTexture;
            style.alignment = TextAnchor.UpperLeft;
            style.padding = new RectOffset(0, 0, 0, 0);
            return style;
        }

        /// <summary>
        /// The bold text and the lighter texture mark the row under the mouse.
        /// </summary>
        private GUIStyle GetHoveredTextStyle()
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.fontSize = FONT_SIZE;
            style.normal.background = hoveredEntryTexture;
            style.alignment = TextAnchor.UpperLeft;
            style.fontStyle = FontStyle.Bold;
            style.padding = new RectOffset(0, 0, 0, 0);
            return style;
        }

        /// <summary>
        /// The darker texture and bold text mark the prop that noclip is following, and take
        /// priority over the hover style.
        /// </summary>
        private GUIStyle GetFollowedObjectTextStyle()
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.fontSize = FONT_SIZE;
            style.normal.background = followedEntryTexture;
            style.alignment = TextAnchor.UpperLeft;
            style.fontStyle = FontStyle.Bold;
            style.padding = new RectOffset(0, 0, 0, 0);
            return style;
        }

        private void ChangeCursor(int delta)
        {
            // Clamps the cursor so the last page is full. The upper bound is the number of data
            // rows that don't fit in the 34 visible ones, or 0 when all fit. With 100 objects it
            // is 66, and the visible rows are then 66 to 99.
            cursor = Mathf.Clamp(value: cursor + delta, min: 0, max: Mathf.Max(0, numObjects - ROWS + 1));
        }

        /// <summary>
        /// Points the camera at the prop, passing its s32KataCatchDiameter divided by 200 as
        /// LookAtPoint's second argument, and then follows the prop.
        /// </summary>
        private void OnObjectRowClick(int rowIdx)
        {
            var prop = allRows[rowIdx].prop;
            noclipModeManager.LookAtPoint(prop.position, prop.s32KataCatchDiameter / 200f);
            noclipModeManager.FollowObject(prop);
        }

        /// <summary>
        /// When the column has a hide test, rows it flags are moved to the end in their current
        /// relative order, whatever the direction. For example, Anim values -1, 3, 1 sort ascending
        /// as 1, 3, -1 and descending as 3, 1, -1. OrderBy is stable, so ties keep their previous
        /// order. Values are read again through getValue, not taken from the rendered text.
        /// </summary>
        private void SortRowsByColumn(int colIdx, bool sortAscending)
        {
            var col = allColumns[colIdx];
            IEnumerable<ObjectListRow> allRowsSorted = allRows;
            IEnumerable<ObjectListRow> hiddenRows = new ObjectListRow[] { };
            if (col.shouldHideValue != null)
            {
                // Grouping on a boolean gives at most two groups: the true group holds the hidden
                // rows and the false group holds the rows to sort.
                var groups = allRows.GroupBy(row => col.shouldHideValue(col.getValue(row.prop)));
                allRowsSorted = new ObjectListRow[] { };
                foreach (var group in groups)
                {
                    if (group.Key)
                    {
                        hiddenRows = group.ToList();
                        continue;
                    }
                    allRowsSorted = group.ToList();
                }
            }
            if (sortAscending)
            {
                allRowsSorted = allRowsSorted.OrderBy((row) => allColumns[colIdx].getValue(row.prop));
            }
            else
            {
                allRowsSorted = allRowsSorted.OrderByDescending((row) => allColumns[colIdx].getValue(row.prop));
            }
            allRows = allRowsSorted.Concat(hiddenRows).ToArray();
            sortedColIdx = colIdx;
            sortedAscending = sortAscending;
        }

        /// <summary>
        /// Returns the first row rect that contains the point, or -1.
        /// </summary>
        private int ComputeHoveredRowIdx(Vector2 mousePos)
        {
            for (int i = 0; i < ROWS; i++)
            {
                if (rowRects[i].Contains(mousePos))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same as the row test, but across the full-height column rects.
        /// </summary>
        private int ComputeHoveredColIdx(Vector2 mousePos)
        {
            for (int i = 0; i < cols; i++)
            {
                if (colRects[i].Contains(mousePos))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    class NoclipGuideEditor
    {
        public NoclipGuideEditor()
        {
        }
    }

    /// <summary>
    /// Layout and textures are computed once, from the screen size at construction.
    /// </summary>
    class NoclipSpeedIndicator : SingletonMonoBehaviour<NoclipSpeedIndicator>
    {
        private const int FRONT_PADDING = 3;
        private const int BACK_PADDING = 3;
        private const int MIN_WIDTH = 6;
        private const string TEXT = "<color=black>Speed</color>";

        private readonly Color OUTER_BG_COLOR = new Color(0.8f, 0.8f, 0.8f, 1f);
        private readonly Color INNER_BG_COLOR = new Color(0.4f, 0.4f, 0.4f, 1f);
        private readonly Color INDICATOR_COLOR = new Color(0.9f, 0.4f, 0.4f, 1f);
        private readonly TimeSpan VISIBLE_DURATION = TimeSpan.FromSeconds(3);

        private DateTime lastUpdated = DateTime.MinValue;

        private Texture2D outerBgTexture, innerBgTexture, indicatorTexture, textTexture;
        private Rect outerBgRect, innerBgRect, indicatorRect, textRect;
        private int fontSize;

        public NoclipSpeedIndicator()
        {
            InitRects();
            InitTextures();
        }

        /// <summary>
        /// The width runs from MIN_WIDTH at ratio 0 to the full inner width at ratio 1. On a
        /// 1920-pixel-wide screen the inner width is 186, so a ratio of 0.5 gives 6 + 180 * 0.5 =
        /// 96.
        /// </summary>
        public void UpdateIndicatorRatio(float indicatorRatio)
        {
            lastUpdated = DateTime.Now;
            indicatorRect.width = (MIN_WIDTH) + (innerBgRect.width - MIN_WIDTH) * indicatorRatio;
        }

        /// <summary>
        /// lastUpdated starts at DateTime.MinValue, so the bar stays hidden until the first
        /// UpdateIndicatorRatio call, and again from three seconds after the latest one.
        /// </summary>
        public void OnGUI()
        {
            var timeSinceUpdated = DateTime.Now - lastUpdated;
            if (timeSinceUpdated > VISIBLE_DURATION)
            {
                return;
            }
            GUI.Box(outerBgRect, "", UnityGUI.GetBoxStyle(outerBgTexture));
            GUI.Box(innerBgRect, "", UnityGUI.GetBoxStyle(innerBgTexture));
            GUI.Box(indicatorRect, "", UnityGUI.GetBoxStyle(indicatorTexture));
            GUI.Label(textRect, TEXT, GetTextStyle());
        }

        /// <summary>
        /// The outer box sits at 5% and 92% of the screen and measures 10% by 4%. The inner box is
        /// inset by 3 pixels on each side, and the label covers the inner box. At 1080 pixels high
        /// the font size is 27.
        /// </summary>
        private void InitRects()
        {
            outerBgRect = new Rect(Screen.width * 0.05f, Screen.height * 0.92f,
                Screen.width * 0.1f, Screen.height * 0.04f);
            innerBgRect = new Rect(
                x: outerBgRect.x + FRONT_PADDING,
                y: outerBgRect.y + BACK_PADDING,
                width: outerBgRect.width - FRONT_PADDING * 2,
                height: outerBgRect.height - BACK_PADDING * 2);
            indicatorRect = new Rect(
                x: innerBgRect.x,
                y: innerBgRect.y,
                width: 0,
                height: innerBgRect.height);
            textRect = innerBgRect;
            fontSize = Screen.height / 40;
        }

        private void InitTextures()
        {
            outerBgTexture = UnityGUI.CreateSolidTexture(OUTER_BG_COLOR, (int)outerBgRect.width, (int)outerBgRect.height);
            innerBgTexture = UnityGUI.CreateSolidTexture(INNER_BG_COLOR, (int)innerBgRect.width, (int)innerBgRect.height);
            indicatorTexture = UnityGUI.CreateSolidTexture(INDICATOR_COLOR, (int)innerBgRect.width, (int)innerBgRect.height);
            // A transparent texture, so the label draws only its text over the bar.
            textTexture = UnityGUI.CreateSolidTexture(new Color(0, 0, 0, 0), (int)innerBgRect.width, (int)innerBgRect.height);
        }

        private GUIStyle GetTextStyle()
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.fontSize = fontSize;
            style.normal.background = textTexture;
            style.alignment = TextAnchor.MiddleCenter;
            style.padding = new RectOffset(0, 0, 0, 0);
            return style;
        }
    }

    /// <summary>
    /// getValue returns an IComparable that is used both to sort and to render. renderValue
    /// defaults to ToString, the width is truncated to whole pixels, and the header text is
    /// prepared once as bold black rich text.
    /// </summary>
    class ObjectListColumn
    {
        public string name;
        public Func<AttachableProp, IComparable> getValue;
        public Func<IComparable, string> renderValue;
        public int width;
        public Func<IComparable, bool> shouldHideValue;

        public string renderedName;

        public ObjectListColumn(string name, float width, Func<AttachableProp, IComparable> getValue, Func<IComparable, string> renderValue = null, Func<IComparable, bool> shouldHideValue = null)
        {
            this.name = name;
            this.getValue = getValue;
            this.width = (int)width;
            this.renderValue = renderValue ?? ((IComparable obj) => obj.ToString());
            this.shouldHideValue = shouldHideValue;

            this.renderedName = RenderName(name);
        }

        private static string RenderName(string name)
        {
            return $"<b><color=black>{name}</color></b>";
        }

        /// <summary>
        /// Formats the prop's current value for display in this column.
        /// </summary>
        public string RenderValue(AttachableProp prop)
        {
            return renderValue(getValue(prop));
        }
    }

    /// <summary>
    /// Calls the Win32 user32 functions GetCursorPos and SetCursorPos through P/Invoke, using
    /// screen coordinates.
    /// </summary>
    internal static class WindowsCursor
    {
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out CursorPoint point);

        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);

        public static CursorPoint GetCursorPos()
        {
            CursorPoint point = new CursorPoint();
            GetCursorPos(out point);
            return point;
        }

        public static void SetCursorPos(CursorPoint point)
        {
            SetCursorPos(point.x, point.y);
        }

        /// <summary>
        /// Sequential layout with two 32-bit ints matches the Win32 POINT structure that
        /// GetCursorPos fills through its out parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CursorPoint
        {
            public int x;
            public int y;

            public override string ToString()
            {
                return $"({x},{y})";
            }
        }
    }

}
