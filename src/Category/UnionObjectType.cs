namespace PMod.Category
{
/// <summary>
/// Several object types counted as one: monoNameIndex is the union's own (negative) index and
/// nameId its display string.
/// </summary>
public struct UnionObjectType
{
    public int monoNameIndex;
    public int[] nameIndexMembers;
    public string nameId;
}
}
