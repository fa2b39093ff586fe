// Stand-in for the game's mission tables (stub-only MissionTable): a small made-up table of sizes, time limits and props per area, no art and no scenes.
using System.Collections.Generic;
using System.Linq;
using DefineEnum;

public class MissionTable {
    public float startDiameter;     // cm
    public float clearDiameter;     // cm; 0 when the mission has no goal size
    public int timeLimit;           // frames at 30 per second; 0 when the mission has no clock
    public ushort[][] areas;        // the props' name indices (u16MonoNameIdx), one list per area
    public ushort themeObject;      // attaching one counts towards u16CatchCountB
    public ushort clearObject;      // attaching it clears the mission (isGetClearMono)

    private static MissionTable Timed(float start, float clear, int minutes, params ushort[][] areas) =>
        new MissionTable { startDiameter = start, clearDiameter = clear, timeLimit = minutes * 60 * 30, areas = areas };

    private static MissionTable Theme(ushort theme, int count, ushort[] others) =>
        new MissionTable { startDiameter = 10f, timeLimit = 4 * 60 * 30, themeObject = theme, areas = new[] { Enumerable.Repeat(theme, count).Concat(others).ToArray() } };

    private static MissionTable Clear(ushort clear, ushort[] others) =>
        new MissionTable { startDiameter = 10f, timeLimit = 4 * 60 * 30, clearObject = clear, areas = new[] { new[] { clear }.Concat(others).ToArray() } };

    private static MissionTable Untimed(float start, ushort[] props) =>
        new MissionTable { startDiameter = start, areas = new[] { props } };

    private static readonly MissionTable DEFAULT = Timed(10f, 100f, 5, new ushort[] { 1, 3, 9, 30, 55, 56 }, new ushort[] { 57, 94, 114, 155 });

    private static readonly Dictionary<GAMEINFO_MIS, MissionTable> TABLE = new Dictionary<GAMEINFO_MIS, MissionTable> {
        // The first ten, then enough of one type for the control indices the MAS1 route guide names (up to 664).
        [GAMEINFO_MIS.MAS1] = Timed(5f, 10f, 3, new ushort[] { 45, 47, 419, 420, 808, 813, 14, 42, 44, 66 }.Concat(Enumerable.Repeat((ushort)1, 660)).ToArray()),
        [GAMEINFO_MIS.MAS2] = Timed(30f, 100f, 4, new ushort[] { 10, 11, 16, 23, 5, 12 }, new ushort[] { 68, 112, 50, 51, 52, 53 }),
        [GAMEINFO_MIS.MAS3] = Timed(50f, 150f, 5, new ushort[] { 7, 17, 18, 74, 61, 65 }, new ushort[] { 358, 359, 84, 95 }),
        [GAMEINFO_MIS.NORTH_STAR] = Timed(10f, 500f, 5, new ushort[] { 431, 1, 3, 9 }, new ushort[] { 30, 55 }),
        [GAMEINFO_MIS.CANCER] = Theme(2, 40, new ushort[] { 20, 63 }),
        [GAMEINFO_MIS.CYGNUS] = Theme(25, 40, new ushort[] { 78, 498 }),
        [GAMEINFO_MIS.CORONA] = Theme(26, 30, new ushort[] { 32, 33 }),
        [GAMEINFO_MIS.PISCES] = Theme(103, 60, new ushort[] { 107, 109 }),
        [GAMEINFO_MIS.VIRGO] = Theme(29, 40, new ushort[] { 31, 108 }),
        [GAMEINFO_MIS.GEMINI] = Theme(8, 30, new ushort[] { 151, 174 }),
        [GAMEINFO_MIS.URSA] = Clear(129, new ushort[] { 131, 1013, 1014, 225 }),
        [GAMEINFO_MIS.TAURUS] = Clear(1012, new ushort[] { 291, 341, 490, 491 }),
        [GAMEINFO_MIS.ETERNAL1] = Untimed(10f, new ushort[] { 823, 1696, 1, 3 }),
        [GAMEINFO_MIS.ETERNAL2] = Untimed(100f, new ushort[] { 67, 91, 127, 280 }),
        [GAMEINFO_MIS.ETERNAL3] = Untimed(1000f, new ushort[] { 1697, 30, 55 }),
        // The ending's countries, one prop each.
        [GAMEINFO_MIS.ENDING] = Untimed(10000f, Enumerable.Repeat((ushort)1700, 195).ToArray()),
    };

    public static MissionTable Get(GAMEINFO_MIS mission) => TABLE.TryGetValue(mission, out MissionTable table) ? table : DEFAULT;
}
