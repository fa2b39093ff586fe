namespace PMod.UI {
    /// <summary>
    /// A table axis of count indices that all have the same size.
    /// </summary>
    public class FixedAxis : TableAxisDimension {
        private float size;
        private int count;

        public FixedAxis(float size, int count) {
            this.size = size;
            this.count = count;
        }

        /// <summary>
        /// Null outside 0..count-1.
        /// </summary>
        public float? GetSizeAt(int index) {
            return index >= 0 && index < count ? size : (float?)null;
        }

        public int GetNumIndices() {
            return count;
        }
    }
}
