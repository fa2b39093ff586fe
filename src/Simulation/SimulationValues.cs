using System.Collections.Generic;

namespace PMod.Simulation
{
    /// <summary>
    /// Named values in the simulation module's memory. The offsets are the layout of the stand-in
    /// module (stubs/native/openkdsim.c); the hard-coded ones elsewhere (player record 0x16D720,
    /// control props 0x19B010, input pointer 0x1941E8, path table 0x69CE0, name props 0x8A888) sit
    /// in the same block.
    /// </summary>
    public static class SimulationValues
    {
        public const int CONTROL_PROPS_0XBD0_BYTES = 0xBD0;

        // Whole data segment: everything the simulation keeps between ticks.
        public static readonly SimulationValue DATA_SEGMENT = V(0x60000, 0x3A0000, SIMULATION_VALUE_TAG.HEX, "data segment");

        public static readonly SimulationValue SIMULATION_TICKS = V(0x64000, 4, SIMULATION_VALUE_TAG.INT, "simulation ticks");
        public static readonly SimulationValue GAMETIME_MS = V(0x64004, 4, SIMULATION_VALUE_TAG.INT, "game time (ms)");
        public static readonly SimulationValue RNG_1 = V(0x64010, 4, SIMULATION_VALUE_TAG.HEX, "rng1");
        public static readonly SimulationValue RNG_1_CALLS = V(0x64014, 4, SIMULATION_VALUE_TAG.INT, "rng1 calls");
        public static readonly SimulationValue RNG_2 = V(0x64018, 4, SIMULATION_VALUE_TAG.HEX, "rng2");
        public static readonly SimulationValue GLOBAL_CAMERA_DELAY = V(0x64020, 4, SIMULATION_VALUE_TAG.DECIMAL, "camera delay");
        public static readonly SimulationValue SPEED_CHECK_OFF_CODE = V(0x64028, 1, SIMULATION_VALUE_TAG.INT, "speed check");
        // Holds a pointer to the first collected prop's control index (int16).
        public static readonly SimulationValue FIRST_COLLECTED_PROP_OFFSET = V(0x64040, 8, SIMULATION_VALUE_TAG.SIMULATION_PTR, "first collected prop");

        // 4-byte records of two int16 actions, numbered by position.
        public static readonly SimulationValue MOTION_ID_ACTIONS = V(0x65000, 0x104, SIMULATION_VALUE_TAG.HEX, "motion id actions");
        // One pointer per mission (by GAMEINFO_MIS value) to its 6-byte move type records.
        public static readonly SimulationValue MISSION_MOVE_TYPE_DATA = V(0x66000, 8 * 40, SIMULATION_VALUE_TAG.HEX, "mission move type data");

        // The player's 0x3BD0-byte record (katamari state, gauges, boundary points) and the prince.
        public static readonly SimulationValue KATAMARI = V(0x16D720, 0x3BD0, SIMULATION_VALUE_TAG.HEX, "katamari");
        public static readonly SimulationValue BOOST_GAUGE = V(0x16D820, 2, SIMULATION_VALUE_TAG.INT, "boost gauge");
        public static readonly SimulationValue BOOST_RECHARGE_PROGRESS = V(0x16D822, 2, SIMULATION_VALUE_TAG.INT, "boost recharge");
        public static readonly SimulationValue IS_HUFFING = V(0x16D824, 2, SIMULATION_VALUE_TAG.INT, "is huffing");
        public static readonly SimulationValue HUFF_FRAMES_REMAINING = V(0x16D826, 2, SIMULATION_VALUE_TAG.INT, "huff frames remaining");
        public static readonly SimulationValue GACHA_COUNT = V(0x16D828, 2, SIMULATION_VALUE_TAG.INT, "gacha count");
        public static readonly SimulationValue GACHA_WINDOW = V(0x16D82A, 2, SIMULATION_VALUE_TAG.INT, "gacha window");
        public static readonly SimulationValue STICK_DIRS = V(0x16D82C, 2, SIMULATION_VALUE_TAG.HEX, "stick directions");
        public static readonly SimulationValue LAST_GACHA_DIR = V(0x16D82E, 1, SIMULATION_VALUE_TAG.INT, "last gacha right");
        public static readonly SimulationValue PRINCE = V(0x171300, 0x80, SIMULATION_VALUE_TAG.HEX, "prince");

        // Control prop records, CONTROL_PROPS_0XBD0_BYTES apart, indexed by monoControlIndex.
        public static readonly SimulationValue CONTROL_PROPS_0XBD0 = V(0x19B010, CONTROL_PROPS_0XBD0_BYTES, SIMULATION_VALUE_TAG.HEX, "control props");

        // Struct fields: offsets are relative to the start of their record.
        public static readonly Dictionary<string, SimulationValue> CONTROL_PROP_0xBD0_FIELDS = new Dictionary<string, SimulationValue> {
            ["boundingBox"] = V(0x0, 0x80, SIMULATION_VALUE_TAG.HEX, "boundingBox"),
            ["flags1"] = V(0x80, 1, SIMULATION_VALUE_TAG.HEX, "flags1"),
            ["flags2"] = V(0x81, 1, SIMULATION_VALUE_TAG.HEX, "flags2"),
            ["pmotActionType"] = V(0x82, 1, SIMULATION_VALUE_TAG.INT, "pmotActionType"),
        };

        public static readonly Dictionary<string, SimulationValue> PLAYER_0x3BD0_FIELDS = new Dictionary<string, SimulationValue> {
            ["numFloorContacts"] = V(0x3900, 2, SIMULATION_VALUE_TAG.INT, "numFloorContacts"),
            ["contactRayIndices"] = V(0x3904, 16, SIMULATION_VALUE_TAG.HEX, "contactRayIndices"),
        };

        public static readonly Dictionary<string, SimulationValue> NAME_PROPS_0x30_FIELDS = new Dictionary<string, SimulationValue> {
            ["numVaultPoints"] = V(0x8, 1, SIMULATION_VALUE_TAG.INT, "numVaultPoints"),
        };

        public static readonly Dictionary<string, SimulationValue> PROP_MOTION_PATH_0x10_FIELDS = new Dictionary<string, SimulationValue> {
            ["speed"] = V(0x0, 4, SIMULATION_VALUE_TAG.DECIMAL, "speed"),
            ["points"] = V(0x4, 8, SIMULATION_VALUE_TAG.SIMULATION_PTR, "points"),
            ["field_0xc"] = V(0xC, 4, SIMULATION_VALUE_TAG.DECIMAL, "field_0xc"),
        };

        public static readonly Dictionary<string, SimulationValue> MOVE_TYPE_DATA_0x6 = new Dictionary<string, SimulationValue> {
            ["backupIndex"] = V(0x0, 2, SIMULATION_VALUE_TAG.INT, "backupIndex"),
            ["pathIndex"] = V(0x2, 2, SIMULATION_VALUE_TAG.INT, "pathIndex"),
            ["motionID"] = V(0x4, 2, SIMULATION_VALUE_TAG.INT, "motionID"),
        };

        static SimulationValue V(long offset, int bytes, SIMULATION_VALUE_TAG tag, string label)
        {
            return new SimulationValue { offset = offset, bytes = bytes, tag = tag, label = label };
        }
    }
}
