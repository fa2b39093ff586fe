/*
 * Reads prop movement data out of the simulation module's memory and turns it into managed
 * structs. GetMonoMoveTypeData builds an array of move type records for each mission in
 * NUM_MISSION_MOVE_TYPES, reading them from a per-mission pointer table. ReadMotionIDActions
 * decodes a table of 16-bit value pairs, and both results are cached after their first read.
 * ActivePropPaths uses the current mission's move type data to find each controlled prop's path
 * index, reads that path with ReadPropPath, and keys the result by control index. All reads go
 * through SimulationMemory, whose Read returns null until the module has been located.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DefineEnum;
using PMod.Debug;

namespace PMod.Simulation
{
    /// <summary>
    /// One row of the motion ID table: the row's index and the two 16-bit values stored for it.
    /// </summary>
    struct MotionIDActions
    {
        public int motionID;
        public int motionAction;
        public int altMotionAction;

        /// <summary>
        /// Tab-separated fields in the order ID, action, alternate action.
        /// </summary>
        public override string ToString()
        {
            return $"{motionID}\t{motionAction}\t{altMotionAction}";
        }
    }

    /// <summary>
    /// A path decoded by ReadPropPath, with its points already converted by the scale and offset
    /// applied there.
    /// </summary>
    struct PropMotionPath
    {
        public GAMEINFO_MIS mission;
        public int pathIndex;
        public Vector3[] points;
        public float speed;
        public float field_0xc;

        public override string ToString()
        {
            // A header line, then one line per point with four decimals, such as "point 0:
            // (1.0000, 2.0000, 3.0000)".
            string ret = $"{mission} path index {pathIndex}: speed={speed}, length={points.Length}.\n";
            for (int i = 0; i < points.Length; i++)
            {
                ret += $"point {i}: {points[i].ToString("F4")}\n";
            }

            return ret;
        }
    }

    class PropMotion : SingletonMonoBehaviour<PropMotion>
    {
        static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        static SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;

        /// <summary>
        /// Both caches are filled on the first call and nothing here clears them, so later calls
        /// see the data from that first read.
        /// </summary>
        Dictionary<GAMEINFO_MIS, MonoMoveTypeData[]> monoMoveTypeDataCache;
        List<MotionIDActions> motionIdActionsCache;

        /// <summary>
        /// Record counts per mission, used as array lengths in GetMonoMoveTypeData; each key's
        /// integer value also indexes the pointer table read there.
        /// </summary>
        static readonly Dictionary<GAMEINFO_MIS, int> NUM_MISSION_MOVE_TYPES = new Dictionary<GAMEINFO_MIS, int>
        {
            #region PS2 retail
            { GAMEINFO_MIS.MAS1, 21 },
            { GAMEINFO_MIS.MAS2, 32 },
            { GAMEINFO_MIS.MAS4, 36 },
            { GAMEINFO_MIS.MAS3, 29 },
            { GAMEINFO_MIS.MAS5, 41 },
            { GAMEINFO_MIS.MAS6, 136 },
            { GAMEINFO_MIS.MAS7, 136 },
            { GAMEINFO_MIS.MAS8, 52 },
            { GAMEINFO_MIS.MAS9, 136 },
            { GAMEINFO_MIS.MTM, 136 },
            { GAMEINFO_MIS.CANCER, 24 },
            { GAMEINFO_MIS.CYGNUS, 24 },
            { GAMEINFO_MIS.CORONA, 194 },
            { GAMEINFO_MIS.PISCES, 33 },
            { GAMEINFO_MIS.VIRGO, 36 },
            { GAMEINFO_MIS.URSA, 29 },
            { GAMEINFO_MIS.GEMINI, 136 },
            { GAMEINFO_MIS.TAURUS, 136 },
            { GAMEINFO_MIS.NORTH_STAR, 136 },
            { GAMEINFO_MIS.ETERNAL1, 36 },
            { GAMEINFO_MIS.ETERNAL2, 52 },
            { GAMEINFO_MIS.ETERNAL3, 136 },
            { GAMEINFO_MIS.GAMEINFO_VS_00, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_01, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_02, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_03, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_04, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_05, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_06, 30 },
            { GAMEINFO_MIS.GAMEINFO_VS_07, 30 },
            #endregion
        };

        /// <summary>
        /// Maps each controlled prop's control index to its path for the mission now being played.
        /// </summary>
        public Dictionary<int, PropMotionPath> ActivePropPaths()
        {
            var playMission = gWork.playMission;
            var ret = new Dictionary<int, PropMotionPath>();

            // Throws if the playing mission is not a key of NUM_MISSION_MOVE_TYPES, because the
            // cached dictionary holds only those missions.
            var moveTypeData = GetMonoMoveTypeData()[playMission];
            var motionIdActions = ReadMotionIDActions();

            for (int i = 0; i < gWork.listProp.Length; i++)
            {
                var prop = gWork.listProp[i];
                if (prop == null || prop.monoControlIndex < 0)
                {
                    continue;
                }

                var moveTypeNo = prop.s16MonoMoveTypeNo;
                if (moveTypeNo < 0)
                {
                    continue;
                }

                // moveTypeNo must be below the mission's record count from NUM_MISSION_MOVE_TYPES,
                // or this index throws.
                var moveType = moveTypeData[moveTypeNo];
                var motionType = moveType.motionType;
                // A negative motion type or path index means the prop follows no path.
                if (motionType < 0 || moveType.pathIndex < 0)
                {
                    continue;
                }

                // motionType also indexes the motion ID table, so it must be below that table's
                // entry count.
                var motion = motionIdActions[motionType];

                // A later prop with the same control index overwrites an earlier one; paths are
                // read fresh from memory on every call, not cached.
                ret[prop.monoControlIndex] = ReadPropPath(playMission, moveType.pathIndex);
            }

            return ret;
        }

        public PropMotionPath ReadPropPath(GAMEINFO_MIS mission, int pathIndex)
        {
            // Reads the 8-byte pointer for this mission from a table indexed by the mission's
            // integer value; mission value 3 reads at 0x69CE0 + 24.
            byte[] ptr = simulationMemory.Read(new SimulationValue
            {
                offset = 0x69CE0 + sizeof(long) * (int)mission,
                bytes = sizeof(long)
            });
            // Stored pointers are absolute addresses, so they are turned back into module offsets
            // before Read, which adds the base again.
            long structOffset = simulationMemory.AbsoluteAddrToModuleOffset(BitConverter.ToInt64(ptr, 0));
            // Path records are 0x10 bytes apart, so path index 2 starts at structOffset + 0x20.
            var fields = simulationMemory.ReadStruct(structOffset + 0x10 * pathIndex, SimulationValues.PROP_MOTION_PATH_0x10_FIELDS);

            float speed = BitConverter.ToSingle(fields["speed"], 0);

            var points = new List<Vector3>();
            long arrayOffset = simulationMemory.AbsoluteAddrToModuleOffset(BitConverter.ToInt64(fields["points"], 0));
            // Reads the point array in 0x640-byte chunks of 100 entries, 16 bytes each; the loop
            // ends only by returning at the end marker.
            while (true)
            {
                byte[] array = simulationMemory.Read(new SimulationValue
                {
                    offset = arrayOffset,
                    bytes = 0x640
                });

                for (int i = 0; i < 100; i++)
                {
                    // The fourth float of each entry is compared with 255 as the end marker, and
                    // the marker entry itself is not added.
                    float length = BitConverter.ToSingle(array, i * 16 + 12);
                    if (length == 255f)
                    {
                        return new PropMotionPath
                        {
                            mission = mission,
                            pathIndex = pathIndex,
                            points = points.ToArray(),
                            speed = speed,
                            field_0xc = BitConverter.ToSingle(fields["field_0xc"], 0)
                        };
                    }

                    // Each coordinate is divided by -100, which flips its sign and scales it down,
                    // and y is also raised by 0.005; an entry (100, -200, 300) becomes (-1, 2.005,
                    // -3).
                    points.Add(new Vector3(
                        BitConverter.ToSingle(array, i * 16) / -100.0f,
                        BitConverter.ToSingle(array, i * 16 + 4) / -100.0f + 0.005f,
                        BitConverter.ToSingle(array, i * 16 + 8) / -100.0f
                    ));
                }

                // The next chunk starts right after the 100 entries just read.
                arrayOffset += 0x640;
            }
        }

        /// <summary>
        /// Decodes the table once and caches it; later calls return the same list instance.
        /// </summary>
        public List<MotionIDActions> ReadMotionIDActions()
        {
            if (motionIdActionsCache != null)
            {
                return motionIdActionsCache;
            }

            var ret = new List<MotionIDActions>();
            // Needs the simulation module to be located, because Read returns null otherwise and
            // the Length access below would throw.
            var motionIdActions = simulationMemory.Read(SimulationValues.MOTION_ID_ACTIONS);
            // Each entry is 4 bytes holding two Int16 values; the condition stops one entry short
            // of the end, so a 40-byte read gives entries 0 to 8.
            for (int i = 0; i < motionIdActions.Length - 4; i += 4)
            {
                // The row's position becomes its motion ID; the entry at byte 20 gets ID 5.
                ret.Add(new MotionIDActions
                {
                    motionID = i / 4,
                    motionAction = BitConverter.ToInt16(motionIdActions, i),
                    altMotionAction = BitConverter.ToInt16(motionIdActions, i + 2)
                });
            }

            motionIdActionsCache = ret;
            return ret;
        }

        /// <summary>
        /// Builds and caches the move type arrays for every mission in NUM_MISSION_MOVE_TYPES.
        /// </summary>
        public Dictionary<GAMEINFO_MIS, MonoMoveTypeData[]> GetMonoMoveTypeData()
        {
            if (monoMoveTypeDataCache != null)
            {
                return monoMoveTypeDataCache;
            }

            var ret = new Dictionary<GAMEINFO_MIS, MonoMoveTypeData[]>();

            // A table of 8-byte absolute pointers, one per mission value.
            var offsetAddrs = simulationMemory.Read(SimulationValues.MISSION_MOVE_TYPE_DATA);
            var offsets = new List<long>();
            // Stops while at least 8 bytes remain for ToInt64; a 20-byte read yields 2 pointers
            // and the last 4 bytes are dropped.
            for (int i = 0; i < offsetAddrs.Length - 7; i += sizeof(ulong))
            {
                offsets.Add(BitConverter.ToInt64(offsetAddrs, i));
            }

            foreach (var kv in NUM_MISSION_MOVE_TYPES)
            {
                var mission = (int)kv.Key;
                var arrayLength = kv.Value;
                ret[kv.Key] = new MonoMoveTypeData[arrayLength];

                // The mission's integer value indexes the pointer list, so it must be below the
                // number of pointers read.
                long structOffset = simulationMemory.AbsoluteAddrToModuleOffset(offsets[mission]);
                // Records are 6 bytes apart, so record 3 starts at structOffset + 18.
                var fields = simulationMemory.ReadStructArray(structOffset, 6, arrayLength, SimulationValues.MOVE_TYPE_DATA_0x6).ToArray();
                for (int i = 0; i < fields.Length; i++)
                {
                    var moveTypeFields = fields[i];
                    // altMotionType comes from the backupIndex field and motionType from motionID;
                    // all three values are sign-extended 16-bit, so a stored -1 stays -1, which
                    // ActivePropPaths treats as none.
                    ret[kv.Key][i] = new MonoMoveTypeData
                    {
                        mission = kv.Key,
                        monoMoveType = i,
                        altMotionType = BitConverter.ToInt16(moveTypeFields["backupIndex"], 0),
                        pathIndex = BitConverter.ToInt16(moveTypeFields["pathIndex"], 0),
                        motionType = BitConverter.ToInt16(moveTypeFields["motionID"], 0),
                    };
                }
            }

            monoMoveTypeDataCache = ret;
            return ret;
        }

        /// <summary>
        /// Writes a header row, then one row for each move type record of every mission; going
        /// through the singleton triggers the memory read if the cache is empty.
        /// </summary>
        public static void DumpMoveTypeData(string outPath = "move_type_data.log")
        {
            DebugUtil.AppendRecord(outPath, "mission", "monoMoveTypeNo", "motionType", "altMotionType", "pathIndex");
            var allMonoMoveTypeData = SingletonMonoBehaviour<PropMotion>.Instance.GetMonoMoveTypeData();
            foreach (var kv in allMonoMoveTypeData)
            {
                foreach (var moveTypeData in kv.Value)
                {
                    DebugUtil.AppendRecord(outPath, moveTypeData.mission, moveTypeData.monoMoveType, moveTypeData.motionType, moveTypeData.altMotionType, moveTypeData.pathIndex);
                }
            }
        }
    }
}
