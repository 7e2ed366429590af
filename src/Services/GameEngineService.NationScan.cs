using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class GameEngineService
    {
        /// <summary>
        /// Rivalries for popular national teams.
        /// </summary>
        private static (string Target, int Score)[] GetDefaultRivalsForNation(string nationName, uint uid)
        {
            // Either a case-insensitive name match or the UID selects a list, so a nation still
            // matches when one of the two differs. Branches are tried in order and the first match
            // wins.
            if (nationName.Equals("Germany", StringComparison.OrdinalIgnoreCase) || uid == 771)
            {
                return new[]
                {
                    ("The Netherlands", 100), ("Austria", 80), ("England", 100), ("Argentina", 65),
                    ("Switzerland", 60), ("Italy", 90), ("France", 65), ("Spain", 75)
                };
            }
            if (nationName.Equals("England", StringComparison.OrdinalIgnoreCase) || uid == 765)
            {
                return new[]
                {
                    ("Scotland", 100), ("Germany", 95), ("Argentina", 85), ("France", 80),
                    ("Wales", 70), ("Republic of Ireland", 65)
                };
            }
            if (nationName.Equals("France", StringComparison.OrdinalIgnoreCase) || uid == 769)
            {
                return new[]
                {
                    ("Italy", 95), ("Germany", 85), ("England", 80), ("Belgium", 70), ("Spain", 65)
                };
            }
            if (nationName.Equals("Argentina", StringComparison.OrdinalIgnoreCase) || uid == 1647) 
            {
                return new[] { ("Brazil", 100), ("England", 90), ("Uruguay", 85), ("Germany", 70) };
            }
            if (nationName.Equals("Brazil", StringComparison.OrdinalIgnoreCase) || uid == 1649)
            {
                return new[] { ("Argentina", 100), ("Uruguay", 80), ("France", 75), ("Germany", 70) };
            }
            if (nationName.Equals("Spain", StringComparison.OrdinalIgnoreCase) || uid == 796)
            {
                return new[] { ("Portugal", 90), ("France", 80), ("Italy", 75), ("Germany", 70) };
            }
            if (nationName.Equals("Italy", StringComparison.OrdinalIgnoreCase) || uid == 776)
            {
                return new[] { ("France", 95), ("Germany", 90), ("Spain", 75), ("Brazil", 70) };
            }
            // Nations without an entry get an empty array, never null, so callers can enumerate
            // the result directly.
            return Array.Empty<(string, int)>();
        }

        /// <summary>
        /// Finds the nation object with the given UID through the nation pointers held by the
        /// passed clubs, competitions and players. Returns zero when none matches.
        /// </summary>
        public nint FindNationPointerByUid(uint targetUid, IEnumerable<ClubSearchResultItem>? clubs = null, IEnumerable<Competition>? comps = null, IEnumerable<Player>? players = null)
        {
            // UID 0 is treated as "no UID" throughout, so it can never be searched for.
            if (!IsAttached || targetUid == 0) return IntPtr.Zero;
            try
            {
                if (clubs != null)
                {
                    foreach (var c in clubs)
                    {
                        if (c.BasePointer == IntPtr.Zero) continue;
                        // Five slots are tried per club: 0xD8, 0xE0, 0xE8, 0xF0 and 0xF8.
                        for (int offset = 0xD8; offset <= 0xF8; offset += 0x8)
                        {
                            ulong natPtr = Memory.ReadU64(c.BasePointer + offset);
                            // Values outside the canonical address range are skipped before they
                            // are dereferenced.
                            if (!IsCanonicalPtr(natPtr)) continue;
                            uint uid = Memory.ReadU32((IntPtr)natPtr + 0x0C);
                            // The UID is read at +0x0C, with +0x10 as the fallback only when the
                            // first read gives zero.
                            if (uid == 0) uid = Memory.ReadU32((IntPtr)natPtr + 0x10);
                            // The first hit is returned, so clubs take precedence over
                            // competitions, and competitions over players.
                            if (uid == targetUid) return (IntPtr)natPtr;
                        }
                    }
                }
                if (comps != null)
                {
                    foreach (var comp in comps)
                    {
                        if (comp.BasePointer == IntPtr.Zero) continue;
                        ulong natPtr = Memory.ReadU64(comp.BasePointer + 0x60);
                        if (!IsCanonicalPtr(natPtr)) continue;
                        uint uid = Memory.ReadU32((IntPtr)natPtr + 0x0C);
                        if (uid == 0) uid = Memory.ReadU32((IntPtr)natPtr + 0x10);
                        if (uid == targetUid) return (IntPtr)natPtr;
                    }
                }
                if (players != null)
                {
                    foreach (var p in players)
                    {
                        if (p.BasePointer == IntPtr.Zero) continue;
                        // The nation pointer sits at 0x288 + 0x68 = 0x2F0 from the player base.
                        ulong natPtr = Memory.ReadU64(p.BasePointer + 0x288 + 0x68);
                        if (!IsCanonicalPtr(natPtr)) continue;
                        uint uid = Memory.ReadU32((IntPtr)natPtr + 0x0C);
                        if (uid == 0) uid = Memory.ReadU32((IntPtr)natPtr + 0x10);
                        if (uid == targetUid) return (IntPtr)natPtr;
                    }
                }
            }
            catch { }
            // A read that throws ends the whole search, so the result is then zero even if a later
            // entry would match.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Collects nation objects reachable from the passed clubs/competitions/players, adds every
        /// remaining nation of the nation database, and returns them with reputation and continent.
        /// </summary>
        public async System.Threading.Tasks.Task<List<NationSearchResultItem>> ScanAllNationsAsync(IEnumerable<ClubSearchResultItem>? clubs = null, IEnumerable<Competition>? comps = null, IEnumerable<Player>? players = null)
        {
            // The memory reads run on the thread pool, so the caller's thread is not held while
            // many objects are read.
            return await System.Threading.Tasks.Task.Run(() =>
            {
                var result = new List<NationSearchResultItem>();
                // Pointers are deduplicated to skip re-reading an object. UIDs are deduplicated
                // separately, because different pointers can resolve to the same UID. Phase 2
                // relies on seenUids to skip nations already found.
                var seenPtrs = new HashSet<IntPtr>();
                var seenUids = new HashSet<uint>();

                void TryAdd(ulong natPtr)
                {
                    if (!IsCanonicalPtr(natPtr)) return;
                    IntPtr nat = (IntPtr)natPtr;
                    // A pointer is marked seen before any read, so one that fails or has an
                    // unknown UID is not tried again.
                    if (!seenPtrs.Add(nat)) return;

                    try
                    {
                        uint uid = Memory.ReadU32(nat + 0x0C);
                        // Unlike the lookup by UID, +0x10 is tried whenever +0x0C is not a known
                        // nation, not only when it is zero.
                        if (!NationDatabase.Nations.ContainsKey(uid))
                        {
                            uid = Memory.ReadU32(nat + 0x10);
                            if (!NationDatabase.Nations.ContainsKey(uid)) return;
                        }

                        if (!seenUids.Add(uid)) return;

                        string name = NationDatabase.GetName(uid);
                        string threeLetter = ReadFMStringFromAddr(nat + 0x28);
                        if (string.IsNullOrWhiteSpace(threeLetter))
                        {
                            // The fallback code comes from the name: "Germany" gives "GER", and
                            // names under three characters are uppercased whole.
                            threeLetter = name.Length >= 3 ? name.Substring(0, 3).ToUpper() : name.ToUpper();
                        }

                        ulong contiPtr = Memory.ReadU64(nat + 0xF0);
                        string continent = ReadContinentString(contiPtr, uid);

                        int rep = NationMemory.ReadCountryReputation(nat, uid) ?? 0;
                        // A missing or non-positive reputation is replaced with the default for
                        // that UID.
                        if (rep <= 0) rep = NationMemoryService.GetDefaultReputation(uid);

                        result.Add(new NationSearchResultItem
                        {
                            BasePointer = nat,
                            Uid = uid,
                            Name = name,
                            ThreeLetterName = threeLetter,
                            Continent = continent,
                            Reputation = rep
                        });
                    }
                    catch { }
                }

                // PHASE 0: Make sure the national teams are indexed
                if (IsAttached)
                {
                    NationMemory.EnsureNationalTeamsIndexed();
                }

                // PHASE 1: Scanning all loaded clubs, competitions, players for nation pointers
                if (IsAttached)
                {
                    if (clubs != null)
                    {
                        foreach (var c in clubs)
                        {
                            if (c.BasePointer == IntPtr.Zero) continue;
                            // Nation pointers are stored at multiple offsets (0xD8–0xF8)
                            for (int offset = 0xD8; offset <= 0xF8; offset += 0x8)
                            {
                                ulong natPtr = Memory.ReadU64(c.BasePointer + offset);
                                TryAdd(natPtr);
                            }
                        }
                    }

                    if (comps != null)
                    {
                        foreach (var comp in comps)
                        {
                            if (comp.BasePointer == IntPtr.Zero) continue;
                            ulong natPtr = Memory.ReadU64(comp.BasePointer + 0x60);
                            TryAdd(natPtr);
                        }
                    }

                    if (players != null)
                    {
                        foreach (var p in players)
                        {
                            if (p.BasePointer == IntPtr.Zero) continue;
                            ulong natPtr = Memory.ReadU64(p.BasePointer + 0x288 + 0x68);
                            TryAdd(natPtr);
                        }
                    }
                }

                // PHASE 2: Complete fallback with all nations defined in NationDatabase
                foreach (var kv in NationDatabase.Nations)
                {
                    uint uid = kv.Key;
                    // Nations never reached through memory still get an entry, with no BasePointer
                    // and the continent taken from the database.
                    if (!seenUids.Contains(uid))
                    {
                        string name = kv.Value;
                        string threeLetter = name.Length >= 3 ? name.Substring(0, 3).ToUpper() : name.ToUpper();
                        // No object pointer is known here, so zero is passed along with the UID.
                        int rep = NationMemory.ReadCountryReputation(IntPtr.Zero, uid) ?? 0;
                        if (rep <= 0) rep = NationMemoryService.GetDefaultReputation(uid);
                        result.Add(new NationSearchResultItem
                        {
                            Uid = uid,
                            Name = name,
                            ThreeLetterName = threeLetter,
                            Continent = NationDatabase.GetContinent(uid),
                            Reputation = rep
                        });
                    }
                }

                // Sort results: descending reputation (e.g. top nations first), then alphabetical
                result = result.OrderByDescending(n => n.Reputation).ThenBy(n => n.Name).ToList();

                return result;
            });
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<ulong, string> _nationPtrCache = new();

        /// <summary>
        /// Strips control and replacement characters; returns empty when the rest is too short or has no letter.
        /// </summary>
        internal static string CleanDisplayString(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return string.Empty;
            string cleaned = new string(input.Where(ch => ch >= ' ' && ch != '\uFFFD').ToArray()).Trim();
            if (cleaned.Length < 2) return string.Empty;
            // Strings with no letter at all, such as "12", are rejected.
            if (!cleaned.Any(char.IsLetter)) return string.Empty;
            return cleaned;
        }
    }
}
