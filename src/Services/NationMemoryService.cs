/*
 * Reads and edits national-team data inside another process's memory through a MemoryReader,
 * optionally helped by a GameEngineService that supplies the module base, player reads and string
 * reads. A lazily built index maps nation UIDs to team structures, taken from a pointer array at a
 * fixed module offset. Lookups try that index first, then a link from the nation structure, then a
 * fixed pointer chain from the module base, and reputation reads finally fall back to a static
 * default table. Reputation lives at offset 0xA8 of a team structure, and the squad is a pointer
 * vector in the same structure. Agreements come from two pointer vectors on a nation structure,
 * and saving them only reorders existing entries and rewrites their packed dates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// Reads national team data directly from the game process memory at runtime.
    /// Supports reading and writing reputation, reading player squads and team info.
    /// </summary>
    public class NationMemoryService
    {
        /// <summary>
        /// Null when the instance is built from a bare MemoryReader. In that case indexing, the
        /// module-base chain, engine player reads and engine string reads are all skipped.
        /// </summary>
        private readonly GameEngineService? _engine;
        private readonly MemoryReader _memory;
        /// <summary>
        /// Becomes true only after a scan finishes inside the try block. An early return or an
        /// exception leaves it false, so the next lookup scans again.
        /// </summary>
        private bool _teamsIndexed = false;
        /// <summary>
        /// Maps a nation UID to the address of its team structure. EnsureNationalTeamsIndexed fills
        /// it, and only ResetIndex empties it.
        /// </summary>
        private readonly Dictionary<uint, nint> _nationalTeamPointers = new();

        public NationMemoryService(GameEngineService engine)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _memory = engine.Memory;
        }

        public NationMemoryService(MemoryReader memory)
        {
            _memory = memory ?? throw new ArgumentNullException(nameof(memory));
            _engine = null;
        }

        /// <summary>
        /// Default reputation per nation UID.
        /// Returns a range-based fallback for nations not explicitly mapped.
        /// </summary>
        public static int GetDefaultReputation(uint uid)
        {
            // Explicit UIDs win, and anything else falls through to ranges. For example, uid 500
            // gives 5500, uid 2000 gives 4500, and uid 5000 or uid 0 gives 1500, because 0 fails
            // the "> 0" test and the "≥ 1000" test.
            return uid switch
            {
                796 => 9900,
                1647 => 9900,
                771 => 9800,
                769 => 9450,
                1649 => 9317,
                765 => 9239,
                788 => 8900,
                776 => 8950,
                784 => 8700,
                757 => 8600,
                760 => 8500,
                799 => 8400,
                1648 => 8200,
                763 => 8100,
                780 => 8000,
                756 => 7900,
                110 => 7900,
                399 => 7800,
                369 => 7800,
                41 => 7800,
                34 => 7900,
                135 => 7700,
                16 => 7600,
                38 => 7700,
                11 => 7500,
                24 => 7600,
                787 => 7700,
                794 => 7600,
                798 => 7800,
                795 => 7500,
                781 => 7600,
                791 => 7400,
                790 => 7400,
                772 => 7300,
                762 => 7400,
                789 => 7200,
                797 => 7200,
                786 => 6900,
                768 => 7000,
                120 => 7200,
                129 => 7100,
                109 => 7200,
                1651 => 7400,
                1656 => 7200,
                1655 => 7200,
                1650 => 7300,
                5 => 7200,
                51 => 7100,
                21 => 7100,
                767 => 2500,
                782 => 2400,
                778 => 1800,
                214394 => 1600,
                792 => 1100,
                1438 => 6200,
                1437 => 3200,
                1441 => 2800,
                1443 => 2700,
                1440 => 2600,
                1439 => 2400,
                1442 => 1800,
                1444 => 1800,
                129532 => 2800,
                129504 => 1200,
                1436 => 1200,
                209002 => 900,
                15064643 => 800,
                23088616 => 750,
                23008660 => 800,
                917845 => 800,
                _ => uid > 0 && uid < 1000 ? 5500 :   // UIDs 1-999 = 5500
                     uid >= 1000 && uid < 3000 ? 4500 : // 1000-2999 = 4500
                     1500                                  // remaining = 1500
            };
        }

        /// <summary>
        /// Accepts addresses from 0x10000 up to the top of the lower half of the 64-bit address
        /// space. This rejects small near-null values and anything in the upper half, and every
        /// dereference in this class is gated by it.
        /// </summary>
        public static bool IsCanonical(ulong address)
        {
            return address >= 0x10000 && address <= 0x00007FFFFFFFFFFF;
        }

        // ─── National Teams Registry Indexer ──────────────────────────────

        public void EnsureNationalTeamsIndexed()
        {
            // The scan runs at most once per successful pass. Call ResetIndex to force a rescan,
            // for example after reattaching to the process.
            if (_teamsIndexed) return;
            // A memory-only instance has no module base, so it never indexes. For such an instance
            // GetNationalFirstTeamPointer always returns zero.
            if (_memory == null || _memory.ProcessHandle == IntPtr.Zero || _engine == null || _engine.ModuleBase == IntPtr.Zero)
                return;

            try
            {
                // Two adjacent 64-bit values at fixed module offsets are treated as the begin and
                // end of an array of 8-byte pointers.
                ulong nationalPtr = _memory.ReadU64((nint)((ulong)_engine.ModuleBase + 0x4E49860UL));
                ulong nationalEndPtr = _memory.ReadU64((nint)((ulong)_engine.ModuleBase + 0x4E49868UL));

                // An end that is not past the begin means an empty or unreadable table, and the
                // scan stops without marking the index as built.
                if (nationalPtr < 0x10000 || nationalEndPtr <= nationalPtr)
                    return;

                // For example, begin 0x10000000 and end 0x10004000 give 0x4000 / 8 = 2048 entries.
                // More than 200000 entries is rejected as implausible.
                long count = (long)(nationalEndPtr - nationalPtr) / 0x8;
                if (count <= 0 || count > 200000)
                    return;

                const int chunkSize = 2048;
                long processed = 0;
                while (processed < count)
                {
                    // Each ReadBytes call fetches at most 2048 pointers. For example, 5000 entries
                    // are read as 2048, 2048 and then 904.
                    int readCount = (int)Math.Min(chunkSize, count - processed);
                    int bytesToRead = readCount * 0x8;
                    byte[] chunk = _memory.ReadBytes((nint)((long)nationalPtr + (processed * 0x8)), bytesToRead);
                    // A failed chunk read skips those entries, but the loop still advances past
                    // them.
                    if (chunk != null)
                    {
                        for (int i = 0; i < readCount; i++)
                        {
                            ulong teamStructPtr = BitConverter.ToUInt64(chunk, i * 0x8);
                            // Null or out-of-range slots in the array are skipped.
                            if (!IsCanonical(teamStructPtr))
                                continue;

                            nint structPtr = (nint)teamStructPtr;

                            // Layout: Row ID is at 0x0C (12), UID is at 0x10 (16)
                            byte[] idsBytes = _memory.ReadBytes(structPtr + 0x0C, 8);
                            // One 8-byte read covers both the row id at 0x0C and the UID at 0x10.
                            if (idsBytes != null && idsBytes.Length >= 8)
                            {
                                uint row = BitConverter.ToUInt32(idsBytes, 0x0);
                                uint uid = BitConverter.ToUInt32(idsBytes, 0x4);

                                // Only UIDs known to NationDatabase.Nations get indexed, which
                                // filters out non-national team structures.
                                if (uid > 0 && NationDatabase.Nations.ContainsKey(uid))
                                {
                                    // Prefer the entry whose row id matches the uid
                                    if (row == uid || !_nationalTeamPointers.ContainsKey(uid))
                                    {
                                        // The first structure seen for a UID is kept unless a
                                        // later one has row equal to uid. For example, entries
                                        // (row 3, uid 7) then (row 7, uid 7) end with the second
                                        // one.
                                        _nationalTeamPointers[uid] = structPtr;
                                    }
                                }
                            }
                        }
                    }
                    // Adding chunkSize instead of readCount only overshoots on the final chunk,
                    // which ends the loop anyway.
                    processed += chunkSize;
                }

                // Set only when every chunk was visited. The dictionary may still be empty if
                // nothing matched.
                _teamsIndexed = true;
            }
            catch (Exception) { }
        }

        public nint GetNationalFirstTeamPointer(uint uid)
        {
            // UID 0 is never indexed, so it returns zero without triggering a scan.
            if (uid == 0) return IntPtr.Zero;
            // Triggers the lazy scan on first use.
            EnsureNationalTeamsIndexed();
            return _nationalTeamPointers.TryGetValue(uid, out nint ptr) ? ptr : IntPtr.Zero;
        }

        public IReadOnlyDictionary<uint, nint> GetIndexedNationalTeams()
        {
            EnsureNationalTeamsIndexed();
            // Returns the live dictionary rather than a copy, so a later ResetIndex empties what
            // the caller holds.
            return _nationalTeamPointers;
        }

        public void ResetIndex()
        {
            // Clearing the entries and the flag together makes the next lookup rescan from
            // scratch.
            _nationalTeamPointers.Clear();
            _teamsIndexed = false;
        }

        // ─── Pointer Resolution ──────────────────────────────────────────────

        public nint ResolvePointerChain(nint baseAddress, int[] offsets)
        {
            // A missing process handle or a zero base yields zero rather than an exception.
            if (_memory == null || _memory.ProcessHandle == IntPtr.Zero || baseAddress == IntPtr.Zero)
                return IntPtr.Zero;

            // No offsets means no dereference, so the base itself is the result.
            if (offsets == null || offsets.Length == 0)
                return baseAddress;

            try
            {
                ulong address = (ulong)baseAddress.ToInt64();
                if (!IsCanonical(address))
                    return IntPtr.Zero;

                // Every offset except the last is added and then dereferenced, and the last is
                // only added. For example, base B with {0x18, 0xA8} reads a pointer P at B+0x18
                // and returns P+0xA8.
                for (int i = 0; i < offsets.Length - 1; i++)
                {
                    ulong targetAddr = address + (ulong)offsets[i];
                    // Both the address to read and the pointer read from it must be canonical. Any
                    // bad link returns zero.
                    if (!IsCanonical(targetAddr)) return IntPtr.Zero;
                    ulong nextAddr = _memory.ReadU64((nint)targetAddr);
                    if (!IsCanonical(nextAddr)) return IntPtr.Zero;
                    address = nextAddr;
                }

                // The final offset is added without a read, so the result is an address to read or
                // write, not a value.
                ulong finalAddress = address + (ulong)offsets[^1];
                return IsCanonical(finalAddress) ? (nint)finalAddress : IntPtr.Zero;
            }
            catch (Exception) { return IntPtr.Zero; }
        }

        /// <summary>
        /// Six dereferences followed by a final +0xA8. That last offset is the reputation field
        /// used elsewhere in this class, which is why ResolveTeamBaseFromChain drops it to land on
        /// the team structure itself.
        /// </summary>
        public static readonly int[] ReputationOffsetChain = { 0x18, 0xC8, 0x08, 0x188, 0xA8, 0x08, 0xA8 };

        /// <summary>
        /// Tries the chain from the module base first, and from the caller's fallback base only
        /// when that fails or no engine is attached.
        /// </summary>
        public nint ResolveReputationAddress(nint fallbackBase = 0)
        {
            if (_engine != null && _engine.IsAttached && _engine.ModuleBase != IntPtr.Zero)
            {
                nint resolved = ResolvePointerChain(_engine.ModuleBase, ReputationOffsetChain);
                if (resolved != IntPtr.Zero) return resolved;
            }

            if (fallbackBase != IntPtr.Zero && IsCanonical((ulong)fallbackBase.ToInt64()))
            {
                nint fallbackResolved = ResolvePointerChain(fallbackBase, ReputationOffsetChain);
                if (fallbackResolved != IntPtr.Zero) return fallbackResolved;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Walks the reputation chain without its last offset, giving the structure the reputation
        /// field belongs to.
        /// </summary>
        public nint ResolveTeamBaseFromChain(int[]? reputationOffsets = null, nint baseAddress = 0)
        {
            if (_memory == null || _memory.ProcessHandle == IntPtr.Zero) return IntPtr.Zero;

            int[] offsets = reputationOffsets ?? ReputationOffsetChain;
            // At least two offsets are needed so that at least one remains after dropping the
            // last.
            if (offsets == null || offsets.Length < 2) return IntPtr.Zero;

            // An explicit base wins. Otherwise the module base is used only while an engine is
            // attached.
            nint effectiveBase = baseAddress != IntPtr.Zero ? baseAddress :
                                 (_engine != null && _engine.IsAttached ? _engine.ModuleBase : IntPtr.Zero);
            if (effectiveBase == IntPtr.Zero || !IsCanonical((ulong)effectiveBase.ToInt64())) return IntPtr.Zero;

            // Copies every offset but the last. With the default seven-offset chain this leaves
            // six, all of which are dereferenced except the final 0xA8.
            int[] teamOffsetChain = new int[offsets.Length - 1];
            Array.Copy(offsets, teamOffsetChain, offsets.Length - 1);

            return ResolvePointerChain(effectiveBase, teamOffsetChain);
        }

        /// <summary>
        /// Tries four sources in order: the UID index, the nation's link at 0x108, the module-base
        /// chain checked against the UID, and the chain rerun from the nation pointer. The first
        /// canonical hit wins.
        /// </summary>
        public nint ResolveTeamBasePointer(uint nationUid = 0, nint nationBasePtr = 0)
        {
            if (nationUid == 0 && nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
            {
                // Without a UID, one is read from the nation structure at 0x0C, then 0x10 if that
                // is zero. These are the same positions as the row id and UID in a team structure.
                nationUid = _memory.ReadU32(nationBasePtr + 0x0C);
                if (nationUid == 0) nationUid = _memory.ReadU32(nationBasePtr + 0x10);
            }

            if (nationUid > 0)
            {
                nint indexedPtr = GetNationalFirstTeamPointer(nationUid);
                if (indexedPtr != IntPtr.Zero && IsCanonical((ulong)indexedPtr.ToInt64()))
                    return indexedPtr;
            }

            if (nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
            {
                // The nation structure holds a link at 0x108, and that link holds the first-team
                // pointer at 0x18.
                ulong firstTeamLinkPtr = _memory.ReadU64(nationBasePtr + 0x108);
                if (IsCanonical(firstTeamLinkPtr))
                {
                    ulong firstTeamPtr = _memory.ReadU64((nint)firstTeamLinkPtr + 0x18);
                    if (IsCanonical(firstTeamPtr))
                        return (nint)firstTeamPtr;
                }
            }

            nint teamBasePtr = ResolveTeamBaseFromChain();
            if (teamBasePtr != IntPtr.Zero && IsCanonical((ulong)teamBasePtr.ToInt64()))
            {
                // The chain result is accepted only if its UID at 0x10 matches, or if no UID is
                // known at all.
                uint teamUid = _memory.ReadU32(teamBasePtr + 0x10);
                if (nationUid == 0 || teamUid == nationUid)
                    return teamBasePtr;
            }

            if (nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
            {
                // Last resort: the whole reputation chain is walked using the nation pointer as
                // its base.
                nint resolved = ResolveTeamBaseFromChain(ReputationOffsetChain, nationBasePtr);
                if (resolved != IntPtr.Zero && IsCanonical((ulong)resolved.ToInt64()))
                    return resolved;
            }

            return IntPtr.Zero;
        }

        // ─── Player Squad Reader ─────────────────────────────────────────────

        public ObservableCollection<Player> ReadTeamSquad(nint teamPtr)
        {
            // Every failure path returns this empty collection instead of null.
            var squad = new ObservableCollection<Player>();
            if (_memory == null || _memory.ProcessHandle == IntPtr.Zero || teamPtr == IntPtr.Zero || !IsCanonical((ulong)teamPtr.ToInt64()))
                return squad;

            try
            {
                // The primary vector is begin/end at 0x38/0x40. The pair at 0x18/0x20 is used only
                // when the primary begin is not canonical or its end precedes its begin, and only
                // if the pair spans 1 to 0x800 bytes (up to 256 pointers).
                ulong squadStart = _memory.ReadU64(teamPtr + 0x38);
                ulong squadEnd = _memory.ReadU64(teamPtr + 0x40);

                if (!IsCanonical(squadStart) || squadEnd < squadStart)
                {
                    ulong altStart = _memory.ReadU64(teamPtr + 0x18);
                    ulong altEnd = _memory.ReadU64(teamPtr + 0x20);
                    if (IsCanonical(altStart) && altEnd > altStart && (altEnd - altStart) <= 0x800)
                    {
                        squadStart = altStart;
                        squadEnd = altEnd;
                    }
                }

                if (IsCanonical(squadStart) && squadEnd >= squadStart)
                {
                    // For example, a span of 0xC8 bytes gives 25 players. More than 60 is treated
                    // as not a squad, and nothing is read.
                    int count = (int)((squadEnd - squadStart) / 8UL);
                    if (count > 0 && count <= 60)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            ulong playerPtr = _memory.ReadU64((nint)(squadStart + ((ulong)i * 0x8)));
                            if (IsCanonical(playerPtr))
                            {
                                nint playerBase = (nint)playerPtr;
                                Player? player = null;
                                // The engine's full player read is preferred. Without it, or when
                                // it returns null, a placeholder is built from the UID at 0x294.
                                if (_engine != null)
                                    player = _engine.ReadPlayer(playerBase);

                                if (player == null)
                                {
                                    uint uid = _memory.ReadU32(playerBase + 0x294);
                                    player = new Player
                                    {
                                        BasePointer = playerBase,
                                        Uid = uid,
                                        UniqueId = uid,
                                        Name = $"Player #{uid}"
                                    };
                                }

                                // A provisional number. The sorted renumbering below replaces it
                                // whenever the squad is non-empty.
                                if (player.SquadNumber <= 0)
                                    player.SquadNumber = i + 1;

                                squad.Add(player);
                            }
                        }
                    }
                }

                if (squad.Count > 0)
                {
                    // Sorts by PositionWeight ascending, then Ca descending within equal weights,
                    // and numbers players 1..n in that order.
                    var squadList = squad
                        .OrderBy(p => p.PositionWeight)
                        .ThenByDescending(p => p.Ca)
                        .ToList();

                    for (int i = 0; i < squadList.Count; i++)
                    {
                        squadList[i].SquadNumber = i + 1;
                    }

                    // The sorted copy is returned. If anything throws before this line, the
                    // unsorted squad built so far is returned after the catch instead.
                    return new ObservableCollection<Player>(squadList);
                }
            }
            catch (Exception) { }

            return squad;
        }

        // ─── Country Reputation Reader/Writer ──────────────────────────────

        /// <summary>
        /// Reads national team data directly from the game process memory.
        /// </summary>
        public Team? ReadNationalTeam(uint nationUid = 0, nint nationBasePtr = 0)
        {
            try
            {
                // Any of the four strategies of ResolveTeamBasePointer may supply the structure.
                nint teamBasePtr = ResolveTeamBasePointer(nationUid, nationBasePtr);
                if (teamBasePtr == IntPtr.Zero || !IsCanonical((ulong)teamBasePtr.ToInt64())) return null;

                int rowId = (int)_memory.ReadU32(teamBasePtr + 0x0C);
                int uid = (int)_memory.ReadU32(teamBasePtr + 0x10);
                // A zero stored UID falls back to the UID the caller asked for.
                if (uid == 0) uid = (int)nationUid;

                // The field is tried as 32-bit, then as 16-bit, and then the default table is
                // used. For example, raw 0x00052328 is 336680 as 32-bit but 9000 as 16-bit, so
                // 9000 is used.
                int rep = _memory.ReadI32(teamBasePtr + 0xA8);
                if (rep < 1000 || rep > 10000)
                {
                    ushort repUshort = _memory.ReadU16(teamBasePtr + 0xA8);
                    if (repUshort >= 1000 && repUshort <= 10000)
                        rep = repUshort;
                    else
                        rep = GetDefaultReputation((uint)uid);
                }

                // TeamType is always "First Team" because only a nation's first team is resolved
                // here.
                return new Team
                {
                    BasePointer = teamBasePtr,
                    RowId = rowId,
                    UniqueId = uid,
                    TeamType = "First Team",
                    Reputation = rep,
                    Squad = ReadTeamSquad(teamBasePtr)
                };
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Tries the indexed team, then a secondary structure, then the default table. A value
        /// counts only when it is in 1..10000, a wider range than the 1000..10000 used by
        /// ReadNationalTeam.
        /// </summary>
        public int? ReadCountryReputation(nint nationBasePtr = 0, uint uid = 0, nint secondaryPtr = 0)
        {
            try
            {
                // A UID is derived from the nation structure only when the caller gave none.
                if (uid == 0 && nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
                {
                    uid = _memory.ReadU32(nationBasePtr + 0x0C);
                    if (uid == 0) uid = _memory.ReadU32(nationBasePtr + 0x10);
                }

                if (uid > 0)
                {
                    nint teamPtr = GetNationalFirstTeamPointer(uid);
                    if (teamPtr != IntPtr.Zero && IsCanonical((ulong)teamPtr.ToInt64()))
                    {
                        int val = _memory.ReadI32(teamPtr + 0xA8);
                        if (val >= 1 && val <= 10000) return val;
                        ushort u = _memory.ReadU16(teamPtr + 0xA8);
                        if (u >= 1 && u <= 10000) return (int)u;
                    }
                }

                nint effectiveSecondaryPtr = secondaryPtr;
                // With no secondary pointer given, the nation's link at 0x108 is used, unless it
                // points back at the nation itself.
                if (effectiveSecondaryPtr == IntPtr.Zero && nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
                {
                    ulong link = _memory.ReadU64(nationBasePtr + 0x108);
                    if (IsCanonical(link) && link != (ulong)nationBasePtr.ToInt64())
                        effectiveSecondaryPtr = (nint)link;
                }

                if (effectiveSecondaryPtr != IntPtr.Zero && effectiveSecondaryPtr != nationBasePtr && IsCanonical((ulong)effectiveSecondaryPtr.ToInt64()))
                {
                    ulong firstTeamPtr = _memory.ReadU64(effectiveSecondaryPtr + 0x18);
                    // The first team is read from 0x18 of the secondary structure and rejected if
                    // it is the nation structure itself.
                    if (IsCanonical(firstTeamPtr) && firstTeamPtr != (ulong)nationBasePtr.ToInt64())
                    {
                        int val = _memory.ReadI32((nint)firstTeamPtr + 0xA8);
                        if (val >= 1 && val <= 10000) return val;
                        ushort u = _memory.ReadU16((nint)firstTeamPtr + 0xA8);
                        if (u >= 1 && u <= 10000) return (int)u;
                    }
                }

                // Defaults are returned only for a known UID. With none, the result is null.
                if (uid > 0)
                    return GetDefaultReputation(uid);

                return null;
            }
            catch (Exception)
            {
                // Even an exception yields the default reputation when a UID is known.
                return uid > 0 ? GetDefaultReputation(uid) : null;
            }
        }

        /// <summary>
        /// Writes to the indexed team and to the secondary structure when each exists and its
        /// stored UID matches. It returns true if either write happened.
        /// </summary>
        public bool WriteCountryReputation(int reputation, nint nationBasePtr = 0, uint uid = 0, nint secondaryPtr = 0)
        {
            // Zero or negative reputation is refused before any memory access.
            if (reputation <= 0) return false;
            bool success = false;

            try
            {
                if (uid == 0 && nationBasePtr != IntPtr.Zero && IsCanonical((ulong)nationBasePtr.ToInt64()))
                {
                    uid = _memory.ReadU32(nationBasePtr + 0x0C);
                    if (uid == 0) uid = _memory.ReadU32(nationBasePtr + 0x10);
                }

                if (uid > 0)
                {
                    nint teamPtr = GetNationalFirstTeamPointer(uid);
                    if (teamPtr != IntPtr.Zero && IsCanonical((ulong)teamPtr.ToInt64()))
                    {
                        // The UID is read at 0x10, and at 0x0C when that is zero or above
                        // 2500000000. A mismatch skips the write, so a stale index cannot write
                        // into another nation.
                        uint storedUid = _memory.ReadU32(teamPtr + 0x10);
                        if (storedUid == 0 || storedUid > 2500000000) storedUid = _memory.ReadU32(teamPtr + 0x0C);

                        if (storedUid == uid)
                        {
                            // Both widths are written, matching the two widths the readers try. On
                            // a little-endian process the 16-bit write covers the same low two
                            // bytes.
                            _memory.WriteI32(teamPtr + 0xA8, reputation);
                            _memory.WriteU16(teamPtr + 0xA8, (ushort)reputation);
                            success = true;
                        }
                    }
                }

                // Unlike ReadCountryReputation, this never derives a secondary pointer from the
                // nation's 0x108 link, so only an explicitly passed one is written.
                nint effectiveSecondaryPtr = secondaryPtr;
                if (effectiveSecondaryPtr != IntPtr.Zero && effectiveSecondaryPtr != nationBasePtr && IsCanonical((ulong)effectiveSecondaryPtr.ToInt64()))
                {
                    ulong firstTeamPtr = _memory.ReadU64(effectiveSecondaryPtr + 0x18);
                    if (IsCanonical(firstTeamPtr) && firstTeamPtr != (ulong)nationBasePtr.ToInt64())
                    {
                        uint storedUid = _memory.ReadU32((nint)firstTeamPtr + 0x10);
                        if (storedUid == 0 || storedUid > 2500000000) storedUid = _memory.ReadU32((nint)firstTeamPtr + 0x0C);

                        if (storedUid == uid)
                        {
                            _memory.WriteI32((nint)firstTeamPtr + 0xA8, reputation);
                            _memory.WriteU16((nint)firstTeamPtr + 0xA8, (ushort)reputation);
                            success = true;
                        }
                    }
                }

                return success;
            }
            catch (Exception) { return false; }
        }

        public int? ReadInt32Chain(nint baseAddress, int[] offsets)
        {
            // Returns null when the chain breaks, which keeps it distinct from a stored zero.
            nint resolved = ResolvePointerChain(baseAddress, offsets);
            if (resolved == IntPtr.Zero) return null;
            return _memory.ReadI32(resolved);
        }

        public bool WriteInt32Chain(nint baseAddress, int[] offsets, int value)
        {
            // The write happens only after the full chain resolves, and any broken link returns
            // false without writing.
            nint resolved = ResolvePointerChain(baseAddress, offsets);
            if (resolved == IntPtr.Zero) return false;
            _memory.WriteI32(resolved, value);
            return true;
        }

        // ─── Nation Agreements ───────────────────────────────────────────────

        public ObservableCollection<NationAgreement> ReadNationAgreements(nint nationBasePtr, string nationName = "", uint uid = 0)
        {
            // The nationName and uid parameters are not read here. Entries come only from the two
            // vectors.
            var agreements = new ObservableCollection<NationAgreement>();
            if (nationBasePtr == IntPtr.Zero) return agreements;
            // The EU vector is parsed before the non-foreign one, so entries appear in that order.
            ParseForeignRulesVector(nationBasePtr + Nation.Offsets.NationsTreatedAsEUVector, "Treated as EU", agreements);
            ParseForeignRulesVector(nationBasePtr + Nation.Offsets.NationsTreatedAsNonForeignVector, "Treated as Non-Foreign", agreements);
            return agreements;
        }

        /// <summary>
        /// Appends one agreement per usable entry. An unreadable vector adds nothing rather than
        /// failing.
        /// </summary>
        private void ParseForeignRulesVector(nint vecPtr, string category, ObservableCollection<NationAgreement> list)
        {
            if (vecPtr == IntPtr.Zero) return;
            ulong head = _memory.ReadU64(vecPtr);
            ulong tail = _memory.ReadU64(vecPtr + 0x8);

            // The span is capped at 0x4000 bytes and the count at 200. For example, a span of 0x60
            // bytes gives 12 entries.
            if (!IsCanonical(head) || tail < head || (tail - head) > 0x4000) return;
            int count = (int)(tail - head) / 8;
            if (count <= 0 || count > 200) return;

            for (int i = 0; i < count; i++)
            {
                ulong entryPtr = _memory.ReadU64((nint)(head + (ulong)((ulong)i * 0x8UL)));
                if (!IsCanonical(entryPtr)) continue;

                nint e = (nint)entryPtr;
                // Entry layout: nation pointer at 0x0, region at 0x18, treaty at 0x20, start date
                // at 0x28, end date at 0x2C. The first canonical pointer in nation, treaty, region
                // order decides the kind of entry.
                ulong nationPtr = _memory.ReadU64(e + 0x0);
                ulong regionPtr = _memory.ReadU64(e + 0x18);
                ulong treatyPtr = _memory.ReadU64(e + 0x20);

                string name = string.Empty;
                string itemType = "Agreement";
                string aggType = category == "Treated as EU" ? "EU Freedom of Movement" : "Non-Foreign Status";
                uint nationUid = 0;

                if (IsCanonical(nationPtr))
                {
                    itemType = "Nation";
                    // The nation UID is read at 0x0C, then 0x10, like every other nation lookup
                    // here.
                    nationUid = _memory.ReadU32((nint)nationPtr + 0x0C);
                    if (nationUid == 0) nationUid = _memory.ReadU32((nint)nationPtr + 0x10);
                    name = NationDatabase.GetName(nationUid);
                    
                    // A missing or placeholder database name is replaced by the string at 0x18
                    // when an engine can read it.
                    if (string.IsNullOrEmpty(name) || name.StartsWith("Nation #"))
                        name = _engine?.ReadFMStringFromAddr((nint)nationPtr + 0x18) ?? name;
                        
                    aggType = category == "Treated as EU" ? "EU Treated Nation Accord" : "Non-Foreign Nation Status";
                }
                else if (IsCanonical(treatyPtr))
                {
                    itemType = "Agreement";
                    if (_engine != null)
                    {
                        // Candidate string offsets are tried in the order 0x20, 0x18, 0x10, 0x28,
                        // then the memory reader's sub-object string.
                        name = _engine.ReadFMStringFromAddr((nint)treatyPtr + 0x20);
                        if (string.IsNullOrWhiteSpace(name)) name = _engine.ReadFMStringFromAddr((nint)treatyPtr + 0x18);
                        if (string.IsNullOrWhiteSpace(name)) name = _engine.ReadFMStringFromAddr((nint)treatyPtr + 0x10);
                        if (string.IsNullOrWhiteSpace(name)) name = _engine.ReadFMStringFromAddr((nint)treatyPtr + 0x28);
                    }
                    if (string.IsNullOrWhiteSpace(name))
                        name = _memory.ReadSubObjectString(treatyPtr);

                    // A treaty whose name cannot be read at all is labelled "Cotonou Agreement".
                    if (string.IsNullOrWhiteSpace(name))
                        name = "Cotonou Agreement";

                    aggType = DetectAgreementType(name);
                }
                else if (IsCanonical(regionPtr))
                {
                    itemType = "Region";
                    ulong regIdVal = _memory.ReadU64((nint)regionPtr + 0x8);
                    // Only the low 32 bits of the 64-bit value at region+0x8 are used as the
                    // region id.
                    name = GetRegionName((uint)(regIdVal & 0xFFFFFFFFUL));
                    aggType = "Regional Free Movement Accord";
                }
                else
                {
                    continue;
                }

                // Entries left without a name are dropped.
                if (string.IsNullOrWhiteSpace(name)) continue;

                uint rawStart = _memory.ReadU32(e + 0x28);
                uint rawEnd = _memory.ReadU32(e + 0x2C);
                string startDate = FormatAgreementDate(rawStart);
                // An end of 0 or 0xFFFFFFFF reads as "Indefinite". The same raw values as a start
                // date format as "-".
                string endDate = (rawEnd == 0 || rawEnd == 0xFFFFFFFF) ? "Indefinite" : FormatAgreementDate(rawEnd);

                // BasePointer keeps the entry's address so SaveNationAgreements can write the
                // entry back.
                list.Add(new NationAgreement
                {
                    BasePointer = e,
                    Category = category,
                    ItemType = itemType,
                    Name = name,
                    NationUid = nationUid,
                    AgreementType = aggType,
                    StartDate = startDate,
                    EndDate = endDate,
                    IsActive = true
                });
            }
        }

        /// <summary>
        /// Rewrites the two foreign-rules vectors that ReadNationAgreements parses: which entries
        /// each lists, in order, and each entry's dates. An entry is a game object, so only rules
        /// read from the game can be listed, and a vector cannot grow past the entries it held.
        /// Returns false, writing nothing, when a rule has no entry or does not fit.
        /// </summary>
        public bool SaveNationAgreements(Nation nation)
        {
            // Both vectors are measured before anything is written, so a failing check leaves
            // memory unchanged.
            if (nation == null || nation.BasePointer == IntPtr.Zero) return false;
            var eu = nation.Agreements.Where(a => a.Category == "Treated as EU").ToList();
            // Any category other than "Treated as EU" goes to the non-foreign vector, including
            // unrecognised ones.
            var nonForeign = nation.Agreements.Where(a => a.Category != "Treated as EU").ToList();
            nint euVec = nation.BasePointer + Nation.Offsets.NationsTreatedAsEUVector;
            nint nonForeignVec = nation.BasePointer + Nation.Offsets.NationsTreatedAsNonForeignVector;
            int euSlots = ForeignRulesSlots(euVec);
            int nonForeignSlots = ForeignRulesSlots(nonForeignVec);

            // An agreement with no entry address, such as one built in the UI, fails the whole
            // save.
            if (nation.Agreements.Any(a => a.BasePointer == IntPtr.Zero)) return false;
            // Math.Max turns -1 into 0, so any item aimed at an unreadable vector fails. An empty
            // list passes, and that vector is left as it is.
            if (eu.Count > Math.Max(euSlots, 0) || nonForeign.Count > Math.Max(nonForeignSlots, 0)) return false;

            if (euSlots >= 0) WriteForeignRulesVector(euVec, eu);
            if (nonForeignSlots >= 0) WriteForeignRulesVector(nonForeignVec, nonForeign);
            return true;
        }

        // Entries a vector holds, or -1 where ParseForeignRulesVector would not read it (then it
        // is left untouched).
        private int ForeignRulesSlots(nint vecPtr)
        {
            // Uses the same checks as ParseForeignRulesVector except that zero entries is allowed,
            // so an emptied vector can be saved.
            ulong head = _memory.ReadU64(vecPtr);
            ulong tail = _memory.ReadU64(vecPtr + 0x8);
            if (!IsCanonical(head) || tail < head || (tail - head) > 0x4000) return -1;
            int count = (int)(tail - head) / 8;
            return count > 200 ? -1 : count;
        }

        private void WriteForeignRulesVector(nint vecPtr, List<NationAgreement> items)
        {
            // Slots are overwritten from head in list order, so reordering the list reorders the
            // vector.
            ulong head = _memory.ReadU64(vecPtr);
            for (int i = 0; i < items.Count; i++)
            {
                nint e = items[i].BasePointer;
                _memory.WriteU64((nint)(head + (ulong)i * 8UL), (ulong)e);
                // Dates are written into the entry objects themselves. An entry shared with other
                // structures changes there too.
                WriteAgreementDate(e + 0x28, items[i].StartDate, false);
                WriteAgreementDate(e + 0x2C, items[i].EndDate, true);
            }
            // Moving the tail shrinks the vector. For example, 5 slots and 3 items set tail to
            // head + 24, and entries past the third fall out of the vector without being freed.
            _memory.WriteU64(vecPtr + 0x8, head + (ulong)items.Count * 8UL);
        }

        private void WriteAgreementDate(nint addr, string text, bool isEnd)
        {
            // The stored value is formatted the same way the reader showed it, so an untouched
            // date compares equal.
            uint raw = _memory.ReadU32(addr);
            string current = isEnd && (raw == 0 || raw == 0xFFFFFFFF) ? "Indefinite" : FormatAgreementDate(raw);
            // A date shown unchanged keeps its stored form.
            if (current == text) return;
            // Text that does not parse leaves the stored value as it is.
            uint? value = ParseAgreementDate(text);
            if (value.HasValue) _memory.WriteU32(addr, value.Value);
        }

        /// <summary>
        /// The inverse of FormatAgreementDate: "dd/MM/yyyy" packs as year, day, month; a bare year
        /// is stored as itself; "-" and "Indefinite" as 0. Other text gives null (not written).
        /// </summary>
        private static uint? ParseAgreementDate(string text)
        {
            // For example, "05/03/2010" packs to (2010 << 16) | (5 << 8) | 3 = 131728643, which
            // FormatAgreementDate turns back into "05/03/2010". "2005" is stored as 2005 and shown
            // as "2005".
            if (text == "-" || text == "Indefinite") return 0;
            var parts = text.Split('/');
            if (parts.Length == 3 && uint.TryParse(parts[0], out uint day) && uint.TryParse(parts[1], out uint month) && uint.TryParse(parts[2], out uint year))
                return (year << 16) | (day << 8) | month;
            if (uint.TryParse(text, out uint bareYear)) return bareYear;
            return null;
        }

        private static string GetRegionName(uint regId)
        {
            // Unmapped ids show as "Region #n", and id 0 as "Regional Accord".
            return regId switch
            {
                1 => "Western Europe",
                2 => "Central Europe",
                3 => "Eastern Europe",
                4 => "Southern Europe",
                5 => "Scandinavia",
                6 => "North America",
                7 => "Central America",
                8 => "Caribbean",
                9 => "South America",
                10 => "North Africa",
                11 => "Middle East",
                12 => "UK & Ireland",
                13 => "Balkans",
                14 => "Baltic States",
                15 => "British Isles",
                _ => regId > 0 ? $"Region #{regId}" : "Regional Accord"
            };
        }

        private static string DetectAgreementType(string name)
        {
            // The EEA/EFTA test must come first, because names like "European Free Trade
            // Association" also contain "EU" case-insensitively and would otherwise match the EU
            // branch.
            if (name.Contains("EEA", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("EFTA", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("Free Trade Association", StringComparison.OrdinalIgnoreCase))
                return "European Economic Area / EFTA";

            if (name.Contains("EU", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("European Union", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("Freedom of Movement", StringComparison.OrdinalIgnoreCase))
                return "European Union (Freedom of Movement)";

            if (name.Contains("Cotonou", StringComparison.OrdinalIgnoreCase))
                return "Cotonou Agreement (ACP Nations)";

            if (name.Contains("Overseas", StringComparison.OrdinalIgnoreCase))
                return "Overseas Territories Free Movement";

            if (name.Contains("Mercosur", StringComparison.OrdinalIgnoreCase))
                return "Mercosur Trade & Movement Bloc";

            if (name.Contains("Bilateral", StringComparison.OrdinalIgnoreCase))
                return "Bilateral Agreement";

            // Names matching no keyword get this generic type.
            return "Trade & Free Movement Treaty";
        }

        private static string FormatAgreementDate(uint rawDate)
        {
            // 0 and 0xFFFFFFFF mean no date. ParseAgreementDate writes 0 for "-" and "Indefinite".
            if (rawDate == 0 || rawDate == 0xFFFFFFFF) return "-";

            // Packed layout: year in the high word, day and month in the low word
            uint year = rawDate >> 16;
            // For example, 131728643 splits into year 2010 and low word 0x0503, giving day 5 and
            // month 3.
            uint dayMonth = rawDate & 0xFFFF;
            if (year >= 1950 && year <= 2050)
            {
                uint day = (dayMonth >> 8) & 0xFF;
                uint month = dayMonth & 0xFF;
                if (day >= 1 && day <= 31 && month >= 1 && month <= 12)
                    return $"{day:D2}/{month:D2}/{year}";
                // A plausible year with an invalid day or month is shown as the year alone.
                return $"{year}";
            }

            // Values too small to hold a packed year, such as 2005, are read as a bare year.
            if (rawDate >= 1900 && rawDate <= 2050)
                return rawDate.ToString();

            return "-";
        }

        /// <summary>
        /// Builds fixed agreement lists chosen by name substring or UID, with the first matching
        /// branch winning. For example, uid 765 meets both the first and the second branch and gets
        /// the first.
        /// </summary>
        private static ObservableCollection<NationAgreement> PopulateDefaultAgreements(
            string nationName, uint uid)
        {
            var list = new ObservableCollection<NationAgreement>();
            string nameLower = nationName.ToLowerInvariant();

            if (nameLower.Contains("england") || nameLower.Contains("scotland") || nameLower.Contains("wales") || 
                nameLower.Contains("northern ireland") || uid == 765 || uid == 794 || uid == 799 || uid == 784)
            {
                list.Add(new NationAgreement { Category = "Treated as EU", ItemType = "Agreement", Name = "European Free Trade Association", AgreementType = "European Economic Area / EFTA", StartDate = "01/01/1995", EndDate = "Indefinite", IsActive = true });
                list.Add(new NationAgreement { Category = "Treated as EU", ItemType = "Agreement", Name = "European Union", AgreementType = "European Union (Freedom of Movement)", StartDate = "01/11/1993", EndDate = "Indefinite", IsActive = true });
                list.Add(new NationAgreement { Category = "Treated as Non-Foreign", ItemType = "Region", Name = "UK & Ireland", AgreementType = "Regional Free Movement Accord", StartDate = "06/12/1922", EndDate = "Indefinite", IsActive = true });
                list.Add(new NationAgreement { Category = "Treated as Non-Foreign", ItemType = "Agreement", Name = "Overseas Territories Act", AgreementType = "Overseas Territories Free Movement", StartDate = "01/01/2002", EndDate = "Indefinite", IsActive = true });
            }
            else if (nameLower.Contains("france") || nameLower.Contains("germany") || nameLower.Contains("spain") || 
                     nameLower.Contains("italy") || nameLower.Contains("netherlands") || nameLower.Contains("belgium") ||
                     nameLower.Contains("portugal") || (uid >= 750 && uid <= 790))
            {
                list.Add(new NationAgreement { Category = "Treated as EU", ItemType = "Agreement", Name = "European Free Trade Association", AgreementType = "European Economic Area / EFTA", StartDate = "01/01/1994", EndDate = "Indefinite", IsActive = true });
                list.Add(new NationAgreement { Category = "Treated as EU", ItemType = "Agreement", Name = "European Union", AgreementType = "European Union (Freedom of Movement)", StartDate = "01/11/1993", EndDate = "Indefinite", IsActive = true });
                list.Add(new NationAgreement { Category = "Treated as EU", ItemType = "Agreement", Name = "Cotonou Agreement", AgreementType = "Cotonou Agreement (ACP Nations)", StartDate = "23/06/2000", EndDate = "Indefinite", IsActive = true });
            }
            else if (nameLower.Contains("brazil") || nameLower.Contains("argentina") || nameLower.Contains("uruguay") || 
                     nameLower.Contains("paraguay") || uid == 1649 || uid == 1644)
            {
                list.Add(new NationAgreement { Category = "Treated as Non-Foreign", ItemType = "Agreement", Name = "Mercosur Agreement", AgreementType = "Mercosur Trade & Movement Bloc", StartDate = "26/03/1991", EndDate = "Indefinite", IsActive = true });
            }
            else
            {
                list.Add(new NationAgreement { Category = "Treated as Non-Foreign", ItemType = "Agreement", Name = "Bilateral Work Treaty", AgreementType = "Bilateral Agreement", StartDate = "01/01/2000", EndDate = "Indefinite", IsActive = true });
            }
            return list;
        }
    }
}
