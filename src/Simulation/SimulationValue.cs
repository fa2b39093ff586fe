namespace PMod.Simulation
{
    /// <summary>
    /// A span of the simulation module's memory: offset from the module base, width in bytes, and
    /// how to print it.
    /// </summary>
    public struct SimulationValue
    {
        public long offset;
        public int bytes;
        public SIMULATION_VALUE_TAG tag;
        public string label;

        /// <summary>
        /// The same value moved by delta bytes, e.g. a struct field placed at the struct's offset.
        /// </summary>
        public SimulationValue AddOffset(long delta)
        {
            var ret = this;
            ret.offset += delta;
            return ret;
        }
    }
}
