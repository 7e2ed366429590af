/*
 * Reads and edits records in an attached game process by following pointers and fixed offsets
 * through Memory: staff country knowledge entries, a person's spoken languages, the secondary
 * nationality row and competition records. The readers probe several candidate base addresses and
 * container layouts and keep the first result whose entries pass name and range checks. Each
 * returned item records the entry address, and for country knowledge also the level offset, so the
 * matching Save method writes the same byte back. Names resolve through inline text,
 * length-prefixed text and pointer chains before falling back to NationDatabase or
 * LanguageDatabase. Every public method except ReadUniversalString returns early when IsAttached
 * is false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FM26Studio.Models;

namespace FM26Studio.Services;

public partial class GameEngineService
{
    // ── Coaching Licenses & Country Knowledge Extractor & Writer ──

    /// <summary>
    /// Reads and extracts a staff member's or person's coaching licenses and country knowledge.
    /// </summary>
    public List<StaffCountryKnowledge> ReadStaffCountryKnowledge(IntPtr staffPtr, IntPtr personPtr)
    {
        // Both local helpers below capture this variable and replace it wholesale rather than
        // appending, so whatever was assigned last is what gets sorted and returned.
        var result = new List<StaffCountryKnowledge>();
        // Returns an empty list, never null, when detached or when neither pointer is set.
        if (!IsAttached || (staffPtr == IntPtr.Zero && personPtr == IntPtr.Zero))
            return result;

        // Shared by every parsing attempt in this call: a nation id recorded by one attempt is
        // skipped by all later attempts, so each id appears at most once.
        var seen = new HashSet<uint>();

        // Helper to try parsing a container structure of entry pointers
        bool TryParseKnowledgeContainer(IntPtr containerPtr)
        {
            // The container address itself must look like a user-space pointer before its first
            // two words are read.
            if (!IsCanonicalPtr((ulong)containerPtr.ToInt64()))
                return false;

            // The container's first two 8-byte words are a begin/end pair bounding an array of
            // entry pointers.
            ulong begin = Memory.ReadU64(containerPtr);
            ulong end = Memory.ReadU64(containerPtr + 8);
            if (!IsCanonicalPtr(begin) || !IsCanonicalPtr(end) || end <= begin)
                return false;

            // The byte span must be a whole number of 8-byte slots; begin 0x1000 and end 0x1040
            // give 64 bytes, so 8 slots.
            ulong byteLen = end - begin;
            if ((byteLen % 8) != 0)
                return false;

            int count = (int)(byteLen / 8);
            // Rejects empty spans and anything over 250 slots as an unlikely layout.
            if (count <= 0 || count > 250)
                return false;

            // Collected separately and committed to result only if at least one entry survives.
            var tempResults = new List<StaffCountryKnowledge>();
            for (int i = 0; i < count; i++)
            {
                // Slot i sits at begin + i*8 and holds a pointer to a separate entry object;
                // non-pointer slots are skipped.
                ulong entryPtr = Memory.ReadU64((IntPtr)(begin + (ulong)(i * 8)));
                if (!IsCanonicalPtr(entryPtr))
                    continue;

                // The word at entry+8 is treated as a nation object pointer when canonical,
                // otherwise as a raw value whose low 32 bits are the nation id.
                ulong nationPtr = Memory.ReadU64((IntPtr)(entryPtr + 8));
                uint id = 0;
                string countryName = string.Empty;

                if (IsCanonicalPtr(nationPtr))
                {
                    // A nation object stores its id at +0x10; the name is read from the object,
                    // then from NationDatabase if the object gave nothing.
                    id = Memory.ReadU32((IntPtr)(nationPtr + 0x10));
                    countryName = ReadNationNameFromPtr(nationPtr, id);

                    if (string.IsNullOrWhiteSpace(countryName) && id > 0)
                    {
                        countryName = NationDatabase.GetName(id);
                    }
                }
                else
                {
                    // Direct uint32 nation ID stored right here
                    id = (uint)(nationPtr & 0xFFFFFFFF);
                    // Ids of zero or above 5,000,000 are not looked up, leaving the name empty for
                    // the checks below.
                    if (id > 0 && id <= 5000000)
                    {
                        countryName = NationDatabase.GetName(id);
                    }
                }

                // If flat lookup failed, try deep reference [entryPtr + 0]
                if (string.IsNullOrWhiteSpace(countryName) || countryName == "-" || countryName.StartsWith("Nation #"))
                {
                    // When the name is empty, "-" or a "Nation #" placeholder, the pointer at
                    // entry+0 is tried as a nation object; its id and name replace the current
                    // ones only if it yields a real name.
                    ulong deepPtr = Memory.ReadU64((IntPtr)entryPtr);
                    if (IsCanonicalPtr(deepPtr))
                    {
                        uint deepId = Memory.ReadU32((IntPtr)(deepPtr + 0x10));
                        string deepName = ReadNationNameFromPtr(deepPtr, deepId);
                        if (string.IsNullOrWhiteSpace(deepName) && deepId > 0)
                        {
                            deepName = NationDatabase.GetName(deepId);
                        }
                        if (!string.IsNullOrWhiteSpace(deepName) && deepName != "-")
                        {
                            id = deepId;
                            countryName = deepName;
                        }
                    }
                }

                // An unresolved entry with an id in range still gets a placeholder, e.g. id 1234
                // becomes "Nation #1234"; out-of-range ids drop the entry.
                if (string.IsNullOrWhiteSpace(countryName) || countryName == "-")
                {
                    if (id > 0 && id <= 5000000)
                        countryName = $"Nation #{id}";
                    else
                        continue;
                }

                // Duplicates are filtered only after the id is final, since the deep reference may
                // have changed it.
                if (seen.Contains(id))
                    continue;

                // Read level value (offset 36, falling back to 32 when 36 is empty)
                byte lvl = Memory.ReadU8((IntPtr)(entryPtr + 36));
                // Recorded with the entry so SaveStaffCountryKnowledge writes to the byte the
                // level was read from.
                int levelOffset = 36;

                // The byte at +36 is kept as is, even above 100; only when it is zero is +32
                // consulted.
                if (lvl == 0)
                {
                    byte rawLevel32 = Memory.ReadU8((IntPtr)(entryPtr + 32));
                    // Example: +36 holds 0 and +32 holds 75, giving level 75 at offset 32; if +32
                    // were 0 or over 100, level stays 0 at offset 36.
                    if (rawLevel32 > 0 && rawLevel32 <= 100)
                    {
                        lvl = rawLevel32;
                        levelOffset = 32;
                    }
                }

                // Marking the id here also makes it unavailable to the legacy parsers if this
                // container later fails.
                seen.Add(id);
                tempResults.Add(new StaffCountryKnowledge
                {
                    EntryAddress = (IntPtr)entryPtr,
                    LevelOffset = levelOffset,
                    NationId = id,
                    CountryName = countryName,
                    Level = lvl
                });
            }

            // A non-empty list replaces result and the true return stops the caller's search over
            // instance roots.
            if (tempResults.Count > 0)
            {
                result = tempResults;
                return true;
            }
            return false;
        }

        // Helper to try parsing legacy vector structures (40-byte or 8-byte entries)
        void TryParseLegacyVector(IntPtr vectorAddr)
        {
            // Unlike the container parser, the vector address itself is not checked before reading
            // its begin/end words.
            ulong begin = Memory.ReadU64(vectorAddr);
            ulong end = Memory.ReadU64(vectorAddr + 8);
            if (!IsCanonicalPtr(begin) || !IsCanonicalPtr(end) || end <= begin)
                return;

            // The same span is tried first as 40-byte inline entries, then as 8-byte pointer
            // slots.
            ulong totalBytes = end - begin;

            // Try 40-byte entries [pNation, pName, dummy, id, level]
            if ((totalBytes % 40) == 0 && totalBytes <= 2400)
            {
                // At most 60 inline entries (2400 / 40); each entry holds a nation pointer at +0
                // and level bytes at +32 and +36.
                int num = (int)(totalBytes / 40);
                var fortyList = new List<StaffCountryKnowledge>();
                for (int k = 0; k < num; k++)
                {
                    // The entry is inline, so its own address becomes EntryAddress for later
                    // writes.
                    ulong entry40 = begin + (ulong)(k * 40);
                    ulong ptr = Memory.ReadU64((IntPtr)entry40);
                    if (!IsCanonicalPtr(ptr))
                        continue;

                    // Id comes from the nation object at +0x10; zero, out-of-range or already seen
                    // ids are skipped.
                    uint id = Memory.ReadU32((IntPtr)(ptr + 0x10));
                    if (id == 0 || id > 5000000 || seen.Contains(id))
                        continue;

                    // Both level bytes are read up front so the choice below can compare them.
                    byte lvl36 = Memory.ReadU8((IntPtr)(entry40 + 36));
                    byte lvl32 = Memory.ReadU8((IntPtr)(entry40 + 32));

                    int levelOffset = 36;
                    byte rawLvl = lvl36;

                    // Example: +36 is 0 and +32 is 60, so level 60 at offset 32; +36 is 150 and
                    // +32 is 60 also picks offset 32.
                    if (lvl36 == 0 && lvl32 > 0 && lvl32 <= 100)
                    {
                        levelOffset = 32;
                        rawLvl = lvl32;
                    }
                    else if (lvl36 > 100 && lvl32 <= 100)
                    {
                        levelOffset = 32;
                        rawLvl = lvl32;
                    }

                    // Example: +36 is 150 and +32 is 120, so neither branch applies and the entry
                    // is dropped.
                    if (rawLvl > 100)
                        continue;

                    // A name must resolve here; no placeholder is made in this layout.
                    string name = ReadNationNameFromPtr(ptr, id);
                    if (string.IsNullOrWhiteSpace(name))
                        continue;

                    seen.Add(id);
                    fortyList.Add(new StaffCountryKnowledge
                    {
                        EntryAddress = (IntPtr)entry40,
                        LevelOffset = levelOffset,
                        NationId = id,
                        CountryName = name,
                        Level = rawLvl
                    });
                }

                // The 40-byte list wins only if strictly longer than the current result; then the
                // 8-byte attempt is skipped, otherwise it still runs.
                if (fortyList.Count > result.Count)
                {
                    result = fortyList;
                    return;
                }
            }

            // Fallback to 8-byte pointer/value entries
            if ((totalBytes % 8) == 0 && totalBytes <= 480)
            {
                // At most 60 slots (480 / 8), each pointing to a separate entry object.
                int num = (int)(totalBytes / 8);
                var eightList = new List<StaffCountryKnowledge>();

                for (int k = 0; k < num; k++)
                {
                    // Nation is looked up at entry+8 first, then at entry+0 when entry+8 is not a
                    // pointer.
                    ulong entryPtr = Memory.ReadU64((IntPtr)(begin + (ulong)(k * 8)));
                    if (!IsCanonicalPtr(entryPtr))
                        continue;

                    ulong nationPtr = Memory.ReadU64((IntPtr)(entryPtr + 8));
                    uint id = 0;
                    string name = string.Empty;

                    if (IsCanonicalPtr(nationPtr))
                    {
                        id = Memory.ReadU32((IntPtr)(nationPtr + 0x10));
                        name = ReadNationNameFromPtr(nationPtr, id);
                    }
                    else
                    {
                        // Fallback flat structure entry
                        ulong pNation = Memory.ReadU64((IntPtr)entryPtr);
                        if (IsCanonicalPtr(pNation))
                        {
                            id = Memory.ReadU32((IntPtr)(pNation + 0x10));
                            name = ReadNationNameFromPtr(pNation, id);
                        }
                    }

                    // Zero, out-of-range or seen ids are rejected here, after the name lookup.
                    if (id == 0 || id > 5000000 || seen.Contains(id))
                        continue;

                    // Level bytes are read relative to the pointed-to entry, not the slot, with
                    // the same +36/+32 rule as the 40-byte layout.
                    byte lvl36 = Memory.ReadU8((IntPtr)(entryPtr + 36));
                    byte lvl32 = Memory.ReadU8((IntPtr)(entryPtr + 32));

                    int levelOffset = 36;
                    byte rawLvl = lvl36;

                    if (lvl36 == 0 && lvl32 > 0 && lvl32 <= 100)
                    {
                        levelOffset = 32;
                        rawLvl = lvl32;
                    }
                    else if (lvl36 > 100 && lvl32 <= 100)
                    {
                        levelOffset = 32;
                        rawLvl = lvl32;
                    }

                    if (rawLvl > 100 || string.IsNullOrWhiteSpace(name))
                        continue;

                    seen.Add(id);
                    eightList.Add(new StaffCountryKnowledge
                    {
                        EntryAddress = (IntPtr)entryPtr,
                        LevelOffset = levelOffset,
                        NationId = id,
                        CountryName = name,
                        Level = rawLvl
                    });
                }

                // Replaces result only when strictly longer; an equal or shorter list is
                // discarded.
                if (eightList.Count > result.Count)
                {
                    result = eightList;
                }
            }
        }

        // Locations to read instance base registers from
        var instanceRoots = new List<IntPtr>();
        // Candidate roots come from the staff pointer and the object its first word points to.
        if (staffPtr != IntPtr.Zero)
        {
            instanceRoots.Add(staffPtr);
            ulong deepStaff = Memory.ReadU64(staffPtr);
            if (IsCanonicalPtr(deepStaff))
                instanceRoots.Add((IntPtr)deepStaff);
        }
        if (personPtr != IntPtr.Zero)
        {
            // For a person pointer the roots are person-1104, person-256 and person itself, tried
            // in that order after any staff roots.
            instanceRoots.Add(personPtr - 1104);
            instanceRoots.Add(personPtr - 256);
            instanceRoots.Add(personPtr);
        }

        // 1. Try primary container pointer at instance + 0xb0 (176)
        foreach (var instanceBase in instanceRoots)
        {
            if (instanceBase == IntPtr.Zero) continue;

            // The first root whose pointer at +0xb0 yields a non-empty container wins, sorted
            // before returning.
            ulong containerPtr = Memory.ReadU64(instanceBase + 0xb0);
            if (IsCanonicalPtr(containerPtr))
            {
                if (TryParseKnowledgeContainer((IntPtr)containerPtr))
                {
                    result.Sort((a, b) => string.Compare(a.CountryName, b.CountryName, StringComparison.OrdinalIgnoreCase));
                    return result;
                }
            }
        }

        // 2. Try legacy base register at staff + 880 (0x370)
        if (staffPtr != IntPtr.Zero)
        {
            // Legacy path: a register pointer at staff+880 is probed at +104, then +24, then every
            // 8 bytes from +0 to +512 (65 positions).
            ulong baseRegister = Memory.ReadU64(staffPtr + 880);
            if (IsCanonicalPtr(baseRegister))
            {
                TryParseLegacyVector((IntPtr)(baseRegister + 104));
                if (result.Count == 0)
                    TryParseLegacyVector((IntPtr)(baseRegister + 24));
                if (result.Count == 0)
                {
                    for (int offset = 0; offset <= 512; offset += 8)
                    {
                        TryParseLegacyVector((IntPtr)((long)baseRegister + offset));
                        if (result.Count > 0) break;
                    }
                }
            }

            if (result.Count == 0)
            {
                // Last resort: staffPtr itself is swept from +0 to +1536 in 8-byte steps (193
                // positions), stopping at the first non-empty result.
                for (int offset = 0; offset <= 1536; offset += 8)
                {
                    TryParseLegacyVector(staffPtr + offset);
                    if (result.Count > 0) break;
                }
            }
        }

        // Sorted by country name with ordinal, case-insensitive comparison; an empty result is
        // returned as is.
        result.Sort((a, b) => string.Compare(a.CountryName, b.CountryName, StringComparison.OrdinalIgnoreCase));
        return result;
    }

    /// <summary>
    /// Tries nation+24 as inline ASCII, then as a length-prefixed string, then follows the pointer
    /// there one and two levels deep; each candidate must pass IsValidCountryName. Read exceptions
    /// fall through to NationDatabase, and empty means nothing usable was found.
    /// </summary>
    private string ReadNationNameFromPtr(ulong nationPtr, uint siId)
    {
        if (!IsCanonicalPtr(nationPtr)) return string.Empty;
        try
        {
            // Direct inline at +24
            IntPtr inlinePtr = (IntPtr)(nationPtr + 24);
            // ReadCleanAscii is tried first on the raw bytes at +24.
            string inlineName = ReadCleanAscii(inlinePtr);
            if (IsValidCountryName(inlineName)) return inlineName;

            // The same address is then read as a 4-byte length followed by text.
            string extractedInline = ExtractFMString((ulong)inlinePtr.ToInt64());
            if (IsValidCountryName(extractedInline)) return extractedInline;

            // Deep reference at +24
            ulong deepPtr = Memory.ReadU64(inlinePtr);
            // If +24 holds a pointer, its target and the target's own first pointer are read as
            // length-prefixed strings.
            if (IsCanonicalPtr(deepPtr))
            {
                string deepName = ExtractFMString(deepPtr);
                if (IsValidCountryName(deepName)) return deepName;

                ulong deepDeep = Memory.ReadU64((IntPtr)deepPtr);
                if (IsCanonicalPtr(deepDeep))
                {
                    string deepDeepName = ExtractFMString(deepDeep);
                    if (IsValidCountryName(deepDeepName)) return deepDeepName;
                }
            }
        }
        catch { }

        // Fallback to disk database
        if (siId > 0)
        {
            string diskName = NationDatabase.GetName(siId);
            // Database results of "-" or a "Nation #" placeholder are treated as not found.
            if (!string.IsNullOrEmpty(diskName) && diskName != "-" && !diskName.StartsWith("Nation #"))
                return diskName;
        }
        return string.Empty;
    }

    /// <summary>
    /// Reads a little-endian Int32 length of 3 to 50, then that many bytes as UTF-8 with trailing
    /// NULs trimmed; for example a length of 6 followed by "France". Otherwise falls back to clean
    /// ASCII at the same address.
    /// </summary>
    private string ExtractFMString(ulong containerPtr)
    {
        try
        {
            byte[] lenBytes = Memory.ReadBytes((IntPtr)containerPtr, 4);
            if (lenBytes != null && lenBytes.Length == 4)
            {
                int len = BitConverter.ToInt32(lenBytes, 0);
                if (len >= 3 && len <= 50) // Realistic country name string bounds
                {
                    byte[] strBytes = Memory.ReadBytes((IntPtr)(containerPtr + 4), len);
                    if (strBytes != null && strBytes.Length == len)
                    {
                        // Even a well-formed length-prefixed string is rejected unless it also
                        // passes the country-name character rules.
                        string s = System.Text.Encoding.UTF8.GetString(strBytes).TrimEnd('\0').Trim();
                        if (IsValidCountryName(s)) return s;
                    }
                }
            }

            // Fallback: read direct clean ASCII if length wrapper is missing
            string direct = ReadCleanAscii((IntPtr)containerPtr);
            // Exceptions from either path are swallowed and give an empty string.
            if (IsValidCountryName(direct)) return direct;
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Accepts 3 to 50 characters made only of letters, spaces, hyphens, apostrophes and periods,
    /// so "Côte d'Ivoire" passes while "Nation #12" fails on '#' and digits.
    /// </summary>
    private static bool IsValidCountryName(string s)
    {
        if (string.IsNullOrWhiteSpace(s) || s.Length < 3 || s.Length > 50) return false;
        foreach (char c in s)
        {
            if (!(char.IsLetter(c) || c == ' ' || c == '-' || c == '\'' || c == '.'))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the staff coaching license or country knowledge level.
    /// </summary>
    public void SaveStaffCountryKnowledge(IntPtr entryAddress, byte level, int levelOffset = 36)
    {
        // A zero address or a detached process makes this a no-op; levelOffset is used as given.
        if (!IsAttached || entryAddress == IntPtr.Zero) return;
        // Example: 120 is written as 100; the written byte always lies in 0 to 100.
        byte byteVal = Math.Clamp(level, (byte)0, (byte)100);
        Memory.WriteU8(entryAddress + levelOffset, byteVal);
    }

    /// <summary>
    /// Reads the list of spoken languages and proficiency levels from a person's linked array.
    /// </summary>
    public List<SpokenLanguageItem> ReadSpokenLanguages(IntPtr personPtr, IntPtr staffPtr = default)
    {
        // Returns an empty list when detached or when both pointers are zero.
        var list = new List<SpokenLanguageItem>();
        if (!IsAttached || (personPtr == IntPtr.Zero && staffPtr == IntPtr.Zero)) return list;

        var instanceRoots = new List<IntPtr>();
        // Person roots step back by 256 and 1104 while staff roots step forward by the same
        // amounts, giving up to six roots in order.
        if (personPtr != IntPtr.Zero)
        {
            instanceRoots.Add(personPtr);
            instanceRoots.Add(personPtr - 256);
            instanceRoots.Add(personPtr - 1104);
        }
        if (staffPtr != IntPtr.Zero)
        {
            instanceRoots.Add(staffPtr);
            instanceRoots.Add(staffPtr + 256);
            instanceRoots.Add(staffPtr + 1104);
        }

        // Case-insensitive so the same language under different casing is not listed twice.
        var seenLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var root in instanceRoots)
        {
            if (root == IntPtr.Zero) continue;

            // Each root is first probed with the begin/end pair at +0xF0/+0xF8, then every pair
            // from +0xD0 to +0x130 in 8-byte steps, skipping +0xF0 (12 more positions).
            ulong vecBegin = Memory.ReadU64(root + 0xF0);
            ulong vecEnd = Memory.ReadU64(root + 0xF8);
            if (TryParseLanguageVector(vecBegin, vecEnd, list, seenLanguages))
            {
                // The first vector that yields any language ends the whole search; failed attempts
                // add nothing to the list.
                return list;
            }

            for (int offset = 0xD0; offset <= 0x130; offset += 8)
            {
                if (offset == 0xF0) continue;
                ulong b = Memory.ReadU64(root + offset);
                ulong e = Memory.ReadU64(root + offset + 8);
                if (TryParseLanguageVector(b, e, list, seenLanguages))
                {
                    return list;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Appends to result and returns true only when at least one language resolves.
    /// </summary>
    private bool TryParseLanguageVector(ulong vecBegin, ulong vecEnd, List<SpokenLanguageItem> result, HashSet<string> seenLanguages)
    {
        // Spans must be 8-byte multiples of at most 240 bytes, so at most 30 entries.
        if (!IsCanonicalPtr(vecBegin) || !IsCanonicalPtr(vecEnd) || vecEnd <= vecBegin) return false;

        ulong byteSize = vecEnd - vecBegin;
        if ((byteSize % 8) != 0 || byteSize > 240) return false;

        int count = (int)(byteSize / 8);
        var tempResults = new List<SpokenLanguageItem>();

        for (int i = 0; i < count; i++)
        {
            // Slot i holds a pointer to an entry object; word 0 of that entry is the language
            // entity.
            ulong entryPtr = Memory.ReadU64((IntPtr)(vecBegin + (ulong)(i * 8)));
            if (!IsCanonicalPtr(entryPtr)) continue;

            // entry[0] = language entity ref
            ulong langEntityPtr = Memory.ReadU64((IntPtr)entryPtr);
            if (!IsCanonicalPtr(langEntityPtr)) continue;

            // entry[8] = proficiency byte (0-10)
            byte proficiency = Memory.ReadU8((IntPtr)(entryPtr + 8));
            // Bytes above 20 mark the entry as invalid; 11 to 20 are accepted but clamped, so 15
            // is reported as 10.
            if (proficiency > 20) continue;

            // Resolve language name using LanguageDatabase
            string langName = LanguageDatabase.ResolveLanguageName(langEntityPtr, Memory);
            // Names beginning "Language (0x" are treated as unresolved and skipped, as are
            // languages already seen.
            if (string.IsNullOrWhiteSpace(langName) || langName.StartsWith("Language (0x") || seenLanguages.Contains(langName))
                continue;

            seenLanguages.Add(langName);
            tempResults.Add(new SpokenLanguageItem
            {
                LanguagePointer = langEntityPtr,
                EntryAddress = (IntPtr)entryPtr,
                LanguageName = langName,
                Proficiency = (sbyte)Math.Clamp((int)proficiency, 0, 10)
            });
        }

        // A list with no resolved languages leaves result unchanged so the caller tries the next
        // location.
        if (tempResults.Count > 0)
        {
            result.AddRange(tempResults);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Writes the spoken language proficiency level directly to memory.
    /// </summary>
    public void SaveSpokenLanguage(IntPtr entryAddress, sbyte proficiency)
    {
        // Writes one byte at entry+8, the offset TryParseLanguageVector reads proficiency from.
        if (!IsAttached || entryAddress == IntPtr.Zero) return;
        // Example: -3 becomes 0 and 14 becomes 10.
        byte byteVal = (byte)Math.Clamp((int)proficiency, 0, 10);
        Memory.WriteU8(entryAddress + 8, byteVal);
    }

    /// <summary>
    /// Replaces the secondary nationality pointer on a live personEntity with another valid NationDatabase pointer.
    /// The id uint.MaxValue removes the secondary nationality's row instead.
    /// </summary>
    public bool SaveSecondaryNationality(IntPtr personPtr, uint targetNationId)
    {
        if (!IsAttached || personPtr == IntPtr.Zero) return false;
        // Id 0 is rejected before any lookup.
        if (targetNationId == 0) return false;
        // uint.MaxValue selects removal; any other non-zero id replaces the linked nation.
        bool remove = targetNationId == uint.MaxValue;

        try
        {
            // The target nation pointer is resolved first so nothing is written when it cannot be
            // found.
            ulong targetNationPtr = remove ? 0 : FindNationEntityPointer(targetNationId);
            if (!remove && !IsCanonicalPtr(targetNationPtr)) return false;

            // Flag array is at person + 0x78 (120)
            ulong flagBase = Memory.ReadU64((IntPtr)(personPtr + 120));
            // A person whose +120 field is not a pointer yields false without writes.
            if (!IsCanonicalPtr(flagBase)) return false;

            // The row vector's begin/end pair sits at the start of the flag array.
            ulong vecBegin = Memory.ReadU64((IntPtr)flagBase);
            ulong vecEnd = Memory.ReadU64((IntPtr)(flagBase + 8));

            // The primary nation id (pointer at person+104, id at +0x10) lets the search ignore a
            // row that links to the primary nationality.
            ulong primaryNationPtr = Memory.ReadU64((IntPtr)(personPtr + 104));
            uint primaryNationId = IsCanonicalPtr(primaryNationPtr) ? Memory.ReadU32((IntPtr)primaryNationPtr + 0x10) : 0;

            // Spans above 16384 bytes are ignored, limiting the scan to 1024 rows of 16 bytes.
            if (IsCanonicalPtr(vecBegin) && IsCanonicalPtr(vecEnd) && vecEnd > vecBegin && (vecEnd - vecBegin <= 16384))
            {
                // Integer division drops any trailing partial row.
                int count = (int)((vecEnd - vecBegin) / 16);
                for (int i = 0; i < count; i++)
                {
                    IntPtr entryAddr = (IntPtr)(vecBegin + (ulong)(i * 16));
                    // Each row holds a linked pointer in bytes 0 to 7 and its type and subtype in
                    // bytes 10 and 11.
                    byte[] entryBuf = Memory.ReadBytes(entryAddr, 16);
                    if (entryBuf == null) continue;

                    ulong linkedPtr = BitConverter.ToUInt64(entryBuf, 0);
                    byte type = entryBuf[10];
                    byte subtype = entryBuf[11];

                    // Secondary nationality is type=8 subtype=9 or 14
                    if (type == 8 && (subtype == 9 || subtype == 14))
                    {
                        // Only the first row whose linked nation id is non-zero, differs from the
                        // primary and is known to NationDatabase is changed.
                        if (IsCanonicalPtr(linkedPtr))
                        {
                            uint linkedNationId = Memory.ReadU32((IntPtr)linkedPtr + 0x10);
                            if (linkedNationId > 0 && linkedNationId != primaryNationId)
                            {
                                if (NationDatabase.Nations.ContainsKey(linkedNationId))
                                {
                                    if (remove)
                                    {
                                        // As RemoveClubSponsor does: later rows move down one
                                        // row, then end drops by one row.
                                        for (int j = i; j < count - 1; j++)
                                            Memory.WriteBytes((IntPtr)(vecBegin + (ulong)(j * 16)), Memory.ReadBytes((IntPtr)(vecBegin + (ulong)((j + 1) * 16)), 16));
                                        // Example: 4 rows and a match at row 1 copy rows 2 and 3
                                        // down to rows 1 and 2, then end moves back 16 bytes,
                                        // leaving row 3's old bytes past the new end.
                                        Memory.WriteU64((IntPtr)(flagBase + 8), vecEnd - 16);
                                        return true;
                                    }
                                    // Patch entity reference pointer at vector entry + 0!
                                    Memory.WriteU64(entryAddr, targetNationPtr);
                                    // Only the 8-byte pointer changes; the type and subtype bytes
                                    // keep their values.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // False covers an invalid vector and a vector with no matching row.
            return false;
        }
        catch { return false; }
    }

    /// <summary>
    /// Replaces a spoken language pointer on a live personEntity spokenLanguages entry with another valid LanguageDatabase pointer.
    /// </summary>
    public bool ReplaceSpokenLanguage(IntPtr entryAddress, uint targetLanguageId, sbyte proficiency)
    {
        // entryAddress is expected to be a SpokenLanguageItem.EntryAddress, whose word 0 is the
        // language pointer and whose byte 8 is proficiency.
        if (!IsAttached || entryAddress == IntPtr.Zero) return false;

        try
        {
            // 1. Scan live natlang vector pool to find a valid pointer for target language name
            ulong targetLangPtr = FindLanguageEntityPointer(targetLanguageId);
            // When no language pointer is found, nothing is written and false is returned.
            if (targetLangPtr >= 0x10000 && targetLangPtr <= 0x7FFFFFFFFFFF)
            {
                // The same 0x10000 to 0x7FFFFFFFFFFF range check used elsewhere in this file
                // guards the write.
                Memory.WriteU64(entryAddress, targetLangPtr);
            }
            else
            {
                return false;
            }

            // 2. Write proficiency level (0-10) at offset 08
            Memory.WriteU8(entryAddress + 8, (byte)Math.Clamp((int)proficiency, 0, 10));
            // The pointer is written before the level; an exception at either step is caught and
            // reported as false.
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Scans the languages primary database pool to retrieve the live memory pointer of a target language entity.
    /// </summary>
    public ulong FindLanguageEntityPointer(uint targetLanguageId)
    {
        // Needs ModuleBase because the language pool is found at fixed offsets from it.
        if (!IsAttached || ModuleBase == IntPtr.Zero) return 0;

        // Map ID to language name
        if (!LanguageDatabase.KnownLanguages.TryGetValue(targetLanguageId, out string? targetName))
            return 0;

        // Begin/end of the pool live at two adjacent module-relative words.
        ulong vecBegin = Memory.ReadU64(ModuleBase + 0x4E49678);
        ulong vecEnd = Memory.ReadU64(ModuleBase + 0x4E49680);

        if (vecBegin == 0 || vecEnd <= vecBegin) return 0;

        // Capped at 300 slots; a span of 0x1000 bytes gives 512 slots and is cut to 300.
        long totalEntries = Math.Min(300, (long)(vecEnd - vecBegin) / 8);

        for (int i = 0; i < totalEntries; i++)
        {
            ulong entityPtr = Memory.ReadU64((IntPtr)(vecBegin + (ulong)(i * 8)));
            if (entityPtr < 0x10000 || entityPtr > 0x7FFFFFFFFFFF) continue;

            // spokenLanguages is typically at offset 0x288 (648) inside the entity model
            IntPtr langVectorPtr = (IntPtr)(entityPtr + 648);
            // entity+648 is passed as a person pointer, so ReadSpokenLanguages also probes its
            // -256 and -1104 roots; the pointer is taken from the first entity that already lists
            // the target language by name.
            var parsed = ReadSpokenLanguages(langVectorPtr, 0);
            foreach (var item in parsed)
            {
                if (item.LanguageName.Equals(targetName, StringComparison.OrdinalIgnoreCase))
                {
                    return item.LanguagePointer;
                }
            }
        }
        return 0;
    }
    // ── Competition & Sub-Object String Extractors (Fixed Offsets) ──

    private static bool IsPrintableAsciiOrUtf8(byte b) => (b >= 32 && b <= 126) || (b >= 160);

    /// <summary>
    /// Requires 2 to 120 characters with at least one letter and no control characters other than
    /// CR, LF and tab.
    /// </summary>
    private static bool IsValidCompetitionOrEntityName(string s)
    {
        if (string.IsNullOrWhiteSpace(s) || s.Length < 2 || s.Length > 120) return false;
        bool hasLetter = false;
        foreach (char c in s)
        {
            if (char.IsLetter(c)) hasLetter = true;
            if (char.IsControl(c) && c != '\r' && c != '\n' && c != '\t') return false;
        }
        return hasLetter;
    }

    /// <summary>
    /// Tries several string layouts at addr, then the same layouts at the pointer stored there,
    /// then a NUL-terminated string one pointer deeper. Any accepted text must pass
    /// IsValidCompetitionOrEntityName; exceptions and failures give an empty string.
    /// </summary>
    public string ReadUniversalString(ulong addr)
    {
        // Applies a fixed user-space range check instead of IsCanonicalPtr.
        if (addr < 0x10000 || addr > 0x7FFFFFFFFFFF) return string.Empty;
        try
        {
            byte[]? hdr = Memory.ReadBytes((IntPtr)addr, 64);
            if (hdr != null && hdr.Length >= 32)
            {
                // Layout one reads size at +16 and capacity at +24: a capacity of 16 to 4095 means
                // the text lives at the pointer in the first 8 bytes.
                ulong size = BitConverter.ToUInt64(hdr, 16);
                ulong cap = BitConverter.ToUInt64(hdr, 24);

                if (cap >= 16 && cap < 4096 && size <= cap && size > 0 && size < 256)
                {
                    ulong heapPtr = BitConverter.ToUInt64(hdr, 0);
                    if (IsCanonicalPtr(heapPtr))
                    {
                        byte[]? str = Memory.ReadBytes((IntPtr)heapPtr, (int)size);
                        if (str != null)
                        {
                            string s = System.Text.Encoding.UTF8.GetString(str).TrimEnd('\0').Trim();
                            if (IsValidCompetitionOrEntityName(s)) return s;
                        }
                    }
                }
                else if (cap <= 15 && size <= 15 && size > 0)
                {
                    string s = System.Text.Encoding.UTF8.GetString(hdr, 0, (int)size).TrimEnd('\0').Trim();
                    if (IsValidCompetitionOrEntityName(s)) return s;
                }

                // Layout two is a 4-byte length then text inside the 64-byte header, so only
                // lengths up to 60 can succeed here.
                int len = BitConverter.ToInt32(hdr, 0);
                if (len > 0 && len <= 200 && len + 4 <= hdr.Length)
                {
                    string s = System.Text.Encoding.UTF8.GetString(hdr, 4, len).TrimEnd('\0').Trim();
                    if (IsValidCompetitionOrEntityName(s)) return s;
                }

                // Layout three is NUL-terminated text starting at byte 0; without a NUL in the 64
                // bytes IndexOf returns -1 and it is skipped.
                if (IsPrintableAsciiOrUtf8(hdr[0]))
                {
                    int nullIdx = Array.IndexOf(hdr, (byte)0);
                    if (nullIdx >= 2)
                    {
                        string s = System.Text.Encoding.UTF8.GetString(hdr, 0, nullIdx).Trim();
                        if (IsValidCompetitionOrEntityName(s)) return s;
                    }
                }
            }

            // Second pass repeats the layouts at the pointer stored at addr.
            ulong p = Memory.ReadU64((IntPtr)addr);
            if (IsCanonicalPtr(p))
            {
                byte[]? shdr = Memory.ReadBytes((IntPtr)p, 64);
                if (shdr != null && shdr.Length >= 32)
                {
                    ulong size = BitConverter.ToUInt64(shdr, 16);
                    ulong cap = BitConverter.ToUInt64(shdr, 24);

                    if (cap >= 16 && cap < 4096 && size <= cap && size > 0 && size < 256)
                    {
                        ulong heapPtr = BitConverter.ToUInt64(shdr, 0);
                        if (IsCanonicalPtr(heapPtr))
                        {
                            byte[]? str = Memory.ReadBytes((IntPtr)heapPtr, (int)size);
                            if (str != null)
                            {
                                string s = System.Text.Encoding.UTF8.GetString(str).TrimEnd('\0').Trim();
                                if (IsValidCompetitionOrEntityName(s)) return s;
                            }
                        }
                    }
                    else if (cap <= 15 && size <= 15 && size > 0)
                    {
                        string s = System.Text.Encoding.UTF8.GetString(shdr, 0, (int)size).TrimEnd('\0').Trim();
                        if (IsValidCompetitionOrEntityName(s)) return s;
                    }

                    int slen = BitConverter.ToInt32(shdr, 0);
                    if (slen > 0 && slen <= 200)
                    {
                        // Here the text is read separately from p+4, so lengths up to 200 are
                        // possible, unlike the first pass.
                        byte[]? strBytes = Memory.ReadBytes((IntPtr)(p + 4), slen);
                        if (strBytes != null)
                        {
                            string s = System.Text.Encoding.UTF8.GetString(strBytes).TrimEnd('\0').Trim();
                            if (IsValidCompetitionOrEntityName(s)) return s;
                        }
                    }

                    if (IsPrintableAsciiOrUtf8(shdr[0]))
                    {
                        int nullIdx = Array.IndexOf(shdr, (byte)0);
                        if (nullIdx >= 2)
                        {
                            string s = System.Text.Encoding.UTF8.GetString(shdr, 0, nullIdx).Trim();
                            if (IsValidCompetitionOrEntityName(s)) return s;
                        }
                    }

                    // Final attempt reads NUL-terminated text at the pointer in the first word of
                    // the pointed-to header.
                    ulong pp = BitConverter.ToUInt64(shdr, 0);
                    if (IsCanonicalPtr(pp))
                    {
                        byte[]? ppHdr = Memory.ReadBytes((IntPtr)pp, 64);
                        if (ppHdr != null && ppHdr.Length >= 2 && IsPrintableAsciiOrUtf8(ppHdr[0]))
                        {
                            int nullIdx = Array.IndexOf(ppHdr, (byte)0);
                            if (nullIdx >= 2)
                            {
                                string s = System.Text.Encoding.UTF8.GetString(ppHdr, 0, nullIdx).Trim();
                                if (IsValidCompetitionOrEntityName(s)) return s;
                            }
                        }
                    }
                }
            }
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Tries ReadUniversalString, then a length-prefixed string behind the stored pointer, then one
    /// at the address itself. The last fallback returns ReadCleanAscii unfiltered.
    /// </summary>
    public string ReadFMStringFromAddr(IntPtr fieldAddr)
    {
        if (!IsAttached || fieldAddr == IntPtr.Zero) return string.Empty;
        try
        {
            string fromAddr = ReadUniversalString((ulong)fieldAddr.ToInt64());
            if (!string.IsNullOrEmpty(fromAddr)) return fromAddr;

            ulong ptr = Memory.ReadU64(fieldAddr);
            if (IsCanonicalPtr(ptr))
            {
                // ExtractFMString applies the stricter country-name rules, so names with digits
                // fail here even if valid elsewhere.
                string valFromPtr = ExtractFMString(ptr);
                if (!string.IsNullOrEmpty(valFromPtr)) return valFromPtr;
            }

            string direct = ExtractFMString((ulong)fieldAddr.ToInt64());
            if (!string.IsNullOrEmpty(direct)) return direct;

            return ReadCleanAscii(fieldAddr);
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Falls back to Memory.ReadSubObjectString, whose result must still pass the entity-name
    /// check.
    /// </summary>
    private string ReadCompetitionString(IntPtr fieldAddr)
    {
        if (!IsAttached || fieldAddr == IntPtr.Zero) return string.Empty;
        try
        {
            string fromAddr = ReadUniversalString((ulong)fieldAddr.ToInt64());
            if (!string.IsNullOrWhiteSpace(fromAddr)) return fromAddr;

            string val = Memory.ReadSubObjectString((ulong)fieldAddr.ToInt64());
            if (IsValidCompetitionOrEntityName(val)) return val;
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Returns null when detached, when the pointer is not canonical, when no name or uid can be
    /// found, or when any read throws.
    /// </summary>
    public Competition? ReadCompetition(IntPtr compPtr)
    {
        if (!IsAttached || compPtr == IntPtr.Zero || !IsCanonicalPtr((ulong)compPtr.ToInt64()))
            return null;

        try
        {
            // Long, short and three-letter names come from the adjacent fields at +0x40, +0x48 and
            // +0x50.
            string name = ReadCompetitionString(compPtr + 0x40);      // 64
            string shortName = ReadCompetitionString(compPtr + 0x48); // 72
            string threeLetter = ReadCompetitionString(compPtr + 0x50); // 80

            if (string.IsNullOrWhiteSpace(name))
            {
                // Fallback order for the long name includes the short-name field first.
                foreach (int off in new[] { 0x48, 0x38, 0x30, 0x28, 0x50 })
                {
                    string alt = ReadCompetitionString(compPtr + off);
                    if (!string.IsNullOrWhiteSpace(alt)) { name = alt; break; }
                }
            }
            if (string.IsNullOrWhiteSpace(shortName))
            {
                foreach (int off in new[] { 0x40, 0x50, 0x38 })
                {
                    string alt = ReadCompetitionString(compPtr + off);
                    if (!string.IsNullOrWhiteSpace(alt)) { shortName = alt; break; }
                }
            }
            // The broader string reader is used only after the competition-specific attempts fail.
            if (string.IsNullOrWhiteSpace(name)) name = ReadFMStringFromAddr(compPtr + 0x40);
            if (string.IsNullOrWhiteSpace(shortName)) shortName = ReadFMStringFromAddr(compPtr + 0x48);
            if (string.IsNullOrWhiteSpace(threeLetter)) threeLetter = ReadFMStringFromAddr(compPtr + 0x50);

            // Row id at +8 and uid at +12 are read before the name check so uid can name an
            // otherwise unnamed record.
            int rowId = (int)Memory.ReadU32(compPtr + 8);
            uint uid = Memory.ReadU32(compPtr + 12);

            // Example: with no names at all and uid 17 the name becomes "Competition #17"; with
            // uid 0 the record is rejected.
            if (string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(shortName)) name = shortName;
                else if (!string.IsNullOrWhiteSpace(threeLetter)) name = threeLetter;
                else if (uid > 0) name = $"Competition #{uid}";
                else return null;
            }
            if (string.IsNullOrWhiteSpace(shortName)) shortName = name;
            // Example: "Premier" yields "PRE"; names shorter than 3 characters leave it empty.
            if (string.IsNullOrWhiteSpace(threeLetter) && name.Length >= 3) threeLetter = name.Substring(0, 3).ToUpper();

            // Nation pointer at 0x60 (96)
            string nation = "-";
            // Nation defaults to "-" and is filled from the nation object at +0x60, using its id
            // at +0x10.
            ulong nationPtr = Memory.ReadU64(compPtr + 0x60);
            if (IsCanonicalPtr(nationPtr))
            {
                uint nid = Memory.ReadU32((IntPtr)nationPtr + 0x10);
                nation = ReadNationNameFromPtr(nationPtr, nid);
                if (string.IsNullOrEmpty(nation) && nid > 0) nation = NationDatabase.GetName(nid);
            }

            // Continent pointer at 0x58 (88)
            string continent = "-";
            // The continent name is read from +0x18 of the continent object at +0x58.
            ulong contPtr = Memory.ReadU64(compPtr + 0x58);
            if (IsCanonicalPtr(contPtr))
            {
                continent = ReadFMStringFromAddr((IntPtr)(contPtr + 0x18));
                if (string.IsNullOrEmpty(continent)) continent = ReadCleanAscii((IntPtr)(contPtr + 0x18));
            }

            // Reputations are unsigned 16-bit, category fields single bytes, pitch dimensions
            // signed 16-bit.
            ushort rep = Memory.ReadU16(compPtr + 0x188);             // 392
            ushort origRep = Memory.ReadU16(compPtr + 0x18A);         // 394
            byte trophyType = Memory.ReadU8(compPtr + 0x19C);         // 412
            byte lowCat = Memory.ReadU8(compPtr + 0x19E);             // 414
            short minLen = (short)Memory.ReadU16(compPtr + 0x15C);    // 348
            short minWid = (short)Memory.ReadU16(compPtr + 0x15E);    // 350
            short maxLen = (short)Memory.ReadU16(compPtr + 0x160);    // 352
            short maxWid = (short)Memory.ReadU16(compPtr + 0x162);    // 354

            // Blank nation or continent are stored as "-" so the model never holds an empty
            // location.
            return new Competition
            {
                BasePointer = compPtr,
                Name = name,
                ShortName = !string.IsNullOrWhiteSpace(shortName) ? shortName : name,
                ThreeLetterName = threeLetter,
                Nation = !string.IsNullOrWhiteSpace(nation) ? nation : "-",
                Continent = !string.IsNullOrWhiteSpace(continent) ? continent : "-",
                Reputation = rep,
                OriginalReputation = origRep,
                TrophyType = trophyType,
                LowestCategory = lowCat,
                MinPitchLength = minLen,
                MinPitchWidth = minWid,
                MaxPitchLength = maxLen,
                MaxPitchWidth = maxWid,
                RowId = rowId,
                Uid = uid
            };
        }
        catch (Exception)
        {
            // Any exception during the reads yields null rather than a partial record.
            return null;
        }
    }
}
