// Stand-in for the game's AttachableProp and PropMaterialController: a prop's placement data as plain fields.
using UnityEngine;

public class AttachableProp : MonoBehaviour {
    // -1 until the simulation hands out a control index.
    public int monoControlIndex = -1;
    public ushort u16MonoNameIdx;
    public int s32KataCatchDiameter;
    public Vector3 position => transform.position;
    public ushort u8LocPosType;
    public ushort u8MonoLinkActNo;
    public ushort u8MonoExActTypeNo;
    public ushort u8MonoIdNameNo;
    public ushort u8VsMonoDropFlag;
    public ushort u8MonoShakeOffFlag;
    public short s8RandomLocGroupNo = -1;
    public short s16MonoMoveTypeNo = -1;
    public short s8MonoHitOnAreaNo = -1;
    public short s8MonoDispOffAreaNo = -1;
    public short s8MonoCommentNo = -1;
    public short s8MonoCommentGroupNo = -1;
    public short s8MonoTwinsNo = -1;

    public bool isReserve;
    public bool isMultiMesh;
    public bool isDisp = true;
    public bool isCheck1StMessage;
    public bool isRequestMonoRotation;
    public Quaternion[] monoRotation = { Quaternion.identity };
    public AttachableProp parentProp;
    public Quaternion parentInverse = Quaternion.identity;
    public int parentPropID = -1;
    public Color? guideTint;

    public bool IsAttachedToKatamari { get; set; }

    public void RequestMonoRotation() {
        isRequestMonoRotation = true;
    }

    public void GuideTint(Color color) {
        guideTint = color;
    }

    public void RemoveGuideTint() {
        guideTint = null;
    }
}

public class PropMaterialController : MonoBehaviour {
    public int areaNo;
}
