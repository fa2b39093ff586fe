using UnityEngine;

namespace PMod.UI
{
    /// <summary>
    /// One list a MultiTextTable can show: a title and one row per entry. Lists that start at the
    /// bottom open scrolled to their last rows.
    /// </summary>
    public class ScrollableListData
    {
        public string title;
        public LIST_TAG tag;
        public string[] rows = new string[0];
        public bool startAtBottom = false;
        public TextAnchor textAlignment = TextAnchor.MiddleCenter;
    }
}
