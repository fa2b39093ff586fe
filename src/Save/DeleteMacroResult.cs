/*
 * Pairs a macro string with a flag saying whether it was saved.
 */
using System;

namespace PMod.Save
{
public struct DeleteMacroResult
{
    public bool saved;
    public String macro;
}
}
