/*
 * Pairs an AbstractScore with the int attempt number stored beside it.
 */
using PMod.Score;

namespace PMod.Save
{
public struct ScoreHistoryEntry
{
    public AbstractScore score;
    public int attempt;
}
}
