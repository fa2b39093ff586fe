/*
 * Pairs a split's string id with the GameTime value recorded for it.
 */
using System;
using PMod.Score;

namespace PMod.Splits
{
public struct Split
{
    public String id;
    public GameTime time;
}
}
