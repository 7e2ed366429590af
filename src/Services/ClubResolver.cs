/*
 * Maps club ids and club object addresses in an attached process to display names, and decides
 * whether two club references mean the same club. A static cache keyed by uid starts with built-in
 * entries and grows from RegisterClubs and from a one-time scan of a pointer array in process
 * memory, which ResolveClubName starts lazily. GetClubName and IsClubMatch read a name string
 * behind +0xC0 or +0xC8 and a uid at +0x0C or +0x10 of a club object, after
 * ResolveParentClubPointer has stepped from an unnamed object to a named one. When no name can be
 * found, the result is a placeholder string: "-", "Club 0x…" or "Club #…". Callers test these
 * placeholders by their prefix.
 */
using System;
using System.Collections.Generic;
using FM26Studio.Models;

namespace FM26Studio.Services;

public static class ClubResolver
{
    /// <summary>
    /// Uid-to-name cache shared by every method; several uids map to the same name, and entries
    /// from RegisterClubs or the memory scan replace these built-in ones when the key is the same.
    /// </summary>
    private static readonly Dictionary<uint, string> _clubCache = new()
    {
        { 600, "AFC Bournemouth" },
        { 602, "Arsenal" },
        { 603, "Aston Villa" },
        { 617, "Brentford" },
        { 618, "Brighton & Hove Albion" },
        { 622, "Ipswich Town" },
        { 630, "Chelsea" },
        { 642, "Crystal Palace" },
        { 650, "Everton" },
        { 654, "Fulham" },
        { 671, "Leicester City" },
        { 676, "Liverpool" },
        { 679, "Manchester City" },
        { 680, "Manchester United" },
        { 688, "Nottingham Forest" },
        { 692, "Newcastle United" },
        { 722, "Southampton" },
        { 728, "Tottenham Hotspur" },
        { 735, "Wolverhampton Wanderers" },
        { 740, "West Ham United" },
        { 858, "Chelsea" },
        { 964, "Real Madrid" },
        { 965, "Barcelona" },
        { 958, "Atlético Madrid" },
        { 1708, "Barcelona" },
        { 1736, "Real Madrid" },
        { 1705, "Atlético Madrid" },
        { 1732, "Sevilla" },
        { 1734, "Valencia" },
        { 1737, "Villarreal" },
        { 1710, "Athletic Bilbao" },
        { 1729, "Real Sociedad" },
        { 1716, "Celta Vigo" },
        { 1720, "Espanyol" },
        { 1724, "Málaga" },
        { 1718, "Deportivo La Coruña" },
        { 1711, "Real Betis" },
        { 915, "Bayern Munich" },
        { 916, "Borussia Dortmund" },
        { 917, "Bayer Leverkusen" },
        { 920, "Borussia Mönchengladbach" },
        { 921, "Schalke 04" },
        { 924, "RB Leipzig" },
        { 1129, "Paris Saint-Germain" },
        { 826, "Paris Saint-Germain" },
        { 1295, "Manchester City" },
        { 1487, "Manchester City" },
        { 8430419, "Manchester City" },
        { 5370001, "Liverpool" },
        { 326, "Liverpool" },
        { 258, "Real Madrid" },
        { 1922, "Real Madrid" },
        { 960, "Bayern Munich" },
        { 701, "Chelsea" },
        { 1471, "Manchester United" },
        { 863, "Monaco" },
        { 866, "Lyon" },
        { 867, "Marseille" },
        { 1104, "Juventus" },
        { 1101, "Inter Milan" },
        { 1102, "AC Milan" },
        { 1103, "Napoli" },
        { 1105, "AS Roma" },
        { 1106, "Lazio" },
        { 1107, "Fiorentina" },
        { 1025, "Benfica" },
        { 1026, "Porto" },
        { 1027, "Sporting CP" },
        { 1007, "Ajax" },
        { 1008, "PSV Eindhoven" },
        { 1009, "Feyenoord" },
        { 1045, "Celtic" },
        { 1046, "Rangers" }
    };

    /// <summary>
    /// A null sequence does nothing, items with uid 0 or a blank name are skipped, and a later item
    /// with the same uid replaces the earlier name.
    /// </summary>
    public static void RegisterClubs(IEnumerable<ClubSearchResultItem> clubs)
    {
        if (clubs == null) return;
        foreach (var c in clubs)
        {
            if (c.Uid > 0 && !string.IsNullOrWhiteSpace(c.ClubName))
            {
                _clubCache[c.Uid] = c.ClubName;
            }
        }
    }

    /// <summary>
    /// Set only after a full scan finishes; every early return or exception leaves it false, so the
    /// next call tries the scan again.
    /// </summary>
    private static bool _globalClubsLoaded = false;

    public static void PopulateFromGameMemory(GameEngineService engine)
    {
        if (_globalClubsLoaded) return;
        
        if (!engine.IsAttached || engine.ModuleBase == IntPtr.Zero) return;

        try
        {
            // Two 64-bit values at a fixed distance from the module base are taken as the start
            // and end of an array of club pointers, 8 bytes each.
            ulong startPtr = engine.Memory.ReadU64(engine.ModuleBase + 82090000 + 32); 
            ulong endPtr = engine.Memory.ReadU64(engine.ModuleBase + 82090000 + 40);
            
            if (startPtr < 0x10000 || endPtr <= startPtr) return;

            long sizeBytes = (long)(endPtr - startPtr);
            // Example: start 0x20000000 and end 0x20000320 give 800 bytes, hence 100 pointers;
            // integer division drops a trailing partial slot.
            int count = (int)(sizeBytes / 8);

            // Caps the scan at 100,000 entries; a larger span counts as a bad read and ends the
            // scan without setting the flag.
            if (count <= 0 || count > 100000) return;

            var pointers = engine.Memory.ReadBytes((nint)startPtr, (int)sizeBytes);
            if (pointers == null) return;

            for (int i = 0; i < count; i++)
            {
                ulong clubPtr = BitConverter.ToUInt64(pointers, i * 8);
                // Null slots and values outside the accepted pointer range are skipped rather than
                // dereferenced.
                if (clubPtr >= 0x10000 && clubPtr <= 0x7FFFFFFFFFFF)
                {
                    uint uid1 = engine.Memory.ReadU32((nint)(clubPtr + 0x0C));
                    uint uid2 = engine.Memory.ReadU32((nint)(clubPtr + 0x10));
                    // The name string sits behind +0xC0, with +0xC8 as the second place to look,
                    // the same pair GetClubName and ResolveParentClubPointer use.
                    string name = engine.Memory.ReadSubObjectString(clubPtr + 0xC0);
                    if (string.IsNullOrEmpty(name)) 
                        name = engine.Memory.ReadSubObjectString(clubPtr + 0xC8);

                    if (!string.IsNullOrEmpty(name))
                    {
                        // Both uid fields are cached under the same name, each only when it lies
                        // in 1..49,999,999, so either id resolves later.
                        if (uid1 > 0 && uid1 < 50000000) _clubCache[uid1] = name;
                        if (uid2 > 0 && uid2 < 50000000) _clubCache[uid2] = name;
                    }
                }
            }
            _globalClubsLoaded = true;
        }
        catch { }
    }

    /// <summary>
    /// Zero yields "Unknown Club"; a cache hit wins; on a miss with an attached engine the memory
    /// scan runs and the lookup is retried; otherwise the result is "Club #" plus the id, e.g.
    /// "Club #12345", a prefix GetClubName treats as unresolved.
    /// </summary>
    public static string ResolveClubName(uint clubId, GameEngineService? engine = null)
    {
        if (clubId == 0) return "Unknown Club";
        if (_clubCache.TryGetValue(clubId, out var name) && !string.IsNullOrWhiteSpace(name))
            return name;

        // Because the flag stays false after a failed scan, each cache miss while attached repeats
        // the scan attempt.
        if (!_globalClubsLoaded && engine != null && engine.IsAttached)
        {
            PopulateFromGameMemory(engine);
            if (_clubCache.TryGetValue(clubId, out var name2) && !string.IsNullOrWhiteSpace(name2))
                return name2;
        }

        return $"Club #{clubId}";
    }

    public static string GetClubName(nint clubAddress, GameEngineService? engine = null)
    {
        // A negative nint becomes a value above 0x7FFFFFFFFFFF after the cast and so comes back as
        // "-".
        return GetClubName((ulong)clubAddress.ToInt64(), engine);
    }

    /// <summary>
    /// Returns the uid at +0x0C if it lies in 1..49,999,999, else the one at +0x10 under the same
    /// rule, else 0; 0 also covers out-of-range addresses, a missing or detached engine and read
    /// exceptions.
    /// </summary>
    public static uint GetClubUid(ulong clubAddress, GameEngineService? engine = null)
    {
        if (clubAddress < 0x10000 || clubAddress > 0x7FFFFFFFFFFF || engine == null || !engine.IsAttached) return 0;
        try
        {
            uint primaryUid = engine.Memory.ReadU32((nint)(clubAddress + 0x0C));
            if (primaryUid > 0 && primaryUid < 50_000_000)
                return primaryUid;
            uint alternateUid = engine.Memory.ReadU32((nint)(clubAddress + 0x10));
            if (alternateUid > 0 && alternateUid < 50_000_000)
                return alternateUid;
        }
        catch { }
        return 0;
    }

    /// <summary>
    /// Steps from an object without a name to one that has one: the candidate comes back unchanged
    /// when it already has a name at +0xC0 or +0xC8, otherwise the first in-range pointer among the
    /// listed offsets whose target has a name is returned.
    /// </summary>
    public static ulong ResolveParentClubPointer(ulong candidatePtr, GameEngineService engine)
    {
        if (candidatePtr < 0x10000 || candidatePtr > 0x7FFFFFFFFFFF || engine == null || !engine.IsAttached) return candidatePtr;
        var mem = engine.Memory;
        if (!string.IsNullOrWhiteSpace(mem.ReadSubObjectString(candidatePtr + 0xC0))) return candidatePtr;
        if (!string.IsNullOrWhiteSpace(mem.ReadSubObjectString(candidatePtr + 0xC8))) return candidatePtr;
        // Order matters: the first named target wins, so +0x30 is preferred over the others.
        var parentOffsets = new[] { 0x30, 0x20, 0x08, 0x60 };
        foreach (var off in parentOffsets)
        {
            ulong parentPtr = mem.ReadU64((nint)((long)candidatePtr + off));
            if (parentPtr >= 0x10000 && parentPtr <= 0x7FFFFFFFFFFF)
            {
                string parentName = mem.ReadSubObjectString(parentPtr + 0xC0);
                if (string.IsNullOrWhiteSpace(parentName)) parentName = mem.ReadSubObjectString(parentPtr + 0xC8);
                if (!string.IsNullOrWhiteSpace(parentName)) return parentPtr;
            }
        }
        // When no target has a name, the +0x30 pointer is still returned if it lies in range,
        // though unnamed; only when it does not is the candidate itself returned.
        ulong chainedParent = mem.ReadU64((nint)(candidatePtr + 0x30));
        if (chainedParent >= 0x10000 && chainedParent <= 0x7FFFFFFFFFFF)
        {
            return chainedParent;
        }
        return candidatePtr;
    }

    /// <summary>
    /// Runs exact tests before any name comparison: same pointer, the candidate's +0x30 field equal
    /// to the target, the resolved parent equal to the target, then the uids of parent and
    /// candidate against targetUid when one is given.
    /// </summary>
    public static bool IsClubMatch(ulong candidateClubPtr, string candidateName, nint targetClubPtr, string targetClubName, uint targetUid = 0, GameEngineService? engine = null)
    {
        if (candidateClubPtr == 0) return false;

        ulong targetPtr = (ulong)targetClubPtr.ToInt64();

        if (targetPtr != 0 && candidateClubPtr == targetPtr) return true;

        if (engine != null && engine.IsAttached && candidateClubPtr >= 0x10000)
        {
            ulong directParent = engine.Memory.ReadU64((nint)(candidateClubPtr + 0x30));
            if (targetPtr != 0 && directParent == targetPtr) return true;

            ulong parentClubPtr = ResolveParentClubPointer(candidateClubPtr, engine);
            if (targetPtr != 0 && parentClubPtr == targetPtr) return true;

            if (targetUid > 0)
            {
                uint parentUid = GetClubUid(parentClubPtr, engine);
                if (parentUid > 0 && parentUid == targetUid) return true;
                uint childUid = GetClubUid(candidateClubPtr, engine);
                if (childUid > 0 && childUid == targetUid) return true;
            }

            // Placeholder names ("-" or the "Club 0x" fallback from GetClubName) are replaced by
            // the name read through the parent before text matching.
            if (string.IsNullOrWhiteSpace(candidateName) || candidateName.StartsWith("Club 0x") || candidateName.StartsWith("-"))
            {
                candidateName = GetClubName(parentClubPtr, engine);
            }
        }

        // Text matching needs real names on both sides; a placeholder on either side ends in
        // false.
        if (string.IsNullOrWhiteSpace(candidateName) || candidateName.StartsWith("Club 0x") || candidateName.StartsWith("-")) return false;
        if (string.IsNullOrWhiteSpace(targetClubName) || targetClubName.StartsWith("Club 0x")) return false;

        if (candidateName.Equals(targetClubName, StringComparison.OrdinalIgnoreCase)) return true;
        // Containment in either direction counts, e.g. "North Athletic Reserves" matches target
        // "North Athletic".
        if (candidateName.Contains(targetClubName, StringComparison.OrdinalIgnoreCase) || targetClubName.Contains(candidateName, StringComparison.OrdinalIgnoreCase)) return true;

        return IsKnownAlias(candidateName, targetClubName);
    }

    /// <summary>
    /// Each pair matches in both orders, ignoring case; two short forms listed against the same
    /// full name do not match each other, because only the two strings of one pair are compared.
    /// </summary>
    private static bool IsKnownAlias(string a, string b)
    {
        var aliases = new[]
        {
            new[] { "Manchester City", "Man City" },
            new[] { "Manchester United", "Man Utd" },
            new[] { "Tottenham Hotspur", "Spurs" },
            new[] { "Bayern Munich", "FC Bayern" },
            new[] { "Paris Saint-Germain", "PSG" },
            new[] { "Brighton & Hove Albion", "Brighton" },
            new[] { "Wolverhampton Wanderers", "Wolves" },
            new[] { "West Ham United", "West Ham" },
            new[] { "Newcastle United", "Newcastle" },
            new[] { "Nottingham Forest", "Nottm Forest" },
            new[] { "Sheffield United", "Sheff Utd" },
            new[] { "Sheffield Wednesday", "Sheff Wed" },
            new[] { "Ipswich Town", "Ipswich" },
            new[] { "RWDM Brussels", "RWDM" },
            new[] { "RWDM Brussels", "RWD Molenbeek" },
            new[] { "Sporting Clube de Braga", "SC Braga" },
            new[] { "Sporting Clube de Braga", "Braga" }
        };

        foreach (var pair in aliases)
        {
            if ((a.Equals(pair[0], StringComparison.OrdinalIgnoreCase) && b.Equals(pair[1], StringComparison.OrdinalIgnoreCase)) ||
                (a.Equals(pair[1], StringComparison.OrdinalIgnoreCase) && b.Equals(pair[0], StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Out-of-range addresses give "-"; otherwise the address goes through
    /// ResolveParentClubPointer, then names at +0xC0 and +0xC8, then each uid through
    /// ResolveClubName, keeping only results that are not the "Club #" fallback.
    /// </summary>
    public static string GetClubName(ulong clubAddress, GameEngineService? engine = null)
    {
        if (clubAddress < 0x10000 || clubAddress > 0x7FFFFFFFFFFF) return "-";

        if (engine != null && engine.IsAttached)
        {
            try
            {
                ulong resolvedClubPtr = ResolveParentClubPointer(clubAddress, engine);

                string name = engine.Memory.ReadSubObjectString(resolvedClubPtr + 0xC0);
                if (!string.IsNullOrWhiteSpace(name)) return name;
                name = engine.Memory.ReadSubObjectString(resolvedClubPtr + 0xC8);
                if (!string.IsNullOrWhiteSpace(name)) return name;

                uint clubUid1 = engine.Memory.ReadU32((nint)(resolvedClubPtr + 0x0C));
                if (clubUid1 > 0 && clubUid1 < 50_000_000)
                {
                    string resolved = ResolveClubName(clubUid1, engine);
                    if (!string.IsNullOrWhiteSpace(resolved) && !resolved.StartsWith("Club #"))
                    {
                        return resolved;
                    }
                }

                uint clubUid2 = engine.Memory.ReadU32((nint)(resolvedClubPtr + 0x10));
                if (clubUid2 > 0 && clubUid2 < 50_000_000)
                {
                    string resolved = ResolveClubName(clubUid2, engine);
                    if (!string.IsNullOrWhiteSpace(resolved) && !resolved.StartsWith("Club #"))
                    {
                        return resolved;
                    }
                }
            }
            catch { }
        }

        // Reached with no engine, a detached one, an exception, or when every source failed; the
        // text starts with "Club 0x", which IsClubMatch treats as no name.
        return $"Club 0x{clubAddress:X}";
    }
}
