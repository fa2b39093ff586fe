
/*
 * Declares an internal class that holds no fields or methods.
 */
namespace PMod.Overworld
{
    internal class OverallStatsTable
    {
    }
}
