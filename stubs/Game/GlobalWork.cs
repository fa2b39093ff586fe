// Stand-in for the game's GlobalWork: the shared game state the mod reads and writes, as plain fields.
using System;
using System.Collections.Generic;
using DefineEnum;
using UnityEngine;
using UnityEngine.UI;

public class GlobalWork : SingletonMonoBehaviour<GlobalWork> {
    public const int PLAYER_MAX = 4;

    public class PlayerWork {
        public GameObject mFollowCamera;
        public GameObject katamari;
        public GameObject objOuji;
        public int u8SwChange;
        public int u8SwChangeEffect;
        public int[] oujiState = new int[8];
        public bool isPaused;

        public void OnPause() {
            isPaused = true;
        }

        public void OnUnpause() {
            isPaused = false;
        }

        public void UpdatePlayer() {
        }
    }

    public class HUDWork {
        public GameObject objUICanvas;
        public Text mCollectedPropName;
    }

    public class MissionWork {
        public string COMBINE_NAME = string.Empty;
        public float[] WARP_POS = new float[0];
    }

    public class TutorialWork {
        public bool GoTutorialB;
    }

    // The mod's own ids (PMOD_*, and the game ids it overrides) are answered by PModStrings first;
    // the stand-in has no text table of its own, so any other id comes back as itself.
    public class LocalText {
        public string GetLocaliseText(string id, int lang) {
            var modStrings = PMod.PModStrings.Instance;
            return modStrings.HasStringId(id) ? modStrings.GetString(id, lang) : id;
        }
    }

    // Mission, mode and state.
    public GAMEINFO_MIS playMission = GAMEINFO_MIS.MAS1;
    public MissionWork mission = new MissionWork();
    public GAMEINFO_STATE u8State;
    public GAMEINFO_MODE u8GameInfoMode;
    public GI_GMODE u8GameMode;
    public GI_GAMETYPE u8GameType;
    public LANGUAGE language = LANGUAGE.ENGLISH;
    public LocalText localKingText = new LocalText();
    public TutorialWork siTutorial = new TutorialWork();
    public int areaNum;
    public int playArea;
    public int startAreaNo;
    public int stageNo;
    public string[] missionPropSceneName = new string[0];

    // Managers and scene objects.
    public GameManager manGame;
    public HUDWork manHUD = new HUDWork();
    public GameObject objMessage;
    public GameObject[] objStage = new GameObject[0];
    public GameObject[] objSceneTop = new GameObject[0];
    public Text[] textTimeTarget = new Text[0];

    // Players and the ball.
    public PlayerWork[] player = { new PlayerWork(), new PlayerWork(), new PlayerWork(), new PlayerWork() };
    public Vector3 katamariPosition;
    public float[] katamariDiameter = new float[PLAYER_MAX];
    public float f32ClearDiameter;
    public Dictionary<int, int>[] dicCollectedProps = {
        new Dictionary<int, int>(), new Dictionary<int, int>(), new Dictionary<int, int>(), new Dictionary<int, int>()
    };

    // Props (indexed by monoControlIndex) and raw mission data (indexed by (int)GAMEINFO_MIS).
    public AttachableProp[] listProp = new AttachableProp[0];
    public AttachableProp[] monoCtrlIndex = new AttachableProp[0];
    public bool[] activeProp = new bool[0];
    public List<AttachableProp> listReserveMono = new List<AttachableProp>();
    public byte[][] monoData = new byte[(int)GAMEINFO_MIS.GAMEINFO_VS_07 + 1][];
    public bool isGetClearMono;
    public int u16CatchCountB;

    // Time, switches and flags.
    public uint u32GameTime;
    public int s32RemainTime;
    public int s32StartRemainTime;
    public int u8SwFreeze;
    public int u8SwClear;
    public int u8Sw1stMvMonoSuccess;
    public int u8Sw1stMvMonoFailure;

    // Ball speed tuning passed to the simulation.
    public float fSpeedMulRatioF = 1f, fSpeedMulRatioB = 1f, fSpeedMulRatioS = 1f, fSpeedMulRatioD = 1f;
    public float fAccelMulRatioF = 1f, fAccelMulRatioB = 1f, fAccelMulRatioS = 1f, fAccelMulRatioD = 1f;
    public float fRotMul = 1f;
    public float cameraDelayX, cameraDelayY, cameraDelayZ;

    // Options.
    public float bgmVolume = 1f;
    public float seVolume = 1f;

    public int loadMissionDataCount;

    // The game reads the mission's tables for playMission here. The stand-in's mono data: the area's
    // collision (one sector: a 4 m floor square), then one prop model every prop record points to
    // (its collision mesh: the bottom of a unit cube; one AABB: the cube; vault points (at record
    // byte 32, read as stored: prop-local metres): the cube's four top corners).
    public void LoadMissionData() {
        loadMissionDataCount++;
        const int PROP_RECORDS = 0x28 + 0x2C * 2048, AREA = PROP_RECORDS, PROP_MESH = AREA + 0x80, PROP_AABBS = PROP_MESH + 0x80, VAULT = PROP_AABBS + 0x30;
        if (monoData[(int)playMission] == null) {
            byte[] data = new byte[VAULT + 0x40];
            BitConverter.GetBytes(AREA).CopyTo(data, 4);
            WriteMesh(data, AREA, 2f, 0f, 0f, 4f);
            WriteMesh(data, PROP_MESH, 0.5f, -0.5f, -0.5f, 0.5f);
            for (int i = 0; i < 2048; i++) {
                BitConverter.GetBytes(PROP_MESH).CopyTo(data, 0x28 + 0x2C * i);
                BitConverter.GetBytes(PROP_AABBS).CopyTo(data, 0x28 + 0x2C * i + 4);
                BitConverter.GetBytes(VAULT).CopyTo(data, 0x28 + 0x2C * i + 32);
            }
            BitConverter.GetBytes((ushort)1).CopyTo(data, PROP_AABBS);
            BitConverter.GetBytes((short)0x10).CopyTo(data, PROP_AABBS + 4);
            WriteVectors(data, PROP_AABBS + 0x10, 16, new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f));
            WriteVectors(data, VAULT, 16, 1f, new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f));
            monoData[(int)playMission] = data;
        }
    }

    // A collision mesh of one sector (its AABB, then a strip of two triangles ending the sector):
    // the square of half-width half at height y between z0 and z1, in metres.
    private static void WriteMesh(byte[] data, int at, float half, float y, float z0, float z1) {
        BitConverter.GetBytes((ushort)1).CopyTo(data, at);
        BitConverter.GetBytes(0x10).CopyTo(data, at + 4);
        BitConverter.GetBytes(0x30).CopyTo(data, at + 8);
        WriteVectors(data, at + 0x18, 12, new Vector3(-half, y, z0), new Vector3(half, y, z1));
        BitConverter.GetBytes((ushort)(0x80 | 2)).CopyTo(data, at + 0x30);
        WriteVectors(data, at + 0x38, 16, new Vector3(-half, y, z0), new Vector3(half, y, z0), new Vector3(-half, y, z1), new Vector3(half, y, z1));
        data[at + 0x7B] = 0x97;
    }

    // Points stored as the game's data has them: in cm with every axis negated, stride bytes apart.
    private static void WriteVectors(byte[] data, int at, int stride, params Vector3[] points) => WriteVectors(data, at, stride, -100f, points);

    private static void WriteVectors(byte[] data, int at, int stride, float scale, params Vector3[] points) {
        for (int i = 0; i < points.Length; i++) {
            for (int k = 0; k < 3; k++) BitConverter.GetBytes(points[i][k] * scale).CopyTo(data, at + i * stride + 4 * k);
        }
    }
}
