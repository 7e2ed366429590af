/*
 * Reads and edits competition, league-table, prize-money and nation data in an attached process's
 * memory, using the partial class's Memory reader and writer at fixed offsets. Competition
 * discovery collects candidate object addresses from club pointers and from a module-relative
 * pointer array. It keeps only objects whose first quadword equals a module-relative value, widens
 * that set in 432-byte steps, and then parses the results in parallel. League tables and prize
 * tables both follow the same chain (competition +176 → +448 → container object), so a change to
 * that chain affects both. ReadNation records the addresses of its primary block, secondary block
 * and pointed-to sub-blocks, and the Save methods later write to exactly those addresses. Most
 * entry points return early unless IsAttached is set, and they swallow exceptions, returning an
 * empty list, null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FM26Studio.Models;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace FM26Studio.Services
{
    public partial class GameEngineService
    {
        /// <summary>
        /// Runs the whole scan on a thread-pool task. It returns competitions that have a non-blank
        /// name, each base address at most once, ordered by reputation descending and then by name
        /// ignoring case. A null clubs argument is allowed; the global array then seeds the scan on
        /// its own.
        /// </summary>
        public async Task<List<Competition>> ScanAllCompetitionsAsync(IEnumerable<ClubSearchResultItem>? clubs)
        {
            return await Task.Run(() =>
            {
                // db is the result list, and addedAddrs removes duplicates by parsed BasePointer
                // after ReadCompetition runs, independent of the candidate set.
                var db = new List<Competition>();
                var addedAddrs = new HashSet<IntPtr>();

                if (!IsAttached || ModuleBase == IntPtr.Zero) return db;

                // Every candidate is accepted only when its first 8 bytes equal this
                // module-relative value, so this single comparison is the identity test for a
                // competition object throughout the method.
                ulong compVmt = (ulong)(ModuleBase.ToInt64() + 72089192L);
                // A set is used because many clubs usually point at the same competition; each
                // address is parsed once no matter how many clubs reach it.
                var candidates = new HashSet<ulong>();

                // 1. Competition pointers reachable from known clubs
                if (clubs != null)
                {
                    // Each club can contribute up to two candidates, one through TeamPointer +80
                    // and one through BasePointer +784. The per-club catch means one unreadable
                    // club does not stop the rest.
                    foreach (var c in clubs)
                    {
                        try
                        {
                            if (c.TeamPointer != IntPtr.Zero)
                            {
                                ulong compPtr = Memory.ReadU64(c.TeamPointer + 80);
                                // The bounds reject values below 64 KiB and anything above the x64
                                // user-mode address limit, so obviously bogus values are never
                                // dereferenced for the identity check.
                                if (compPtr >= 65536UL && compPtr <= 0x00007FFFFFFFFFFFUL)
                                {
                                    ulong vmt = Memory.ReadU64((IntPtr)compPtr);
                                    if (vmt == compVmt) candidates.Add(compPtr);
                                }
                            }
                            if (c.BasePointer != IntPtr.Zero)
                            {
                                ulong compPtr = Memory.ReadU64(c.BasePointer + 784);
                                if (compPtr >= 65536UL && compPtr <= 0x00007FFFFFFFFFFFUL)
                                {
                                    ulong vmt = Memory.ReadU64((IntPtr)compPtr);
                                    if (vmt == compVmt) candidates.Add(compPtr);
                                }
                            }
                        }
                        catch { }
                    }
                }

                // 2. Scan the first entries of the master pointer array
                try
                {
                    // The begin and end quadwords of a pointer array are read from two
                    // module-relative slots 8 bytes apart, in the usual begin/end layout of a
                    // vector.
                    ulong arrBeg = Memory.ReadU64((IntPtr)(ModuleBase + 82090032L));
                    ulong arrEnd = Memory.ReadU64((IntPtr)(ModuleBase + 82090040L));
                    
                    if (arrBeg >= 65536UL && arrEnd > arrBeg)
                    {
                        // The entry count is the byte span divided by 8, capped at 5000. For
                        // example, an 80,000-byte span holds 10,000 pointers, but only the first
                        // 5000 are examined.
                        int count = Math.Min(5000, (int)((arrEnd - arrBeg) / 8));
                        // One bulk read of count × 8 bytes replaces thousands of single reads; a
                        // null result means the block could not be read, and this source is then
                        // skipped.
                        byte[] chunk = Memory.ReadBytes((IntPtr)arrBeg, count * 8);
                        if (chunk != null)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is decoded as a little-endian pointer from its own
                                // 8-byte slot and probed in two independent ways; either probe,
                                // both or neither may add a candidate.
                                ulong val = BitConverter.ToUInt64(chunk, i * 8);
                                if (val >= 65536UL && val <= 0x00007FFFFFFFFFFFUL)
                                {
                                    // Possible competition pointer at +784
                                    ulong candTeam = Memory.ReadU64((IntPtr)val + 784);
                                    // The first probe treats the entry like a club base and checks
                                    // the quadword at +784, the same offset used for BasePointer
                                    // in step 1.
                                    if (candTeam >= 65536UL && candTeam <= 0x00007FFFFFFFFFFFUL && Memory.ReadU64((IntPtr)candTeam) == compVmt)
                                    {
                                        candidates.Add(candTeam);
                                    }

                                    // Possible competition pointer via +24 -> object -> +80
                                    ulong candSSO = Memory.ReadU64((IntPtr)val + 24);
                                    // The second probe follows three levels: entry +24 → pointer →
                                    // object, then object +80 → competition. Every hop is
                                    // range-checked before the next read.
                                    if (candSSO >= 65536UL && candSSO <= 0x00007FFFFFFFFFFFUL)
                                    {
                                        ulong candObj = Memory.ReadU64((IntPtr)candSSO);
                                        if (candObj >= 65536UL && candObj <= 0x00007FFFFFFFFFFFUL)
                                        {
                                            ulong candComp = Memory.ReadU64((IntPtr)candObj + 80);
                                            if (candComp >= 65536UL && candComp <= 0x00007FFFFFFFFFFFUL && Memory.ReadU64((IntPtr)candComp) == compVmt)
                                            {
                                                candidates.Add(candComp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }

                // 3. KNOWN STRUCTURAL STRIDE ANCHOR SCAN (+/- 432 bytes for clean adjacent pairs)
                var expandedCandidates = new HashSet<ulong>(candidates);
                // The scan iterates the original seeds while adding to a separate copy, because
                // adding to a HashSet while enumerating it would throw. From each seed it steps
                // 432 bytes at a time while the first quadword still matches compVmt. For example,
                // a seed at 0x10000000 next checks 0x0FFFFE50. Each direction stops at the first
                // mismatch or at an address already in the set, so runs already walked from
                // another seed are not repeated.
                foreach (ulong cand in candidates)
                {
                    // Scan backwards for structurally adjacent comp blocks (stride -432)
                    for (ulong ptr = cand - 432UL; ; ptr -= 432UL)
                    {
                        if (Memory.ReadU64((IntPtr)ptr) != compVmt) break;
                        if (!expandedCandidates.Add(ptr)) break;
                    }
                    // Scan forwards for structurally adjacent comp blocks (stride +432)
                    for (ulong ptr = cand + 432UL; ; ptr += 432UL)
                    {
                        if (Memory.ReadU64((IntPtr)ptr) != compVmt) break;
                        if (!expandedCandidates.Add(ptr)) break;
                    }
                }

                // The set is copied to a list for indexed access. Each parallel worker writes only
                // its own array slot, so no locking is needed, and the slot order stays tied to
                // the list order.
                var compList = expandedCandidates.ToList();
                var compArray = new Competition?[compList.Count];
                Parallel.For(0, compList.Count, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, i =>
                {
                    compArray[i] = ReadCompetition((IntPtr)compList[i]);
                });

                // Results are filtered in index order: null parses and blank names are dropped,
                // and addedAddrs.Add returns false for a BasePointer already taken.
                for (int i = 0; i < compArray.Length; i++)
                {
                    var comp = compArray[i];
                    if (comp != null && !string.IsNullOrWhiteSpace(comp.Name) && addedAddrs.Add(comp.BasePointer))
                    {
                        db.Add(comp);
                    }
                }

                // The comparison is b against a, which gives descending reputation. For example,
                // 9000 sorts before 7500. Equal reputations fall back to an ordinal
                // case-insensitive name order, so "alpha" precedes "Beta".
                db.Sort((a, b) =>
                {
                    int cmp = b.Reputation.CompareTo(a.Reputation);
                    if (cmp == 0) return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
                    return cmp;
                });

                return db;
            });
        }

        /// <summary>
        /// Writes back eight fields at fixed offsets from BasePointer: two 16-bit reputations, two
        /// single-byte fields and four pitch dimensions cast to ushort. Any exception is swallowed,
        /// and the method returns nothing, so a caller cannot tell whether the writes landed.
        /// </summary>
        public void SaveCompetition(Competition comp)
        {
            // Nothing is written unless attached and the competition carries a base address,
            // normally set when ReadCompetition produced it.
            if (!IsAttached || comp.BasePointer == IntPtr.Zero) return;

            try
            {
                // Write standard numeric parameters (safe writes)
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 392), comp.Reputation);
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 394), comp.OriginalReputation);
                Memory.WriteU8((IntPtr)((long)comp.BasePointer + 412), comp.TrophyType);
                Memory.WriteU8((IntPtr)((long)comp.BasePointer + 414), comp.LowestCategory);

                // Write advanced internal pitch size parameters
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 348), (ushort)comp.MinPitchLength);
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 350), (ushort)comp.MinPitchWidth);
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 352), (ushort)comp.MaxPitchLength);
                Memory.WriteU16((IntPtr)((long)comp.BasePointer + 354), (ushort)comp.MaxPitchWidth);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Follows the competition's pointer chain to an array of team-record pointers and turns
        /// each entry into a TeamRecord. Position is the array index + 1, so the table order is the
        /// array order as stored. Any failed hop returns the rows collected so far, which is an
        /// empty list before the loop starts.
        /// </summary>
        public List<TeamRecord> ReadLeagueTable(IntPtr compBasePtr, IEnumerable<ClubSearchResultItem>? cachedClubs = null)
        {
            var db = new List<TeamRecord>();
            // The base pointer must be non-zero and canonical before any offset arithmetic is done
            // on it.
            if (!IsAttached || compBasePtr == IntPtr.Zero || !IsCanonicalPtr((ulong)compBasePtr.ToInt64())) return db;

            try
            {
                // Clubs are registered first so that ResolveClubName, called later for rows
                // without a readable name, can use the cached club list.
                ClubResolver.RegisterClubs(cachedClubs);
                ulong gameStatePtr = Memory.ReadU64((IntPtr)((long)compBasePtr + 176));
                if (!IsCanonicalPtr(gameStatePtr)) return db;

                // gameStatePtr +448 → someObj → streamer, record pointer array begin/end at +192 / +200
                ulong someObj = Memory.ReadU64((IntPtr)(gameStatePtr + 448));
                if (!IsCanonicalPtr(someObj)) return db;

                ulong vectorPtr = Memory.ReadU64((IntPtr)someObj);

                // Both bounds start at zero so that an invalid container pointer still triggers
                // the fallback condition below.
                ulong arrBeg = 0, arrEnd = 0;

                if (IsCanonicalPtr(vectorPtr))
                {
                    arrBeg = Memory.ReadU64((IntPtr)(vectorPtr + 192));
                    arrEnd = Memory.ReadU64((IntPtr)(vectorPtr + 200));
                }

                // Fallback: search for a begin/end pointer pair in the streamer
                if (!IsCanonicalPtr(arrBeg) || !IsCanonicalPtr(arrEnd) || arrEnd <= arrBeg || (arrEnd - arrBeg) % 8 != 0)
                {
                    // The fallback root is the container if that pointer is valid, otherwise the
                    // object itself. It probes 49 offsets (0 to 384 in steps of 8) and takes the
                    // first pair that is canonical, increasing, at most 320 bytes apart and
                    // 8-aligned. For example, 0x2000/0x20A0 spans 160 bytes and is accepted.
                    ulong vectorRoot = IsCanonicalPtr(vectorPtr) ? vectorPtr : someObj;
                    for (int tryOff = 0; tryOff <= 384; tryOff += 8)
                    {
                        ulong vBeg = Memory.ReadU64((IntPtr)((long)vectorRoot + tryOff));
                        ulong vEnd = Memory.ReadU64((IntPtr)((long)vectorRoot + tryOff + 8));
                        if (!IsCanonicalPtr(vBeg) || !IsCanonicalPtr(vEnd)) continue;
                        if (vEnd <= vBeg) continue;
                        ulong rangeSize = vEnd - vBeg;
                        // The 320-byte ceiling equals 40 pointers, which matches the 40-row cap
                        // applied after the range is fixed.
                        if (rangeSize > 320) continue;
                        if (rangeSize % 8 != 0) continue;

                        arrBeg = vBeg;
                        arrEnd = vEnd;
                        break;
                    }
                }

                // This is checked again because the fallback may have found nothing, leaving the
                // original invalid bounds in place.
                if (!IsCanonicalPtr(arrBeg) || !IsCanonicalPtr(arrEnd) || arrEnd <= arrBeg)
                    return db;

                // The count is the span divided by 8; for example, a 160-byte span gives 20 rows.
                // Counts of zero or above 40 abort the read.
                int count = (int)((arrEnd - arrBeg) / 8);
                if (count <= 0 || count > 40) return db;

                for (int i = 0; i < count; i++)
                {
                    // A non-canonical entry is skipped, but later rows still use i + 1, so a gap
                    // leaves their positions unchanged rather than shifting them up.
                    ulong recPtr = Memory.ReadU64((IntPtr)(arrBeg + (ulong)i * 8));
                    if (!IsCanonicalPtr(recPtr)) continue;

                    ulong teamPointer = Memory.ReadU64((IntPtr)(recPtr + 136));
                    // The club id comes from team +12 only when the team pointer is valid;
                    // otherwise it is 0, which disables the resolver lookup and selects the "Team
                    // #n" placeholder.
                    uint clubId = (uint)(IsCanonicalPtr(teamPointer) ? Memory.ReadU32((IntPtr)(teamPointer + 12)) : 0);

                    // These three fields are read as unsigned 16-bit values and reinterpreted as
                    // short, so stored values of 32768 or more come out negative.
                    short goalsFor = (short)Memory.ReadU16((IntPtr)(recPtr + 8));
                    short goalsAgainst = (short)Memory.ReadU16((IntPtr)(recPtr + 10));
                    short points = (short)Memory.ReadU16((IntPtr)(recPtr + 12));

                    byte played = Memory.ReadU8((IntPtr)(recPtr + 14));
                    byte won = Memory.ReadU8((IntPtr)(recPtr + 16));
                    byte lost = Memory.ReadU8((IntPtr)(recPtr + 18)); // TeamRecordLostOffset
                    // The byte operands are promoted to int before subtracting, and the result is
                    // clamped at zero. Played 10, won 6, lost 3 gives 1 draw; played 5, won 4,
                    // lost 3 gives −2, which is clamped to 0. Draws are never stored, only
                    // derived.
                    byte drawn = (byte)Math.Max(0, played - won - lost);

                    string teamName = string.Empty;
                    if (IsCanonicalPtr(teamPointer))
                    {
                        // The name is read from the team's sub-object at +48. The method tries the
                        // sub-object string at +192, then at +200, then the general string reader
                        // at +192, stopping at the first non-empty result.
                        ulong subObjPtr = Memory.ReadU64((IntPtr)(teamPointer + 48));
                        if (IsCanonicalPtr(subObjPtr))
                        {
                            // Try standard subobject offsets relative to pointer 0x30 (subObjPtr + 0xC0), then fallbacks
                            teamName = Memory.ReadSubObjectString(subObjPtr + 192);
                            if (string.IsNullOrEmpty(teamName))
                                teamName = Memory.ReadSubObjectString(subObjPtr + 192 + 8);
                            if (string.IsNullOrEmpty(teamName))
                                teamName = ReadFMStringFromAddr((IntPtr)(subObjPtr + 192));
                        }
                    }

                    // The resolver is consulted only when no name was read and a non-zero club id
                    // exists.
                    if (string.IsNullOrWhiteSpace(teamName) && clubId > 0u)
                    {
                        teamName = ClubResolver.ResolveClubName(clubId, this);
                    }

                    // The placeholders keep every row labelled. For example, clubId 0 at index 4
                    // gives "Team #5", and clubId 1234 gives "Club #1234".
                    if (string.IsNullOrWhiteSpace(teamName))
                        teamName = clubId > 0u ? $"Club #{clubId}" : $"Team #{i + 1}";

                    // RecordAddress and TeamPointer are kept on the row so SaveTeamRecord can
                    // write edits back to the same record.
                    db.Add(new TeamRecord
                    {
                        Position = i + 1,
                        ClubId = clubId,
                        TeamName = teamName,
                        Played = played,
                        Won = won,
                        Drawn = drawn,
                        Lost = lost,
                        GoalsFor = goalsFor,
                        GoalsAgainst = goalsAgainst,
                        Points = points,
                        RecordAddress = (IntPtr)recPtr,
                        TeamPointer = (IntPtr)teamPointer,
                    });
                }
            }
            catch (Exception) { }
            return db;
        }

        public List<TeamRecord> ReadLeagueTable(IEnumerable<ClubSearchResultItem>? cachedClubs = null)
            => ReadLeagueTable(IntPtr.Zero, cachedClubs);

        /// <summary>
        /// Writes to the same offsets ReadLeagueTable reads: three 16-bit fields at +8, +10 and
        /// +12, and three bytes at +14, +16 and +18. Draws are not written because they are derived
        /// on read. The short-to-ushort cast keeps the bit pattern, so −3 is stored as 0xFFFD and
        /// reads back as −3.
        /// </summary>
        public void SaveTeamRecord(TeamRecord record)
        {
            if (!IsAttached || record.RecordAddress == IntPtr.Zero) return;

            try
            {
                Memory.WriteU16((IntPtr)((long)record.RecordAddress + 8), (ushort)record.GoalsFor);
                Memory.WriteU16((IntPtr)((long)record.RecordAddress + 10), (ushort)record.GoalsAgainst);
                Memory.WriteU16((IntPtr)((long)record.RecordAddress + 12), (ushort)record.Points);
                Memory.WriteU8((IntPtr)((long)record.RecordAddress + 14), record.Played);
                Memory.WriteU8((IntPtr)((long)record.RecordAddress + 16), record.Won);
                Memory.WriteU8((IntPtr)((long)record.RecordAddress + 18), record.Lost); // TeamRecordLostOffset
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reaches the container through the same chain as ReadLeagueTable. It then follows
        /// container +240 → misc block → +456 to an array of 32-bit amounts, one per finishing
        /// position, and records each slot's address for WritePrizeMoney.
        /// </summary>
        public List<PrizeMoneyItem> ReadLeaguePrizeMoney(IntPtr compBasePtr, int teamCount = 0)
        {
            var db = new List<PrizeMoneyItem>();
            if (!IsAttached || compBasePtr == IntPtr.Zero || !IsCanonicalPtr((ulong)compBasePtr.ToInt64())) return db;

            try
            {
                ulong gameStatePtr = Memory.ReadU64((IntPtr)((long)compBasePtr + 176));
                if (!IsCanonicalPtr(gameStatePtr)) return db;

                ulong someObj = Memory.ReadU64((IntPtr)(gameStatePtr + 448));
                if (!IsCanonicalPtr(someObj)) return db;

                ulong streamer = Memory.ReadU64((IntPtr)someObj);
                if (!IsCanonicalPtr(streamer)) return db;

                // Read array count from streamer container (+192 / +200) or calculate from team count
                int count = 0;
                ulong vectorBeg = Memory.ReadU64((IntPtr)(streamer + 192));
                ulong vectorEnd = Memory.ReadU64((IntPtr)(streamer + 200));
                // Unlike ReadLeagueTable, this method has no offset-probing fallback: only the
                // +192/+200 pair is used to size the table.
                if (IsCanonicalPtr(vectorBeg) && IsCanonicalPtr(vectorEnd) && vectorEnd > vectorBeg && (vectorEnd - vectorBeg) % 8 == 0)
                {
                    int sCount = (int)((vectorEnd - vectorBeg) / 8);
                    // Only container sizes of 2 to 32 entries are trusted. For example, a 144-byte
                    // span gives 18 positions, while an 8-byte span gives 1 and is rejected.
                    if (sCount >= 2 && sCount <= 32) count = sCount;
                }

                // The position count comes from the container, then from the caller's teamCount if
                // that is positive, then defaults to 20.
                int pCount = count > 0 ? count : (teamCount > 0 ? teamCount : 20);

                ulong compMiscPtr = Memory.ReadU64((IntPtr)(streamer + 240));
                if (!IsCanonicalPtr(compMiscPtr)) return db;

                ulong prizeArrayPtr = Memory.ReadU64((IntPtr)(compMiscPtr + 456));
                if (!IsCanonicalPtr(prizeArrayPtr)) return db;

                for (int p = 1; p <= pCount; p++)
                {
                    // Position p lives at (p − 1) × 4 bytes from the array start; for example,
                    // position 1 is at +0 and position 3 is at +8.
                    IntPtr addr = (IntPtr)((long)prizeArrayPtr + ((p - 1) * 4));
                    // The amount is read unsigned and cast to int, so stored values above
                    // int.MaxValue appear negative.
                    int val = (int)Memory.ReadU32(addr);
                    db.Add(new PrizeMoneyItem
                    {
                        Position = p,
                        PrizeMoney = val,
                        Address = addr
                    });
                }
            }
            catch (Exception) { }
            return db;
        }

        /// <summary>
        /// Writes the four bytes of newAmount in machine byte order to an address normally taken
        /// from a PrizeMoneyItem. It returns the writer's result, or false when not attached, when
        /// the address is zero, or on an exception.
        /// </summary>
        public bool WritePrizeMoney(IntPtr prizeAddress, int newAmount)
        {
            if (!IsAttached || prizeAddress == IntPtr.Zero) return false;
            try
            {
                return Memory.WriteBytes(prizeAddress, BitConverter.GetBytes(newAmount));
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Tries four decodings of the name at contPtr +24 and returns the first one that
        /// IsValidContinentName accepts. The order is: the heap string the +24 slot points to,
        /// inline ASCII at +24, the sub-object string reader, then the general string reader. The
        /// first two also require at least three characters. If none is accepted, or contPtr is not
        /// canonical, it falls back to NationDatabase by uid, or to "Europe" when uid is 0. This
        /// method does not check IsAttached.
        /// </summary>
        public string ReadContinentString(ulong contPtr, uint uid = 0)
        {
            if (IsCanonicalPtr(contPtr))
            {
                IntPtr localStrAddr = (IntPtr)(contPtr + 24); // Continent standard name_subobject offset

                // 1. Heap pointer indirection
                ulong heapPtr = Memory.ReadU64(localStrAddr);
                if (IsCanonicalPtr(heapPtr))
                {
                    string heapStr = ReadCleanAscii((IntPtr)heapPtr);
                    if (!string.IsNullOrWhiteSpace(heapStr) && heapStr.Length >= 3 && IsValidContinentName(heapStr))
                        return heapStr;
                }

                // 2. Inline string verification
                string inlineStr = ReadCleanAscii(localStrAddr);
                if (!string.IsNullOrWhiteSpace(inlineStr) && inlineStr.Length >= 3 && IsValidContinentName(inlineStr))
                    return inlineStr;

                // 3. Standard sub-object read
                string subOffsetStr = Memory.ReadSubObjectString(contPtr + 24);
                if (!string.IsNullOrWhiteSpace(subOffsetStr) && IsValidContinentName(subOffsetStr))
                    return subOffsetStr;

                string fmOffsetStr = ReadFMStringFromAddr(localStrAddr);
                if (!string.IsNullOrWhiteSpace(fmOffsetStr) && IsValidContinentName(fmOffsetStr))
                    return fmOffsetStr;
            }

            return uid > 0 ? NationDatabase.GetContinent(uid) : "Europe";
        }

        /// <summary>
        /// Accepts the six listed names exactly, or any string of four or more characters that does
        /// not start with "Internat" in any case. For example, "Antarctica" passes, while
        /// "International" and "Asi" fail.
        /// </summary>
        private static bool IsValidContinentName(string s) =>
            s == "Europe" || s == "South America" || s == "North America" || s == "Africa" || s == "Asia" || s == "Oceania" ||
            (s.Length >= 4 && !s.StartsWith("Internat", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Builds a Nation from the block at nationPtr, an optional secondary block and several
        /// pointed-to sub-blocks. The addresses it stores are what the Save methods later write to.
        /// It returns null when not attached, when the pointer is invalid, or on any exception.
        /// </summary>
        public Nation? ReadNation(IntPtr nationPtr, IntPtr secondaryPtr = default)
        {
            if (!IsAttached || nationPtr == IntPtr.Zero || !IsCanonicalPtr((ulong)nationPtr.ToInt64())) return null;
            try
            {
                var nat = new Nation { BasePointer = nationPtr };

                // The uid is read at +12; if that is zero, +16 is tried. The uid then drives every
                // database fallback below.
                uint natUid = Memory.ReadU32((IntPtr)((ulong)nationPtr.ToInt64() + 12));
                if (natUid == 0)
                {
                    natUid = Memory.ReadU32((IntPtr)((ulong)nationPtr.ToInt64() + 16)); // fallback
                }
                nat.Uid = natUid;

                // Human-facing name: scan name_subobject region at +24
                string name = ReadFMStringFromAddr((IntPtr)((ulong)nationPtr.ToInt64() + 24));
                // The name falls back from the string at +24 to ReadNationNameFromPtr, then to
                // NationDatabase by uid, and finally to "-" when the uid is 0.
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = ReadNationNameFromPtr((ulong)nationPtr.ToInt64(), natUid);
                }
                nat.Name = !string.IsNullOrWhiteSpace(name) ? name : (natUid > 0 ? NationDatabase.GetName(natUid) : "-");

                // 3-letter code at +40
                nat.ThreeLetterName = ReadFMStringFromAddr((IntPtr)((ulong)nationPtr.ToInt64() + 40));
                if (string.IsNullOrWhiteSpace(nat.ThreeLetterName) && !string.IsNullOrWhiteSpace(nat.Name))
                {
                    // The fallback code is the first three letters of the name in upper case, or
                    // the whole name when it is shorter. For example, "Brazil" gives "BRA".
                    nat.ThreeLetterName = nat.Name.Length >= 3 ? nat.Name.Substring(0, 3).ToUpper() : nat.Name.ToUpper();
                }

                // Capital City at +232 (heap string pointer) and fallback name inside
                nat.Capital = Memory.ReadU64((IntPtr)((ulong)nationPtr.ToInt64() + 232));
                string capName = string.Empty;
                if (IsCanonicalPtr(nat.Capital))
                {
                    capName = ReadFMStringFromAddr((IntPtr)nat.Capital + 24);
                    if (string.IsNullOrWhiteSpace(capName))
                    {
                        capName = Memory.ReadSubObjectString(nat.Capital); // verified heap pointer sub-read
                    }
                }
                if (string.IsNullOrWhiteSpace(capName) && natUid > 0)
                {
                    capName = NationDatabase.GetCapital(natUid);
                }

                nat.CapitalCityName = !string.IsNullOrWhiteSpace(capName) && capName != "-" ? capName : nat.CapitalHex;

                // Continent at +240 and fallback mapping
                nat.Continent = Memory.ReadU64((IntPtr)((ulong)nationPtr.ToInt64() + 240));
                string contName = ReadContinentString(nat.Continent, natUid);
                nat.ContinentName = !string.IsNullOrWhiteSpace(contName) && contName != "-" ? contName : nat.ContinentDisplayName;

                // Currency at +256
                ulong curPtrVal = Memory.ReadU64((IntPtr)((ulong)nationPtr.ToInt64() + 256));
                // Currency fields are read only through a canonical pointer. The pointer is kept
                // so SaveNationDetails can write the exchange rate, which is the only currency
                // field written back.
                if (IsCanonicalPtr(curPtrVal))
                {
                    IntPtr curBase = (IntPtr)curPtrVal;
                    nat.CurrencyPointer = curBase;
                    nat.Currency.BasePointer = curBase;
                    nat.Currency.CurrencyId = Memory.ReadU32((IntPtr)((ulong)curBase + 12)); // UID at +12
                    nat.Currency.FullName = ReadFMStringFromAddr((IntPtr)((ulong)curBase + 24)); // FullName string at +24
                    nat.Currency.ShortName = ReadFMStringFromAddr((IntPtr)((ulong)curBase + 32)); // ShortName string at +32
                    nat.Currency.Symbol = ReadFMStringFromAddr((IntPtr)((ulong)curBase + 48)); // Symbol string at +48
                    nat.Currency.ExchangeRate = Memory.ReadFloat((IntPtr)((ulong)curBase + 56)); // ExchangeRate at +56
                }

                // Economic Factor at +496
                nat.EconomicFactor = Memory.ReadU8((IntPtr)((ulong)nationPtr.ToInt64() + 496));

                // Nationality at +489, +491, +492, +493 compiled offsets
                nat.YearsToGainNationality = Memory.ReadU8((IntPtr)((ulong)nationPtr.ToInt64() + 493));
                // A gain byte of 0 maps to Accumulative and any other value to Continuous. A
                // development byte of 1 maps to Developed, 2 to Developing, and anything else,
                // including 0, to ThirdWorld.
                byte gainType = Memory.ReadU8((IntPtr)((ulong)nationPtr.ToInt64() + 491));
                nat.GainNationalityType = gainType == 0 ? GainNationalityType.Accumulative : GainNationalityType.Continuous;
                nat.DoesNotAllowDualNationality = Memory.ReadU8((IntPtr)((ulong)nationPtr.ToInt64() + 489)) != 0;
                byte devState = Memory.ReadU8((IntPtr)((ulong)nationPtr.ToInt64() + 492));
                nat.StateOfDevelopment = devState == 1 ? NationDevelopmentState.Developed :
                                         devState == 2 ? NationDevelopmentState.Developing : NationDevelopmentState.ThirdWorld;

                // Secondary Nation Data block (+2140 years, +2148 rating, +2171 finance, +2172 age, +2173 patience, +2174 foreign manager, +1949 importance)
                IntPtr secBase = IntPtr.Zero;
                // The secondary block is the caller's secondaryPtr when it is non-zero, canonical
                // and different from nationPtr. Otherwise it is the pointer at nation +264 if that
                // is canonical and not the nation itself. When neither applies, secondary fields
                // keep their defaults and the rivals come from the defaults table.
                if (secondaryPtr != IntPtr.Zero && secondaryPtr != nationPtr && IsCanonicalPtr((ulong)secondaryPtr.ToInt64()))
                {
                    secBase = secondaryPtr;
                }
                else
                {
                    ulong sp = Memory.ReadU64((IntPtr)((ulong)nationPtr.ToInt64() + 264));
                    if (IsCanonicalPtr(sp) && (long)sp != nationPtr.ToInt64())
                        secBase = (IntPtr)sp;
                }
                nat.SecondaryPointer = secBase;

                if (secBase != IntPtr.Zero)
                {
                    nat.FaFinancialPower = Memory.ReadU8((IntPtr)((ulong)secBase + 2171)); // FA Financial Power
                    nat.MaxYouthAge = Memory.ReadU8((IntPtr)((ulong)secBase + 2172)); // Max Youth Age
                    byte impVal = Memory.ReadU8((IntPtr)((ulong)secBase + 1949)); // GameImportance compiled enum
                    // Bytes 1 to 4 map to the four importance levels, and any other value,
                    // including 0, maps to VeryImportant.
                    nat.GameImportance = impVal == 1 ? NationGameImportance.VeryImportant :
                                         impVal == 2 ? NationGameImportance.Important :
                                         impVal == 3 ? NationGameImportance.Unimportant :
                                         impVal == 4 ? NationGameImportance.Useless : NationGameImportance.VeryImportant;
                    nat.AllowMultipleAssistantManagers = Memory.ReadU8((IntPtr)((ulong)secBase + 2166)) != 0;
                    nat.YearAffiliated = Memory.ReadU16((IntPtr)((ulong)secBase + 2140));
                    nat.YearAffiliatedToFederation = Memory.ReadU16((IntPtr)((ulong)secBase + 2142));
                    nat.YearAssociationFormed = Memory.ReadU16((IntPtr)((ulong)secBase + 2144));
                    nat.ForeignManagerLikelihood = Memory.ReadU8((IntPtr)((ulong)secBase + 2174));
                    nat.FaPatience = Memory.ReadU8((IntPtr)((ulong)secBase + 2173));
                    nat.YouthRating = Memory.ReadU8((IntPtr)((ulong)secBase + 2148));

                    // Attendance block pointer at +176 of secondary base; attendance at +104..+112, colours at +160, +168
                    ulong attPtrVal = Memory.ReadU64((IntPtr)((ulong)secBase + 176));
                    // The attendance pointer is rejected when it equals the nation or secondary
                    // base, so attendance and colour offsets are never applied to those blocks.
                    if (IsCanonicalPtr(attPtrVal) && (long)attPtrVal != nationPtr.ToInt64() && (long)attPtrVal != secBase.ToInt64())
                    {
                        IntPtr attBase = (IntPtr)attPtrVal;
                        nat.AttendancePointer = attBase;
                        nat.Attendance.BasePointer = attBase;
                        nat.Attendance.AverageAttendance = Memory.ReadI32((IntPtr)((ulong)attBase + 104));
                        nat.Attendance.MinimumAttendance = Memory.ReadI32((IntPtr)((ulong)attBase + 108));
                        nat.Attendance.MaximumAttendance = Memory.ReadI32((IntPtr)((ulong)attBase + 112));
                        nat.ForegroundColour = Memory.ReadU32((IntPtr)((ulong)attBase + 160));
                        nat.BackgroundColour = Memory.ReadU32((IntPtr)((ulong)attBase + 168));
                    }

                    // Transfer Values (+424 pointer to an array of 20 uint32s)
                    ulong tvPtr = Memory.ReadU64((IntPtr)((ulong)secBase + 424));
                    if (IsCanonicalPtr(tvPtr) && (long)tvPtr != nationPtr.ToInt64() && (long)tvPtr != secBase.ToInt64())
                    {
                        nat.TransferValuesPointer = (IntPtr)tvPtr;
                        // Twenty 32-bit values are always read at a 4-byte stride, but only
                        // existing TransferValues entries are filled. If the list is shorter, the
                        // extra values are dropped and no entries are created. The stored
                        // addresses are what SaveNationTransferValues writes to.
                        for (int i = 0; i < 20; i++)
                        {
                            IntPtr valAddr = (IntPtr)((ulong)tvPtr + (ulong)i * 4);
                            uint valNumber = Memory.ReadU32(valAddr);
                            if (i < nat.TransferValues.Count)
                            {
                                nat.TransferValues[i].Address = valAddr;
                                nat.TransferValues[i].Value = valNumber;
                            }
                        }
                    }
                }

                // Rivals (secondary base +72, array of 16-byte entries: nation pointer at +0, intensity byte at +12)
                nat.Rivals.Clear();
                bool rivalsLoaded = false;
                if (secBase != IntPtr.Zero)
                {
                    ulong rivalsBegPtr = Memory.ReadU64((IntPtr)(secBase + 72));
                    ulong rivalsEndPtr = Memory.ReadU64((IntPtr)(secBase + 72 + 8));
                    if (IsCanonicalPtr(rivalsBegPtr) && rivalsEndPtr >= rivalsBegPtr && (long)rivalsBegPtr != nationPtr.ToInt64())
                    {
                        // Entries are 16 bytes each, and the count must be 1 to 50. For example, a
                        // 48-byte span gives 3 rivals. The end pointer only needs to be at or
                        // above the begin pointer.
                        int rivCount = (int)((rivalsEndPtr - rivalsBegPtr) / 16);
                        if (rivCount > 0 && rivCount <= 50)
                        {
                            for (int i = 0; i < rivCount; i++)
                            {
                                IntPtr rivNationPtrPtr = (IntPtr)((ulong)rivalsBegPtr + (ulong)i * 16);
                                ulong rivalNationPtr = Memory.ReadU64(rivNationPtrPtr + 0);
                                byte intensity = Memory.ReadU8(rivNationPtrPtr + 12);
                                if (IsCanonicalPtr(rivalNationPtr))
                                {
                                    uint rivUid = Memory.ReadU32((IntPtr)(rivalNationPtr + 12));
                                    if (rivUid == 0)
                                        rivUid = Memory.ReadU32((IntPtr)(rivalNationPtr + 16));

                                    // Self-references are dropped three ways: by matching uid, by
                                    // matching base pointer and, after resolving, by a
                                    // case-insensitive name match.
                                    if (rivUid != nat.Uid)
                                    {
                                        if ((long)rivalNationPtr != nat.BasePointer.ToInt64())
                                        {
                                            string rivalName = ReadNationNameFromPtr(rivalNationPtr, rivUid);
                                            if (string.IsNullOrWhiteSpace(rivalName) && rivUid > 0)
                                            {
                                                rivalName = NationDatabase.GetName(rivUid);
                                            }
                                            if (!string.IsNullOrWhiteSpace(rivalName) && !rivalName.Equals(nat.Name, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Address points at the intensity byte (entry +12),
                                                // so SaveNationRivals writes a single byte there and
                                                // leaves the rival pointer untouched.
                                                nat.Rivals.Add(new NationRivalItem
                                                {
                                                    NationName = rivalName,
                                                    Intensity = intensity,
                                                    Address = rivNationPtrPtr + 12
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            // The flag is set only when at least one entry survived filtering;
                            // otherwise the default rivalries below are used.
                            if (nat.Rivals.Count > 0) rivalsLoaded = true;
                        }
                    }
                }

                // If actual memory heap rivals array was empty/unwritten in this instance, populate with standard reference rivalries
                if (!rivalsLoaded)
                {
                    // Default rivals receive no Address, and SaveNationRivals skips entries whose
                    // Address is zero. Edits to these defaults are therefore never written.
                    var defaults = GetDefaultRivalsForNation(nat.Name, nat.Uid);
                    foreach (var r in defaults)
                    {
                        if (!r.Item1.Equals(nat.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            nat.Rivals.Add(new NationRivalItem
                            {
                                NationName = r.Item1,
                                Intensity = r.Item2
                            });
                        }
                    }
                }

                // Read nation reputation
                int? fifaWorldReputation = NationMemory.ReadCountryReputation(nationPtr, nat.Uid, secBase);
                // The reputation read from memory is used when it is positive, otherwise a default
                // by uid. A positive senior-team reputation, read next, overrides both.
                nat.Reputation = fifaWorldReputation.HasValue && fifaWorldReputation.Value > 0
                    ? fifaWorldReputation.Value
                    : NationMemoryService.GetDefaultReputation(nat.Uid);

                // Read senior national team
                nat.SeniorTeam = NationMemory.ReadNationalTeam(nat.Uid, nat.BasePointer);
                
                // If Senior team has a valid Reputation, use it as the nation's reputation
                if (nat.SeniorTeam != null && nat.SeniorTeam.Reputation > 0)
                {
                    nat.Reputation = nat.SeniorTeam.Reputation;
                }

                // Agreements are reset to a new empty collection here, not read from memory.
                nat.Agreements = new System.Collections.ObjectModel.ObservableCollection<NationAgreement>();

                return nat;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Always writes the primary-block fields, with enums cast to their raw byte. The
        /// secondary, attendance and currency fields are written only when their recorded pointers
        /// are set and distinct from the base blocks. Reputation is written only when positive.
        /// Returns true unless an exception occurs.
        /// </summary>
        public bool SaveNationDetails(Nation nation)
        {
            if (!IsAttached || nation == null || nation.BasePointer == IntPtr.Zero) return false;
            try
            {
                // Economic Factor (+496)
                Memory.WriteU8((IntPtr)((ulong)nation.BasePointer + 496), nation.EconomicFactor);

                // Nationality logic at +493, +491, +489, +492
                Memory.WriteU8((IntPtr)((ulong)nation.BasePointer + 493), nation.YearsToGainNationality);
                Memory.WriteU8((IntPtr)((ulong)nation.BasePointer + 491), (byte)nation.GainNationalityType);
                Memory.WriteU8((IntPtr)((ulong)nation.BasePointer + 489), (byte)(nation.DoesNotAllowDualNationality ? 1 : 0));
                Memory.WriteU8((IntPtr)((ulong)nation.BasePointer + 492), (byte)nation.StateOfDevelopment);

                // Secondary In-Game Data Block
                if (nation.SecondaryPointer != IntPtr.Zero && nation.SecondaryPointer != nation.BasePointer)
                {
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2171), nation.FaFinancialPower);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2172), nation.MaxYouthAge);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 1949), (byte)nation.GameImportance);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2166), (byte)(nation.AllowMultipleAssistantManagers ? 1 : 0));
                    Memory.WriteU16((IntPtr)((ulong)nation.SecondaryPointer + 2140), nation.YearAffiliated);
                    Memory.WriteU16((IntPtr)((ulong)nation.SecondaryPointer + 2142), nation.YearAffiliatedToFederation);
                    Memory.WriteU16((IntPtr)((ulong)nation.SecondaryPointer + 2144), nation.YearAssociationFormed);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2174), nation.ForeignManagerLikelihood);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2173), nation.FaPatience);
                    Memory.WriteU8((IntPtr)((ulong)nation.SecondaryPointer + 2148), nation.YouthRating);
                }

                // Attendance & Colors
                if (nation.AttendancePointer != IntPtr.Zero && nation.AttendancePointer != nation.BasePointer && nation.AttendancePointer != nation.SecondaryPointer)
                {
                    Memory.WriteI32((IntPtr)((ulong)nation.AttendancePointer + 104), nation.Attendance.AverageAttendance);
                    Memory.WriteI32((IntPtr)((ulong)nation.AttendancePointer + 108), nation.Attendance.MinimumAttendance);
                    Memory.WriteI32((IntPtr)((ulong)nation.AttendancePointer + 112), nation.Attendance.MaximumAttendance);
                    Memory.WriteU32((IntPtr)((ulong)nation.AttendancePointer + 160), nation.ForegroundColour);
                    Memory.WriteU32((IntPtr)((ulong)nation.AttendancePointer + 168), nation.BackgroundColour);
                }

                // Currency exchange rate
                if (nation.CurrencyPointer != IntPtr.Zero && nation.CurrencyPointer != nation.BasePointer)
                {
                    Memory.WriteFloat((IntPtr)((ulong)nation.CurrencyPointer + 56), nation.Currency.ExchangeRate);
                }

                if (nation.Reputation > 0)
                {
                    NationMemory.WriteCountryReputation(nation.Reputation, nation.BasePointer, nation.Uid, nation.SecondaryPointer);
                }

                return true;
            }
            catch (Exception) { return false; }
        }

        public bool SaveNationAgreements(Nation nation)
        {
            if (!IsAttached) return false;
            // Delegates to NationMemory once the attach check passes; there is no null check on
            // nation here.
            return NationMemory.SaveNationAgreements(nation);
        }

        /// <summary>
        /// Writes each transfer value to the address ReadNation recorded, skipping zero addresses.
        /// It refuses to run unless ReadNation set a TransferValuesPointer distinct from the nation
        /// base.
        /// </summary>
        public bool SaveNationTransferValues(Nation nation)
        {
            if (!IsAttached || nation == null || nation.TransferValuesPointer == IntPtr.Zero || nation.TransferValuesPointer == nation.BasePointer)
                return false;
            try
            {
                foreach (var tv in nation.TransferValues)
                {
                    if (tv.Address != IntPtr.Zero && tv.Address != nation.BasePointer)
                    {
                        Memory.WriteU32(tv.Address, tv.Value);
                    }
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Writes each rival's intensity as one byte to its recorded address. Default rivals
        /// without an address are skipped, and intensity values are truncated to a byte by the
        /// cast.
        /// </summary>
        public bool SaveNationRivals(Nation nation)
        {
            if (!IsAttached || nation == null) return false;
            try
            {
                foreach (var r in nation.Rivals)
                {
                    if (r.Address != IntPtr.Zero && r.Address != nation.BasePointer)
                    {
                        Memory.WriteU8(r.Address, (byte)r.Intensity);
                    }
                }
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
