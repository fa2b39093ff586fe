// Stand-in for the game's managers (GameManager, GlobalManager, MsgSys, the simulation component, ParticleManager): calls keep their state.
using System.Collections.Generic;
using DefineEnum;
using UnityEngine;

public class GameManager : SingletonMonoBehaviour<GameManager> {
    public enum _DEMO_STEP { _DEMO_STEP_NONE, _DEMO_STEP_WAIT }

    public GlobalWork gWork;
    public MsgSys sMsgSys;
    // HUDController registers itself here.
    public HUDController hudController;
    public PS2KatamariSimulation simulation;
    public _DEMO_STEP demoStep;
    public int[] motionEnd = new int[GlobalWork.PLAYER_MAX];
    public bool recoverRequested;

    private void Awake() {
        gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        gWork.manGame = this;
        if (gWork.objMessage == null) {
            gWork.objMessage = new GameObject("Message");
            gWork.objMessage.AddComponent<MsgSys>();
        }
        sMsgSys = gWork.objMessage.GetComponent<MsgSys>();
    }

    public PS2KatamariSimulation GetSimulation() {
        return simulation;
    }

    public _DEMO_STEP GetDemoStep() {
        return demoStep;
    }

    public void SyncKatamariToSimulation(int playerNo) {
    }

    public void GenerateMono(int monoCtrlIndex, int u16MonoNameIdx) {
    }

    public int GetMotionEnd(int playerNo) {
        return motionEnd[playerNo];
    }

    public void SetRecover() {
        recoverRequested = true;
    }

    public void gYm_VsDispRequestVolumeDiff(int f1, int f2, int f3) {
    }

    public void gYm_SepaRequest(float ratio, int time) {
    }

    // One frame of game time passes.
    public void sSubRemainTime(bool flag) {
        gWork.u32GameTime++;
        gWork.s32RemainTime--;
    }
}

public class GlobalManager : SingletonMonoBehaviour<GlobalManager> {
    // Variant objects map to their base object's name index; the stand-in has no variants.
    public int gYm_MonoGetTrueNameIndex(int u16MonoNameIdx) {
        return u16MonoNameIdx;
    }
}

public class MsgSys : MonoBehaviour {
    public List<GAMEMSG_1ST> firstMessages = new List<GAMEMSG_1ST>();
    public int forceEndCount;
    public int keySkipCount;

    public void gYm_GameMsg_1st(GAMEMSG_1ST msg) {
        firstMessages.Add(msg);
    }

    public void gYm_MessageForceEnd() {
        forceEndCount++;
    }

    public void SetKeySkip() {
        keySkipCount++;
    }
}

public class PS2KatamariSimulation : MonoBehaviour {
    public List<int> collectedProps = new List<int>();
    public int lastAnimationID = -1;
    public float lastAnimationSpeed;

    public void PlayAnimation(int playerNo, int animationID, float speed, int repeat) {
        lastAnimationID = animationID;
        lastAnimationSpeed = speed;
    }

    public void LogPropCollected(int monoControlIndex) {
        collectedProps.Add(monoControlIndex);
    }
}

public class ParticleManager : MonoBehaviour {
    public int lastVfxID = -1;
    public Vector3 lastVfxPosition;

    public void PlayVisualFX(int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID) {
        lastVfxID = vfxID;
        lastVfxPosition = new Vector3(posX, posY, posZ);
    }
}
