namespace PMod.Gameplay.Noclip
{
    /// <summary>
    /// One prop's row in the noclip object list: its rendered cells and the prop.
    /// </summary>
    struct ObjectListRow
    {
        public string[] entries;
        public AttachableProp prop;
    }
}
