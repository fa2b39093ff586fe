/*
 * Decodes object and area geometry from each mission's raw byte block in GlobalWork.monoData into
 * vectors, bounding boxes and triangle groups. The mission-level methods pick the block by mission
 * and pass byte offsets to the small readers, which scale every coordinate by CM_TO_M_FACTOR.
 * ParseVaultPoints is the exception and copies its floats as stored. Area collision is split into
 * sectors, each with a bounding box and a chain of triangle groups read until a terminator byte.
 * TriangleGroup then turns its vertices into filled triangles for a GlBatch, or into line pairs.
 */
using System;
using System.Linq;
using PMod.Renderer;
using UnityEngine;

namespace PMod.Simulation.MonoData
{
    internal static class MonoDataParser
    {
        private static GlobalWork gWork;
        /// <summary>
        /// Coordinates are divided by -100, so a stored 250.0 becomes -2.5: the value shrinks a
        /// hundredfold and flips sign.
        /// </summary>
        private const int CM_TO_M_FACTOR = -100;
        /// <summary>
        /// Compared against the first eight bytes of an area; on a match, ParseAreaCollision
        /// returns null instead of sectors.
        /// </summary>
        private const ulong DUMMY_AREA = 2336358228407634254ul;

        static MonoDataParser()
        {
            gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        }

        public static PropOffsets ParsePropOffsets(DefineEnum.GAMEINFO_MIS mission, int monoNameIndex)
        {
            byte[] monoData = gWork.monoData[(int)mission];
            int[] intData = new int[11];

            // Records are 0x2C (44) bytes, eleven 4-byte ints, starting at 0x28. Index 2 therefore
            // starts at 0x28 + 0x58 = 0x80.
            int index = 0x28 + 0x2C * monoNameIndex;
            for (int i = 0; i < 11; i++) { // collisionMesh, numQuick, VaultPoints, offsetQuickVault, offsetFixedQuick, offsetPath1, offsetPath2, offsetReserved, numMove, MoveInfoData, MoveTimeLagData
                intData[i] = BitConverter.ToInt32(monoData, index);
                index += 0x4;
            }
            return PropOffsets.FromIntArray(intData);
        }

        public static Vector3 ParseVec3(byte[] monoData, int vec4Offset)
        {
            // Reads 12 bytes, but callers place vectors 16 bytes apart, so each one sits in a
            // 16-byte slot whose last four bytes are skipped.
            return new Vector3(
                BitConverter.ToSingle(monoData, vec4Offset + 0) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, vec4Offset + 4) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, vec4Offset + 8) / CM_TO_M_FACTOR
            );
        }

        public static Vector4 ParseVec4(byte[] monoData, int vec4Offset)
        {
            // The fourth component is divided by the same factor as the first three.
            return new Vector4(
                BitConverter.ToSingle(monoData, vec4Offset + 0) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, vec4Offset + 4) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, vec4Offset + 8) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, vec4Offset + 12) / CM_TO_M_FACTOR
            );
        }

        public static AABB ParseAABB(byte[] monoData, int aabbOffset)
        {
            // Reads six consecutive floats, min then max, 24 bytes in all. This packed layout
            // differs from ParsePropAabbs, where each corner has its own 16-byte slot.
            Vector3 min = new Vector3(
                BitConverter.ToSingle(monoData, aabbOffset + 0) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, aabbOffset + 4) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, aabbOffset + 8) / CM_TO_M_FACTOR
            );
            Vector3 max = new Vector3(
                BitConverter.ToSingle(monoData, aabbOffset + 12) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, aabbOffset + 16) / CM_TO_M_FACTOR,
                BitConverter.ToSingle(monoData, aabbOffset + 20) / CM_TO_M_FACTOR
            );
            return new AABB { min = min,  max = max };
        }

        public static AABB[] ParsePropAabbs(DefineEnum.GAMEINFO_MIS mission, int offset)
        {
            byte[] monoData = gWork.monoData[(int)mission];

            // ToChar reads an unsigned 16-bit count, so the count ranges from 0 to 65535, and a
            // zero count yields an empty array.
            int numSectors = BitConverter.ToChar(monoData, offset);
            var aabbs = new AABB[numSectors];

            for (int i = 0; i < numSectors; i++)
            {
                // Each table slot is 4 bytes, but only its low 16 bits are read, as a signed
                // offset from the table start. The max corner lies 16 bytes after the min corner.
                int aabbSubOffset = BitConverter.ToInt16(monoData, offset + 4 + i * 4);
                aabbs[i] = new AABB
                {
                    min = ParseVec3(monoData, offset + aabbSubOffset),
                    max = ParseVec3(monoData, offset + aabbSubOffset + 16),
                };
            }
            return aabbs;
        }

        public static TriangleGroup ParseTriangleGroup(byte[] monoData, int triangleGroupOffset)
        {
            // Only the low byte matters: bits 0–6 give the primitive count and bit 7 marks a
            // strip. A head of 0x85 is a strip of 5 triangles needing 7 vertices; 0x04 is 4
            // separate triangles needing 12.
            int primitiveHead = BitConverter.ToChar(monoData, triangleGroupOffset);
            int numPrimitives = primitiveHead & 0x7F;
            bool hasTriStrip = (primitiveHead & 0x80) != 0;
            int numVertices = hasTriStrip ? (numPrimitives + 2) : (numPrimitives * 3);
            var vertices = new Vector3[numVertices];

            for (int i = 0; i < numVertices; i++)
            {
                // Vertices start 8 bytes into the group and are 16 bytes apart.
                vertices[i] = ParseVec3(monoData, triangleGroupOffset + 8 + (i * 16));
            }

            return new TriangleGroup
            {
                isTriStrip = hasTriStrip,
                vertices = vertices,
            };
        }

        public static MeshSector[] ParseAreaCollision(DefineEnum.GAMEINFO_MIS mission, int areaOffset)
        {
            byte[] monoData = gWork.monoData[(int)mission];

            // This check must come before the sector count is read, because a dummy area's first
            // bytes are not a count.
            if (BitConverter.ToUInt64(monoData, areaOffset) == DUMMY_AREA)
            {
                return null;
            }

            // The header holds a 16-bit sector count at +0 and the cache-table offset at +4. From
            // +8 it holds one 4-byte group-chain offset per sector, all relative to areaOffset.
            int numSectors = BitConverter.ToChar(monoData, areaOffset);
            int offsetCacheTable = BitConverter.ToInt32(monoData, areaOffset + 4);
            var sectors = new MeshSector[numSectors];

            for (int i = 0; i < numSectors; i++)
            {
                // Sector boxes are packed 24 bytes apart, starting 8 bytes past the cache table.
                int aabbOffset = areaOffset + offsetCacheTable + 8 + (i * 24);
                var aabb = ParseAABB(monoData, aabbOffset);
                var collisionGroups = new System.Collections.Generic.List<TriangleGroup>();

                // parse first triangle group, then iterate groups until we
                // reach one with the terminator after the vertices.
                int offset = areaOffset + BitConverter.ToInt32(monoData, (areaOffset + 8) + (i * 4));
                while (true)
                {
                    var colGroup = ParseTriangleGroup(monoData, offset);
                    collisionGroups.Add(colGroup);

                    // A group spans 12 bytes of header and tail plus 16 per vertex, so a 7-vertex
                    // strip moves the offset by 12 + 112 = 124. The byte just before the new
                    // offset is the marker checked next.
                    offset += 0xC + 0x10 * colGroup.vertices.Length;
                    int terminator = monoData[offset - 1];
                    // 0x97 ends the sector's chain; any other value means another group follows
                    // immediately. The loop has no other exit.
                    if (terminator == 0x97) break;
                }

                sectors[i] = new MeshSector
                {
                    triangleGroups = collisionGroups.ToArray(),
                    aabb = aabb,
                };
            }
            return sectors;
        }

        public static Vector3[] ParseVaultPoints(DefineEnum.GAMEINFO_MIS mission, int monoNameIndex, int numVaultPoints)
        {
            byte[] monoData = gWork.monoData[(int)mission];
            
            // Reads the int at byte 32 of the same 44-byte record that ParsePropOffsets uses, and
            // treats it as an absolute offset into the block.
            var offset = BitConverter.ToInt32(monoData, 0x28 + (monoNameIndex * 0x2C) + 32);
            var points = new Vector3[numVaultPoints];

            for (int i = 0; i < numVaultPoints; i++)
            {
                points[i] = new Vector3();
                // Each point takes 16 bytes: three floats written into x, y and z through the
                // Vector3 indexer, then 4 skipped bytes.
                for (int j = 0; j < 3; j++)
                {
                    points[i][j] = BitConverter.ToSingle(monoData, offset);
                    offset += 4;
                }
                offset += 4;
            }
            return points;
        }
    }

    /// <summary>
    /// isTriStrip decides how vertices are read: as a strip, where each vertex after the second
    /// forms a triangle with the two before it, or as independent triples.
    /// </summary>
    struct TriangleGroup
    {
        public bool isTriStrip;
        public Vector3[] vertices;

        override public string ToString()
        {
            return String.Format("TriangleGroup (isTriStrip={0}):\n", isTriStrip)
                + String.Join("\n", vertices.Select(v => v.ToString("F5")).ToArray());
        }

        public void Draw(GlBatch batch, Color color, Matrix4x4? mat = null)
        {
            Vector3[] transform;
            // With no matrix the group's own array is used, so a strip added to the batch shares
            // that array with this TriangleGroup.
            if (mat == null)
            {
                transform = vertices;
            }
            else
            {
                transform = new Vector3[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    transform[i] = mat.Value.MultiplyPoint(vertices[i]);
                }
            }

            if (isTriStrip)
            {
                batch.triStrips.Add(new GlTriStrip {
                    color = color,
                    vertices = transform,
                });
            }
            else
            {
                // Steps three vertices per triangle; with 12 vertices it emits triangles starting
                // at 0, 3, 6 and 9.
                for (int i = 0; i < vertices.Length - 2; i += 3)
                {
                    batch.tris.Add(new GlTri {
                        color = color,
                        p0 = transform[i + 0],
                        p1 = transform[i + 1],
                        p2 = transform[i + 2],
                    });
                }
            }
        }

        public Vector3[] ToGlVertices(float yBoost = 0.005f)
        {
            // Sized for six points per vertex, but only six per triangle are written; the
            // remaining slots keep the zero vector.
            var glVertices = new Vector3[vertices.Length * 6];
            var orientedBoost = new Vector3(0, yBoost, 0);

            // Stride 1 walks a strip's overlapping triangles, and stride 3 walks separate
            // triangles. A 5-vertex strip gives triangles at 0, 1 and 2, filling 18 points.
            int stride = (isTriStrip ? 1 : 3);

            int glIdx = 0;
            for (int i = 0; i < vertices.Length - 2; i += stride)
            {
                // Each triangle becomes three line segments, 0-1, 1-2 and 2-0, each lifted by
                // yBoost on the y axis.
                glVertices[glIdx++] = vertices[i + 0] + orientedBoost;
                glVertices[glIdx++] = vertices[i + 1] + orientedBoost;
                glVertices[glIdx++] = vertices[i + 1] + orientedBoost;
                glVertices[glIdx++] = vertices[i + 2] + orientedBoost;
                glVertices[glIdx++] = vertices[i + 2] + orientedBoost;
                glVertices[glIdx++] = vertices[i + 0] + orientedBoost;
            }
            return glVertices;
        }
    }

    struct MeshSector
    {
        public AABB aabb;
        public TriangleGroup[] triangleGroups;

        override public string ToString()
        {
            return "CollisionGroup:\n"
                + String.Format("bounds={0}\n", aabb.ToString())
                + "triangle groups:\n"
                + String.Join("\n", triangleGroups.Select(tg => tg.ToString()).ToArray());
        }
    }
}
