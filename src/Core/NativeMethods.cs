/*
 * Declares the kernel32 functions used to open another process, read, write and allocate memory in
 * it, and list the modules it has loaded. Callers get a handle from OpenProcess, pass it to the
 * memory calls and release it with CloseHandle. Module listing takes a Toolhelp snapshot, calls
 * Module32First, then Module32Next until it returns false, and closes the snapshot. SetLastError
 * lets a caller read Marshal.GetLastWin32Error after a failed call.
 */
using System.Runtime.InteropServices;

namespace FM26Studio.Core
{
    /// <summary>
    /// kernel32 imports for reading and writing the game's memory and listing its modules.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern nint OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadProcessMemory(nint hProcess, nint lpBaseAddress, [Out] byte[] lpBuffer, nint dwSize, out nint lpNumberOfBytesRead);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteProcessMemory(nint hProcess, nint lpBaseAddress, byte[] lpBuffer, nint nSize, out nint lpNumberOfBytesWritten);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern nint VirtualAllocEx(nint hProcess, nint lpAddress, nint dwSize, uint flAllocationType, uint flProtect);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern nint CreateToolhelp32Snapshot(uint dwFlags, int th32ProcessID);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool Module32First(nint hSnapshot, ref MODULEENTRY32 lpme);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool Module32Next(nint hSnapshot, ref MODULEENTRY32 lpme);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(nint hObject);

        /// <summary>
        /// Sequential layout mirrors the native structure field for field; callers must set dwSize
        /// to Marshal.SizeOf of this struct before Module32First, as AobScanner does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MODULEENTRY32
        {
            public uint dwSize;
            public uint th32ModuleID;
            public uint th32ProcessID;
            public uint GlblcntUsage;
            public uint ProccntUsage;
            public nint modBaseAddr;
            public uint modBaseSize;
            public nint hModule;
            /// <summary>
            /// ByValTStr with SizeConst inlines fixed character arrays; with the Ansi charset they
            /// take one byte per character, so 256 and 260 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szModule;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExePath;
        }
    }
}
