using System;
using System.Diagnostics;
using FM26Studio.Core;
using FM26Studio.Models;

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

        /// <summary>
        /// The version of the attached game, as Load Game detected or the user chose it.
        /// </summary>
        public GameVersion Version { get; set; } = GameVersion.FM26;

        // The services the other parts read through. They keep this engine's Memory, which stays
        // the same instance across Attach.
        public NationMemoryService NationMemory { get; }
        public RefereeMemoryService RefereeMemory { get; }
        public RelationshipManager Relationships { get; }

        public GameEngineService()
        {
            Instance = this;
            NationMemory = new NationMemoryService(this);
            RefereeMemory = new RefereeMemoryService(this);
            Relationships = new RelationshipManager(this);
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
            ModuleBase = RefereeMemory.GetModuleBaseAddress(GameModuleName);
            return true;
        }
    }
}
