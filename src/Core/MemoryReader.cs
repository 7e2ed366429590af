/*
 * Wraps a handle to another process and gives typed reads and writes into its memory through
 * NativeMethods. ProcessHandle must be set first: while it is zero, reads return null or zero and
 * writes return false. The typed readers turn a failed read into 0, so a zero value can't be told
 * apart from a failure. Every write goes through WriteBytes, which skips bytes that already match
 * and logs its callers. The sub-object string helpers share one layout: a pointer to an int32
 * length, then UTF-8 bytes. The writer allocates a new buffer in the target when the old one is
 * too small.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace FM26Studio.Core
{
    public class MemoryReader
    {
        public byte[] ReadBytes(nint address, int size)
        {
            // Returns null for a zero handle, a zero address or a failed read. The number of bytes
            // actually read is not checked.
            if (ProcessHandle == IntPtr.Zero || address == IntPtr.Zero) return null;
            var buffer = new byte[size];
            bool success = NativeMethods.ReadProcessMemory(ProcessHandle, address, buffer, size, out _);
            return success ? buffer : null;
        }

        /// <summary>
        /// The log file sits in the application's base directory; AppendAllText creates it on the
        /// first logged write.
        /// </summary>
        public static readonly string WriteLogPath = System.IO.Path.Combine(AppContext.BaseDirectory, "write_log.txt");

        public bool WriteBytes(nint address, byte[] data)
        {
            if (ProcessHandle == IntPtr.Zero || address == IntPtr.Zero) return false;

            // No-op write: if the bytes already hold the target value, skip the write entirely so
            // FM26 doesn't see a write to a marshal-active field and pop a "change this?" dialog.
            var existing = ReadBytes(address, data.Length);
            if (existing != null && existing.AsSpan().SequenceEqual(data))
                return true;

            // Diagnostic logging — identifies the caller of every actual write.
            try
            {
                // Skipping one frame drops WriteBytes itself. Frames declared in MemoryReader,
                // such as WriteU32, are also skipped, so the log names up to three outside
                // callers, most recent first.
                var st = new StackTrace(1, false).GetFrames();
                var sb = new System.Text.StringBuilder();
                int n = 0;
                foreach (var f in st)
                {
                    var m = f.GetMethod();
                    if (m == null || m.DeclaringType == typeof(MemoryReader)) continue;
                    sb.Append(m.DeclaringType?.Name).Append('.').Append(m.Name).Append(" <- ");
                    if (++n >= 3) break;
                }
                // The log line holds a millisecond timestamp, the hex address, the old bytes (or
                // "??" if unread), the new bytes and the caller chain.
                string line = $"{DateTime.Now:HH:mm:ss.fff} 0x{address.ToInt64():X} " +
                              $"old={(existing != null ? Convert.ToHexString(existing) : "??")} new={Convert.ToHexString(data)} | {sb}";
                System.IO.File.AppendAllText(WriteLogPath, line + Environment.NewLine);
            }
            catch { /* never let diagnostics break writes */ }

            // The result only reports whether the native call succeeded; the bytes are not read
            // back.
            bool success = NativeMethods.WriteProcessMemory(ProcessHandle, address, data, data.Length, out _);
            return success;
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, which is little-endian on x86 and x64. A
        /// failed read returns 0.
        /// </summary>
        public byte ReadU8(nint address) { var b = ReadBytes(address, 1); return b == null ? (byte)0 : b[0]; }
        public ushort ReadU16(nint address) { var b = ReadBytes(address, 2); return b == null ? (ushort)0 : BitConverter.ToUInt16(b, 0); }
        public short ReadS16(nint address) { var b = ReadBytes(address, 2); return b == null ? (short)0 : BitConverter.ToInt16(b, 0); }
        /// <summary>
        /// ReadI16 is an alias of ReadS16 and returns the same value.
        /// </summary>
        public short ReadI16(nint address) => ReadS16(address);
        public uint ReadU32(nint address) { var b = ReadBytes(address, 4); return b == null ? 0u : BitConverter.ToUInt32(b, 0); }
        public ulong ReadU64(nint address) { var b = ReadBytes(address, 8); return b == null ? 0UL : BitConverter.ToUInt64(b, 0); }
        public int ReadI32(nint address) { var b = ReadBytes(address, 4); return b == null ? 0 : BitConverter.ToInt32(b, 0); }
        public float ReadFloat(nint address) { var b = ReadBytes(address, 4); return b == null ? 0f : BitConverter.ToSingle(b, 0); }

        /// <summary>
        /// These wrappers return nothing, so callers never see whether WriteBytes succeeded.
        /// </summary>
        public void WriteU8(nint address, byte value) { WriteBytes(address, new[] { value }); }
        public void WriteU16(nint address, ushort value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteS16(nint address, short value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteI16(nint address, short value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteU32(nint address, uint value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteI32(nint address, int value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteU64(nint address, ulong value) { WriteBytes(address, BitConverter.GetBytes(value)); }
        public void WriteFloat(nint address, float value) { WriteBytes(address, BitConverter.GetBytes(value)); }

        /// <summary>
        /// Reads maxLen bytes in one call and stops at the first NUL. If there is no NUL, the whole
        /// buffer is decoded. Example: "Abc" followed by a NUL gives "Abc". A NUL as the first byte
        /// gives an empty string.
        /// </summary>
        public string ReadStringUtf8(nint address, int maxLen = 64)
        {
            if (address == IntPtr.Zero || ProcessHandle == IntPtr.Zero) return null;
            var buffer = ReadBytes(address, maxLen);
            if (buffer == null) return null;
            int nullIdx = Array.IndexOf(buffer, (byte)0);
            int strLen = nullIdx >= 0 ? nullIdx : buffer.Length;
            if (strLen <= 0) return string.Empty;
            return Encoding.UTF8.GetString(buffer, 0, strLen).Trim();
        }

        public string ReadSubObjectString(ulong subObjPtr)
        {
            if (subObjPtr < 0x10000) return string.Empty;
            var val = ReadU64((nint)subObjPtr);
            if (val < 0x10000) return string.Empty;

            // A fixed 128-byte read covers the 4-byte prefix plus at most 120 text bytes, so the
            // fast path below never overruns the buffer.
            byte[] buffer = ReadBytes((nint)val, 128);
            if (buffer == null) return string.Empty;

            int len = BitConverter.ToInt32(buffer, 0);
            if (len > 0 && len <= 120)
            {
                return Encoding.UTF8.GetString(buffer, 4, len).Trim();
            }

            // If the prefix is not a usable length, the text is taken from offset 4 up to the
            // first NUL. A NUL right at offset 4, or no NUL at all, gives an empty string.
            int nullIdx = Array.IndexOf<byte>(buffer, 0, 4);
            if (nullIdx > 4) return Encoding.UTF8.GetString(buffer, 4, nullIdx - 4).Trim();
            return string.Empty;
        }

        public nint Allocate(int size)
        {
            if (ProcessHandle == IntPtr.Zero || size <= 0) return IntPtr.Zero;
            // VirtualAllocEx with MEM_COMMIT | MEM_RESERVE and PAGE_READWRITE. The target system
            // picks the address, and zero comes back on failure.
            return NativeMethods.VirtualAllocEx(ProcessHandle, IntPtr.Zero, size, 0x1000 | 0x2000, 0x04);
        }

        public bool WriteSubObjectString(ulong subObjPtr, string newText)
        {
            // Null or whitespace text is refused; other text is trimmed before it is encoded.
            if (subObjPtr < 0x10000 || string.IsNullOrWhiteSpace(newText)) return false;
            
            var val = ReadU64((nint)subObjPtr);
            byte[] bytes = Encoding.UTF8.GetBytes(newText.Trim());

            if (val >= 0x10000 && val <= 0x00007FFFFFFFFFFF)
            {
                // In-place modify if buffer has capacity
                int maxSize = ReadI32((nint)val);
                // The leading int32 is taken as the room available. Text longer than the
                // stored length goes to a new buffer instead.
                if (maxSize > 0 && bytes.Length <= maxSize)
                {
                    // The length prefix is rewritten to the new byte count. Example: a buffer that
                    // stored 10 bytes takes a 6-byte text in place, but afterwards a 9-byte text
                    // no longer fits and goes to a new buffer.
                    WriteU32((nint)val, (uint)bytes.Length);
                    WriteBytes((nint)(val + 4), bytes);
                    WriteU8((nint)((long)(val + 4) + bytes.Length), 0);
                    return true;
                }
            }

            // Allocate new layout buffer
            int newSize = 4 + bytes.Length + 1;
            nint newBuf = Allocate(newSize);
            if (newBuf == IntPtr.Zero) return false;

            WriteU32(newBuf, (uint)bytes.Length);
            WriteBytes(IntPtr.Add(newBuf, 4), bytes);
            WriteU8(IntPtr.Add(newBuf, 4 + bytes.Length), 0);
            // The contents are written first and the pointer is swapped last, so the field points
            // at a filled buffer. The old buffer is not freed here.
            WriteU64((nint)subObjPtr, (ulong)newBuf);
            return true;
        }

        /// <summary>
        /// Every read and write checks this handle, and zero turns them all into no-ops.
        /// </summary>
        public nint ProcessHandle { get; set; } = IntPtr.Zero;
    }
}
