/*
 * Wraps the Win32 ReadProcessMemory and WriteProcessMemory calls to copy fixed-size unmanaged
 * values, and short length-prefixed text, between this program and another process through an open
 * handle. Every entry point rejects a zero handle or an address below 0x10000 before calling into
 * Win32. A failed read returns default or an empty string rather than throwing. Write returns the
 * Win32 success flag. ReadSubObjectString calls Read<ulong> to follow one pointer, then decodes
 * the text it points to.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace FMStudio26.Core.Memory;

/// <summary>
/// A standard, low-level memory interface for native process read and write operations.
/// </summary>
internal static class Memory
{
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadProcessMemory(
        nint hProcess,
        nint lpBaseAddress,
        [Out] byte[] lpBuffer,
        int dwSize,
        out nint lpNumberOfBytesRead);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool WriteProcessMemory(
        nint hProcess,
        nint lpBaseAddress,
        byte[] lpBuffer,
        int dwSize,
        out nint lpNumberOfBytesWritten);

    /// <summary>
    /// Safely reads a native value of type T directly from the target process memory.
    /// </summary>
    public static T Read<T>(nint processHandle, ulong address) where T : unmanaged
    {
        // A rejected call returns default(T), so callers cannot tell a zero value from a failed
        // read.
        if (processHandle == nint.Zero || address < 0x10000) return default;

        var size = Marshal.SizeOf<T>();
        var buffer = new byte[size];

        if (!ReadProcessMemory(processHandle, (nint)address, buffer, size, out _))
        {
            return default;
        }

        // These four integer widths are decoded with BitConverter in the machine's byte order.
        // Every other type goes through the pinned PtrToStructure path below.
        if (typeof(T) == typeof(ulong)) return (T)(object)BitConverter.ToUInt64(buffer, 0);
        if (typeof(T) == typeof(uint)) return (T)(object)BitConverter.ToUInt32(buffer, 0);
        if (typeof(T) == typeof(ushort)) return (T)(object)BitConverter.ToUInt16(buffer, 0);
        if (typeof(T) == typeof(byte)) return (T)(object)buffer[0];

        // Pinning keeps the buffer's address fixed while PtrToStructure copies from it. The
        // finally block releases the pin even if marshaling throws.
        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
            return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
        }
        finally
        {
            handle.Free();
        }
    }

    /// <summary>
    /// Reads a string from a text entry structure.
    /// First reads the pointer at the sub-object address,
    /// then reads length + characters from the resolved pointer.
    /// </summary>
    public static string ReadSubObjectString(nint processHandle, ulong subObjPtr)
    {
        if (processHandle == nint.Zero || subObjPtr < 0x10000) return string.Empty;

        var strPtr = Read<ulong>(processHandle, subObjPtr);
        if (strPtr >= 0x10000)
        {
            // One fixed 128-byte read covers a 4-byte prefix followed by up to 124 bytes of text.
            var buf = new byte[128];
            if (ReadProcessMemory(processHandle, (nint)strPtr, buf, 128, out _))
            {
                // A prefix from 1 to 120 is used as the byte count, so a prefix of 7 decodes bytes
                // 4 through 10. Any other prefix falls through to a search for the first zero byte
                // after offset 4.
                var lenFlag = BitConverter.ToInt32(buf, 0);
                if (lenFlag > 0 && lenFlag <= 120)
                {
                    return Encoding.UTF8.GetString(buf, 4, lenFlag).Trim();
                }

                var nullIdx = Array.IndexOf(buf, (byte)0, 4);
                if (nullIdx > 4)
                {
                    return Encoding.UTF8.GetString(buf, 4, nullIdx - 4).Trim();
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Safely writes a native value of type T directly into the target process memory.
    /// </summary>
    public static bool Write<T>(nint processHandle, ulong address, T value) where T : unmanaged
    {
        if (processHandle == nint.Zero || address < 0x10000) return false;

        var size = Marshal.SizeOf<T>();
        byte[] buffer;

        if (typeof(T) == typeof(byte))
        {
            buffer = new[] { (byte)(object)value };
        }
        else if (typeof(T) == typeof(ulong))
        {
            buffer = BitConverter.GetBytes((ulong)(object)value);
        }
        else if (typeof(T) == typeof(uint))
        {
            buffer = BitConverter.GetBytes((uint)(object)value);
        }
        else if (typeof(T) == typeof(ushort))
        {
            buffer = BitConverter.GetBytes((ushort)(object)value);
        }
        else
        {
            // Other types are marshaled into a temporary unmanaged block and copied into the byte
            // array. The block is freed in finally.
            buffer = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, true);
                Marshal.Copy(ptr, buffer, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        // The size passed equals the buffer length in every branch: 1, 8, 4 and 2 bytes for the
        // named integer types.
        return WriteProcessMemory(processHandle, (nint)address, buffer, size, out _);
    }
}
