/*
 * Finds the first occurrence of a wildcard byte pattern in the modules a process has loaded.
 * ScanProcess parses the pattern into bytes and a mask, opens the process for reading, takes a
 * module snapshot and passes each module's base and size to ScanRange. ScanRange reads the module
 * chunk by chunk and tests the pattern at every offset. The first hit in snapshot order wins, and
 * both handles are closed in the finally block.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using FM26Studio.Core;

namespace FM26Studio.Services
{
    /// <summary>
    /// Array-of-bytes scan over the memory of the modules a process has loaded. Patterns are hex
    /// bytes separated by spaces; "??" (or "?") matches any byte.
    /// </summary>
    public static class AobScanner
    {
        private const uint PROCESS_VM_READ = 0x0010;
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        /// <summary>
        /// Step between chunk starts, 65536 bytes.
        /// </summary>
        private const int ChunkSize = 0x10000;

        /// <summary>
        /// The address of the first match, or zero when there is none.
        /// </summary>
        public static IntPtr ScanProcess(Process process, string pattern)
        {
            var (bytes, mask) = ParsePattern(pattern);
            // A pattern that is empty or only spaces yields no tokens, so the process is never
            // opened.
            if (bytes.Length == 0) return IntPtr.Zero;

            nint handle = NativeMethods.OpenProcess(PROCESS_VM_READ | PROCESS_QUERY_INFORMATION, false, process.Id);
            if (handle == IntPtr.Zero) return IntPtr.Zero;
            // TH32CS_SNAPMODULE | TH32CS_SNAPMODULE32
            var snap = NativeMethods.CreateToolhelp32Snapshot(0x18, process.Id);
            try
            {
                // Toolhelp signals failure with -1 as well as zero. Returning inside try still
                // runs finally, which closes the process handle.
                if (snap == IntPtr.Zero || snap == new IntPtr(-1)) return IntPtr.Zero;
                var me = new NativeMethods.MODULEENTRY32 { dwSize = (uint)Marshal.SizeOf<NativeMethods.MODULEENTRY32>() };
                if (!NativeMethods.Module32First(snap, ref me)) return IntPtr.Zero;
                do
                {
                    nint found = ScanRange(handle, me.modBaseAddr, me.modBaseSize, bytes, mask);
                    if (found != IntPtr.Zero) return found;
                }
                while (NativeMethods.Module32Next(snap, ref me));
                return IntPtr.Zero;
            }
            finally
            {
                if (snap != IntPtr.Zero && snap != new IntPtr(-1)) NativeMethods.CloseHandle(snap);
                NativeMethods.CloseHandle(handle);
            }
        }

        private static (byte[] bytes, bool[] mask) ParsePattern(string pattern)
        {
            var tokens = pattern.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var bytes = new byte[tokens.Length];
            var mask = new bool[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                // A token made only of question marks becomes a wildcard, with mask false and byte
                // 0. "8B" gives mask true and the byte 0x8B. A token that is not hex makes
                // byte.Parse throw.
                mask[i] = tokens[i].Trim('?').Length > 0;
                if (mask[i]) bytes[i] = byte.Parse(tokens[i], NumberStyles.HexNumber);
            }
            return (bytes, mask);
        }

        private static nint ScanRange(nint handle, nint start, uint size, byte[] bytes, bool[] mask)
        {
            // Chunks overlap by the pattern's length so a match across two chunks is not missed.
            // A chunk that can't be read is skipped.
            var buffer = new byte[ChunkSize + bytes.Length - 1];
            for (long offset = 0; offset < size; offset += ChunkSize)
            {
                // Example: a module of 0x25000 bytes and a 4-byte pattern give a buffer of 0x10003
                // bytes and reads at 0, 0x10000 and 0x20000. The last read is 0x5000 bytes long,
                // so the buffer is replaced by a smaller one.
                int length = (int)Math.Min(buffer.Length, size - offset);
                if (length < bytes.Length) break;
                if (length != buffer.Length) buffer = new byte[length];
                if (!NativeMethods.ReadProcessMemory(handle, (nint)(start + offset), buffer, length, out _)) continue;

                for (int i = 0; i + bytes.Length <= length; i++)
                {
                    int j = 0;
                    while (j < bytes.Length && (!mask[j] || buffer[i + j] == bytes[j])) j++;
                    // The result is the absolute address in the target process, not an offset
                    // within the module.
                    if (j == bytes.Length) return (nint)(start + offset + i);
                }
            }
            return IntPtr.Zero;
        }
    }
}
