namespace PMod.Renderer
{
    /// <summary>
    /// Offsets into the mission's mono data for one prop name, from the 11 ints of its record.
    /// </summary>
    public struct PropOffsets
    {
        public int collisionMesh;
        public int aabbs;

        /// <summary>
        /// Int 0 is the collision mesh, int 1 the AABB (quick check) table.
        /// </summary>
        public static PropOffsets FromIntArray(int[] ints)
        {
            return new PropOffsets { collisionMesh = ints[0], aabbs = ints[1] };
        }
    }
}
