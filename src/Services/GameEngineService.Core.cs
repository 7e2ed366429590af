using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FM26Studio.Core;

namespace FM26Studio.Services
{
    /// <summary>
    /// Attaching to the game process and the state of the connection: the process handle held by
    /// Memory, the process id and where game_plugin.dll is loaded (every root the services read is
    /// a fixed offset from it).
    /// </summary>
    public partial class GameEngineService
    {
        private const uint PROCESS_ALL_ACCESS = 0x1F0FFF;
        private const string GameModuleName = "game_plugin.dll";

        /// <summary>
        /// The engine the program created. Models read memory through it.
        /// </summary>
        public static GameEngineService Instance { get; internal set; }

        /// <summary>
        /// One reader for the engine's whole life: services keep the instance they are given, so
        /// Attach only swaps its handle.
        /// </summary>
        public MemoryReader Memory { get; } = new MemoryReader();

        public bool IsAttached => Memory.ProcessHandle != IntPtr.Zero;
        public int ProcessId { get; private set; }
        public nint ModuleBase { get; private set; }
        public nint CurrentDbtRecord { get; set; }
        public nint CachedHumanStaffBase { get; set; }

        public GameEngineService()
        {
            Instance = this;
        }

        /// <summary>
        /// Opens the index-th running process named processName. False when there is no such
        /// process or it cannot be opened; ModuleBase stays zero when game_plugin.dll is not loaded.
        /// </summary>
        public bool Attach(string processName, int index)
        {
            var processes = Process.GetProcessesByName(processName);
            if (index < 0 || index >= processes.Length) return false;

            int pid = processes[index].Id;
            nint handle = NativeMethods.OpenProcess(PROCESS_ALL_ACCESS, false, pid);
            if (handle == IntPtr.Zero) return false;

            if (Memory.ProcessHandle != IntPtr.Zero) NativeMethods.CloseHandle(Memory.ProcessHandle);
            Memory.ProcessHandle = handle;
            ProcessId = pid;
            CurrentDbtRecord = IntPtr.Zero;
            CachedHumanStaffBase = IntPtr.Zero;
            ModuleBase = FindModuleBase(pid, GameModuleName);
            return true;
        }

        private static nint FindModuleBase(int pid, string moduleName)
        {
            // TH32CS_SNAPMODULE | TH32CS_SNAPMODULE32
            var snap = NativeMethods.CreateToolhelp32Snapshot(0x18, pid);
            if (snap == IntPtr.Zero || snap == new IntPtr(-1)) return IntPtr.Zero;
            try
            {
                var me = new NativeMethods.MODULEENTRY32 { dwSize = (uint)Marshal.SizeOf<NativeMethods.MODULEENTRY32>() };
                if (!NativeMethods.Module32First(snap, ref me)) return IntPtr.Zero;
                do
                {
                    if (me.szModule.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                        return me.modBaseAddr;
                }
                while (NativeMethods.Module32Next(snap, ref me));
                return IntPtr.Zero;
            }
            finally
            {
                NativeMethods.CloseHandle(snap);
            }
        }
    }
}
