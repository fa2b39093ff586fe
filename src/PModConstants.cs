using System.Collections.Generic;
using System.Linq;
using static DefineEnum.GAMEINFO_MIS;

namespace PMod {
    /// <summary>
    /// Mission tables for the categories. Arrays are in play order (see PModUtil.SaneMissionIndex).
    /// </summary>
    public static class PModConstants {
        public static readonly DefineEnum.GAMEINFO_MIS[] allMissions = {
            MAS1, MAS2, MAS3, MAS4, MAS5, MAS6, MAS7, MAS8, MAS9, MTM,
            CANCER, CYGNUS, CORONA, PISCES, VIRGO, URSA, GEMINI, TAURUS,
            NORTH_STAR, ETERNAL1, ETERNAL2, ETERNAL3, ENDING,
        };

        public static readonly DefineEnum.GAMEINFO_MIS[] missionsWithoutClock = { ETERNAL1, ETERNAL2, ETERNAL3, ENDING };

        public static readonly DefineEnum.GAMEINFO_MIS[] missionsWithClock = allMissions.Except(missionsWithoutClock).ToArray();

        /// <summary>
        /// Missions scored by how many theme objects are attached.
        /// </summary>
        public static readonly DefineEnum.GAMEINFO_MIS[] themeObjectMissions = { CANCER, CYGNUS, CORONA, PISCES, VIRGO, GEMINI };

        /// <summary>
        /// Missions with a goal that ends the run: a size, a clear object (URSA, TAURUS) or an
        /// eternal unlock size.
        /// </summary>
        public static readonly DefineEnum.GAMEINFO_MIS[] rtaMissions = {
            MAS1, MAS2, MAS3, MAS4, MAS5, MAS6, MAS7, MAS8, MAS9, MTM,
            URSA, TAURUS, ETERNAL1, ETERNAL2, ETERNAL3,
        };

        // Theme objects needed to pass the mission.
        public static readonly Dictionary<DefineEnum.GAMEINFO_MIS, int> themeObjectGoals = new Dictionary<DefineEnum.GAMEINFO_MIS, int> {
            [CANCER] = 10, [CYGNUS] = 10, [CORONA] = 10, [PISCES] = 10, [VIRGO] = 10, [GEMINI] = 10,
        };

        // Every theme object the mission holds.
        public static readonly Dictionary<DefineEnum.GAMEINFO_MIS, int> themeObjectMaxes = new Dictionary<DefineEnum.GAMEINFO_MIS, int> {
            [CANCER] = 40, [CYGNUS] = 40, [CORONA] = 30, [PISCES] = 60, [VIRGO] = 40, [GEMINI] = 30,
        };

        // Diameter (cm) that ends an eternal mission's run.
        public static readonly Dictionary<DefineEnum.GAMEINFO_MIS, float> ETERNAL_UNLOCK_SIZES = new Dictionary<DefineEnum.GAMEINFO_MIS, float> {
            [ETERNAL1] = 500f, [ETERNAL2] = 3000f, [ETERNAL3] = 30000f,
        };
    }
}
