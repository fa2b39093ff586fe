// Stand-in for the game's DefineEnum enums: the members the mod uses (plus a neutral first member where a default must differ).
namespace DefineEnum {
    public enum BGM_M {
        BGM_M_LOAD, BGM_M_KING, BGM_M_TUTORIAL1, BGM_M_SELECT, BGM_M_RESULT, BGM_M_ATTRACT,
        BGM_M_VIEWING, BGM_M_STAFFROL, BGM_M_OVER, BGM_M_TITLE,
        BGM_M_BGM1, BGM_M_BGM2, BGM_M_BGM3, BGM_M_BGM4, BGM_M_BGM5,
        BGM_M_BGM6, BGM_M_BGM7, BGM_M_BGM8, BGM_M_BGM9, BGM_M_BGM10,
        BGM_M_TUTORIAL2, BGM_M_TUTORIAL3,
    }

    // Values line up with the mod's ball-model tag enum, which is cast straight to a mission
    // (13 and 20 are cousins there, so unused here; TUTORIAL is pinned to 28).
    public enum GAMEINFO_MIS {
        MAS1 = 1, MAS2, MAS4, MAS3, MAS5, MAS6, MAS7, MAS8, MAS9, MTM,
        CANCER = 11, CYGNUS = 12, CORONA = 14, PISCES, VIRGO, URSA, GEMINI, TAURUS,
        NORTH_STAR = 21, ETERNAL1, ETERNAL2, ETERNAL3,
        TUTORIAL = 28, ENDING,
        GAMEINFO_VS_00, GAMEINFO_VS_01, GAMEINFO_VS_02, GAMEINFO_VS_03,
        GAMEINFO_VS_04, GAMEINFO_VS_05, GAMEINFO_VS_06, GAMEINFO_VS_07,
    }

    public enum GAMEINFO_MODE { GAMEINFO_MODE_NORMAL, GAMEINFO_MODE_VS }

    public enum GAMEINFO_STATE { GAMEINFO_STATE_INIT, GAMEINFO_STATE_PLAY, GAMEINFO_STATE_GAMECLEAR }

    public enum GAMEMSG_1ST { GAMEMSG_1ST_KUZURE }

    public enum GI_GAMETYPE { }

    public enum GI_GMODE { GI_GMODE_NORMAL, GI_GMODE_TUTORIAL }

    // ENGLISH is the mod's fallback language.
    public enum LANGUAGE { JAPANESE, ENGLISH }
}
