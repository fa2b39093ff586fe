using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.UI
{
    /// <summary>
    /// Shows one of several lists at a time in a TextTable, a window of its rows that the stick
    /// scrolls one row at a time.
    /// </summary>
    public class MultiTextTable
    {
        private TextTable table;
        private int windowSize;
        private List<ScrollableListData> lists = new List<ScrollableListData>();
        private int listIndex = 0;
        private int firstRow = 0;

        public MultiTextTable(Vector3 position, Text proto, int maxEntries, int cols, float rowMargin, float colMargin = 0f)
        {
            table = new TextTable(position, proto, maxEntries, cols, rowMargin, colMargin);
            windowSize = maxEntries * cols;
        }

        /// <summary>
        /// Opens the list with the preferred tag when there is one, else the first, and shows the
        /// table.
        /// </summary>
        public void RenderDataList(IEnumerable<ScrollableListData> dataList, LIST_TAG? preferredTag)
        {
            lists = dataList.ToList();
            if (lists.Count > 0)
            {
                ShowList(Math.Max(lists.FindIndex(data => data.tag == preferredTag), 0));
            }
            else
            {
                table.SetEntryValues(new string[0]);
            }
            SetVisibility(true);
        }

        // null while there is no list
        public ScrollableListData RenderedData()
        {
            return lists.Count > 0 ? lists[listIndex] : null;
        }

        public void SetVisibility(bool visible)
        {
            table.SetVisibility(visible);
        }

        /// <summary>
        /// Up (positive) shows earlier rows, down later ones. Returns true when the window is
        /// already at that edge and nothing moved.
        /// </summary>
        public bool StickScroll(float stickY)
        {
            if (lists.Count == 0 || stickY == 0f)
            {
                return false;
            }
            int nextRow = firstRow + (stickY > 0f ? -1 : 1);
            if (nextRow < 0 || nextRow > LastFirstRow())
            {
                return true;
            }
            firstRow = nextRow;
            Render();
            return false;
        }

        // Cycles to the next list, wrapping after the last.
        public void Advance()
        {
            if (lists.Count > 0)
            {
                ShowList((listIndex + 1) % lists.Count);
            }
        }

        /// <summary>
        /// Replaces the list with this tag, if one is held; a shown list is drawn again.
        /// </summary>
        public void SetData(LIST_TAG tag, ScrollableListData data)
        {
            int index = lists.FindIndex(list => list.tag == tag);
            if (index < 0)
            {
                return;
            }
            lists[index] = data;
            if (index == listIndex)
            {
                firstRow = data.startAtBottom ? LastFirstRow() : Math.Min(firstRow, LastFirstRow());
                table.SetAlignment(data.textAlignment);
                Render();
            }
        }

        public void SetTablePosition(Vector3 position)
        {
            table.SetPosition(position);
        }

        private void ShowList(int index)
        {
            listIndex = index;
            ScrollableListData data = lists[index];
            firstRow = data.startAtBottom ? LastFirstRow() : 0;
            table.SetAlignment(data.textAlignment);
            Render();
        }

        private string[] Rows()
        {
            return RenderedData()?.rows ?? new string[0];
        }

        private int LastFirstRow()
        {
            return Math.Max(Rows().Length - windowSize, 0);
        }

        private void Render()
        {
            table.SetEntryValues(Rows().Skip(firstRow).Take(windowSize).ToArray());
        }
    }
}
