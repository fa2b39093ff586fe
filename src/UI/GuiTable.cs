using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using static PMod.Debug.DebugUtil;

namespace PMod.UI
{
    /// <summary>
    /// Immediate-mode table drawn from OnGUI each frame. Row 0 is a fixed header of column titles;
    /// the remaining numRows - 1 rows show a window into rows starting at cursor.
    /// </summary>
    class GuiTable
    {
        /* fields */

        #region public_fields

        public bool valid = true;

        /// <summary>
        /// When false, OnGUI draws nothing and input is not handled.
        /// </summary>
        public bool enabled = true;

        public bool handleInput = true;

        /// <summary>
        /// Raised with the row object when a click lands on a data row that holds data.
        /// </summary>
        public Action<TableRow> onRowSelect;
        /// <summary>
        /// Raised on ForceDeselect, and when a click lands on an empty visible row past the last
        /// data row.
        /// </summary>
        public Action onRowDeselect;

        // use these to draw hover tooltips and the like
        public Action<TableRow, int, Rect> onCellHover;
        /// <summary>
        /// Receives the row and column that were hovered before the move. The row can be null when
        /// that position held no data.
        /// </summary>
        public Action<TableRow, int> onCellDehover;

        // Dictionary mapping an int (index of columnn to be sorted into the Table.rows list)
        // to a method/lambda/etc that accepts 2 args: List<TableRow>, bool. The list is the Table.rows
        // at the time of the sort request, and the bool is true if we're sorting in ascending order
        public Dictionary<int, Func<List<TableRow>, /*sortAscending:*/ bool, List<TableRow>>> customColSorts;


        #endregion

        #region private_fields

        /// <summary>
        /// Screen-space area in GUI coordinates (origin at top-left), read once by InitGui.
        /// Changing it later has no effect until InitGui runs again.
        /// </summary>
        private Rect bounds;

        private Vector2 padding;

        /// <summary>
        /// Supply the count and pixel size of each row and column. A null size at any index marks
        /// the table invalid.
        /// </summary>
        private TableAxisDimension rowDim, colDim;

        // we display numRows - 1 (truncated) data rows at a time
        // the 1st row is fixed and can't be scrolled away, containing
        // the titles for each column and serving as a button to sort the rows
        // by that column on click
        private List<TableRow> rows;
        private string[] colTitles;

        #region table_tiling

        private Rect backgroundRect;

        // the Rect for the (readonly) header for each column
        private Rect[] rowRects, colRects, headerRects, entryRects;

        private Rect scrollBoxRect;

        /// <summary>
        /// numRows counts the header row, so at most numRows - 1 data rows are visible at once.
        /// numDataRows mirrors rows.Count and must be kept in step by every mutator.
        /// </summary>
        private int numRows, numCols, numDataRows;
        #endregion

        #region styles

        private Texture2D backgroundTexture, entryTexture, hoveredEntryTexture, selectedEntryTexture, scrollBoxTexture;

        private const int SMALL_FONT_SIZE = 11;
        private const int FONT_SIZE = 14;

        #endregion

        #endregion

        #region state

        /// <summary>
        /// Index in rows of the first visible data row. ChangeCursor keeps it within 0..max(0,
        /// numDataRows - numRows + 1).
        /// </summary>
        private int cursor = 0;

        /// <summary>
        /// These are screen slots, not data indices: row 0 is the header and -1 means not hovered.
        /// The data index is cursor + hoveredRow - 1.
        /// </summary>
        private int hoveredRow = -1, hoveredCol = -1;

        /// <summary>
        /// Matched by id, so a selection survives re-sorting and SetRows when the new set holds the
        /// same id.
        /// </summary>
        private TableRow selectedRow = null;

        private bool isTableHovered = false;

        // will be -1 if we never sorted a column
        private int sortedColIdx = -1;
        private bool sortedAscending = true; // or descending

        #endregion

        #region combo_scroll_state

        // for scrolling abnormally fast when scrolls happen in close succession

        private readonly TimeSpan COMBO_SCROLL_BREAK = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Scroll ticks closer together than COMBO_SCROLL_BREAK extend scrollCombo. A longer gap
        /// resets it to 1.
        /// </summary>
        private DateTime lastScrollTime = DateTime.MinValue;
        private int scrollCombo = 0;

        // if we have at least this many successive scrolls in close succession,
        // start speeding up
        private const int COMBO_SCROLL_THRESHOLD = 3;
        /// <summary>
        /// Example: the 4th tick inside 100 ms gets scrollCombo 4, which is above 3, so the tick
        /// moves 4 times as far.
        /// </summary>
        private const int COMBO_SCROLL_SPEED_MULTIPLIER = 4;

        #endregion

        #region constructor

        public GuiTable(Rect bounds,
            Vector2 padding,
            TableAxisDimension rowDim,
            TableAxisDimension colDim)
        {
            this.bounds = bounds;
            this.padding = padding;
            this.rowDim = rowDim;
            this.colDim = colDim;
            this.customColSorts = new Dictionary<int, Func<List<TableRow>, bool, List<TableRow>>>();

            // Textures and rects are built once from the constructor arguments. Call InitGui again
            // after the bounds or dimensions change.
            InitGui();
        }

        #endregion constructor

        #region initialization

        public void InitGui()
        {
            // Allocates new Texture2D objects on every call. Existing textures are destroyed, not
            // reused.
            foreach (Texture2D texture in new[] { backgroundTexture, entryTexture, hoveredEntryTexture, selectedEntryTexture, scrollBoxTexture })
            {
                if (texture != null)
                {
                    UnityEngine.Object.Destroy(texture);
                }
            }
            InitGuiTextures((int)this.bounds.width, (int)this.bounds.height);

            InitGuiRects((int)bounds.x, (int)bounds.y, (int)bounds.width, (int)bounds.height, (int)padding.x, (int)padding.y);
        }

        #endregion initialization

        #region accessors

        public TableRow GetSelectedRow()
        {
            return selectedRow;
        }

        #endregion accessors

        #region mutators

        public void SetRows(IEnumerable<TableRow> rows, bool applyExistingSort = false)
        {
            // Copies the sequence so later changes to the caller's collection do not affect the
            // table.
            this.rows = rows.ToList();
            numDataRows = this.rows.Count;
            // A shorter set pulls the cursor back within the new rows.
            ChangeCursor(0);

            // if we specified we want to keep our last-applied sort in place, re-sort the new rows
            // by that column
            if (applyExistingSort)
            {
                // The previous sort column and direction are reapplied to the new list.
                ApplyExistingSort();
            }

            // reset the sorted column if we don't want to carry a previous
            // sort into the new row set
            else
            {
                // Clearing sortedColIdx removes the header arrow and keeps a header click on the
                // old column from being treated as a direction toggle.
                sortedColIdx = -1;
            }

            // if we previously had a row selected (however this may be from the set), but can't
            // find it in the new row set, we trigger the visual deselection of the abandoned row
            if (selectedRow != null && !rows.Any(row => row.id == this.selectedRow.id))
            {
                // Raises onRowDeselect so listeners drop a row that no longer exists.
                ForceDeselect();
            }

            // Must run after numDataRows is updated, since the height is proportional to visible
            // rows over total rows.
            UpdateScrollBoxHeight();
        }

        public void SetRow(int rowIdx, TableRow row)
        {
            // Replaces in place without re-sorting, so the current sort order may no longer hold.
            rows[rowIdx] = row;
        }

        public TableRow GetRow(int rowIdx)
        {
            // Out-of-range indices return null, including hover slots below the last data row.
            return (rowIdx >= 0 && rowIdx < numDataRows) ? rows[rowIdx] : null;
        }

        public void AddRow(TableRow newRow)
        {
            rows.Add(newRow);
            ++numDataRows;
            UpdateScrollBoxHeight();
        }

        /// <summary>
        /// rowIdx is a visible data-row slot, excluding the header, not an index into rows.
        /// Negative or out-of-range input returns null.
        /// </summary>
        public Rect? GetEntryRect(int rowIdx, int colIdx)
        {
            if (rowIdx < 0 || colIdx < 0)
            {
                return null;
            }

            // Example: with 4 columns, slot 2 and column 1 give entryRects[9].
            int idx = rowIdx * numCols + colIdx;
            if (idx >= 0 && idx < entryRects.Length)
            {
                return entryRects[idx];
            }
            else
            {
                return null;
            }
        }

        public void SetColTitles(IEnumerable<string> colTitles)
        {
            // Must supply one title per column. OnGUI draws nothing until titles are set.
            this.colTitles = colTitles.ToArray();
        }

        public bool IsTableHovered()
        {
            return isTableHovered;
        }

        #endregion mutators

        #region init_gui

        private void InitGuiTextures(int tableWidth, int tableHeight)
        {
            // Each texture covers the whole table. IMGUI stretches the background to fit any label
            // rect.
            backgroundTexture = UnityGUI.CreateSolidTexture(new Color(.6f, .6f, .6f, .9f), tableWidth, tableHeight);
            entryTexture = UnityGUI.CreateSolidTexture(new Color(.6f, .6f, .6f, 0f), tableWidth, tableHeight);
            hoveredEntryTexture = UnityGUI.CreateSolidTexture(new Color(.7f, .7f, .7f, .7f), tableWidth, tableHeight);
            selectedEntryTexture = UnityGUI.CreateSolidTexture(new Color(.3f, .3f, .3f, .7f), tableWidth, tableHeight);
            scrollBoxTexture = UnityGUI.CreateSolidTexture(new Color(.1f, .1f, .1f, 1f), 50, 50);
        }

        private void InitGuiRects(int tableX, int tableY, int tableWidth, int tableHeight, int xPad, int yPad)
        {
            // numRows counts the header row, so entryRects holds (numRows - 1) * numCols cells
            // stored row-major.
            numRows = rowDim.GetNumIndices();
            numCols = colDim.GetNumIndices();

            backgroundRect = new Rect(tableX, tableY, tableWidth, tableHeight);
            int startX = (int)backgroundRect.x + xPad;
            int startY = (int)backgroundRect.y + yPad;

            rowRects = new Rect[numRows];
            headerRects = new Rect[numCols];
            entryRects = new Rect[(numRows - 1) * (numCols)];

            // The scroll box is 0.5% of the screen width, inset 2 px from the top-right corner of
            // the table.
            float scrollWidth = Screen.width * 0.005f;
            float scrollHeight = tableHeight;
            scrollBoxRect = new Rect(tableX + tableWidth - scrollWidth - 2, tableY + 2, scrollWidth, scrollHeight);

            int entryIdx = 0;
            int y = startY;
            for (int r = 0; r < numRows; r++)
            {
                float? rowSize = rowDim.GetSizeAt(r);
                if (rowSize == null)
                {
                    // Leaves the rect arrays partly filled and sets valid to false. Callers are
                    // expected to check valid.
                    Abort(); return;
                }

                int rowHeight = (int)rowSize.Value;
                // Row hit-rects span the full table width starting at the padded x, so they run
                // past the right edge by xPad.
                rowRects[r] = new Rect(startX, y, backgroundRect.width, rowHeight);

                int x = startX;
                for (int c = 0; c < numCols; c++)
                {
                    float? colSize = colDim.GetSizeAt(c);
                    if (colSize == null)
                    {
                        Abort(); return;
                    }

                    int colWidth = (int)colSize.Value;

                    // header row for col titles
                    if (r == 0)
                    {
                        headerRects[c] = new Rect(x, y, colWidth, rowHeight);
                    }
                    else
                    {
                        // Header cells are kept apart from entries, so entryIdx counts only data
                        // cells.
                        entryRects[entryIdx++] = new Rect(x, y, colWidth, rowHeight);
                    }

                    x += colWidth;
                }

                y += rowHeight;
            }

            // column title swatches for sorting
            colRects = new Rect[numCols];
            // Column hit-rects span the full table height, letting hover resolve the column
            // anywhere in the table, including the header. The increment reads the size of the
            // column just placed before c moves on.
            for (int c = 0, x = startX; c < numCols; x += (int)(colDim.GetSizeAt(c++).Value))
            {
                int colWidth = (int)(colDim.GetSizeAt(c).Value);
                colRects[c] = new Rect(x, startY, colWidth, backgroundRect.height);
            }
        }

        /// <summary>
        /// Example: a 400 px table with 11 rows (10 data rows) and 40 data rows gives a 100 px
        /// scroll box.
        /// </summary>
        private void UpdateScrollBoxHeight()
        {
            // update the scroll height based on the amount of rows we have
            // relative to the max # rows we can display
            scrollBoxRect.height = backgroundRect.height * (numRows - 1) / numDataRows;
        }

        private void Abort()
        {
            valid = false;
        }

        #endregion init_gui

        #region on_gui

        /// <summary>
        /// Must be called from a MonoBehaviour OnGUI. IMGUI calls it several times per frame, once
        /// for each event type.
        /// </summary>
        public void OnGUI()
        {
            if (!enabled || rows == null || colTitles == null)
            {
                return;
            }

            // The background is drawn before input is handled, so it sits under every label drawn
            // this frame.
            GUI.Box(backgroundRect, "", GetBackgroundStyle());

            if (handleInput)
            {
                HandleInput();
            }

            DrawTableEntries();

            // no scroll box until we overflow the table's display limit
            if (numDataRows >= numRows)
            {
                DrawScrollBox();
            }
        }

        #region handle_input

        private void HandleInput()
        {
            // Input.mousePosition has its origin at the bottom-left. Flipping y matches the GUI
            // rects, whose origin is at the top-left.
            Vector2 mousePos = new Vector2(Input.mousePosition.x,
                Screen.height - Input.mousePosition.y);

            int newHoveredRow = ComputeHoveredRowIdx(mousePos);
            int newHoveredCol = ComputeHoveredColIdx(mousePos);
            // The previous call's hover state, before it is overwritten below.
            bool wasTableHovered = hoveredRow >= 0 && hoveredCol >= 0;
            isTableHovered = newHoveredRow >= 0 && newHoveredCol >= 0;

            // check for new entries being hovered over
            bool hasChangedHovered = (newHoveredCol != hoveredCol) || (newHoveredRow != hoveredRow);
            if (onCellHover != null && hasChangedHovered && (wasTableHovered || isTableHovered))
            {
                // A dehover handler is required whenever onCellHover is set, because it is invoked
                // without a null check. The header and the outside have no row.
                onCellDehover(hoveredRow > 0 ? GetRow(cursor + hoveredRow - 1) : null, hoveredCol);

                Rect? r = GetEntryRect(newHoveredRow - 1, newHoveredCol);
                if (r != null)
                {
                    onCellHover(GetRow(cursor + newHoveredRow - 1), newHoveredCol, r.Value);
                }
            }

            hoveredCol = newHoveredCol;
            hoveredRow = newHoveredRow;

            // handle interaction
            Event e = Event.current;

            // handle row scrolling
            if (e.type == EventType.ScrollWheel && hoveredRow >= 1 && hoveredCol >= 0)
            {
                // no scrolling if enough rows to display exactly where the titles are
                // without having to scroll
                if (numDataRows < numRows)
                {
                    return;
                }

                // Only the sign of the wheel delta is used, giving one step per tick before the
                // combo multiplier.
                int deltaScroll = e.delta.y > 0 ? 1 : -1;

                // check if users are scrolling really fast and adjust delta scroll
                var now = DateTime.Now;
                if (now - lastScrollTime < COMBO_SCROLL_BREAK)
                {
                    ++scrollCombo;
                    if (scrollCombo > COMBO_SCROLL_THRESHOLD)
                    {
                        deltaScroll *= COMBO_SCROLL_SPEED_MULTIPLIER;
                    }
                }
                else
                {
                    // reset scroll combo
                    scrollCombo = 1;
                }

                lastScrollTime = now;

                // actually change the cursor pos by our delta
                ChangeCursor(deltaScroll * (numRows - 1) / 2);

                // Consumes the event so other IMGUI controls do not scroll as well.
                e.Use();

            }
            // handle row/col selection + row sort requests on mouse click
            else if (e.type == EventType.MouseDown && isTableHovered)
            {
                if (hoveredRow > 0)
                {
                    // Clicking an empty slot below the data gives an index past numDataRows, which
                    // SelectRow treats as a deselect.
                    SelectRow(cursor + hoveredRow - 1);
                }
                else
                {
                    int colSelectedForSort = -1;
                    for (var c = 0; c < headerRects.Length; c++)
                    {
                        if (headerRects[c].Contains(mousePos))
                        {
                            colSelectedForSort = c;
                            break;
                        }
                    }

                    // Clicking the column that is already sorted flips the direction. Clicking a
                    // new column starts ascending.
                    if (sortedColIdx == colSelectedForSort)
                    {
                        SortRowsByColumn(colSelectedForSort, !sortedAscending);
                    }
                    else
                    {
                        SortRowsByColumn(colSelectedForSort, true);
                    }
                }
            }
        }

        #endregion handle_input

        public void SelectRowById(Guid rowGuid, bool seekToRow = true)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rowGuid == rows[i].id)
                {
                    SelectRow(i);

                    if (seekToRow)
                    {
                        // Runs after SelectRow, so selection listeners see the selection before
                        // the cursor moves.
                        SeekCursorTo(i);
                    }

                    break;
                }
            }
        }

        public void ForceDeselect()
        {
            selectedRow = null;
            if (onRowDeselect != null)
            {
                onRowDeselect();
            }
        }

        private void SelectRow(int selectedRowIdx)
        {
            // Only the upper bound is checked. Callers pass cursor-based indices, which are never
            // negative.
            if (selectedRowIdx >= numDataRows)
            {
                selectedRow = null;
                if (onRowDeselect != null)
                {
                    onRowDeselect();
                }
            }
            else
            {
                selectedRow = rows[selectedRowIdx];
                if (onRowSelect != null)
                {
                    onRowSelect(selectedRow);
                }
            }
        }

        private void DrawTableEntries()
        {
            // gui styles

            GUIStyle textStyle = GetTextStyle(false);
            GUIStyle hoveredTextStyle = GetHoveredTextStyle(false);
            GUIStyle headerTextStyle = GetTextStyle(true);
            GUIStyle hoveredHeaderTextStyle = GetHoveredTextStyle(true);
            GUIStyle selectedTextStyle = GetSelectedTextStyle();

            // Indexes entryRects by screen slot, independent of which data rows are visible.
            int runningIdx = 0;
            Rect rect;
            string text;
            TableRow row = null;
            // rowIdx walks the data rows while r walks the screen slots. The header at r == 0 does
            // not advance rowIdx.
            for (int rowIdx = cursor, r = 0; r < numRows; ++r)
            {
                // Stops early when the data runs out. With no data rows at all, even the header is
                // skipped.
                if (rowIdx >= numDataRows)
                {
                    break;
                }

                if (r != 0)
                {
                    row = rows[rowIdx];
                }

                for (int c = 0; c < numCols; ++c)
                {
                    if (r == 0)
                    {
                        rect = headerRects[c];
                        text = colTitles[c];

                        // populate arrow to show which column is sorted + sort dir if available
                        if (c == sortedColIdx)
                        {
                            var arrow = sortedAscending ? " ↑" : " ↓";

                            // Uses IMGUI rich-text tags, which only render when richText is
                            // enabled on the style.
                            text = string.Format("<b>{0}</b>", text);
                            text += String.Format("<color=blue>{0}</color>", arrow);
                        }

                        bool isHovered = (hoveredRow == 0 && hoveredCol == c);

                        GUI.Label(rect, text, isHovered ? hoveredHeaderTextStyle : headerTextStyle);
                    }
                    else
                    {
                        rect = entryRects[runningIdx++];
                        text = row.values[c].rendered;

                        bool hoveredRowEntry = r == hoveredRow;

                        GUIStyle style;
                        // A selected row takes priority over the hover style.
                        if (selectedRow != null && selectedRow.id == row.id)
                        {
                            style = selectedTextStyle;
                        }
                        else if (hoveredRowEntry)
                        {
                            style = hoveredTextStyle;
                        }
                        else
                        {
                            style = textStyle;
                        }

                        GUI.Label(rect, text, style);
                    }

                }

                // the header row doesn't consume a data row
                if (r != 0)
                {
                    ++rowIdx;
                }
            }
        }

        private void DrawScrollBox()
        {
            // Number of cursor steps, which is one more than the highest cursor value.
            int maxRows = numDataRows - numRows + 1;

            // work backwards, so if cursor pos == max rows, we draw the box at the lowest y
            float yBound = (backgroundRect.y + backgroundRect.height);
            // Example: a 400 px table, 100 px box, maxRows 30 and cursor 0 place the box's bottom
            // edge at the table's bottom minus 300 px, so the box sits at the top.
            float boundedBoxStart = yBound - (backgroundRect.height - scrollBoxRect.height) * (maxRows - cursor) / maxRows;

            scrollBoxRect.y = boundedBoxStart - scrollBoxRect.height;

            GUI.Box(scrollBoxRect, "", GetScrollBoxStyle());
        }

        #endregion on_gui

        #region styles

        private GUIStyle GetBackgroundStyle()
        {
            // A new style is built on every call, so styles are recreated every OnGUI pass.
            GUIStyle bgStyle = new GUIStyle(GUI.skin.box);

            bgStyle.normal.background = backgroundTexture;

            return bgStyle;
        }

        private GUIStyle GetScrollBoxStyle()
        {
            GUIStyle boxStyle = new GUIStyle(GUI.skin.box);

            boxStyle.normal.background = scrollBoxTexture;

            return boxStyle;
        }

        // pass true for "header" if we're about to build the style used for the column titles
        // and thus should be bold
        private GUIStyle GetTextStyle(bool header, bool smallFont = false)
        {
            GUIStyle textStyle = new GUIStyle(GUI.skin.box);

            textStyle.fontSize = smallFont ? SMALL_FONT_SIZE : FONT_SIZE;
            textStyle.normal.background = this.entryTexture;
            textStyle.normal.textColor = Color.black;
            textStyle.alignment = TextAnchor.UpperCenter;
            textStyle.fontStyle = header ? FontStyle.Bold : FontStyle.Normal;
            textStyle.padding = new RectOffset(0, 0, 0, 0);

            return textStyle;
        }

        /// <summary>
        /// header is not used here: hovered text is always bold.
        /// </summary>
        private GUIStyle GetHoveredTextStyle(bool header)
        {
            GUIStyle hoveredTextStyle = new GUIStyle(GUI.skin.box);

            hoveredTextStyle.fontSize = FONT_SIZE;
            hoveredTextStyle.normal.background = hoveredEntryTexture;
            hoveredTextStyle.normal.textColor = Color.black;
            hoveredTextStyle.alignment = TextAnchor.UpperCenter;
            hoveredTextStyle.fontStyle = FontStyle.Bold;
            hoveredTextStyle.padding = new RectOffset(0, 0, 0, 0);

            return hoveredTextStyle;
        }

        private GUIStyle GetSelectedTextStyle()
        {
            GUIStyle selectedTextStyle = new GUIStyle(GUI.skin.box);

            selectedTextStyle.fontSize = FONT_SIZE;
            selectedTextStyle.normal.background = selectedEntryTexture;
            // No text color is set, so the skin's default box text color applies.
            selectedTextStyle.alignment = TextAnchor.UpperCenter;
            selectedTextStyle.fontStyle = FontStyle.Bold;
            selectedTextStyle.padding = new RectOffset(0, 0, 0, 0);

            return selectedTextStyle;
        }

        #endregion styles

        #region scrolling

        // directly set the cursor to place row at index target in the center of the visible set
        private void SeekCursorTo(int target)
        {
            // work backwards from our current cursor to center on target
            ChangeCursor(target - cursor - numRows / 2);
        }

        /// <summary>
        /// Update the cursor by the change specified by delta, bounded to
        /// valid indexes for rows within rows[]
        /// </summary>
        /// <param name="delta"></param>
        private void ChangeCursor(int delta)
        {
            // Keeps the last page full rather than scrolling into empty rows. Example: 40 data
            // rows and 11 rows give a maximum cursor of 30.
            cursor = Mathf.Clamp(cursor + delta, 0, Mathf.Max(0, numDataRows - numRows + 1));
        }

        #endregion scrolling

        #region sorting

        private void ApplyExistingSort()
        {
            if (sortedColIdx < 0)
            {
                return;
            }

            SortRowsByColumn(sortedColIdx, sortedAscending);
        }

        public int GetSortedColIdx()
        {
            return sortedColIdx;
        }

        /// <summary>
        /// Sort the entries by the colIdx'th column
        /// </summary>
        /// <param name="colIdx">The column to sort by</param>
        public void SortRowsByColumn(int colIdx, bool sortAscending)
        {
            try
            {
                if (customColSorts.ContainsKey(colIdx))
                {
                    // A custom sort returns the new list, which becomes rows directly.
                    rows = customColSorts[colIdx](rows, sortAscending);
                }
                else
                {
                    if (sortAscending)
                    {
                        // The ordering is stable, so rows with equal values keep their previous
                        // relative order.
                        rows = rows.OrderBy(row => row.values[colIdx].value).ToList();
                    }
                    else
                    {
                        rows = rows.OrderByDescending(row => row.values[colIdx].value).ToList();
                    }
                }

                this.sortedColIdx = colIdx;
                this.sortedAscending = sortAscending;
            }
            catch (Exception e)
            {
                // On failure rows and the sort state are left as they were. The exception is
                // logged, not rethrown.
                DebugLog("failed table sort: " + e);
            }
        }

        #endregion sorting

        #region util

        /// <summary>
        /// Returns -1 if the mouse is currently not hovering over any row
        /// </summary>
        /// <param name="mousePos"></param>
        /// <returns></returns>
        private int ComputeHoveredRowIdx(Vector2 mousePos)
        {
            int ret = -1;
            for (int r = 0; r < numRows; r++)
            {
                if (rowRects[r].Contains(mousePos))
                {
                    ret = r; break;
                }
            }

            return ret;
        }

        private int ComputeHoveredColIdx(Vector2 mousePos)
        {
            int ret = -1;
            for (int c = 0; c < numCols; c++)
            {
                if (colRects[c].Contains(mousePos))
                {
                    ret = c; break;
                }
            }

            return ret;
        }

        #endregion util
    }
}
