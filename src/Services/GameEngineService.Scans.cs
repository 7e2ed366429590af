using FM26Studio.Models;

namespace FM26Studio.Services;

public partial class GameEngineService
{
    /// <summary>
    /// Returns false when not attached, when the player or destination team is zero, when a new
    /// array buffer cannot be allocated, or on any exception; writes made before an exception stay
    /// in place. The source team may be IntPtr.Zero, in which case only the append and pointer
    /// updates happen.
    /// </summary>
    public bool TransferPlayer(IntPtr playerPtr, IntPtr sourceTeamPtr, IntPtr destTeamPtr, IntPtr previousClubPtr)
    {
        if (!IsAttached || playerPtr == IntPtr.Zero || destTeamPtr == IntPtr.Zero)
            return false;

        try
        {
            // The player pointer as a raw 64-bit value, the form in which it is stored in both
            // team arrays and compared against.
            ulong pPtrVal = (ulong)playerPtr.ToInt64();

            // 1. Remove from source team Player array (begin +56, end +64)
            if (sourceTeamPtr != IntPtr.Zero)
            {
                ulong sourceArr = Memory.ReadU64(sourceTeamPtr + 56);
                ulong sourceEnd = Memory.ReadU64(sourceTeamPtr + 64);

                // Only edits the source array when its begin pointer is plausible, the end lies
                // after it and the span is at most 32768 bytes (4096 pointers); otherwise the
                // source is left as it is and the transfer still proceeds to the destination.
                if (sourceArr >= 0x10000 && sourceEnd > sourceArr && sourceEnd - sourceArr <= 32768)
                {
                    // Each slot is one 8-byte pointer, so a 24-byte span gives a count of 3.
                    int sourceCount = (int)((sourceEnd - sourceArr) / 8);
                    var bytes = Memory.ReadBytes((IntPtr)sourceArr, sourceCount * 8);
                    if (bytes != null)
                    {
                        // index stays -1 when the player is not in the source array, and then the
                        // source array is not touched.
                        int index = -1;
                        for (int i = 0; i < sourceCount; i++)
                        {
                            if (BitConverter.ToUInt64(bytes, i * 8) == pPtrVal)
                            {
                                index = i;
                                break;
                            }
                        }

                        if (index != -1)
                        {
                            // Shifts every later slot down by one, reading each from live memory
                            // rather than from the snapshot. Example: count 3 and index 0 copies
                            // slot 1 to 0 and slot 2 to 1, then zeroes slot 2 and moves the end
                            // pointer back 8 bytes so the count becomes 2.
                            for (int i = index; i < sourceCount - 1; i++)
                            {
                                ulong nextPtr = Memory.ReadU64((IntPtr)((long)sourceArr + (i + 1) * 8));
                                Memory.WriteU64((IntPtr)((long)sourceArr + i * 8), nextPtr);
                            }
                            Memory.WriteU64((IntPtr)((long)sourceArr + (sourceCount - 1) * 8), 0);
                            // Moving the end pointer is what shrinks the array; the capacity
                            // pointer at +72 is left unchanged, so the freed slot becomes spare
                            // capacity.
                            Memory.WriteU64(sourceTeamPtr + 64, sourceEnd - 8);
                        }
                    }
                }
            }

            // 2. Add to destination team Player array (begin +56, end +64, capacity end +72)
            ulong destArr = Memory.ReadU64(destTeamPtr + 56);
            ulong destCurrEnd = Memory.ReadU64(destTeamPtr + 64);
            ulong destCapEnd = Memory.ReadU64(destTeamPtr + 72);

            // An implausible begin pointer or an end before begin yields count and capacity 0,
            // which forces the reallocation branch below.
            int destCount = (destArr >= 0x10000 && destCurrEnd >= destArr) ? (int)((destCurrEnd - destArr) / 8) : 0;
            int destCapacity = (destArr >= 0x10000 && destCapEnd >= destArr) ? (int)((destCapEnd - destArr) / 8) : 0;

            bool inArray = false;
            // Scans the destination first so a player already in it is not appended twice; the
            // parent pointer updates still run in that case.
            if (destCount > 0 && destArr != 0)
            {
                var destBytes = Memory.ReadBytes((IntPtr)destArr, destCount * 8);
                if (destBytes != null)
                {
                    for (int i = 0; i < destCount; i++)
                    {
                        if (BitConverter.ToUInt64(destBytes, i * 8) == pPtrVal)
                        {
                            inArray = true;
                            break;
                        }
                    }
                }
            }

            if (!inArray)
            {
                // Appends in place when there is spare capacity: the pointer goes into the slot at
                // the current end and the end advances 8 bytes.
                if (destCount < destCapacity && destCurrEnd != 0)
                {
                    Memory.WriteU64((IntPtr)destCurrEnd, pPtrVal);
                    Memory.WriteU64(destTeamPtr + 64, destCurrEnd + 8);
                }
                else
                {
                    // Grows by 8 slots with a floor of 32: capacity 0 gives 32, capacity 40 gives
                    // 48.
                    int newCapacity = Math.Max(32, destCapacity + 8);
                    IntPtr newDestArr = Memory.Allocate(newCapacity * 8);
                    if (newDestArr == IntPtr.Zero) return false;

                    // Existing entries are copied from a fresh read, so the new buffer keeps their
                    // order with the player added after them.
                    if (destCount > 0 && destArr != 0)
                    {
                        var destBytes = Memory.ReadBytes((IntPtr)destArr, destCount * 8);
                        if (destBytes != null)
                        {
                            Memory.WriteBytes(newDestArr, destBytes);
                        }
                    }

                    IntPtr newPlayerSlot = newDestArr + destCount * 8;
                    Memory.WriteU64(newPlayerSlot, pPtrVal);

                    // End points just past the appended player and capacity end past the whole
                    // buffer: with 5 existing entries and new capacity 32, end is begin + 48 and
                    // capacity end is begin + 256.
                    ulong newArrPtr = (ulong)newDestArr;
                    ulong newCurrEndPtr = newArrPtr + (ulong)(destCount + 1) * 8;
                    ulong newCapEndPtr = newArrPtr + (ulong)newCapacity * 8;

                    // The three fields are written only after the new buffer is filled, so begin,
                    // end and capacity end never describe unwritten slots.
                    Memory.WriteU64(destTeamPtr + 56, newArrPtr);
                    Memory.WriteU64(destTeamPtr + 64, newCurrEndPtr);
                    Memory.WriteU64(destTeamPtr + 72, newCapEndPtr);
                }
            }

            // 3. Update parent pointers
            ulong destPtrVal = (ulong)destTeamPtr.ToInt64();
            // Both +304 and +312 receive the destination team; ScanAllClubsAsync reads +304 as the
            // player's team when counting rosters.
            Memory.WriteU64(playerPtr + 304, destPtrVal);
            Memory.WriteU64(playerPtr + 312, destPtrVal);

            // The field at +912 is only written when a previous club is given; a zero argument
            // leaves its current value.
            if (previousClubPtr != IntPtr.Zero)
            {
                Memory.WriteU64(playerPtr + 912, (ulong)previousClubPtr.ToInt64());
            }

            // 4. Update Contract deferred resource pool
            IntPtr contractBase = playerPtr + 648;
            // The pool pointer is accepted only inside the plausible address window; if neither
            // location holds one, the pool update is skipped and the method still returns true.
            ulong deferredResourcePtr = Memory.ReadU64(contractBase + 168);
            if (deferredResourcePtr < 0x10000 || deferredResourcePtr > 0x7FFFFFFFFFFF)
            {
                deferredResourcePtr = Memory.ReadU64(playerPtr + 816);
            }

            if (deferredResourcePtr >= 0x10000 && deferredResourcePtr <= 0x7FFFFFFFFFFF)
            {
                IntPtr poolPtr = (IntPtr)deferredResourcePtr;
                // Writes the destination team into offsets 16 and 24 of the pool object.
                Memory.WriteU64(poolPtr + 16, destPtrVal);
                Memory.WriteU64(poolPtr + 24, destPtrVal);
            }

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// The optional player list only feeds the roster counts; without it every PlayerCount is 0.
    /// Results are sorted by reputation descending, then by name.
    /// </summary>
    public async Task<List<ClubSearchResultItem>> ScanAllClubsAsync(IReadOnlyList<Player>? allPlayers = null)
    {
        return await Task.Run(() =>
        {
            var results = new List<ClubSearchResultItem>();
            if (!IsAttached || ModuleBase == IntPtr.Zero) return results;

            try
            {
                // The team array's begin and end pointers are stored at a fixed offset from the
                // module base, 8 bytes apart.
                ulong g_TeamsMasterPtr = (ulong)(ModuleBase.ToInt64() + 82090032L);
                ulong arrStart = Memory.ReadU64((IntPtr)g_TeamsMasterPtr);
                ulong arrEnd   = Memory.ReadU64((IntPtr)(g_TeamsMasterPtr + 8));

                if (arrStart < 0x10000 || arrEnd <= arrStart)
                    return results;

                long size = (long)(arrEnd - arrStart);
                int capacity = (int)(size / 8);
                // Rejects an empty span and caps the read at 100000 pointers (800000 bytes).
                if (capacity <= 0 || capacity > 100000)
                    return results;

                byte[]? arrBytes = Memory.ReadBytes((IntPtr)arrStart, (int)size);
                if (arrBytes == null)
                    return results;

                // Build map of BasePointer -> PlayerCount from loaded Players
                var clubPlayerCount = new Dictionary<IntPtr, int>();
                // Follows each player's team pointer at +304, then the team's club pointer at +48,
                // and counts players per club address; those addresses are matched against the
                // club base pointers found below.
                if (allPlayers != null)
                {
                    foreach (var p in allPlayers)
                    {
                        if (p.BasePointer != IntPtr.Zero)
                        {
                            ulong teamPtrVal = Memory.ReadU64(p.BasePointer + 0x130); // Team pointer offset (304)
                            if (teamPtrVal >= 0x10000 && teamPtrVal <= 0x7FFFFFFFFFFF)
                            {
                                ulong clubPtrVal = Memory.ReadU64((IntPtr)(teamPtrVal + 0x30)); // Club pointer offset (48)
                                if (clubPtrVal >= 0x10000 && clubPtrVal <= 0x7FFFFFFFFFFF)
                                {
                                    var clubPtr = (IntPtr)clubPtrVal;
                                    clubPlayerCount[clubPtr] = clubPlayerCount.GetValueOrDefault(clubPtr, 0) + 1;
                                }
                            }
                        }
                    }
                }

                // ─── Multi-pass fast array range scanner ──────────────────────────
                // Pass 1: Collect all valid pointer values in the array
                ulong klassClub = (ulong)(ModuleBase.ToInt64() + 72066328L);
                // Pass 1 keeps an array entry only when it is a plausible address and the 8 bytes
                // it points to equal the module-relative value in klassClub; each entry costs one
                // extra memory read.
                var candidateValues = new HashSet<ulong>();

                for (int i = 0; i < capacity; i++)
                {
                    int off = i * 8;
                    ulong val = BitConverter.ToUInt64(arrBytes, off);
                    if (val < 0x10000 || val > 0x7FFFFFFFFFFF)
                        continue;

                    ulong vtbl = Memory.ReadU64((IntPtr)val);
                    if (vtbl != klassClub)
                        continue;

                    candidateValues.Add(val);
                }

                // Pass 2: Expand ranges - find continuous blocks of 736-byte spaced clubs
                var expandedCandidates = new HashSet<ulong>(candidateValues);

                // Club objects sit in blocks 736 bytes apart, so each hit is extended both ways
                // while the neighbour starts with the same 8-byte value. A walk stops at the first
                // mismatch or at an address already in the set, so two hits in one block do not
                // walk it twice and every address appears once.
                foreach (ulong val in candidateValues)
                {
                    // Scan backwards by structure size (736 bytes)
                    ulong backOffset = val;
                    while (true)
                    {
                        ulong nextBack = backOffset - 736;
                        ulong vt = Memory.ReadU64((IntPtr)nextBack);
                        if (vt != klassClub)
                            break;

                        if (!expandedCandidates.Contains(nextBack))
                        {
                            expandedCandidates.Add(nextBack);
                            backOffset = nextBack;
                        }
                        else 
                        {
                            break;
                        }
                    }

                    // Scan forwards by structure size (736 bytes)
                    ulong forwardOffset = val;
                    while (true)
                    {
                        ulong nextFwd = forwardOffset + 736;
                        ulong vt = Memory.ReadU64((IntPtr)nextFwd);
                        if (vt != klassClub)
                            break;

                        if (!expandedCandidates.Contains(nextFwd))
                        {
                            expandedCandidates.Add(nextFwd);
                            forwardOffset = nextFwd;
                        }
                        else 
                        {
                            break;
                        }
                    }
                }

                // Pass 3: Collect all found club addresses
                var allFoundList = expandedCandidates.ToList();

                // Pass 4: Read the details of each club
                var clubsList = new List<ClubSearchResultItem>();

                // i is the position in the found list, whose order comes from the hash set, so the
                // "Club (Row i)" fallback name is not a team-array index.
                for (int i = 0; i < allFoundList.Count; i++)
                {
                    ulong basePtrVal = allFoundList[i];

                    // Safeguard: Prevent duplicates in results if any clustered ranges overlap
                    bool exists = false;
                    foreach (var c in results)
                    {
                        if ((ulong)c.BasePointer == basePtrVal)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (exists) continue;

                    // Read name: try +192 then +200
                    string clubName = Memory.ReadSubObjectString(basePtrVal + 192);
                    if (string.IsNullOrEmpty(clubName))
                        clubName = Memory.ReadSubObjectString(basePtrVal + 200);

                    // Fallback for clubs without a readable name: format UID as name
                    if (string.IsNullOrWhiteSpace(clubName) || clubName.Contains('\uFFFD'))
                    {
                        // The UID at +12 is used unless it is 0 or above 2500000000, in which case
                        // +16 is read; this fallback name only appears when both name slots give
                        // an empty or blank string or one containing U+FFFD.
                        uint tempUid = Memory.ReadU32((IntPtr)(basePtrVal + 12));
                        if (tempUid == 0 || tempUid > 2500000000)
                        {
                            tempUid = Memory.ReadU32((IntPtr)(basePtrVal + 16));
                        }
                        if (tempUid > 0)
                        {
                            clubName = $"Club #{tempUid}";
                        }
                        else
                        {
                            clubName = $"Club (Row {i})";
                        }
                    }

                    // Gender flag at +185 = 1 means women's club
                    bool isFemale = Memory.ReadU8((IntPtr)(basePtrVal + 185)) == 1;
                    // Only a byte value of exactly 1 marks the club; any other value counts as not
                    // female.
                    if (isFemale)
                    {
                        clubName = $"{clubName} (Women)";
                    }

                    // Resolve team pointer (club+24)
                    ulong clubTeamPtrVal = Memory.ReadU64((IntPtr)(basePtrVal + 24));
                    // club+24 holds a pointer to a slot that holds the team pointer, so two reads
                    // are needed; either step failing the address check gives a TeamPointer of
                    // zero, which also disables the reputation read.
                    ulong resolvedTeamPtr = (clubTeamPtrVal >= 65536 && clubTeamPtrVal <= 0x7FFFFFFFFFFF) 
                                            ? Memory.ReadU64((IntPtr)clubTeamPtrVal) 
                                            : 0;
                    if (resolvedTeamPtr < 65536 || resolvedTeamPtr > 0x7FFFFFFFFFFF)
                    {
                        resolvedTeamPtr = 0;
                    }

                    // player count
                    int roster = clubPlayerCount.GetValueOrDefault((IntPtr)basePtrVal, 0);

                    // UID from +12
                    uint uid = Memory.ReadU32((IntPtr)(basePtrVal + 12));
                    // Same UID rule as the fallback name: +12 first, +16 when +12 is 0 or above
                    // 2500000000.
                    if (uid == 0 || uid > 2500000000)
                    {
                        uid = Memory.ReadU32((IntPtr)(basePtrVal + 16));
                    }

                    // Current reputation at team+168
                    short reputation = 0;
                    if (resolvedTeamPtr > 0)
                    {
                        ushort currentRep = Memory.ReadU16((IntPtr)(resolvedTeamPtr + 168));
                        // Values outside 1..10000 leave reputation at 0, which sorts such clubs
                        // last.
                        if (currentRep > 0 && currentRep <= 10000)
                            reputation = (short)currentRep;
                    }

                    results.Add(new ClubSearchResultItem
                    {
                        ClubName = clubName,
                        PlayerCount = roster,
                        Reputation = reputation,
                        Uid = uid,
                        BasePointer = (IntPtr)basePtrVal,
                        TeamPointer = (IntPtr)resolvedTeamPtr,
                        IsFemale = isFemale
                    });
                }
            }
            catch (Exception ex)
            {
            }

            // Runs after the catch too, so clubs read before an exception are still returned
            // sorted.
            return results.OrderByDescending(c => c.Reputation).ThenBy(c => c.ClubName).ToList();
        });
    }

    /// <summary>
    /// Depends on the club rows from ScanAllClubsAsync; with a null or empty list nothing is
    /// scanned, national teams included. Results are sorted by total capacity descending, then by
    /// name.
    /// </summary>
    public async Task<List<StadiumSearchResultItem>> ScanAllStadiumsAsync(IReadOnlyList<ClubSearchResultItem> allClubs)
    {
        return await Task.Run(() =>
        {
            var results = new List<StadiumSearchResultItem>();
            if (!IsAttached || allClubs == null || allClubs.Count == 0) return results;

            try
            {
                // ─── 1. Rapidly extract unique stadium memory addresses from clubs ───
                // vftable address of the Stadium class
                ulong masterTable = (ulong)(ModuleBase.ToInt64() + 73139192L);

                var uniqueStadiums = new HashSet<ulong>();
                // Maps a stadium address to the first owner name and address recorded for it;
                // TryAdd keeps that first entry, so a club's own slot at +792 wins over its team
                // slot and over any national team.
                var stadiumToClub = new Dictionary<IntPtr, (string Name, IntPtr Address)>();

                foreach (var club in allClubs)
                {
                    // Resolve team pointer from club+24 if missing
                    IntPtr teamPtrAddr = club.TeamPointer;
                    // Club rows with no resolved team pointer get the same two-step club+24 lookup
                    // that ScanAllClubsAsync uses.
                    if (teamPtrAddr == IntPtr.Zero && club.BasePointer != IntPtr.Zero)
                    {
                        ulong tPtrVal = Memory.ReadU64(club.BasePointer + 24);
                        if (tPtrVal >= 0x10000 && tPtrVal <= 0x7FFFFFFFFFFF)
                        {
                            ulong tObj = Memory.ReadU64((IntPtr)tPtrVal);
                            if (tObj >= 0x10000 && tObj <= 0x7FFFFFFFFFFF)
                            {
                                teamPtrAddr = (IntPtr)tObj;
                            }
                        }
                    }

                    // Check top-level club stadium slot at +792
                    if (club.BasePointer != IntPtr.Zero)
                    {
                        ulong clubStadiumObjectPtr = Memory.ReadU64(club.BasePointer + 792);
                        if (clubStadiumObjectPtr >= 0x10000 && clubStadiumObjectPtr <= 0x7FFFFFFFFFFF)
                        {
                            ulong vtbl = Memory.ReadU64((IntPtr)clubStadiumObjectPtr);
                            if (vtbl == masterTable)
                            {
                                uniqueStadiums.Add(clubStadiumObjectPtr);
                                stadiumToClub.TryAdd((IntPtr)clubStadiumObjectPtr, (club.ClubName, club.BasePointer));
                            }
                        }
                    }

                    if (teamPtrAddr != IntPtr.Zero)
                    {
                        // Team embedded stadium slot (+120)
                        ulong teamStadiumObjectPtr = Memory.ReadU64(teamPtrAddr + 0x78); // team+120
                        if (teamStadiumObjectPtr >= 0x10000 && teamStadiumObjectPtr <= 0x7FFFFFFFFFFF)
                        {
                            ulong vtbl = Memory.ReadU64((IntPtr)teamStadiumObjectPtr);
                            if (vtbl == masterTable)
                            {
                                uniqueStadiums.Add(teamStadiumObjectPtr);
                                stadiumToClub.TryAdd((IntPtr)teamStadiumObjectPtr, (club.ClubName, club.BasePointer));
                            }
                        }
                    }
                }

                // Rapidly index national team stadiums
                try
                {
                    // Indexing must happen before the indexed teams are read. The inner try keeps
                    // a failure here from discarding the club stadiums already collected.
                    NationMemory.EnsureNationalTeamsIndexed();
                    var nationalTeams = NationMemory.GetIndexedNationalTeams();
                    foreach (var kv in nationalTeams)
                    {
                        uint nationId = kv.Key;
                        IntPtr teamPtr = kv.Value;
                        
                        if (teamPtr != IntPtr.Zero)
                        {
                            ulong teamStadiumObjectPtr = Memory.ReadU64(teamPtr + 0x78); // team+120
                            if (teamStadiumObjectPtr >= 0x10000 && teamStadiumObjectPtr <= 0x7FFFFFFFFFFF)
                            {
                                ulong vtbl = Memory.ReadU64((IntPtr)teamStadiumObjectPtr);
                                if (vtbl == masterTable)
                                {
                                    uniqueStadiums.Add(teamStadiumObjectPtr);
                                    string nationName = NationDatabase.GetName(nationId);
                                    // A national stadium without a known nation name still enters
                                    // the scan, but gets no owner entry and so shows "-" as club.
                                    if (!string.IsNullOrWhiteSpace(nationName))
                                    {
                                        stadiumToClub.TryAdd((IntPtr)teamStadiumObjectPtr, (nationName, teamPtr));
                                    }
                                }
                            }
                        }
                    }
                }
                catch {}

                // ─── 2. Backward & Forward proximity block expansion ─────────────────────
                // Stadium objects are laid out 192 bytes apart
                var expandedStadiums = new HashSet<ulong>(uniqueStadiums);
                // Same block expansion as for clubs with a 192-byte stride; HashSet.Add returning
                // false stops a walk at an address already found, so a block is not walked twice.
                foreach (ulong val in uniqueStadiums)
                {
                    ulong backOffset = val;
                    while (true)
                    {
                        ulong nextBack = backOffset - 192;
                        ulong vt = Memory.ReadU64((IntPtr)nextBack);
                        if (vt != masterTable) break;
                        if (expandedStadiums.Add(nextBack)) backOffset = nextBack;
                        else break;
                    }

                    ulong forwardOffset = val;
                    while (true)
                    {
                        ulong nextFwd = forwardOffset + 192;
                        ulong vt = Memory.ReadU64((IntPtr)nextFwd);
                        if (vt != masterTable) break;
                        if (expandedStadiums.Add(nextFwd)) forwardOffset = nextFwd;
                        else break;
                    }
                }

                // ─── 3. Multi-Threaded Parallel Metadata Parsing ───
                var validStadiumsList = expandedStadiums.ToList();
                // One slot per candidate lets each parallel iteration write only its own index
                // without locking; the dictionary is only read inside the loop. Slots left null
                // are skipped afterwards.
                var parsedStadiums = new StadiumSearchResultItem?[validStadiumsList.Count];

                System.Threading.Tasks.Parallel.For(0, validStadiumsList.Count, 
                    new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, i =>
                {
                    ulong bptr = validStadiumsList[i];
                    uint st_uid = Memory.ReadU32((IntPtr)(bptr + 8));
                    // Entries whose UID at +8 is all ones or 30000 and above are dropped.
                    if (st_uid == 0xFFFFFFFF || st_uid >= 30000) return;

                    string stadName = ReadStadiumNameFromPtr(bptr);
                    // U+FFFD appears when decoded bytes are not valid UTF-8, so such names are
                    // dropped along with empty ones.
                    if (string.IsNullOrWhiteSpace(stadName) || stadName.Contains('\uFFFD'))
                    {
                        return;
                    }

                    var capBytes = Memory.ReadBytes((IntPtr)(bptr + 124), 4);
                    // Capacities are 32-bit signed values at +124 (total) and +128 (seating); a
                    // failed or short read gives 0.
                    int totalCap = (capBytes != null && capBytes.Length == 4) ? BitConverter.ToInt32(capBytes, 0) : 0;
                    var seatBytes = Memory.ReadBytes((IntPtr)(bptr + 128), 4);
                    int seatCap = (seatBytes != null && seatBytes.Length == 4) ? BitConverter.ToInt32(seatBytes, 0) : 0;

                    // A stadium found only through block expansion has no owner entry, so clubInfo
                    // stays default: the club shows as "-" and ClubBasePointer is zero.
                    stadiumToClub.TryGetValue((IntPtr)bptr, out var clubInfo);

                    parsedStadiums[i] = new StadiumSearchResultItem
                    {
                        Name = stadName,
                        ClubName = !string.IsNullOrWhiteSpace(clubInfo.Name) ? clubInfo.Name : "-",
                        TotalCapacity = totalCap,
                        SeatingCapacity = seatCap,
                        Address = (IntPtr)bptr,
                        ClubBasePointer = clubInfo.Address
                    };
                });

                for (int i = 0; i < parsedStadiums.Length; i++)
                {
                    var s = parsedStadiums[i];
                    if (s != null) results.Add(s);
                }
            }
            catch {}

            // Runs after the catch, so stadiums parsed before an exception are still returned.
            return results.OrderByDescending(s => s.TotalCapacity).ThenBy(s => s.Name).ToList();
        });
    }

    /// <summary>
    /// Returns an empty string when the stadium address or its name pointer at +64 fails the
    /// address check, when the length cannot be read, or when the length is not 1 to 127.
    /// </summary>
    public string ReadStadiumNameFromPtr(ulong stadiumStructPtr)
    {
        if (stadiumStructPtr <= 65536 || stadiumStructPtr > 0x7FFFFFFFFFFF)
            return string.Empty;

        // Name string pointer at stadium+64
        ulong strPtrVal = Memory.ReadU64((IntPtr)(stadiumStructPtr + 64));
        if (strPtrVal <= 65536 || strPtrVal > 0x7FFFFFFFFFFF)
            return string.Empty;

        byte[]? rawLenBytes = Memory.ReadBytes((IntPtr)strPtrVal, 4);
        if (rawLenBytes == null || rawLenBytes.Length != 4)
            return string.Empty;

        // The string is length-prefixed: a 32-bit length followed by that many UTF-8 bytes, so a
        // length of 12 reads bytes 4 through 15 of the string object.
        int rawLen = BitConverter.ToInt32(rawLenBytes, 0);
        if (rawLen > 0 && rawLen < 128)
        {
            byte[]? strBytes = Memory.ReadBytes((IntPtr)(strPtrVal + 4), rawLen);
            if (strBytes != null)
            {
                // Trim removes surrounding whitespace, so a name of only spaces comes back empty.
                return System.Text.Encoding.UTF8.GetString(strBytes).Trim();
            }
        }

        return string.Empty;
    }

    // ─── Staff master list ──────────────────────────────────────────────

    public async Task<List<StaffMember>> ScanAllStaffAsync()
    {
        // The staff array's begin and end pointers are read from two fixed module offsets 8 bytes
        // apart, with the same size limits as the team array in ScanAllClubsAsync.
        return await Task.Run(() =>
        {
            var results = new List<StaffMember>();
            if (!IsAttached || ModuleBase == IntPtr.Zero) return results;

            try
            {
                ulong staffMasterPtr = Memory.ReadU64((IntPtr)(ModuleBase + 82089664L));
                ulong arrEnd = Memory.ReadU64((IntPtr)(ModuleBase + 82089672L));

                if (staffMasterPtr < 0x10000 || arrEnd <= staffMasterPtr)
                    return results;

                long size = (long)(arrEnd - staffMasterPtr);
                int capacity = (int)(size / 8);
                if (capacity <= 0 || capacity > 100000)
                    return results;

                byte[]? arrBytes = Memory.ReadBytes((IntPtr)staffMasterPtr, (int)size);
                if (arrBytes == null) return results;

                // One resolver is created per scan and reused for every staff entry that needs a
                // name fallback.
                var resolver = new Core.FMNameResolver(Memory);

                // Walk all valid Staff object pointers
                for (int i = 0; i < capacity; i++)
                {
                    ulong val = BitConverter.ToUInt64(arrBytes, i * 8);
                    if (val < 0x10000 || val > 0x7FFFFFFFFFFF) continue;

                    IntPtr staffBase = new IntPtr((long)val);
                    // Identity, names, birth data, gender and contract are read relative to the
                    // block at staff+256; CA and PA are read from the staff base itself.
                    IntPtr personPtr = staffBase + 256; // Person sub-object

                    // Read Int32 RowId properties
                    int rowId = (int)Memory.ReadU32(personPtr + 8);
                    // UID falls back from person+12 to person+20, then to the row id at person+8
                    // when both are 0 or above 2500000000.
                    uint uidU32 = Memory.ReadU32(personPtr + 12);
                    if (uidU32 == 0 || uidU32 > 2500000000)
                    {
                        uidU32 = Memory.ReadU32(personPtr + 20);
                        if (uidU32 == 0 || uidU32 > 2500000000)
                            uidU32 = (uint)rowId;
                    }
                    int uid = (int)uidU32;

                    string firstName = Memory.ReadSubObjectString(Memory.ReadU64(personPtr + 80));
                    string lastName  = Memory.ReadSubObjectString(Memory.ReadU64(personPtr + 88));
                    // The names are joined only when both are non-empty; a first name alone is
                    // dropped and the last name, possibly empty, is used.
                    string fullName  = !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName)
                                       ? $"{firstName} {lastName}"
                                       : lastName;

                    if (string.IsNullOrWhiteSpace(fullName))
                    {
                        // Fallback: use Player Name resolver
                        fullName = resolver.GetPersonName(personPtr);
                        // A resolver result starting with "Player #" is treated as no name and
                        // replaced by "Staff #" plus the UID, so fullName is never blank after
                        // this block.
                        if (string.IsNullOrWhiteSpace(fullName) || fullName.StartsWith("Player #"))
                            fullName = $"Staff #{uid}";
                    }

                    // Read Cols 218 (CA) and 220 (PA)
                    ushort ca = Memory.ReadU16(staffBase + 218);
                    ushort pa = Memory.ReadU16(staffBase + 220);

                    // Read Age (use consistent resolver logic)
                    int age = 0;
                    // The 32-bit value at person+136 carries the birth year in its upper 16 bits;
                    // a year between 1930 and the fixed reference year gives age as reference year
                    // minus birth year. Zero and all-ones values are skipped.
                    uint dobEncoded32 = Memory.ReadU32(personPtr + 136);
                    if (dobEncoded32 != 0 && dobEncoded32 != 0xFFFFFFFF)
                    {
                        uint dobYear32 = dobEncoded32 >> 16;
                        if (dobYear32 >= 1930 && dobYear32 <= 2026)
                            age = 2026 - (int)dobYear32;
                    }
                    // If that gives no age, 16-bit years at person+46 and then person+22 are
                    // tried, accepting only 1930 to 2015.
                    if (age == 0)
                    {
                        ushort dobEncoded16 = Memory.ReadU16(personPtr + 46);
                        if (dobEncoded16 < 1930 || dobEncoded16 > 2015)
                            dobEncoded16 = Memory.ReadU16(personPtr + 22);

                        if (dobEncoded16 >= 1930 && dobEncoded16 <= 2015)
                            age = 2026 - (int)dobEncoded16;
                    }

                    // Filter out non-staff entries (pool/template objects in the master array)
                    if (string.IsNullOrWhiteSpace(fullName))
                        continue;

                    // Entries with neither name part and no age are skipped even when the resolver
                    // supplied a name.
                    if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName) && age == 0)
                        continue;

                    // Read Gender flag at Person+25 (0x10 = Female)
                    bool isFemale = (Memory.ReadU8(personPtr + 25) & 0x10) != 0;

                    // Read Role/UserDefinedPosition at Contract+38
                    ulong contractPtr = Memory.ReadU64(personPtr + 168);
                    // The role code comes from contract+38 when the contract pointer is plausible;
                    // when it is not, or that byte is 0, it comes from person+144.
                    byte userDefinedPosition = 0;
                    if (contractPtr >= 65536 && contractPtr <= 0x7FFFFFFFFFFF)
                    {
                        userDefinedPosition = Memory.ReadU8((IntPtr)(contractPtr + 38));
                    }
                    // Fallback to Person+144 (0x90)
                    if (userDefinedPosition == 0)
                    {
                        userDefinedPosition = Memory.ReadU8(personPtr + 144);
                    }

                    string role = Core.FMNameResolver.ResolveStaffRole(userDefinedPosition);
                    // Unresolved codes, "-" and blanks become the generic "Staff".
                    if (role.StartsWith("Staff Role") || role == "-" || string.IsNullOrWhiteSpace(role))
                        role = "Staff";

                    // Club name via the contract's team
                    string club = "";
                    // Follows contract+16 to the team and team+48 to the club, then reads the club
                    // name from +192 or +200 as ScanAllClubsAsync does; any failed address check
                    // leaves the name empty.
                    if (contractPtr >= 65536 && contractPtr <= 0x7FFFFFFFFFFF)
                    {
                        ulong teamContainerPtr = Memory.ReadU64((IntPtr)(contractPtr + 16));
                        if (teamContainerPtr >= 65536 && teamContainerPtr <= 0x7FFFFFFFFFFF)
                        {
                            ulong clubPtr = Memory.ReadU64((IntPtr)(teamContainerPtr + 48));
                            if (clubPtr >= 65536 && clubPtr <= 0x7FFFFFFFFFFF)
                            {
                                club = Memory.ReadSubObjectString(clubPtr + 192);
                                if (string.IsNullOrEmpty(club))
                                    club = Memory.ReadSubObjectString(clubPtr + 200);
                            }
                        }
                    }

                    // Read nationalities
                    var nations = ReadAllPersonNationalities(personPtr);
                    // The second item of each nationality entry is joined with commas, or "-" is
                    // shown when none are read.
                    string nationDisplay = nations.Count > 0
                        ? string.Join(", ", nations.Select(n => n.Item2))
                        : "-";

                    results.Add(new StaffMember
                    {
                        Address            = staffBase,    // CA/PA are read from the Staff Base
                        StaffBaseAddress   = staffBase,
                        PersonAddress     = personPtr,
                        RowId             = rowId,
                        Uid               = uid,
                        FullName          = fullName,
                        Role              = role,
                        ClubName          = club,
                        Age               = age,
                        Nationality       = nationDisplay,
                        Ca                = ca,
                        Pa                = pa,
                        IsFemale          = isFemale
                    });
                }
            }
            catch (Exception ex)
            {
            }

            // Returned unsorted in array order, including entries read before any exception.
            return results;
        });
    }
}
