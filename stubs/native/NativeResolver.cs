// Stand-in glue for the native simulation module and the Windows libraries: maps "openkdsim", "kernel32.dll" and "user32.dll" to the stand-in PS2KatamariSimulation.dll (stubs/native/openkdsim.c).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

static class NativeResolver {
    public const string LIBRARY_FILE = "PS2KatamariSimulation.dll";

    static IntPtr handle;

    // Loading at start lists the module among the process's modules before anything calls it, as
    // the game has it loaded from boot.
#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Register() {
        NativeLibrary.SetDllImportResolver(typeof(NativeResolver).Assembly, Resolve);
        Load();
    }

    static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath) {
        switch (name) {
            case "openkdsim":
            case "kernel32.dll":
            case "user32.dll":
                return Load();
            default:
                return IntPtr.Zero;
        }
    }

    // Looks beside the mod's assembly, then in the application's folder.
    static IntPtr Load() {
        if (handle != IntPtr.Zero) {
            return handle;
        }
        string[] dirs = { Path.GetDirectoryName(typeof(NativeResolver).Assembly.Location), AppContext.BaseDirectory };
        foreach (string dir in dirs) {
            if (!string.IsNullOrEmpty(dir) && NativeLibrary.TryLoad(Path.Combine(dir, LIBRARY_FILE), out handle)) {
                return handle;
            }
        }
        return IntPtr.Zero;
    }
}

// Stub-only: what the host (the game's own loop) does to the stand-in simulation.
public static class NativeSimulation {
    // One physics tick: ticks + 1, the katamari rolls by the input state, calling the mod back (sounds, effects, rays).
    [DllImport("openkdsim")] public static extern void SimTick();
    // The katamari picks up the prop with this control index; false if it isn't placed or already attached.
    [DllImport("openkdsim")] public static extern bool SimCollectProp(int monoControlIndex);
    [DllImport("openkdsim")] public static extern float SimGetKatamariDiameter(int player);
}
