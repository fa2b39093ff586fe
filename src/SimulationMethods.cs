/*
 * Declares the P/Invoke bindings to the native simulation library: setup and prop placement calls,
 * setters that push katamari, gravity and time state in, getters that read pose, speed, camera and
 * prince transforms back through out parameters, and callback registrations. Each registration
 * pairs a private extern, bound by EntryPoint to the native symbol, with a public wrapper of the
 * same name. The wrapper first stores the delegate in the static callbacks map, then forwards
 * every other argument unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Entry points of the native simulation module. The native side keeps the callbacks it is given,
/// so each one is also held here (one per delegate type) to stop the garbage collector from
/// freeing it.
/// </summary>
public static class SimulationMethods
{
    /// <summary>
    /// Library name without extension; the runtime adds the platform's prefix and suffix when it
    /// loads it on the first call, so a missing library surfaces as DllNotFoundException there, not
    /// at startup.
    /// </summary>
    private const string LIB = "openkdsim";

    /// <summary>
    /// Keyed by delegate type, not by instance: each type has at most one slot, so registering a
    /// second delegate of a type replaces the first and leaves this map holding only the latest.
    /// Static, so entries live for the whole process.
    /// </summary>
    private static readonly Dictionary<Type, Delegate> callbacks = new Dictionary<Type, Delegate>();

    /// <summary>
    /// Returns its argument so the wrappers can store and pass it in a single expression; because
    /// C# evaluates arguments before the call, the delegate is already in the map when native code
    /// receives its pointer.
    /// </summary>
    private static T Keep<T>(T callback) where T : Delegate
    {
        // Indexer assignment rather than Add, so a repeat registration overwrites instead of
        // throwing on the duplicate key.
        callbacks[typeof(T)] = callback;
        return callback;
    }

    [DllImport(LIB)] public static extern void Init(int player, float value, int mode);
    [DllImport(LIB)] public static extern void OpenSimTest();

    // Prop placement, in this order: start, add each prop, link parents, end.
    [DllImport(LIB)] public static extern void MonoInitStart(IntPtr monoData, int mission, int area, int stage, int kadaiFlag, int clearFlag, int endFlag);
    /// <summary>
    /// Returns the native int unchanged. Every argument is marshalled by value in declaration
    /// order, so this parameter list must match the native signature exactly in count, order and
    /// width; ushort and short, for example, are 2-byte values.
    /// </summary>
    [DllImport(LIB)] public static extern int MonoInitAddProp(float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float rotW, float sclX, float sclY, float sclZ,
        ushort u16MonoNameIdx, ushort u8LocPosType, short s8RandomLocGroupNo, short s16MonoMoveTypeNo, short s8MonoHitOnAreaNo, ushort u8MonoLinkActNo, ushort u8MonoExActTypeNo,
        ushort u8MonoIdNameNo, short s8MonoDispOffAreaNo, ushort u8VsMonoDropFlag, short s8MonoCommentNo, short s8MonoCommentGroupNo, short s8MonoTwinsNo, ushort u8MonoShakeOffFlag);
    [DllImport(LIB)] public static extern void MonoInitAddPropSetParent(int monoControlIndex, int parentControlIndex);
    [DllImport(LIB)] public static extern void MonoInitEnd();

    /// <summary>
    /// Thirteen floats passed by value in order; swapping any two still compiles but sends values
    /// to the wrong native parameter, since nothing but position identifies them across the
    /// boundary.
    /// </summary>
    [DllImport(LIB)] public static extern void SetKatamariSpeed(float spF, float spB, float spS, float spD, float acF, float acB, float acS, float acD, float rot, float yLimit, float delayX, float delayY, float delayZ);
    [DllImport(LIB)] public static extern void SetGravity(float x, float y, float z);
    [DllImport(LIB)] public static extern void SetGameTime(int gameTime, int remainTime, int freeze, int swChangeEffect);
    [DllImport(LIB)] public static extern void SetAreaChange(int player);
    [DllImport(LIB)] public static extern void SetMapChangeMode(int mode);
    [DllImport(LIB)] public static extern void SetGameStart(int player, int area);
    // The mod passes the change of diameter in cm.
    [DllImport(LIB)] public static extern void AddKatamariRadius(int player, float difference);
    [DllImport(LIB)] public static extern void SetKatamariTranslation(int player, float x, float y, float z);

    /// <summary>
    /// Each out float is marshalled as a pointer the native code writes through; the managed
    /// variables hold the results only after the call returns, in the order x, y, z, dir, roll,
    /// pitch.
    /// </summary>
    [DllImport(LIB)] public static extern void GetKatamariTranslation(int player, out float x, out float y, out float z, out float dir, out float roll, out float pitch);
    [DllImport(LIB)] public static extern void GetSpeed(int player, out float x, out float y, out float z);
    // Rows 0-2 are the rotation, row 3 the translation.
    [DllImport(LIB)] public static extern void GetCamera(int player, out float m00, out float m01, out float m02, out float m10, out float m11, out float m12,
        out float m20, out float m21, out float m22, out float m30, out float m31, out float m32, out float distance);
    /// <summary>
    /// Uses the same matrix layout as GetCamera, with rows 0-2 the rotation and row 3 the
    /// translation, followed by integer mode flags and a float; all of these are outputs.
    /// </summary>
    [DllImport(LIB)] public static extern void GetPrince(int player, out float m00, out float m01, out float m02, out float m10, out float m11, out float m12,
        out float m20, out float m21, out float m22, out float m30, out float m31, out float m32,
        out int viewMode, out int faceMode, out int alMode, out int alType, out int hitWater, out float mapLoopRate);

    /// <summary>
    /// EntryPoint binds this private method to the native symbol and leaves the public name free
    /// for the wrapper, so no caller can reach the native function without going through Keep.
    /// </summary>
    [DllImport(LIB, EntryPoint = "TakesCallbackMonoGenerate")]
    private static extern void NativeMonoGenerate(SimulationNativeMethods.myCallbackMonoGenerateDelegate cb, int idx, int u16MonoNameIdx);
    /// <summary>
    /// Forwards idx and u16MonoNameIdx unchanged; only cb passes through Keep.
    /// </summary>
    public static void TakesCallbackMonoGenerate(SimulationNativeMethods.myCallbackMonoGenerateDelegate cb, int idx, int u16MonoNameIdx) => NativeMonoGenerate(Keep(cb), idx, u16MonoNameIdx);

    [DllImport(LIB, EntryPoint = "TakesCallbackMotionEnd")]
    private static extern void NativeMotionEnd(SimulationNativeMethods.myCallbackMotionEndDelegate cb, int playerNo);
    public static void TakesCallbackMotionEnd(SimulationNativeMethods.myCallbackMotionEndDelegate cb, int playerNo) => NativeMotionEnd(Keep(cb), playerNo);

    [DllImport(LIB, EntryPoint = "TakesCallbackMessageRequest")]
    private static extern void NativeMessageRequest(SimulationNativeMethods.myCallbackMessageRequestDelegate cb, int msgNo);
    public static void TakesCallbackMessageRequest(SimulationNativeMethods.myCallbackMessageRequestDelegate cb, int msgNo) => NativeMessageRequest(Keep(cb), msgNo);

    [DllImport(LIB, EntryPoint = "TakesCallbackDoHit")]
    private static extern void NativeDoHit(SimulationNativeMethods.myCallbackDoHitDelegate cb, float p0x, float p0y, float p0z, float p1x, float p1y, float p1z, int includeObjects, int drawHits, int callType);
    /// <summary>
    /// The nine arguments after cb are forwarded in the same order as the extern's parameters.
    /// </summary>
    public static void TakesCallbackDoHit(SimulationNativeMethods.myCallbackDoHitDelegate cb, float p0x, float p0y, float p0z, float p1x, float p1y, float p1z, int includeObjects, int drawHits, int callType)
        => NativeDoHit(Keep(cb), p0x, p0y, p0z, p1x, p1y, p1z, includeObjects, drawHits, callType);

    [DllImport(LIB, EntryPoint = "TakesCallbackGetHitCount")]
    private static extern void NativeGetHitCount(SimulationNativeMethods.myCallbackGetHitCountDelegate cb);
    public static void TakesCallbackGetHitCount(SimulationNativeMethods.myCallbackGetHitCountDelegate cb) => NativeGetHitCount(Keep(cb));

    [DllImport(LIB, EntryPoint = "TakesCallbackGetImpactPoint")]
    private static extern void NativeGetImpactPoint(SimulationNativeMethods.myCallbackGetImpactPointDelegate cb, int hitIndex, ref float x, ref float y, ref float z);
    /// <summary>
    /// The ref arguments are passed through to the native call by reference, so values it writes
    /// into x, y and z reach the caller's variables directly.
    /// </summary>
    public static void TakesCallbackGetImpactPoint(SimulationNativeMethods.myCallbackGetImpactPointDelegate cb, int hitIndex, ref float x, ref float y, ref float z)
        => NativeGetImpactPoint(Keep(cb), hitIndex, ref x, ref y, ref z);

    [DllImport(LIB, EntryPoint = "TakesCallbackGetImpactNormal")]
    private static extern void NativeGetImpactNormal(SimulationNativeMethods.myCallbackGetImpactNormalDelegate cb, int hitIndex, ref float x, ref float y, ref float z);
    public static void TakesCallbackGetImpactNormal(SimulationNativeMethods.myCallbackGetImpactNormalDelegate cb, int hitIndex, ref float x, ref float y, ref float z)
        => NativeGetImpactNormal(Keep(cb), hitIndex, ref x, ref y, ref z);

    [DllImport(LIB, EntryPoint = "TakesCallbackGetHitAttribute")]
    private static extern void NativeGetHitAttribute(SimulationNativeMethods.myCallbackGetHitAttributeDelegate cb, int hitIndex, ref int hitAttribute);
    /// <summary>
    /// hitAttribute is ref, so the native call can read and overwrite the caller's variable.
    /// </summary>
    public static void TakesCallbackGetHitAttribute(SimulationNativeMethods.myCallbackGetHitAttributeDelegate cb, int hitIndex, ref int hitAttribute)
        => NativeGetHitAttribute(Keep(cb), hitIndex, ref hitAttribute);

    [DllImport(LIB, EntryPoint = "TakesCallbackPlaySoundFX")]
    private static extern void NativePlaySoundFX(SimulationNativeMethods.myCallbackGetCallbackPlaySoundFX cb, int soundID, float volume, int pan);
    /// <summary>
    /// Each wrapper takes a different delegate type, so the PlaySoundFX, PlayVisualFX, Vibration
    /// and other callbacks occupy separate slots in the callbacks map and never displace one
    /// another.
    /// </summary>
    public static void TakesCallbackPlaySoundFX(SimulationNativeMethods.myCallbackGetCallbackPlaySoundFX cb, int soundID, float volume, int pan) => NativePlaySoundFX(Keep(cb), soundID, volume, pan);

    [DllImport(LIB, EntryPoint = "TakesCallbackPlayVisualFX")]
    private static extern void NativePlayVisualFX(SimulationNativeMethods.myCallbackGetCallbackPlayVisualFX cb, int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID);
    public static void TakesCallbackPlayVisualFX(SimulationNativeMethods.myCallbackGetCallbackPlayVisualFX cb, int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID)
        => NativePlayVisualFX(Keep(cb), vfxID, posX, posY, posZ, dirX, dirY, dirZ, scale, attachID, playerID);

    [DllImport(LIB, EntryPoint = "TakesCallbackVibration")]
    private static extern void NativeVibration(SimulationNativeMethods.myCallbackGetCallbackVibration cb, int playerNo, float ratio, float time, int no);
    public static void TakesCallbackVibration(SimulationNativeMethods.myCallbackGetCallbackVibration cb, int playerNo, float ratio, float time, int no) => NativeVibration(Keep(cb), playerNo, ratio, time, no);

    [DllImport(LIB, EntryPoint = "TakesCallbackPlayAnimation")]
    private static extern void NativePlayAnimation(SimulationNativeMethods.myCallbackGetCallbackPlayAnimation cb, int playerNo, int animationID, float speed, int repeat);
    public static void TakesCallbackPlayAnimation(SimulationNativeMethods.myCallbackGetCallbackPlayAnimation cb, int playerNo, int animationID, float speed, int repeat)
        => NativePlayAnimation(Keep(cb), playerNo, animationID, speed, repeat);

    [DllImport(LIB, EntryPoint = "TakesCallbackSetCamera")]
    private static extern void NativeSetCamera(SimulationNativeMethods.myCallbackGetCallbackSetCamera cb, float xx, float xy, float xz, float yx, float yy, float yz, float zx, float zy, float zz, float tx, float ty, float tz);
    /// <summary>
    /// Twelve floats, forwarded in the order received.
    /// </summary>
    public static void TakesCallbackSetCamera(SimulationNativeMethods.myCallbackGetCallbackSetCamera cb, float xx, float xy, float xz, float yx, float yy, float yz, float zx, float zy, float zz, float tx, float ty, float tz)
        => NativeSetCamera(Keep(cb), xx, xy, xz, yx, yy, yz, zx, zy, zz, tx, ty, tz);

    [DllImport(LIB, EntryPoint = "TakesCallbackVsVolumeDiff")]
    private static extern void NativeVsVolumeDiff(SimulationNativeMethods.myCallbackVsVolumeDiff cb, int f1, int f2, int f3, float ratio, float time, int recover);
    public static void TakesCallbackVsVolumeDiff(SimulationNativeMethods.myCallbackVsVolumeDiff cb, int f1, int f2, int f3, float ratio, float time, int recover)
        => NativeVsVolumeDiff(Keep(cb), f1, f2, f3, ratio, time, recover);

    [DllImport(LIB, EntryPoint = "TakesCallbackLogPropCollected")]
    private static extern void NativeLogPropCollected(SimulationNativeMethods.myCallbackGetCallbackLogPropCollected cb, int monoControlIndex);
    /// <summary>
    /// Registering a new log callback replaces the stored one of this type, so only the most recent
    /// delegate stays referenced from managed code.
    /// </summary>
    public static void TakesCallbackLogPropCollected(SimulationNativeMethods.myCallbackGetCallbackLogPropCollected cb, int monoControlIndex) => NativeLogPropCollected(Keep(cb), monoControlIndex);
}
