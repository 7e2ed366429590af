/*
 * Reads and edits referee entities held in another process's memory through a MemoryReader, taking
 * the module base and process id from a GameEngineService when one is supplied. Addresses come
 * from a pointer chain that starts at a fixed offset in the target module. Each hop is rejected
 * unless it falls in the user-mode range, and any failure becomes a zero address, an empty list or
 * a partly filled model rather than an exception. Scanning first walks a begin/end pointer vector
 * and falls back to stepping through a contiguous array of fixed-stride entities. Reads decode a
 * 16-byte attribute block at 0x11C, and writes either patch single fields or rewrite that same
 * block, so both sides rely on one layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// Service for reading and writing FM26 Referee (Game Officials) attributes directly from memory.
    /// Traversal: ("game_plugin.dll" + RELATIVE_MODULE_OFFSET) → ptr1 → +0x68 → ptr2 → +0xC88 → ptr3.
    /// Officials are 0x158 (344) byte entities.
    ///
    /// Per-entity layout:
    ///   +0x028: pointer  First name
    ///   +0x030: pointer  Last name
    ///   +0x038: pointer  Common name
    ///   +0x040: pointer  Nation block
    ///   +0x058: pointer  City of birth block
    ///   +0x060: uint16   BirthDayOfYear
    ///   +0x062: uint16   BirthYear
    ///   +0x11C (284): int16  Current Ability (1–200)
    ///   +0x11E (286): int16  Potential Ability (1–200)
    ///   +0x120 (288): uint16 Reputation (0–10000)
    ///   +0x122 (290): uint8  AllowingFlow        (1–20)
    ///   +0x123 (291): uint8  Discipline          (1–20)
    ///   +0x124 (292): uint8  ImportantMatches    (1–20)
    ///   +0x125 (293): uint8  Pressure            (1–20)
    ///   +0x126 (294): uint8  Refereeing          (1–20)
    ///   +0x127 (295): uint8  RunningLine         (1–20)
    ///   +0x128 (296): uint8  TimeKeeping         (1–20)
    ///   +0x129 (297): uint8  IsEliteListOfficial
    ///   +0x12A (298): uint8  IsContinentalOfficial
    ///   +0x12B (299): uint8  European Category (0='None', 1='Third', 2='Second', 3='First', 4='Elite')
    ///   +0x148 (324): uint32 Unique ID
    /// </summary>
    public class RefereeMemoryService
    {
        /// <summary>
        /// Null when built from a bare MemoryReader, which every address lookup below treats as "no
        /// module base".
        /// </summary>
        private readonly GameEngineService _engine;
        private readonly MemoryReader _memory;

        // Module-relative addresses discovered via memory analysis
        public const long RELATIVE_MODULE_OFFSET = 0x4E44B18L;

        /// <summary>
        /// Chain hops: the slot at module base plus RELATIVE_MODULE_OFFSET holds ptr1, ptr1+0x68
        /// holds ptr2, and ptr2+0xC88 holds ptr3.
        /// </summary>
        public const int OFFSET_LEVEL_1 = 0x68;
        public const int OFFSET_LEVEL_2 = 0xC88;
        public const int OFFSET_LEVEL_3 = 0;
        /// <summary>
        /// Added to ptr3; the 8 bytes read there are taken as the start of the officials array.
        /// </summary>
        public const int OFFSET_OFFICIALS_ARRAY = 0x5E60;
        /// <summary>
        /// Equal to 0x158, so entity i of the array starts at base + i*344.
        /// </summary>
        public const int OFFICIAL_ENTITY_STRIDE = 344;
        /// <summary>
        /// In the fallback scan, the first 8 bytes of every accepted entity must equal module base
        /// plus this value.
        /// </summary>
        public const long RELATIVE_REF_VTABLE = 74720296L;

        // Entity-level offsets (within each 0x158/344 struct)
        public const int OFFSET_CURRENT_ABILITY = 0x11C;
        public const int OFFSET_POTENTIAL_ABILITY = 0x11E;
        public const int OFFSET_REPUTATION = 0x120;
        /// <summary>
        /// Offsets 0x11C through 0x12B are contiguous and are read and written as one 16-byte
        /// block, where the block index is the offset minus 0x11C; for example, Refereeing at 0x126
        /// is block[10].
        /// </summary>
        public const int OFFSET_ALLOWING_FLOW = 0x122;
        public const int OFFSET_DISCIPLINE = 0x123;
        public const int OFFSET_IMPORTANT_MATCHES = 0x124;
        public const int OFFSET_PRESSURE = 0x125;
        public const int OFFSET_REFEREEING = 0x126;
        public const int OFFSET_RUNNING_LINE = 0x127;
        public const int OFFSET_TIME_KEEPING = 0x128;
        public const int OFFSET_ELITE_LIST = 0x129;
        public const int OFFSET_CONTINENTAL = 0x12A;
        public const int OFFSET_EUROPEAN_CATEGORY = 0x12B;
        public const int OFFSET_UNIQUE_ID = 0x148;
        public const int OFFSET_FIRST_NAME = 0x28;
        public const int OFFSET_LAST_NAME = 0x30;
        public const int OFFSET_COMMON_NAME = 0x38;
        public const int OFFSET_NATION_PTR = 0x40;
        public const int OFFSET_CITY_PTR = 0x58;
        public const int OFFSET_BIRTH_DAY_OF_YEAR = 0x60;
        public const int OFFSET_BIRTH_YEAR = 0x62;

        /// <summary>
        /// Engine-backed construction; the engine supplies ModuleBase and ProcessId, and the module
        /// lookup in GetModuleBaseAddress needs both.
        /// </summary>
        public RefereeMemoryService(GameEngineService engine)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _memory = engine.Memory;
        }

        // Standalone construction when we have a MemoryReader but no hooked GameEngineService.
        public RefereeMemoryService(MemoryReader memory)
        {
            // With no engine, the base-address methods and the scan return zero or an empty list,
            // because the module base stays zero and no module lookup is attempted;
            // ReadRefereeEntity and the write methods still work on an address obtained elsewhere.
            _memory = memory ?? throw new ArgumentNullException(nameof(memory));
            _engine = null;
        }

        // 64-bit canonical user-mode pointer: 64 KB floor plus upper bound.
        private const ulong MIN_CANONICAL_PTR = 65536UL;
        /// <summary>
        /// Top of the 64-bit Windows user-mode address space; values under 64 KB are treated as
        /// null or garbage.
        /// </summary>
        private const ulong MAX_CANONICAL_PTR = 0x00007FFFFFFFFFFFUL;

        /// <summary>
        /// Both bounds are inclusive; a failed hop returns zero immediately instead of
        /// dereferencing the bad value.
        /// </summary>
        private static bool IsCanonical(ulong ptr) => ptr >= MIN_CANONICAL_PTR && ptr <= MAX_CANONICAL_PTR;
        private static bool IsCanonical(long ptr) => ptr >= (long)MIN_CANONICAL_PTR && ptr <= (long)MAX_CANONICAL_PTR;

        // European category mapping.
        public static string EuroCategoryToString(byte cat) => cat switch
        {
            0 => "None",
            1 => "Third Category",
            2 => "Second Category",
            3 => "First Category",
            4 => "Elite Category",
            _ => "None"
        };

        /// <summary>
        /// Inverse of EuroCategoryToString; "None" and any unrecognised text map to 0, so an
        /// out-of-range byte such as 7 reads as "None" and is saved back as 0.
        /// </summary>
        public static byte StringToEuroCategory(string cat) => cat switch
        {
            "Third Category" => 1,
            "Second Category" => 2,
            "First Category" => 3,
            "Elite Category" => 4,
            _ => 0
        };

        /// <summary>
        /// Get the base address of the active referee entity.
        /// Traversal: "game_plugin.dll" + RELATIVE_MODULE_OFFSET → ptr1 → +0x68 → ptr2 → +0xC88 → ptr3 → referee base
        /// </summary>
        public nint GetRefereeBaseAddress()
        {
            // The whole chain sits inside a try, so an exception from any read yields zero, just
            // like a non-canonical hop.
            try
            {
                // Prefers the engine's cached module base and enumerates modules only when that is
                // zero and an engine exists.
                var moduleBase = _engine?.ModuleBase ?? IntPtr.Zero;
                if (moduleBase == IntPtr.Zero && _engine != null)
                    moduleBase = GetModuleBaseAddress("game_plugin.dll");

                // Without a process handle no read can succeed, so the method bails out before
                // touching memory.
                if (moduleBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero)
                    return IntPtr.Zero;

                var p1 = (nint)(moduleBase.ToInt64() + RELATIVE_MODULE_OFFSET);
                var ptr1 = _memory.ReadU64(p1);
                if (!IsCanonical(ptr1)) return IntPtr.Zero;

                var ptr2 = _memory.ReadU64((nint)(ptr1 + OFFSET_LEVEL_1));
                if (!IsCanonical(ptr2)) return IntPtr.Zero;

                var ptr3 = _memory.ReadU64((nint)(ptr2 + OFFSET_LEVEL_2));
                if (!IsCanonical(ptr3)) return IntPtr.Zero;

                // Unlike the officials array, the final pointer is read at ptr3 itself, with no
                // added offset, and that value is returned as the active entity.
                var refsBase = _memory.ReadU64((nint)ptr3);
                return IsCanonical(refsBase) ? (nint)refsBase : IntPtr.Zero;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>Get the officials array base (ptr3 + 0x5E60).</summary>
        public nint GetOfficialsArrayBaseAddress()
        {
            // Shares the first three hops with GetRefereeBaseAddress; only the last read differs,
            // taking ptr3 + 0x5E60.
            try
            {
                var moduleBase = _engine?.ModuleBase ?? IntPtr.Zero;
                if (moduleBase == IntPtr.Zero && _engine != null)
                    moduleBase = GetModuleBaseAddress("game_plugin.dll");

                if (moduleBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero)
                    return IntPtr.Zero;

                var p1 = (nint)(moduleBase.ToInt64() + RELATIVE_MODULE_OFFSET);
                var ptr1 = _memory.ReadU64(p1);
                if (!IsCanonical(ptr1)) return IntPtr.Zero;

                var ptr2 = _memory.ReadU64((nint)(ptr1 + OFFSET_LEVEL_1));
                if (!IsCanonical(ptr2)) return IntPtr.Zero;

                var ptr3 = _memory.ReadU64((nint)(ptr2 + OFFSET_LEVEL_2));
                if (!IsCanonical(ptr3)) return IntPtr.Zero;

                // Zero here makes ScanAllOfficialsAsync give up on the array fallback.
                var refsBase = _memory.ReadU64((nint)(ptr3 + OFFSET_OFFICIALS_ARRAY));
                return IsCanonical(refsBase) ? (nint)refsBase : IntPtr.Zero;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs on the thread pool and never throws; on any failure it returns whatever was
        /// collected so far, possibly an empty list.
        /// </summary>
        public async Task<List<RefereeModel>> ScanAllOfficialsAsync()
        {
            return await Task.Run(() =>
            {
                var results = new List<RefereeModel>();
                try
                {
                    var moduleBase = _engine?.ModuleBase ?? IntPtr.Zero;
                    if (moduleBase == IntPtr.Zero && _engine != null)
                        moduleBase = GetModuleBaseAddress("game_plugin.dll");
                    if (moduleBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero)
                        return results;

                    // Begin/end pointers of the officials pointer vector.
                    var vecBegin = _memory.ReadU64((nint)(moduleBase.ToInt64() + 0x4E496F0L));
                    var vecEnd = _memory.ReadU64((nint)(moduleBase.ToInt64() + 0x4E496F8L));
                    // The vector is used only when begin is at least 64 KB and end lies past
                    // begin.
                    if (vecBegin >= MIN_CANONICAL_PTR && vecEnd > vecBegin)
                    {
                        const int maxSlots = 5000;
                        // Each slot is one 8-byte pointer; for example, begin 0x10000000 and end
                        // 0x10000190 give 400 bytes, which is 50 slots. The 5000 cap bounds the
                        // single read to 40000 bytes.
                        var slotCount = (int)((vecEnd - vecBegin) / 8UL);
                        if (slotCount > 0 && slotCount <= maxSlots)
                        {
                            // One bulk read of all slots avoids a separate cross-process call per
                            // pointer.
                            var buf = _memory.ReadBytes((nint)vecBegin, slotCount * 8);
                            if (buf != null)
                            {
                                for (int i = 0; i < slotCount; i++)
                                {
                                    var epi = BitConverter.ToUInt64(buf, i * 8);
                                    // Slots holding non-user-mode values are skipped rather than
                                    // ending the loop.
                                    if (!IsCanonical(epi)) continue;
                                    var r = ReadRefereeEntity((nint)epi);
                                    if (r != null) results.Add(r);
                                }
                                // The method returns here only if at least one entity was read; an
                                // empty result falls through to the array walk.
                                if (results.Count > 0) return results;
                            }
                        }
                    }

                    var arrayBase = GetOfficialsArrayBaseAddress();
                    if (arrayBase == IntPtr.Zero) return results;
                    var vtable = (ulong)(moduleBase.ToInt64() + RELATIVE_REF_VTABLE);
                    // Walks at most 2000 entities at base + i*344 (i=3 gives base+1032) and stops
                    // at the first one whose leading 8 bytes do not match the expected value.
                    for (int i = 0; i < 2000; i++)
                    {
                        var entAddr = (nint)(arrayBase.ToInt64() + i * OFFICIAL_ENTITY_STRIDE);
                        // Stop when vtable no longer matches expected referee pattern
                        if (_memory.ReadU64(entAddr) != vtable) break;

                        var r = ReadRefereeEntity(entAddr);
                        if (r != null) results.Add(r);
                    }
                }
                catch (Exception) { }
                return results;
            });
        }

        /// <summary>
        /// Reads referee attributes from an entity base pointer (344-byte stride).
        /// Ability block at +0x11C (284). Name pointers at +0x28.
        /// Null target defaults to new RefereeModel.
        /// </summary>
        public RefereeModel? ReadRefereeEntity(nint entAddr, RefereeModel? target = null)
        {
            // Returns null only for a zero address or a missing handle; after that point a model
            // is always returned, even if reads fail.
            if (entAddr == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero)
                return null;

            // When a target is passed, fields this method skips or never reaches keep their
            // previous values.
            var r = target ?? new RefereeModel();
            r.EntityBase = entAddr;
            r.IsActive = true;
            // Status and address are set before any read, so a model returned from the catch below
            // still carries them.
            r.StatusText = "Loaded";

            try
            {
                // Each name field holds a pointer to a sub-object, and ReadSubObjectString decodes
                // the text from that pointer.
                var left = _memory.ReadU64(entAddr + OFFSET_FIRST_NAME);
                var right = _memory.ReadU64(entAddr + OFFSET_LAST_NAME);
                var cname = _memory.ReadU64(entAddr + OFFSET_COMMON_NAME);
                r.FirstName = _memory.ReadSubObjectString(left);
                r.LastName = _memory.ReadSubObjectString(right);
                r.CommonName = _memory.ReadSubObjectString(cname);

                r.UniqueId = _memory.ReadU32(entAddr + OFFSET_UNIQUE_ID);

                var natPtr = _memory.ReadU64(entAddr + OFFSET_NATION_PTR);
                if (IsCanonical(natPtr))
                {
                    // The nation id is read at +12 of the nation block; if it is zero or unknown
                    // to NationDatabase, the value at +16 is used instead.
                    var natId = _memory.ReadU32((nint)natPtr + 12);
                    if (natId == 0 || !NationDatabase.Nations.ContainsKey(natId))
                        natId = _memory.ReadU32((nint)natPtr + 16); // alt layout
                    if (natId > 0)
                        r.Nationality = NationDatabase.GetName((uint)natId);
                }
                // An empty or "-" name, or a skipped lookup that leaves it blank, becomes
                // "Unknown".
                if (string.IsNullOrWhiteSpace(r.Nationality) || r.Nationality == "-")
                    r.Nationality = "Unknown";

                // The city block holds, at +24, a pointer to a length-prefixed string: a uint32
                // length followed by the bytes at +4. Only lengths 1 to 64 are decoded, as trimmed
                // UTF-8.
                var cob = _memory.ReadU64(entAddr + OFFSET_CITY_PTR);
                if (IsCanonical(cob))
                {
                    // Read len
                    var strBlk = _memory.ReadU64((nint)cob + 24);
                    if (IsCanonical(strBlk))
                    {
                        var strLen = _memory.ReadU32((nint)strBlk);
                        if (strLen > 0 && strLen <= 64)
                        {
                            var b2 = _memory.ReadBytes((nint)(strBlk + 4), (int)strLen);
                            if (b2 != null && b2.Length > 0)
                                r.CityOfBirth = Encoding.UTF8.GetString(b2).Trim();
                        }
                    }
                }

                var doy = _memory.ReadU16(entAddr + OFFSET_BIRTH_DAY_OF_YEAR);
                var year = _memory.ReadU16(entAddr + OFFSET_BIRTH_YEAR);
                // Birth data is applied only for years 1930 to 2015; outside that range, Born and
                // Age keep their previous values.
                if (year >= 1930 && year <= 2015)
                {
                    try
                    {
                        // Born is January 1 plus doy days, so doy 0 gives the first day of the
                        // year and doy 31 lands 31 days later. Age is a fixed reference year minus
                        // the birth year, floored at 0, and is set on both paths.
                        r.Born = new DateTime(year, 1, 1).AddDays(doy);
                        r.Age = Math.Max(0, 2026 - year);
                    }
                    catch
                    {
                        // if DOY days invalid, just show age by year
                        r.Age = Math.Max(0, 2026 - year);
                    }
                }

                // One 16-byte read covers CA, PA, reputation, the seven attributes, both flags and
                // the category.
                var block = _memory.ReadBytes(entAddr + OFFSET_CURRENT_ABILITY, 16);
                if (block != null && block.Length >= 16)
                {
                    var ca = BitConverter.ToInt16(block, 0);
                    var pa = BitConverter.ToInt16(block, 2);
                    var rep = BitConverter.ToUInt16(block, 4);
                    // CA and PA are kept only within 1 to 200, whereas reputation and attribute
                    // bytes are stored exactly as read; each flag is true for any nonzero byte.
                    if (ca >= 1 && ca <= 200) r.CurrentAbility = ca;
                    if (pa >= 1 && pa <= 200) r.PotentialAbility = pa;
                    r.Reputation = rep;
                    r.AllowingFlow = block[6];
                    r.Discipline = block[7];
                    r.ImportantMatches = block[8];
                    r.Pressure = block[9];
                    r.Refereeing = block[10];
                    r.RunningLine = block[11];
                    r.TimeKeeping = block[12];
                    r.IsEliteListOfficial = block[13] != 0;
                    r.IsContinentalOfficial = block[14] != 0;
                    r.EuropeanCategory = EuroCategoryToString(block[15]);
                }
                return r;
            }
            catch (Exception)
            {
                // An exception mid-read still returns the partly filled model, not null.
                return r;
            }
        }

        /// <summary>
        /// Always returns a model. When the chain fails, it clears EntityBase and IsActive, so
        /// SaveAllAttributes will refuse that model.
        /// </summary>
        public RefereeModel ReadActiveReferee(RefereeModel? existing = null)
        {
            var r = existing ?? new RefereeModel();
            var ent = GetRefereeBaseAddress();
            if (ent == IntPtr.Zero)
            {
                r.EntityBase = IntPtr.Zero;
                r.IsActive = false;
                r.StatusText = "No Active Match Official Hooked";
                return r;
            }
            // If the read bails out before filling anything, the ?? keeps the caller's model
            // rather than returning null.
            return ReadRefereeEntity(ent, r) ?? r;
        }

        /// <summary>
        /// Needs an engine with a positive process id; the module name is compared
        /// case-insensitively.
        /// </summary>
        public nint GetModuleBaseAddress(string moduleName)
        {
            if (_engine != null && _engine.ProcessId > 0)
            {
                // TH32CS_SNAPMODULE | TH32CS_SNAPMODULE32
                var snap = NativeMethods.CreateToolhelp32Snapshot(0x18, _engine.ProcessId);
                // CreateToolhelp32Snapshot signals failure with INVALID_HANDLE_VALUE (-1), so both
                // zero and -1 are rejected.
                if (snap != IntPtr.Zero && snap != new IntPtr(-1))
                {
                    // dwSize must be set to the struct size before Module32First, or the
                    // enumeration fails.
                    var me = new NativeMethods.MODULEENTRY32 { dwSize = (uint)Marshal.SizeOf<NativeMethods.MODULEENTRY32>() };
                    if (NativeMethods.Module32First(snap, ref me))
                    {
                        do
                        {
                            if (me.szModule.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                            {
                                // The snapshot handle is closed on the match path here and on the
                                // no-match path below.
                                NativeMethods.CloseHandle(snap);
                                return me.modBaseAddr;
                            }
                        }
                        while (NativeMethods.Module32Next(snap, ref me));
                    }
                    NativeMethods.CloseHandle(snap);
                }
            }
            // Zero means no engine, a failed snapshot, or no module with that name.
            return IntPtr.Zero;
        }

        // ---------- WRITE OPERATIONS ----------

        /// <summary>Writes current ability (clamped to 1-200).</summary>
        public bool WriteCurrentAbility(nint entityBase, short ca)
        {
            if (entityBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero) return false;
            // Out-of-range input is clamped rather than rejected, so 250 becomes 200 and 0 becomes
            // 1; the 2-byte value is written at +0x11C.
            var clamped = (short)Math.Clamp((int)ca, 1, 200);
            return _memory.WriteBytes(entityBase + OFFSET_CURRENT_ABILITY, BitConverter.GetBytes(clamped));
        }

        /// <summary>Writes potential ability (clamped to 1-200).</summary>
        public bool WritePotentialAbility(nint entityBase, short pa)
        {
            if (entityBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero) return false;
            var clamped = (short)Math.Clamp((int)pa, 1, 200);
            return _memory.WriteBytes(entityBase + OFFSET_POTENTIAL_ABILITY, BitConverter.GetBytes(clamped));
        }

        /// <summary>Writes reputation (0-10000).</summary>
        public bool WriteReputation(nint entityBase, ushort rep)
        {
            if (entityBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero) return false;
            // No clamping is done here, while SaveAllAttributes limits reputation to 0 to 10000.
            return _memory.WriteBytes(entityBase + OFFSET_REPUTATION, BitConverter.GetBytes(rep));
        }

        /// <summary>Writes CA and PA together in a single call. Returns true if both succeeded.</summary>
        public bool WriteRefereeAbilities(nint entityBase, short ca, short pa)
        {
            // Both writes are attempted even if the first one fails; the result is true only when
            // both succeed.
            var r1 = WriteCurrentAbility(entityBase, ca);
            var r2 = WritePotentialAbility(entityBase, pa);
            return r1 && r2;
        }

        /// <summary>
        /// Bulk write of the referee's editable attribute block (0x11C..0x12B: CA/PA/Rep + 7 attribute bytes + 3 flag bytes).
        /// call once when user hits Save in the UI.
        /// </summary>
        public bool SaveAllAttributes(RefereeModel referee)
        {
            // Requires an EntityBase from an earlier read; a model cleared by ReadActiveReferee is
            // refused.
            if (referee == null || referee.EntityBase == IntPtr.Zero || _memory.ProcessHandle == IntPtr.Zero) return false;
            var entAddr = referee.EntityBase;

            // The buffer mirrors the block that ReadRefereeEntity decodes, index for index.
            var blk = new byte[16];
            BitConverter.GetBytes((short)Math.Clamp(referee.CurrentAbility, 1, 200)).CopyTo(blk, 0);
            BitConverter.GetBytes((short)Math.Clamp(referee.PotentialAbility, 1, 200)).CopyTo(blk, 2);
            // Reputation is clamped before the cast, so 12000 is saved as 10000.
            BitConverter.GetBytes((ushort)Math.Clamp(referee.Reputation, 0, 10000)).CopyTo(blk, 4);
            // Attributes are clamped to 1 to 20, so a raw 0 that was read from memory is written
            // back as 1.
            blk[6] = (byte)Math.Clamp((int)referee.AllowingFlow, 1, 20);
            blk[7] = (byte)Math.Clamp((int)referee.Discipline, 1, 20);
            blk[8] = (byte)Math.Clamp((int)referee.ImportantMatches, 1, 20);
            blk[9] = (byte)Math.Clamp((int)referee.Pressure, 1, 20);
            blk[10] = (byte)Math.Clamp((int)referee.Refereeing, 1, 20);
            blk[11] = (byte)Math.Clamp((int)referee.RunningLine, 1, 20);
            blk[12] = (byte)Math.Clamp((int)referee.TimeKeeping, 1, 20);
            blk[13] = referee.IsEliteListOfficial ? (byte)1 : (byte)0;
            blk[14] = referee.IsContinentalOfficial ? (byte)1 : (byte)0;
            blk[15] = StringToEuroCategory(referee.EuropeanCategory);

            // A single 16-byte write replaces the whole block, and the result reports whether
            // WriteBytes succeeded.
            return _memory.WriteBytes(entAddr + OFFSET_CURRENT_ABILITY, blk);
        }
    }
}
