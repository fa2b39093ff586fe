/*
 * Runs developer experiments against the native simulation library and toggles simulation debug
 * logging and drawing. Run splits the argument on whitespace and switches on the first token;
 * several cases call the library's exports directly through the P/Invoke declarations, passing
 * pinned managed data or unmanaged buffers and copying results back. After the switch, prefix
 * checks on the whole argument handle drawmesh, copymatrix and settime. An action that matches
 * nothing does nothing and prints nothing.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using PMod.Debug;
using PMod.Gameplay;
using PMod.Simulation;

namespace PMod.Console.Commands
{
  internal class DebugCommand : ConsoleCommand
  {
    /// <summary>
    /// Entry point names must match the library's exports, and parameter order and types define
    /// what the native side receives, so reordering parameters here changes the call.
    /// </summary>
    [DllImport("openkdsim", EntryPoint = "GetKatamariCatchCountB")]
    private static extern int GetKatamariCatchCountB();

    [DllImport("openkdsim", EntryPoint = "SetKatamariSpeed", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetKatamariSpeed(
      float spF,
      float spB,
      float spS,
      float spD,
      float acF,
      float acB,
      float acS,
      float acD,
      float rot,
      float yLimit, 
      float delayX,
      float delayY,
      float delayZ
    );

    /// <summary>
    /// Fills nine out floats forming a 3x3 matrix for the given player; only player 0 is requested
    /// in this file.
    /// </summary>
    [DllImport("openkdsim", EntryPoint = "GetKatamariMatrix")]
    public static extern void GetKatamariMatrix(
      int player,
      out float xx,
      out float xy,
      out float xz,
      out float yx,
      out float yy,
      out float yz,
      out float zx,
      out float zy,
      out float zz
    );

    /// <summary>
    /// The return is marshalled as a one-byte boolean, so the native side must return a single byte
    /// rather than a four-byte int.
    /// </summary>
    [DllImport("openkdsim", EntryPoint = "TakesCallbackOujiState")]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool TakesCallbackOujiState(
      int playerID,
      out IntPtr stateData,
      out int dataSize
    );

    [DllImport("openkdsim", EntryPoint = "GetPropMatrix")]
    public static extern void GetPropMatrix(
      int monoControlIndex, 
      IntPtr matrixData
    );

    [DllImport("openkdsim", EntryPoint = "GetPropAttached")]
    public static extern int GetPropAttached(
      IntPtr attachedPtr
    );

    /// <summary>
    /// The memory behind x must stay pinned for the duration of the call, since native code reads
    /// it through the raw address.
    /// </summary>
    [DllImport("openkdsim", EntryPoint = "MonoInitStart")]
    public static extern void MonoInitStart(
      IntPtr x,
      int mission,
      int area,
      int stage,
      int kadaiFlag,
      int clearFlag,
      int endFlag
    );

    /// <summary>
    /// Takes position, rotation as three axis components plus an angle, scale, then fourteen
    /// placement fields in a fixed order, and returns the control index the simulation assigned.
    /// </summary>
    [DllImport("openkdsim", EntryPoint = "MonoInitAddProp")]
    public static extern int MonoInitAddProp(
      float posX,
      float posY,
      float posZ,
      float rotX,
      float rotY,
      float rotZ,
      float rotW, // 7
      float sclX,
      float sclY,
      float sclZ, // 10
      ushort u16MonoNameIdx,
      ushort u8LocPosType,
      short s8RandomLocGroupNo,
      short s16MonoMoveTypeNo,
      short s8MonoHitOnAreaNo,
      ushort u8MonoLinkActNo, // 16
      ushort u8MonoExActTypeNo,
      ushort u8MonoIdNameNo,
      short s8MonoDispOffAreaNo,
      ushort u8VsMonoDropFlag, // 20
      short s8MonoCommentNo,
      short s8MonoCommentGroupNo,
      short s8MonoTwinsNo,
      ushort u8MonoShakeOffFlag // 24
    );

    [DllImport("openkdsim", EntryPoint = "MonoGetPlacementMonoDataName")]
    public static extern IntPtr MonoGetPlacementMonoDataName(
      int ctrlIndex
    );

    public string GetName()
    {
      return "debug";
    }

    public string GetHelp()
    {
      string[] instructions = new string[]{
        $"{C.Hi("debug katraylabels")}: adds numeric labels to the katamari collision rays.",
        $"{C.Hi("debug copymatrix 0x[offset]")}: copies python code to the clipboard for the matrix at the given sim offset.",
        $"{C.Hi("debug settime [frames]")}: sets remaining ingame time to {C.Hi("[frames]")} frames.",
        $"{C.Hi("debug logsfx")}: toggles logging of simulation sfx events",
        $"{C.Hi("debug logvfx")}: toggles logging of simulation vfx events",
        $"{C.Hi("debug loghits")}: toggles logging of simulation hit events",
        $"{C.Hi("debug drawhits")}: toggles drawing of simulation hit events",
      };

      return string.Join("\n", instructions);
    }

    private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
    private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
    private SimulationMemory simMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
    private GeometryViewer geomViewer = SingletonMonoBehaviour<GeometryViewer>.Instance;
    private MonoDataViewer monoDataViewer = SingletonMonoBehaviour<MonoDataViewer>.Instance;
    private KingNotifManager notifs = SingletonMonoBehaviour<KingNotifManager>.Instance;

    public void Run(ConsoleOutput output, string argument)
    {
      // Without RemoveEmptyEntries, tokens[0] always exists (an empty argument gives one empty
      // token), but a double space creates an empty token and shifts the later ones.
      string[] tokens = argument.Split(new char[] { });
      string action = tokens[0];
      switch (action)
      {
        case "test":
          SimulationMethods.OpenSimTest();
          break;
        case "monoinitstart":
          // Pinning keeps the garbage collector from moving the object while native code holds its
          // address.
          GCHandle gcHandle = GCHandle.Alloc(gWork.monoData[1], GCHandleType.Pinned);
          MonoInitStart(gcHandle.AddrOfPinnedObject(), 1, 2, 3, 4, 5, 6);
          output.WriteLine("ran MonoInitStart");
          break;
        case "internalname":
          int ctrlIndex = Int32.Parse(tokens[1]);
          IntPtr ptr = MonoGetPlacementMonoDataName(ctrlIndex);
          string str = Marshal.PtrToStringAnsi(ptr);
          output.WriteLine($"ctrlIndex={ctrlIndex}, name={str}");
          break;
        case "addprop":
          // The as cast yields null when the list entry is not an AttachableProp; a missing or
          // non-numeric second token makes Int32.Parse throw.
          AttachableProp prop = gWork.listProp[Int32.Parse(tokens[1])] as AttachableProp;
          Transform trans = prop.gameObject.transform;
          Quaternion quat = trans.rotation;
          
          // ToAngleAxis gives degrees and a unit axis; below the axis is negated and the angle
          // divided by Rad2Deg, so 90 degrees becomes about 1.5708 radians.
          quat.ToAngleAxis(out float angle, out Vector3 axis);

          float yHack = 0f;
          // We have to add a y hack for Chibi LEGO blocks
          if (prop.u16MonoNameIdx == 1702)
          {
            yHack = -0.124336f;
          }

          Vector3 transPos = trans.position;
          float px = transPos.x;
          float py = transPos.y + yHack;
          float pz = transPos.z;

          float xRot = (-axis.x);
          float yRot = (-axis.y);
          float zRot = (-axis.z);
          float wRot = angle / Mathf.Rad2Deg;

          Vector3 localScale = trans.localScale;
          float sx = localScale.x;
          float sy = localScale.y;
          float sz = localScale.z;

          output.WriteLine($"before adding prop {prop.monoControlIndex}???");

          // we get back the simulation control index, which *should* equal
          // the prop.monoControlIndex
          int newIdx = MonoInitAddProp(
            px,
            py,
            pz,
            xRot,
            yRot,
            zRot,
            wRot,
            sx,
            sy,
            sz,
            prop.u16MonoNameIdx,
            prop.u8LocPosType,
            prop.s8RandomLocGroupNo,
            prop.s16MonoMoveTypeNo,
            prop.s8MonoHitOnAreaNo,
            prop.u8MonoLinkActNo,
            prop.u8MonoExActTypeNo,
            prop.u8MonoIdNameNo,
            prop.s8MonoDispOffAreaNo,
            prop.u8VsMonoDropFlag,
            prop.s8MonoCommentNo,
            prop.s8MonoCommentGroupNo,
            prop.s8MonoTwinsNo,
            prop.u8MonoShakeOffFlag
          );
          output.WriteLine($"control index: {newIdx}");

          break;
        case "dlltest2":
          // Marshal.SizeOf(Matrix4x4) is 64 bytes, so ten matrices need 640 bytes, but only the
          // first sixteen floats are copied back and elements 0, 1, 2 and 15 printed.
          int propCount = 10;
          int size = Marshal.SizeOf(typeof(Matrix4x4)) * propCount;
          IntPtr matrixPtr = Marshal.AllocHGlobal(size);
          GetPropMatrix(Int32.Parse(tokens[1]), matrixPtr);
          float[] mData = new float[16];
          Marshal.Copy(matrixPtr, mData, 0, 16);
          Marshal.FreeHGlobal(matrixPtr);
          output.WriteLine($"result: {mData[0]} {mData[1]} {mData[2]} {mData[15]}");
          break;
        case "dlltest4":
          output.WriteLine($"value: {GetKatamariCatchCountB()}");
          output.WriteLine($"value: {GetKatamariCatchCountB()}");
          output.WriteLine($"value: {GetKatamariCatchCountB()}");
          break;
        case "dlltest5":
          SetKatamariSpeed(1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f, 11f, 12f, 13f);
          break;
        case "dlltest6":
          GetKatamariMatrix(0, out float xx, out float xy, out float xz, out float yx, out float yy, out float yz, out float zx, out float zy, out float zz);
          output.WriteLine($"xx={xx}, xy={xy}, xz={xz}, yx={yx}, yy={yy}, yz={yz}, zx={zx}, zy={zy}, zz={zz}");
          break;
        case "dlltest7":
          // The native side fills a 12000-byte buffer, which is copied and freed; then three bytes
          // per prop are printed for the first ten props, e.g. prop 2 uses bytes 6, 7 and 8.
          IntPtr natAttachedPtr = Marshal.AllocHGlobal(12000);
          GetPropAttached(natAttachedPtr);
          byte[] attData = new byte[12000];
          Marshal.Copy(natAttachedPtr, attData, 0, 12000);
          Marshal.FreeHGlobal(natAttachedPtr);
          for (int i = 0; i < 10; i++)
          {
            output.WriteLine($"prop {i}: status={attData[3 * i]} {attData[3 * i + 1]} {attData[3 * i + 2]}");
          }
          break;
        case "simopen":
          SimulationMethods.Init(0, 0f, 0);
          break;
        case "move":
          Vector3 from = new Vector3(6, 35, 0);
          Vector3 to = new Vector3(130, 445, 0);
          notifs.Move(from, to);
          notifs.SendNotif(new KingNotif() {
            textId = "PMOD_071",
            intent = KingNotif.INTENT.NEUTRAL
          });
          break;
        case "katraylabels":
          geomViewer.ToggleDrawKatMeshLabels();
          break;
        case "logsfx":
          // Each toggle reads the setting, stores its inverse and prints the new state.
          bool curSfxValue = DebugConfig.settings.logSimulationSfxEvents;
          DebugConfig.settings.logSimulationSfxEvents = !curSfxValue;
          output.WriteLine($"Turned SFX logging {C.OnOff(!curSfxValue)}.");
          break;
        case "logvfx":
          bool curVfxValue = DebugConfig.settings.logSimulationVfxEvents;
          DebugConfig.settings.logSimulationVfxEvents = !curVfxValue;
          output.WriteLine($"Turned VFX logging {C.OnOff(!curVfxValue)}.");
          break;
        case "loghits":
          bool curHitValue = DebugConfig.settings.logSimulationHitEvents;
          DebugConfig.settings.logSimulationHitEvents = !curHitValue;
          // Hit logging also switches recording on the native collision event buffer, so logging
          // and recording stay in step.
          SimulationNativeMethods.GetCollisionEvents().enableRecording = !curHitValue;
          output.WriteLine($"Turned hit logging {C.OnOff(!curHitValue)}.");
          break;
        case "drawhits":
          bool curHitDrawValue = DebugConfig.settings.drawSimulationHitEvents;
          DebugConfig.settings.drawSimulationHitEvents = !curHitDrawValue;
          output.WriteLine($"Turned hit drawing {C.OnOff(!curHitDrawValue)}.");
          break;
      }

      // These checks run after the switch on the raw argument, so each needs its lowercase prefix
      // followed by a space.
      if (argument.StartsWith("drawmesh "))
      {
        string ctrlIdxStr = argument.Substring("drawmesh ".Length);

        monoDataViewer.ctrlIdx = Convert.ToInt32(ctrlIdxStr);
        monoDataViewer.offsets = null;
      }
      else if (argument.StartsWith("copymatrix "))
      {
        string offStr = argument.Substring("copymatrix ".Length);
        // The offset is parsed in base 16, which accepts an optional 0x prefix, so "0x1A0" and
        // "1A0" both give 416.
        int offset = Convert.ToInt32(offStr, 16);
        Matrix4x4 mat = simMemory.ReadMatrix(new SimulationValue { offset = offset });

        // The text starts with "=" and no variable name, so it completes an assignment when pasted
        // after one; each matrix row becomes one bracketed list of four values.
        string pyCode = "= np.array([\n";
        for (int i = 0; i < 4; i++)
        {
          Vector4 row = mat.GetRow(i);
          pyCode += $"\t[{row.x}, {row.y}, {row.z}, {row.w}],\n";
        }
        pyCode += "])";

        WindowsClipboard.SetText(pyCode);
      }
      else if (argument.StartsWith("settime "))
      {
        string framesStr = argument.Substring("settime ".Length);
        int frames = Convert.ToInt32(framesStr);
        // SetGameTime receives the start remaining time minus the requested frames: with a start
        // of 10800, "settime 600" passes 10200.
        gameplay.SetGameTime(gWork.s32StartRemainTime - frames);
      }
    }
  }
}
