using System.Security.Cryptography;
using UnityEngine;
using mset;
using PMod.DataStructures;
using PMod.Score;

namespace PMod.UI
{
/// <summary>
/// ZERO is 0, the default origin for an unset field.
/// </summary>
public enum ORIGIN_KIND
{
    ZERO,
    CENTER,
}
}
