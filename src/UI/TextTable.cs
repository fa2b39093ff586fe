using UnityEngine;
using UnityEngine.UI;

namespace PMod.UI
{
    /// <summary>
    /// A grid of texts cloned from a prototype. Rows go down by rowMargin from the position and
    /// columns right by colMargin; entries fill it row by row. Empty cells stay hidden.
    /// </summary>
    public class TextTable
    {
        private UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
        private Text[] cells;
        private int cols;
        private float rowMargin;
        private float colMargin;
        private bool visible = false;

        public TextTable(Vector3 position, Text proto, int maxEntries, int cols, float rowMargin, float colMargin)
        {
            this.cols = cols;
            this.rowMargin = rowMargin;
            this.colMargin = colMargin;
            cells = new Text[maxEntries * cols];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = ui.CloneText(proto);
                cells[i].text = "";
            }
            // The prototype only lends its look to the cells.
            proto.gameObject.SetActive(false);
            SetPosition(position);
            SetVisibility(false);
        }

        /// <summary>
        /// Entries past the grid's size are dropped; cells past the entries are cleared.
        /// </summary>
        public void SetEntryValues(string[] values)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i].text = i < values.Length && values[i] != null ? values[i] : "";
            }
            SetVisibility(visible);
        }

        public void SetVisibility(bool visible)
        {
            this.visible = visible;
            foreach (Text cell in cells)
            {
                cell.enabled = visible && cell.text != "";
            }
        }

        public void SetPosition(Vector3 position)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                int row = i / cols;
                int col = i % cols;
                cells[i].transform.position = position + new Vector3(col * colMargin, -row * rowMargin, 0f);
            }
        }

        public void SetAlignment(TextAnchor alignment)
        {
            foreach (Text cell in cells)
            {
                cell.alignment = alignment;
            }
        }
    }
}
