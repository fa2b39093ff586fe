
namespace PMod.UI
{
/// <summary>
/// Newer members are appended at the end, so earlier members keep their numbers.
/// </summary>
public enum LIST_TAG
{
    BEST_SCORES,
    RECENT_SCORES,
    OBJS_BY_ROUTE,
    OBJS_BY_STATUS,
    COLLECTED_OBJS,
    COLLECTED_OBJ_TYPES,
    OBJS_BY_ROUTE_2,
    RELATIVE_OBJS_BY_ROUTE,
    RELATIVE_OBJS_BY_COLLECTION,
}
}
