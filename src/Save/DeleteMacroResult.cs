using System;
using System.Security.Cryptography;
using UnityEngine;
using mset;

namespace PMod.Save
{
/// <summary>
/// Pairs a saved flag with the macro text for a delete request.
/// </summary>
public struct DeleteMacroResult
{
    public bool saved;
    public String macro;
}
}
