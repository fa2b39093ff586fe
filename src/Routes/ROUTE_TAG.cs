
/*
 * Tags for the two routes; an identifier can't start with a digit.
 */
namespace PMod.Routes
{
public enum ROUTE_TAG
{
    RBA,
    _1438,
}
}
