/*
 * Reads and writes memory of the simulation DLL loaded in the current process, addressing values
 * as offsets from the DLL's base address. The constructor subscribes to the physics-start and
 * overworld-start events. Both handlers scan the process's modules for the DLL by name and store
 * its base, and the overworld handler sets gravity first. Read returns null until a base is found,
 * while Write and the absolute reads skip that check. The struct helpers add a struct offset to
 * each SimulationValue in a field table, and Print formats a value by its tag and size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PMod.Simulation
{
    class SimulationMemory : SingletonMonoBehaviour<SimulationMemory>
    {
        const string SIMULATION_MODULE_NAME = "PS2KatamariSimulation.dll";

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out IntPtr lpNumberOfBytesWritten);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] byte[] lpBuffer, int dwSize, out IntPtr lpNumberOfBytesRead);

        static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        /// <summary>
        /// Stays zero until TryFindSimulationModule finds the DLL; Read treats zero as not ready.
        /// </summary>
        IntPtr baseAddress;

        public SimulationMemory()
        {
            var receiver = GetType().ToString();

            // Either event triggers a module lookup, so reads work once either one has fired.
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, receiver, 0, AfterPhysicsStart);
            eventBus.On<StartsMover>(STARTS_MOVER_EVENT.OVERWORLD_START, receiver, 0, OnOverworldStart);
        }

        void AfterPhysicsStart()
        {
            TryFindSimulationModule();
        }

        void OnOverworldStart(StartsMover _)
        {
            SimulationMethods.SetGravity(0.0f, -1.0f, 0.0f);
            TryFindSimulationModule();
        }

        void TryFindSimulationModule()
        {
            var currentProcess = Process.GetCurrentProcess();
            // Matches on the module's file name; if no module matches, baseAddress keeps its
            // previous value.
            foreach (ProcessModule procModule in currentProcess.Modules)
            {
                if (procModule?.ModuleName == SIMULATION_MODULE_NAME)
                {
                    baseAddress = procModule.BaseAddress;
                    break;
                }
            }
        }

        void AfterPhysicsStop()
        {
            baseAddress = IntPtr.Zero;
        }

        public byte[] Read(SimulationValue value)
        {
            if (baseAddress == IntPtr.Zero)
            {
                return null;
            }

            return ReadSimulationMemory(value.offset, value.bytes);
        }

        public byte[] ReadControlPropField(int monoCtrlIndex, SimulationValue value)
        {
            // Control prop records are CONTROL_PROPS_0XBD0_BYTES apart, so the field offset is
            // shifted to the start of the record for monoCtrlIndex.
            long offset = SimulationValues.CONTROL_PROPS_0XBD0.offset + SimulationValues.CONTROL_PROPS_0XBD0_BYTES * monoCtrlIndex;
            return Read(value.AddOffset(offset));
        }

        public byte[] ReadPlayer0x3bd0Field(string fieldName)
        {
            var field = SimulationValues.PLAYER_0x3BD0_FIELDS[fieldName];
            // Player fields are offsets within a struct at a fixed module offset, which is added
            // here.
            return Read(field.AddOffset(0x16D720));
        }

        public Vector3 ReadVector(SimulationValue value)
        {
            var ret = Read(value);
            // Uses only the first 12 bytes, so value.bytes must be at least 12; a null read throws
            // here.
            return new Vector3(BitConverter.ToSingle(ret, 0), BitConverter.ToSingle(ret, 4), BitConverter.ToSingle(ret, 8));
        }

        public Vector4 ReadVector4(SimulationValue value)
        {
            var ret = Read(value);
            return new Vector4(BitConverter.ToSingle(ret, 0), BitConverter.ToSingle(ret, 4), BitConverter.ToSingle(ret, 8), BitConverter.ToSingle(ret, 12));
        }

        /// <summary>
        /// Reads four 16-byte rows and ignores value.bytes; Matrix4x4's constructor takes its four
        /// vectors as columns, so memory is read as column-major.
        /// </summary>
        public Matrix4x4 ReadMatrix(SimulationValue value)
        {
            var baseValue = new SimulationValue
            {
                offset = value.offset,
                bytes = sizeof(float) * 4
            };

            return new Matrix4x4(
                ReadVector4(baseValue),
                ReadVector4(baseValue.AddOffset(16)),
                ReadVector4(baseValue.AddOffset(32)),
                ReadVector4(baseValue.AddOffset(48))
            );
        }

        /// <summary>
        /// Each field's offset is relative to the struct and each field is a separate process read;
        /// the result has the same keys as structFields.
        /// </summary>
        public Dictionary<string, byte[]> ReadStruct(long structOffset, Dictionary<string, SimulationValue> structFields)
        {
            var ret = new Dictionary<string, byte[]>();
            foreach (var kv in structFields)
            {
                ret[kv.Key] = Read(kv.Value.AddOffset(structOffset));
            }

            return ret;
        }

        public Dictionary<string, string> PrintStruct(long structOffset, Dictionary<string, SimulationValue> structFields)
        {
            var ret = new Dictionary<string, string>();
            foreach (var kv in structFields)
            {
                ret[kv.Key] = Print(kv.Value.AddOffset(structOffset));
            }

            return ret;
        }

        /// <summary>
        /// Reads all entries eagerly into a list, with entry i at structOffset + i * structSize.
        /// </summary>
        public IEnumerable<Dictionary<string, byte[]>> ReadStructArray(long structOffset, long structSize, int arrayLength, Dictionary<string, SimulationValue> structFields)
        {
            var ret = new List<Dictionary<string, byte[]>>();
            for (int i = 0; i < arrayLength; i++)
            {
                ret.Add(ReadStruct(structOffset + i * structSize, structFields));
            }

            return ret;
        }

        /// <summary>
        /// Unlike Read, this does not check baseAddress, so the offset is applied to whatever base
        /// is stored.
        /// </summary>
        public void Write(SimulationValue value, byte[] data)
        {
            WriteSimulationMemory(value.offset, value.bytes, data);
        }

        /// <summary>
        /// Reverses the base addition in ReadSimulationMemory: an address 0x1000 past the base
        /// gives 0x1000.
        /// </summary>
        public long AbsoluteAddrToModuleOffset(long absoluteAddr)
        {
            return absoluteAddr - baseAddress.ToInt64();
        }

        public byte[] ReadAbsolute(byte[] ptr, int bytes)
        {
            return ReadAbsolute(BitConverter.ToInt64(ptr, 0), bytes);
        }

        /// <summary>
        /// Reads the address as given, without the module base; the result of ReadProcessMemory is
        /// ignored, so callers get a buffer of the requested size whether or not the read
        /// succeeded.
        /// </summary>
        public byte[] ReadAbsolute(long ptr, int bytes)
        {
            var buffer = new byte[bytes];
            IntPtr nRead;
            var baseAddr = new IntPtr(ptr);
            using (Process process = Process.GetCurrentProcess())
            {
                ReadProcessMemory(process.Handle, baseAddr, buffer, bytes, out nRead);
            }

            return buffer;
        }

        public string Print(SimulationValue value)
        {
            var data = Read(value);

            // Formats by tag. INT picks the integer width from value.bytes, and any size other
            // than 1, 2 or 4 is read as 8 bytes. HEX gives dash-separated bytes such as "0A-FF",
            // and DECIMAL reads a float for 4 bytes and a double otherwise.
            switch (value.tag)
            {
                case SIMULATION_VALUE_TAG.INT:
                    switch (value.bytes)
                    {
                        case 1:
                            // A single byte is shown unsigned, from 0 to 255.
                            return Convert.ToInt32(data[0]).ToString();
                        case 2:
                            return BitConverter.ToInt16(data, 0).ToString();
                        case 4:
                            return BitConverter.ToInt32(data, 0).ToString();
                        default:
                            return BitConverter.ToInt64(data, 0).ToString();
                    }
                case SIMULATION_VALUE_TAG.HEX:
                    return BitConverter.ToString(data);
                case SIMULATION_VALUE_TAG.DECIMAL:
                    if (value.bytes == sizeof(float))
                    {
                        return BitConverter.ToSingle(data, 0).ToString();
                    }
                    else
                    {
                        return BitConverter.ToDouble(data, 0).ToString();
                    }
                default:
                    return BitConverter.ToString(data);
            }
        }

        byte[] ReadSimulationMemory(long offset, int bytes)
        {
            var buffer = new byte[bytes];
            IntPtr nRead;
            // Offsets are relative to the module base, and the read goes through the current
            // process's own handle.
            var baseAddr = new IntPtr(baseAddress.ToInt64() + offset);
            using (Process process = Process.GetCurrentProcess())
            {
                ReadProcessMemory(process.Handle, baseAddr, buffer, bytes, out nRead);
            }

            return buffer;
        }

        void WriteSimulationMemory(long offset, int bytes, byte[] data)
        {
            IntPtr nWrite;
            var baseAddr = new IntPtr(baseAddress.ToInt64() + offset);
            using (Process process = Process.GetCurrentProcess())
            {
                // bytes, not data.Length, sets how many bytes are written, so data must hold at
                // least that many.
                WriteProcessMemory(process.Handle, baseAddr, data, bytes, out nWrite);
            }
        }
    }

    /// <summary>
    /// A plain value holder whose ToString gives text such as "rng1=7 (3 calls), rng2=5".
    /// </summary>
    public struct SimulationRngValues
    {
        public uint rng1;
        public int rng1Calls;
        public int rng2;

        public override string ToString()
        {
            return $"rng1={rng1} ({rng1Calls} calls), rng2={rng2}";
        }
    }
}
