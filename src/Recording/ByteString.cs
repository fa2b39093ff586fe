using System;

namespace PMod.Recording
{
    /// <summary>
    /// Exact text for floats in the collision logs: each float as its 8 hex digits of IEEE bits, so
    /// two logs differ only where the values differ bit for bit.
    /// </summary>
    public static class ByteString
    {
        public static string Float(float f)
        {
            return BitConverter.SingleToInt32Bits(f).ToString("X8");
        }

        public static string Vector3(UnityEngine.Vector3 v)
        {
            return string.Format("({0},{1},{2})", Float(v.x), Float(v.y), Float(v.z));
        }
    }
}
