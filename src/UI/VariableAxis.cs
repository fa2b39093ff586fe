namespace PMod.UI {
    /// <summary>
    /// A table axis with one given size per index.
    /// </summary>
    public class VariableAxis : TableAxisDimension {
        private float[] sizes;

        public VariableAxis(float[] sizes) {
            this.sizes = sizes;
        }

        /// <summary>
        /// Null outside the given sizes.
        /// </summary>
        public float? GetSizeAt(int index) {
            return index >= 0 && index < sizes.Length ? sizes[index] : (float?)null;
        }

        public int GetNumIndices() {
            return sizes.Length;
        }
    }
}
