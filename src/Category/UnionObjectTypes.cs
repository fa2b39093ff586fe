/*
 * Groups several name indexes into one union object type and indexes each union by its
 * monoNameIndex so GetUnion can find it.
 */
using System.Linq;
using System.Collections.Generic;

namespace PMod.Category
{
    public static class UnionObjectTypes
    {
        public static UnionObjectType RINGS = new UnionObjectType()
        {
            monoNameIndex = -1,
            nameIndexMembers = new int[] {50, 51, 52, 53},
            nameId = "PMOD_041",
        };

        public static readonly UnionObjectType[] UNIONS = new UnionObjectType[]
        {
            RINGS,
        };

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below UNIONS. ToDictionary
        /// throws if two unions share a monoNameIndex.
        /// </summary>
        public static Dictionary<int, UnionObjectType> UNIONS_BY_NAMEIDX = UNIONS.ToDictionary((UnionObjectType union) => { return union.monoNameIndex; });


        public static UnionObjectType? GetUnion(int monoNameIndex)
        {
            return UNIONS_BY_NAMEIDX.ContainsKey(monoNameIndex) ? new UnionObjectType?(UNIONS_BY_NAMEIDX[monoNameIndex]) : null;
        }
    }
}
