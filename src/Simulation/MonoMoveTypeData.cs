/*
 * Groups a mission value with four Int32 fields for move type, motion types and path index.
 */
using System;

namespace PMod.Simulation
{
internal struct MonoMoveTypeData
{
    public DefineEnum.GAMEINFO_MIS mission;
    public Int32 monoMoveType;
    public Int32 altMotionType;
    public Int32 pathIndex;
    public Int32 motionType;
}
}
