namespace PMod.Category
{
/// <summary>
/// The groups that hold categories come first with values 0, 1, 2..., since the category groups
/// option indexes its list by value. SPEED_1438 holds no category and is not offered.
/// </summary>
public enum CATEGORY_GROUP_TAG
{
    SPEED_ANYPCT,
    SPEED_RBA,
    COW_BEAR_OBJS,
    GUIDED,
    CHALLENGE,
    SPEED_1438,
}
}
