/*
 * Pairs a u16MonoNameIndex value with a count, both signed 32-bit integers.
 */
using System;

namespace PMod.Save
{
public struct ObjectCount
{
    public Int32 u16MonoNameIndex;
    public Int32 count;
}   
}
