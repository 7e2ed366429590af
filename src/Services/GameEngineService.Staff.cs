/*
 * Reads club staff, managers and nationalities out of an attached game process's memory, and
 * writes a club's identity fields back into it. Each reader follows a club, team or person pointer
 * through fixed offsets. Every pointer it reads is checked against the 0x10000–0x7FFFFFFFFFFF
 * window before use. Each result is assembled into a StaffMember. The list readers share the same
 * per-person decoding: UID fallback, name fallback, role byte, packed birth year and nationality
 * pointer. On failure they return empty lists or null rather than throwing. FindHumanManager and
 * ReadHumanManagerFromPerson record the staff base they resolve in CachedHumanStaffBase, shared
 * state that later reads can use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services;

public partial class GameEngineService
{
    // ─── Persist the user's edit of club identity fields ────────────────────
    // Name and Short Name live at +192 / +200 on the club root. The nickname
    // and colours sit in the sub-object at +176; the six-letter abbreviation
    // and the ownership type (+289) sit in the sub-object at +256.
    //
    // Each write is gated on the corresponding param being true AND on the
    // value actually differing from what is currently in memory.
    //
    // Every write is wrapped in a try/catch — if any sub-pointer hop fails
    // at write time, we silently skip rather than propagate the error.
    public void SaveClubIdentityDetails(Club club, bool writeName = true,
        bool writeShortName = true, bool writeNickname = true,
        bool writeSixLetter = true, bool writeColors = true,
        bool writeOwnership = true)
    {
        // An unattached engine, a null club or a zero base pointer means there is nothing to write
        // to, so the call does nothing.
        if (!IsAttached || club == null || club.BasePointer == IntPtr.Zero)
            return;

        // A single try covers all three steps, so an exception at any step also skips every write
        // that comes after it.
        try
        {
            // 1) Root Name + Short Name at +192 / +200 on the Club root.
            string existingName = Memory.ReadSubObjectString(
                (ulong)(club.BasePointer.ToInt64() + 192));
            // A write needs a non-empty string already in memory, so a blank in-memory field is
            // never filled in. A whitespace-only edit is ignored, and an identical value costs no
            // write.
            if (writeName
                && !string.IsNullOrEmpty(existingName)
                && !string.IsNullOrWhiteSpace(club.Name)
                && !string.Equals(club.Name, existingName, StringComparison.Ordinal))
            {
                // The root field is handed over as an address (base+192) to WriteSubObjectString,
                // which decides how the string object there is updated.
                Memory.WriteSubObjectString(
                    (ulong)(club.BasePointer.ToInt64() + 192), club.Name);
            }

            // The short name is read even when writeShortName is false, because the read happens
            // before the flag check.
            string existingShort = Memory.ReadSubObjectString(
                (ulong)(club.BasePointer.ToInt64() + 200));
            if (writeShortName
                && !string.IsNullOrEmpty(existingShort)
                && !string.IsNullOrWhiteSpace(club.ShortName)
                && !string.Equals(club.ShortName, existingShort, StringComparison.Ordinal))
            {
                Memory.WriteSubObjectString(
                    (ulong)(club.BasePointer.ToInt64() + 200), club.ShortName);
            }

            // 2) Nickname + Colors via the sub@176 hop.
            ulong nickSub = Memory.ReadU64(club.BasePointer + 176);
            // A sub-pointer outside the plausible address window skips nickname and colours
            // together, since both live in this sub-object.
            if (nickSub is >= 0x10000 and <= 0x7FFFFFFFFFFF)
            {
                // The nickname string sits 144 bytes into the sub-object reached through club+176.
                string existingNick = Memory.ReadSubObjectString(nickSub + 144);
                if (writeNickname
                    && !string.IsNullOrEmpty(existingNick)
                    && !string.IsNullOrWhiteSpace(club.Nickname)
                    && !string.Equals(club.Nickname, existingNick, StringComparison.Ordinal))
                {
                    Memory.WriteSubObjectString(nickSub + 144, club.Nickname);
                }

                // Colors live in the same sub-object (+160 secondary,
                // +168 primary). Only write when the value actually changed.
                if (writeColors && club.PrimaryColorRaw != 0
                    && Memory.ReadU32((IntPtr)(nickSub + 168)) != club.PrimaryColorRaw)
                {
                    Memory.WriteU32((IntPtr)(nickSub + 168), club.PrimaryColorRaw);
                }
                // The secondary colour is compared and written on its own, so changing only one
                // colour writes only one field.
                if (writeColors && club.SecondaryColorRaw != 0
                    && Memory.ReadU32((IntPtr)(nickSub + 160)) != club.SecondaryColorRaw)
                {
                    Memory.WriteU32((IntPtr)(nickSub + 160), club.SecondaryColorRaw);
                }
            }

            // 3) Six-letter code + Ownership Type via the +256 sub-object.
            ulong abbrevSub = Memory.ReadU64(club.BasePointer + 256);
            // Same window check as above; if it fails, neither the abbreviation nor the ownership
            // byte is touched.
            if (abbrevSub is >= 0x10000 and <= 0x7FFFFFFFFFFF)
            {
                // Unlike the nickname, the abbreviation string is read at offset 0 of the +256
                // sub-object.
                string existingAbbrev = Memory.ReadSubObjectString(abbrevSub);
                if (writeSixLetter
                    && !string.IsNullOrEmpty(existingAbbrev)
                    && !string.IsNullOrWhiteSpace(club.SixLetterName)
                    && !string.Equals(club.SixLetterName, existingAbbrev, StringComparison.Ordinal))
                {
                    Memory.WriteSubObjectString(abbrevSub, club.SixLetterName);
                }

                // Ownership is a single byte at +289 in the same sub-object.
                byte existingOwnership = Memory.ReadU8((IntPtr)(abbrevSub + 289));
                // There is no zero or empty guard here, unlike the string fields, so any differing
                // OwnershipType value, including 0, is written.
                if (writeOwnership
                    && existingOwnership != club.OwnershipType)
                {
                    Memory.WriteU8((IntPtr)(abbrevSub + 289), club.OwnershipType);
                }
            }
        }
        catch (Exception ex)
        {
            // Memory write blocked or sub-pointer shifted — never let a
            // bad write propagate up and freeze the UI mid-Save Club.
            System.Diagnostics.Debug.WriteLine(
                $"[{DateTime.Now:HH:mm:ss}] SaveClubIdentityDetails failed: {ex.Message}");
        }
    }
    /// <summary>
    /// Returns the board as StaffMembers read from the pointer vector whose header is reached
    /// through club+272. The Director of Football from club+328 is appended if not already listed.
    /// An empty list means not attached, no board vector, or a failure.
    /// </summary>
    public List<StaffMember> ReadClubBoardMembers(IntPtr clubPtr)
    {
        var board = new List<StaffMember>();
        if (!IsAttached || clubPtr == IntPtr.Zero)
            return board;

        try
        {
            // club+272 holds a pointer to a begin/end pair, not the pair itself; ReadStaffVector
            // reads begin/end directly off the club instead.
            ulong headPtr = Memory.ReadU64(clubPtr + 272);
            if (headPtr < 0x10000 || headPtr > 0x7FFFFFFFFFFF)
                return board;

            ulong begin = Memory.ReadU64((IntPtr)headPtr);
            ulong end = Memory.ReadU64((IntPtr)headPtr + 8);

            // An empty or reversed range yields an empty board.
            if (begin == 0 || end <= begin)
                return board;

            long size = (long)(end - begin);
            // Each slot is an 8-byte pointer, so a 40-byte span gives count 5.
            int count = (int)(size / 8);

            // Counts above 100 are treated as a bad read and abandon the whole board rather than
            // truncating it.
            if (count <= 0 || count > 100)
            {
                System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadClubBoardMembers: Invalid count {count}");
                return board;
            }

            // The whole pointer vector is fetched in one read and then decoded from the local
            // buffer.
            byte[]? vector = Memory.ReadBytes((IntPtr)begin, (int)size);
            if (vector == null)
            {
                System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadClubBoardMembers: Failed to read staff vector");
                return board;
            }

            var resolver = new FMNameResolver(Memory);
            for (int i = 0; i < count; i++)
            {
                ulong staffPtrVal = BitConverter.ToUInt64(vector, i * 8);

                // Slots holding implausible pointers are skipped individually; the rest of the
                // vector is still read.
                if (!(staffPtrVal >= 0x10000 && staffPtrVal <= 0x7FFFFFFFFFFF))
                    continue;

                IntPtr staffBase = (IntPtr)staffPtrVal;
                // The person record is taken to start 256 bytes into the staff object, and every
                // person field below is relative to it.
                IntPtr person = (IntPtr)staffPtrVal + 256;

                // Extract staff metadata
                int rid = (int)Memory.ReadU32(person + 8);
                // UID fallback chain: +12, then +20, then the row id. Values of 0 or above
                // 2,500,000,000 are rejected. For example, 0 at +12 and 0 at +20 with row id 1234
                // gives uid 1234.
                uint uid = Memory.ReadU32(person + 12);
                if (uid == 0 || uid > 2500000000) {
                    uid = Memory.ReadU32(person + 20);
                    if (uid == 0 || uid > 2500000000) uid = (uint)rid;
                }

                // Resolve name and role.
                string shortName = resolver.GetPersonName((long)staffPtrVal);
                // A blank resolved name becomes "Person #" plus the UID, so every entry has a
                // display name.
                string name = string.IsNullOrWhiteSpace(shortName) ? $"Person #{uid}" : shortName;

                // Role discovery: Staff Data@sub168+38.
                ushort roleVal = 0;
                // The role byte is read at +38 of the staff-data object pointed to by person+168;
                // without a valid pointer, roleVal stays 0.
                ulong sdPtr = Memory.ReadU64(person + 168);
                if (sdPtr >= 0x10000 && sdPtr <= 0x7FFFFFFFFFFF)
                    roleVal = Memory.ReadU8((IntPtr)sdPtr + 38);

                var role = FMNameResolver.ResolveStaffRole(roleVal);
                // Unresolved roles, either a "Staff Role…" placeholder or "-", default to
                // "Director", since everyone in this vector is on the board.
                if (role.StartsWith("Staff Role") || role == "-") role = "Director";

                int age = 0;
                uint packedValue = Memory.ReadU32(person + 136);
                if (packedValue > 0 && packedValue != 0xFFFFFFFF)
                {
                    // The birth year is taken from the high 16 bits. For example, packed
                    // 0x07C60123 gives 0x07C6 = 1990, so age = 2026 − 1990 = 36.
                    uint potentialDOY = packedValue >> 16;
                    // The board path accepts years from 1920; the other readers start at 1930.
                    if (potentialDOY >= 1920 && potentialDOY <= 2026)
                        age = 2026 - (int)potentialDOY;
                }

                // Only when the packed value fails is the 16-bit year at +46 tried, then +22, both
                // limited to 1920–2015.
                if (age == 0)
                {
                    ushort dob = Memory.ReadU16(person + 46);
                    if (dob < 1920 || dob > 2015)
                        dob = Memory.ReadU16(person + 22);
                    if (dob >= 1920 && dob <= 2015)
                        age = 2026 - dob;
                }

                string nation = "-";
                ulong natPtr = Memory.ReadU64(person + 96);
                // The board path tries person+96 first and +104 second; ReadTeamManager and
                // ReadHumanManagerFromPerson try them the other way round.
                if (natPtr < 0x10000 || natPtr > 0x7FFFFFFFFFFF)
                    natPtr = Memory.ReadU64(person + 104);

                if (natPtr >= 0x10000 && natPtr <= 0x7FFFFFFFFFFF)
                {
                    // The nation id is a 32-bit value 16 bytes into the nationality object.
                    uint natId = Memory.ReadU32((IntPtr)(natPtr + 16));
                    nation = NationDatabase.GetName(natId);
                }

                // Ca/Pa are read from the staff object, not the person, and are not clamped here,
                // unlike ReadTeamManager.
                var staff = new StaffMember
                {
                    Address = staffBase,
                    StaffBaseAddress = staffBase,
                    PersonAddress = person,
                    RowId = rid,
                    Uid = (int)uid,
                    FullName = name,
                    Role = role,
                    Age = age,
                    Nationality = nation,
                    Ca = Memory.ReadU16(staffBase + 218),
                    Pa = Memory.ReadU16(staffBase + 220),
                    IsFemale = (Memory.ReadU8(person + 25) & 0x10) != 0
                };
                board.Add(staff);
            }

            // The Director of Football handle at club+328 is outside the board vector, so it is
            // read separately through ReadStaffFromPointer.
            ulong dofHandle = Memory.ReadU64(clubPtr + 328);
            if (dofHandle >= 0x10000 && dofHandle <= 0x7FFFFFFFFFFF)
            {
                var dofStaff = ReadStaffFromPointer((IntPtr)dofHandle);
                // A duplicate is detected by the same address, or by the same UID when that UID is
                // positive, so a DoF already in the vector isn't listed twice.
                if (dofStaff != null && !board.Any(s => s.Address == dofStaff.Address || (dofStaff.Uid > 0 && s.Uid == dofStaff.Uid)))
                {
                    // The role is forced because ReadStaffFromPointer would otherwise assign its
                    // own resolved role or "Staff".
                    dofStaff.Role = "Director of Football";
                    board.Add(dofStaff);
                }
            }
        }
        catch (Exception ex)
        {
            // An exception partway through still returns the members collected so far.
            System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadClubBoardMembers failed: {ex.Message}");
        }
        return board;
    }



    /// <summary>
    /// Resolves the manager of a team: the first team in the club's teams vector (club+24) is
    /// preferred, and teamPtr is used only when that yields nothing. Returns null if neither source
    /// gives a usable staff pointer.
    /// </summary>
    public StaffMember? ReadTeamManager(IntPtr teamPtr, IntPtr clubPtr)
    {
        // At least one of the two pointers must be non-zero.
        if (!IsAttached || (clubPtr == IntPtr.Zero && teamPtr == IntPtr.Zero))
            return null;

        try
        {
            ulong teamBase = 0;
            if (clubPtr != IntPtr.Zero)
            {
                ulong teamsArrayRaw = Memory.ReadU64(clubPtr + 24);
                if (teamsArrayRaw >= 0x10000 && teamsArrayRaw <= 0x7FFFFFFFFFFF)
                {
                    // club+24 points to the teams storage, whose first 8 bytes are taken as the
                    // first team's address.
                    teamBase = Memory.ReadU64((IntPtr)teamsArrayRaw);
                }
            }

            // teamPtr is consulted only when the club route produced nothing usable;
            // FindHumanManager passes IntPtr.Zero as the club to force this path.
            if (teamBase < 0x10000)
            {
                // Fall back to teamPtr when the club's teams vector is unusable
                if (teamPtr != IntPtr.Zero) teamBase = (ulong)teamPtr.ToInt64();
            }

            if (teamBase < 0x10000 || teamBase > 0x7FFFFFFFFFFF)
                return null;

            // The manager's staff object pointer is stored at team+128.
            ulong staffPtrVal = Memory.ReadU64((IntPtr)(teamBase + 128));
            if (staffPtrVal < 0x10000 || staffPtrVal > 0x7FFFFFFFFFFF)
                return null;

            IntPtr staffBase = (IntPtr)staffPtrVal;
            var resolver = new FMNameResolver(Memory);

            // A name resolvable at staff+1104 is taken as the human-manager marker; in that case
            // the person record is read from +1104 instead of the usual +256.
            string shortName = resolver.GetPersonName((long)staffPtrVal + 1104);
            bool isHuman = !string.IsNullOrWhiteSpace(shortName);
            IntPtr person = isHuman ? staffBase + 1104 : staffBase + 256;

            int rid = (int)Memory.ReadU32(person + 8);
            uint uid = Memory.ReadU32(person + 12);
            if (uid == 0 || uid > 2500000000) {
                uid = Memory.ReadU32(person + 20);
                if (uid == 0 || uid > 2500000000) uid = (uint)rid;
            }

            // AI managers get their name from the +256 person. If that is blank, first and last
            // names are read from the sub-objects at +80/+88; when the first name is missing, only
            // the last name is used.
            string name = isHuman ? shortName : resolver.GetPersonName(person.ToInt64());
            if (string.IsNullOrWhiteSpace(name)) {
                var f = Memory.ReadSubObjectString(Memory.ReadU64(person + 80));
                var l = Memory.ReadSubObjectString(Memory.ReadU64(person + 88));
                name = !string.IsNullOrEmpty(f) && !string.IsNullOrEmpty(l) ? $"{f} {l}" : l;
            }
            if (string.IsNullOrWhiteSpace(name))
                name = isHuman ? "Human Manager" : $"Manager #{uid}";

            ushort ca = Memory.ReadU16(staffBase + 218);
            ushort pa = Memory.ReadU16(staffBase + 220);

            int age = 0;
            uint packedValue = Memory.ReadU32(person + 136);
            if (packedValue > 0 && packedValue != 0xFFFFFFFF)
            {
                uint potentialDOY = packedValue >> 16;
                // Year window 1930–2026, so a year of 2026 gives age 0, the same as "unknown".
                if (potentialDOY >= 1930 && potentialDOY <= 2026)
                    age = 2026 - (int)potentialDOY;
            }

            // Resolve Nationality
            string nation = "-";
            // Manager nationality prefers +104 and falls back to +96.
            ulong natPtr = Memory.ReadU64(person + 104); // Primary
            if (natPtr < 0x10000 || natPtr > 0x7FFFFFFFFFFF)
                natPtr = Memory.ReadU64(person + 96);     // Secondary

            if (natPtr >= 0x10000 && natPtr <= 0x7FFFFFFFFFFF)
            {
                uint natId = Memory.ReadU32((IntPtr)(natPtr + 16));
                nation = NationDatabase.GetName(natId);
            }

            var manager = new StaffMember
            {
                Address = staffBase,
                StaffBaseAddress = staffBase,
                PersonAddress = person,
                RowId = rid,
                Uid = (int)uid,
                FullName = name,
                Role = "Manager",
                Age = age,
                Nationality = nation,
                Ca = ca <= 200 ? ca : (ushort)0,
                Pa = pa <= 200 ? pa : (ushort)0
            };

            return manager;
        }
        catch (Exception ex)
        {
            // Any exception yields null, with the message sent only to the debug output.
            System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadTeamManager failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Human managers have a valid FMNameResolver name at Person+1104 (StringInstance pointer).
    /// </summary>
    public bool IsHumanManager(IntPtr ptr)
    {
        // A zero pointer is never a human manager; any exception during the probe also returns
        // false.
        if (ptr == IntPtr.Zero) return false;
        try
        {
            // Check if pointer is already Person+1104 slot and has a name
            var resolver = new FMNameResolver(Memory);
            // First test: a non-blank name resolved at ptr+1104.
            string name = resolver.GetPersonName(ptr.ToInt64() + 1104);
            if (!string.IsNullOrWhiteSpace(name))
                return true;

            // Check if pointer is Person+1104 and backtrack to 0 works
            long personBase = ptr.ToInt64() - 1104;
            // A backtracked base below 0x10000 can't be valid, so the second test is skipped.
            if (personBase >= 0x10000)
            {
                string nameAtBase = resolver.GetPersonName(personBase + 1104);
                if (!string.IsNullOrWhiteSpace(nameAtBase) && Memory.ReadU64((IntPtr)(personBase + 256)) == 0)
                    return true;
            }

            return false;
        }
        catch { return false; }
    }

    /// <summary>
    /// Finds the human manager: club.Teams → team+128 → Person+1104 NameResolver check.
    /// Stores the result in cache for use in all subsequent reads.
    /// </summary>
    public StaffMember? FindHumanManager(IEnumerable<ClubSearchResultItem>? clubs = null)
    {
        // Returns the first club whose team manager passes the +1104 name test, with ClubName
        // filled in. It also stores that manager's staff base in CachedHumanStaffBase.
        if (!IsAttached) return null;

        try
        {
            // Without a supplied list, every club is scanned; the async scan is waited on
            // synchronously, so this call blocks until it finishes.
            var clubList = clubs ?? ScanAllClubsAsync().GetAwaiter().GetResult();
            if (clubList is null) return null;

            var resolver = new FMNameResolver(Memory);

            // Walk every club's team, checking the staff at team+128.
            // The human manager has a valid string at Person+1104 (only present for user).
            foreach (var item in clubList)
            {
                // Without a TeamPointer, derive the team from the club pointer
                IntPtr teamPtr = item.TeamPointer;
                // When an item has no TeamPointer, one is derived from the club's teams pointer at
                // +24.
                if (teamPtr == IntPtr.Zero)
                {
                    var basePtr = item.BasePointer;
                    if (basePtr != IntPtr.Zero)
                    {
                        ulong teamsBase = Memory.ReadU64(basePtr + 24);
                        if (teamsBase is >= 0x10000 and <= 0x7FFFFFFFFFFF)
                        {
                            var beginPtr = Memory.ReadU64((IntPtr)teamsBase);
                            // If the first 8 bytes at the teams pointer look like an address, they
                            // are taken as the team; otherwise the teams pointer itself is used as
                            // the team.
                            teamPtr = beginPtr is >= 0x10000 and <= 0x7FFFFFFFFFFF
                                ? (IntPtr)beginPtr
                                : (IntPtr)teamsBase;
                        }
                    }
                }
                // Clubs with no derivable team are skipped rather than ending the search.
                if (teamPtr == IntPtr.Zero) continue;

                ulong staffPtrVal = Memory.ReadU64(teamPtr + 128);
                if (staffPtrVal is < 0x10000 or > 0x7FFFFFFFFFFF)
                    continue;

                // Human check: valid string at Person+1104 (only the user has this)
                string shortName = resolver.GetPersonName((long)staffPtrVal + 1104);
                if (string.IsNullOrWhiteSpace(shortName))
                    continue;

                // Found human manager
                var manager = ReadTeamManager((IntPtr)teamPtr, IntPtr.Zero);
                // If the full read fails, the loop moves on to the next club.
                if (manager != null)
                {
                    manager.ClubName = item.ClubName;
                    // Only a successful find updates the cache; a miss leaves any earlier cached
                    // value in place.
                    CachedHumanStaffBase = manager.StaffBaseAddress;
                    return manager;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the search and returns null.
            Debug.WriteLine($"[FM26] FindHumanManager failed: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Reads the human manager directly from a candidate pointer (Person array entry).
    /// Detects whether the candidate is the staff base or the person itself,
    /// resolves the correct person base and staff base, then reads name, age, nationality, CA/PA.
    /// </summary>
    public StaffMember? ReadHumanManagerFromPerson(IntPtr candidatePtr)
    {
        // Returns null when not attached or for a zero candidate.
        if (!IsAttached || candidatePtr == IntPtr.Zero) return null;

        try
        {
            IntPtr staffBase;
            IntPtr person;

            // Detect if candidate is the staff base (person at +1104) or the person itself
            if (IsHumanManager(candidatePtr + 1104))
            {
                staffBase = candidatePtr;
                person = candidatePtr + 1104;
            }
            else
            {
                // Treat as person; the staff base sits 1104 bytes before it
                person = candidatePtr;
                // Otherwise the candidate is taken as the person, and the staff base is assumed to
                // sit 1104 bytes before it.
                staffBase = person - 1104;
            }

            // Read UID
            uint uid = Memory.ReadU32(person + 12);
            // Unlike the other readers, there is no row-id fallback here, and no RowId is set on
            // the result.
            if (uid == 0 || uid > 2500000000)
                uid = Memory.ReadU32(person + 20);

            // Read name — nested strings at Person+96, then Person+80/+88
            var resolver = new FMNameResolver(Memory);
            // Names are first tried through the resolver's nested-string reader at +96, then
            // +80/+88. Plain sub-object strings are tried after that, and "Human Player" is the
            // last resort.
            string name = resolver.ReadFMNestedString(person.ToInt64() + 96);
            if (string.IsNullOrWhiteSpace(name))
            {
                var full = resolver.ReadFMNestedString(person.ToInt64() + 80);
                var short_ = resolver.ReadFMNestedString(person.ToInt64() + 88);
                name = !string.IsNullOrEmpty(full) && !string.IsNullOrEmpty(short_)
                    ? $"{full} {short_}" : short_;
            }
            // Backup: direct sub-object strings
            if (string.IsNullOrWhiteSpace(name))
            {
                var full = Memory.ReadSubObjectString(Memory.ReadU64(person + 80));
                var short_ = Memory.ReadSubObjectString(Memory.ReadU64(person + 88));
                name = !string.IsNullOrEmpty(full) && !string.IsNullOrEmpty(short_)
                    ? $"{full} {short_}" : short_;
            }
            if (string.IsNullOrWhiteSpace(name))
                name = "Human Player";

            // Read age from packed DOB
            int age = 0;
            uint packedValue = Memory.ReadU32(person + 136);
            if (packedValue > 0 && packedValue != 0xFFFFFFFF)
            {
                uint potentialDOY = packedValue >> 16;
                if (potentialDOY >= 1930 && potentialDOY <= 2026)
                    age = 2026 - (int)potentialDOY;
            }

            // Resolve nationality
            string nation = "-";
            ulong natPtr = Memory.ReadU64(person + 104); // Primary
            if (natPtr < 0x10000 || natPtr > 0x7FFFFFFFFFFF)
                natPtr = Memory.ReadU64(person + 96);     // Secondary
            if (natPtr >= 0x10000 && natPtr <= 0x7FFFFFFFFFFF)
            {
                uint natId = Memory.ReadU32((IntPtr)natPtr + 16);
                nation = NationDatabase.GetName(natId);
            }

            // Read CA/PA from staff base, falling back to the person
            ushort ca = Memory.ReadU16(staffBase + 218);
            ushort pa = Memory.ReadU16(staffBase + 220);
            // CA/PA of 0 or above 200 are retried at the same offsets on the person, then clamped
            // to 0 if still above 200.
            if (ca == 0 || ca > 200)
                ca = Memory.ReadU16(person + 218);
            if (pa == 0 || pa > 200)
                pa = Memory.ReadU16(person + 220);

            // The cache is set before the object is built, on every successful read, whether or
            // not the candidate passed the human test.
            CachedHumanStaffBase = staffBase;
            return new StaffMember
            {
                Address = staffBase,
                StaffBaseAddress = staffBase,
                PersonAddress = person,
                Uid = (int)uid,
                FullName = name,
                Role = "Manager (User)",
                Age = age,
                Nationality = nation,
                Ca = ca <= 200 ? ca : (ushort)0,
                Pa = pa <= 200 ? pa : (ushort)0
            };
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[FM26] ReadHumanManagerFromPerson failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Coaching staff come from the club's begin/end pair at +120/+128. The team manager is moved
    /// to index 0, and any copy of him with the same address is removed first so he appears only
    /// once.
    /// </summary>
    public List<StaffMember> ReadClubCoachingStaff(IntPtr clubPtr)
    {
        var coaching = ReadStaffVector(clubPtr, 120, 128);
        if (clubPtr != IntPtr.Zero)
        {
            // The manager is looked up only through the club route, since teamPtr is passed as
            // zero.
            var manager = ReadTeamManager(IntPtr.Zero, clubPtr);
            if (manager != null)
            {
                int idx = coaching.FindIndex(s => s.Address == manager.Address);
                if (idx >= 0) coaching.RemoveAt(idx);
                coaching.Insert(0, manager);
            }
        }
        return coaching;
    }


    /// <summary>
    /// Recruitment staff come from the begin/end pair at +144/+152, with the Director of Football
    /// from club+328 placed first when he isn't already in the list.
    /// </summary>
    public List<StaffMember> ReadClubRecruitmentStaff(IntPtr clubPtr)
    {
        var recruitment = ReadStaffVector(clubPtr, 144, 152);
        if (clubPtr != IntPtr.Zero)
        {
            ulong rdfsHandle = Memory.ReadU64(clubPtr + 328);
            if (rdfsHandle is >= 0x10000 and <= 0x7FFFFFFFFFFF)
            {
                var dof = ReadStaffFromPointer((IntPtr)rdfsHandle);
                // Duplicates are matched by address, or by UID when the DoF's UID is positive, as
                // in ReadClubBoardMembers.
                if (dof != null && !recruitment.Any(s => s.Address == dof.Address || (dof.Uid > 0 && s.Uid == dof.Uid)))
                {
                    dof.Role = "Director of Football";
                    recruitment.Insert(0, dof);
                }
            }
        }
        return recruitment;
    }

    /// <summary>
    /// Reads one staff object at the given address, with the person record 256 bytes in. It returns
    /// null for implausible pointers, when not attached, or on any exception, which is swallowed
    /// silently here.
    /// </summary>
    public StaffMember? ReadStaffFromPointer(IntPtr staffPtrVal)
    {
        if (!IsAttached || staffPtrVal == IntPtr.Zero || (ulong)staffPtrVal.ToInt64() < 0x10000 || (ulong)staffPtrVal.ToInt64() > 0x7FFFFFFFFFFF)
            return null;

        try
        {
            IntPtr staffBase = staffPtrVal;
            IntPtr person = staffPtrVal + 256;

            int rid = (int)Memory.ReadU32(person + 8);
            uint uid = Memory.ReadU32(person + 12);
            // The same UID fallback chain as the list readers: +12, then +20, then the row id.
            if (uid == 0 || uid > 2500000000) {
                uid = Memory.ReadU32(person + 20);
                if (uid == 0 || uid > 2500000000) uid = (uint)rid;
            }

            string first = Memory.ReadSubObjectString(Memory.ReadU64(person + 80));
            string last  = Memory.ReadSubObjectString(Memory.ReadU64(person + 88));
            // With a first and last name the full name is "first last"; otherwise it is just the
            // last name, which may be empty.
            string name  = !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last) ? $"{first} {last}" : last;
            
            // Fallback for DOF: Try GetPersonName if name is still empty
            if (string.IsNullOrWhiteSpace(name)) {
                 var resolver = new FMNameResolver(Memory);
                 name = resolver.GetPersonName(staffPtrVal.ToInt64());
                 // A resolver result starting with "Player #" is treated as a placeholder and
                 // replaced with "Staff #" plus the UID.
                 if (string.IsNullOrWhiteSpace(name) || name.StartsWith("Player #")) name = $"Staff #{uid}";
            }

            // Role Discovery: Staff Data@+168, byte at +38
            ulong sdPtr = Memory.ReadU64(person + 168);
            // The staff-data pointer is looked up on the person first and then on the staff object
            // at the same +168 offset.
            if (sdPtr < 0x10000 || sdPtr > 0x7FFFFFFFFFFF)
                sdPtr = Memory.ReadU64(staffBase + 168);

            byte rv = 0;
            if (sdPtr >= 0x10000 && sdPtr <= 0x7FFFFFFFFFFF)
                rv = Memory.ReadU8((IntPtr)sdPtr + 38);
            
            // Inline fallback
            if (rv == 0)
                rv = Memory.ReadU8(person + 144);
            
            string role = FMNameResolver.ResolveStaffRole(rv);
            // Unresolved roles collapse to the generic "Staff"; callers such as the DoF paths
            // overwrite the role afterwards.
            if (role.StartsWith("Staff Role") || role == "-" || string.IsNullOrWhiteSpace(role)) {
                role = "Staff";
            }

            ushort ca = Memory.ReadU16(staffBase + 218);
            ushort pa = Memory.ReadU16(staffBase + 220);

            int age = 0;
            uint packedValue = Memory.ReadU32(person + 136);
            if (packedValue > 0 && packedValue != 0xFFFFFFFF)
            {
                uint potentialDOY = packedValue >> 16;
                if (potentialDOY >= 1930 && potentialDOY <= 2026)
                    age = 2026 - (int)potentialDOY;
            }

            // Fallback to legacy
            if (age == 0)
            {
                ushort dob = Memory.ReadU16(person + 46);
                // The fallback 16-bit year at +46, then +22, must lie in 1930–2015.
                if (dob < 1930 || dob > 2015)
                    dob = Memory.ReadU16(person + 22);
                if (dob >= 1930 && dob <= 2015)
                    age = 2026 - dob;
            }

            string nation = "-";
            ulong natPtr = Memory.ReadU64(person + 96);
            if (natPtr < 0x10000 || natPtr > 0x7FFFFFFFFFFF)
                natPtr = Memory.ReadU64(person + 104);

            if (natPtr >= 0x10000 && natPtr <= 0x7FFFFFFFFFFF)
            {
                uint natId = Memory.ReadU32((IntPtr)natPtr + 16);
                nation = NationDatabase.GetName(natId);
            }

            // Bit 0x10 of the byte at person+25 is read as the female flag.
            bool isFemale = (Memory.ReadU8(person + 25) & 0x10) != 0;
            // The license byte at person+316 is turned into text by ResolveCoachingLicenseName;
            // unknown values show "-".
            string coachingLic = ResolveCoachingLicenseName(Memory.ReadU8(person + 316));

            return new StaffMember
            {
                Address = staffBase,
                StaffBaseAddress = staffBase,
                PersonAddress = person,
                RowId = rid,
                Uid = (int)uid,
                FullName = name,
                Role = role,
                Age = age,
                Nationality = nation,
                Ca = ca,
                Pa = pa,
                IsFemale = isFemale,
                CoachingLicense = coachingLic
            };
        }
        catch { return null; }
    }


    public List<StaffMember> ReadClubMedicalStaff(IntPtr clubPtr)
    {
        // Medical staff are the begin/end pair at club+96/+104; no extra member is merged in.
        return ReadStaffVector(clubPtr, 96, 104);
    }

    /// <summary>
    /// Shared reader for a staff vector whose begin and end pointers sit directly on the club at
    /// the two given offsets. beginOffset also picks the default role (120 Coach, 144 Scout, 96
    /// Physio) when the role byte doesn't resolve.
    /// </summary>
    private List<StaffMember> ReadStaffVector(IntPtr clubPtr, int beginOffset, int endOffset)
    {
        var staff = new List<StaffMember>();
        if (!IsAttached || clubPtr == IntPtr.Zero) return staff;

        try
        {
            ulong begin = Memory.ReadU64(clubPtr + beginOffset);
            ulong end   = Memory.ReadU64(clubPtr + endOffset);

            // Spans over 0x8000 bytes are rejected before counting, and counts over 100 right
            // after. An empty list is returned in both cases.
            if (begin < 0x10000 || end <= begin || (end - begin) > 0x8000)
                return staff;

            int count = (int)((long)(end - begin) / 8);
            if (count <= 0 || count > 100) return staff;

            var resolver = new FMNameResolver(Memory);
            for (int i = 0; i < count; i++)
            {
                // Each slot is read with its own 8-byte read rather than one bulk read.
                ulong staffPtrVal = Memory.ReadU64((IntPtr)((long)begin + i * 8));

                if (staffPtrVal is < 0x10000 or > 0x7FFFFFFFFFFF)
                    continue;

                IntPtr staffBase = (IntPtr)staffPtrVal;
                IntPtr person = (IntPtr)staffPtrVal + 256;

                int rid = (int)Memory.ReadU32(person + 8);
                uint uid = Memory.ReadU32(person + 12);
                if (uid == 0 || uid > 2500000000) {
                    uid = Memory.ReadU32(person + 20);
                    if (uid == 0 || uid > 2500000000) uid = (uint)rid;
                }

                string first = Memory.ReadSubObjectString(Memory.ReadU64(person + 80));
                string last  = Memory.ReadSubObjectString(Memory.ReadU64(person + 88));
                string name  = !string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last) ? $"{first} {last}" : last;
                
                if (string.IsNullOrWhiteSpace(name)) {
                    name = resolver.GetPersonName((long)staffPtrVal);
                    if (string.IsNullOrWhiteSpace(name) || name.StartsWith("Player #")) name = $"Staff #{uid}";
                }

                // Role discovery
                ulong rdPtr = Memory.ReadU64(person + 168);
                
                byte rv = 0;
                if (rdPtr >= 0x10000 && rdPtr <= 0x7FFFFFFFFFFF)
                    rv = Memory.ReadU8((IntPtr)rdPtr + 38);
                
                if (rv == 0) rv = Memory.ReadU8(person + 144);
                
                string role = FMNameResolver.ResolveStaffRole(rv);
                if (role.StartsWith("Staff Role") || role == "-" || string.IsNullOrWhiteSpace(role)) {
                    // Defaults are keyed on beginOffset, so a new vector offset gets no default
                    // and keeps the unresolved role text.
                    if (beginOffset == 120) role = "Coach";
                    else if (beginOffset == 144) role = "Scout";
                    else if (beginOffset == 96) role = "Physio";
                }

                ushort ca = Memory.ReadU16(staffBase + 218);
                ushort pa = Memory.ReadU16(staffBase + 220);

                int age = 0;
                uint packedValue = Memory.ReadU32(person + 136);
                if (packedValue > 0 && packedValue != 0xFFFFFFFF)
                {
                    uint potentialDOY = packedValue >> 16;
                    if (potentialDOY >= 1930 && potentialDOY <= 2026)
                        age = 2026 - (int)potentialDOY;
                }

                if (age == 0)
                {
                    ushort dob = Memory.ReadU16(person + 46);
                    if (dob < 1930 || dob > 2015)
                        dob = Memory.ReadU16(person + 22);
                    if (dob >= 1930 && dob <= 2015)
                        age = 2026 - dob;
                }
                // Resolve ALL nationalities of the person.
                var nationalities = ReadAllPersonNationalities(person);
                string nation = nationalities.Count > 0
                    ? string.Join(", ", nationalities.Select(n => n.Name))
                    : "-";

                // Read female flag (bit 0x10 of personAttributes byte at Person+25)
                bool isFemale = (Memory.ReadU8(person + 25) & 0x10) != 0;

                string coachingLic = ResolveCoachingLicenseName(Memory.ReadU8(person + 316));

                staff.Add(new StaffMember
                {
                    Address = staffBase,
                    StaffBaseAddress = staffBase,
                    PersonAddress = person,
                    RowId = rid,
                    Uid = (int)uid,
                    FullName = name,
                    Role = role,
                    Age = age,
                    Nationality = nation,
                    Ca = ca,
                    Pa = pa,
                    IsFemale = isFemale,
                    CoachingLicense = coachingLic
                });
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadStaffVector failed: {ex.Message}");
        }
        return staff;
    }

    /// <summary>
    /// Maps the raw license byte: 1–7 are held licenses, 249–255 are "studying" states, and
    /// anything else, including 0, gives "-".
    /// </summary>
    public static string ResolveCoachingLicenseName(byte rawLic)
    {
        return rawLic switch
        {
            1 => "Continental Pro",
            2 => "Continental A",
            3 => "Continental B",
            4 => "Continental C",
            5 => "National A",
            6 => "National B",
            7 => "National C",
            255 => "Continental A (Studying Pro)",
            254 => "Continental B (Studying A)",
            253 => "Continental C (Studying B)",
            252 => "National A (Studying Cont. C)",
            251 => "National B (Studying Nat. A)",
            250 => "National C (Studying Nat. B)",
            249 => "Studying Nat. C",
            _ => "-"
        };
    }

    /// <summary>
    /// Follows two pointer hops from the container, then reads a 4-byte length prefix followed by
    /// that many UTF-8 bytes from a 48-byte read, trimmed. Any bad pointer, short read, or length
    /// outside 1–64 gives an empty string.
    /// </summary>
    private string ReadSizedNameString(IntPtr containerPtr)
    {
        ulong basePtr = Memory.ReadU64(containerPtr);
        if (basePtr < 0x10000 || basePtr > 0x7FFFFFFFFFFF)
            return "";

        ulong strPtr = Memory.ReadU64((IntPtr)basePtr);
        if (strPtr < 0x10000 || strPtr > 0x7FFFFFFFFFFF)
            return "";

        byte[]? strData = Memory.ReadBytes((IntPtr)strPtr, 48);
        if (strData == null || strData.Length < 4)
            return "";

        int len = BitConverter.ToInt32(strData, 0);
        // The length must also fit inside the bytes actually returned, so the decode never reads
        // past the buffer.
        if (len <= 0 || len > 64 || strData.Length < 4 + len)
            return "";

        return System.Text.Encoding.UTF8.GetString(strData, 4, len).Trim();
    }

    /// <summary>
    /// Reads ALL nationalities for a person. Two sources are probed: the
    /// single active slot at Person+0x68 (104) and the nationality vector
    /// reached through Person+0x78 (120), whose slots point to objects
    /// holding the uint32 nationality ID at +16. Results are deduplicated
    /// by nationality ID and every valid nation found is returned.
    /// </summary>
    public List<(uint Id, string Name, IntPtr ObjectPtr)> ReadAllPersonNationalities(IntPtr personPtr)
    {
        var results = new List<(uint Id, string Name, IntPtr ObjectPtr)>();
        // IsCanonicalPtr applies the same 0x10000–0x7FFFFFFFFFFF window used inline elsewhere.
        if (!IsAttached || personPtr == IntPtr.Zero || !IsCanonicalPtr((ulong)personPtr.ToInt64()))
            return results;

        try
        {
            // seenIds keeps a nation found in both sources from being returned twice; the active
            // slot, read first, wins.
            var seenIds = new HashSet<uint>();

            // ── 1) Single active nation slot at Person+0x68 ──
            ulong nationObjPtr = Memory.ReadU64(personPtr + 104);
            if (IsCanonicalPtr(nationObjPtr))
            {
                uint nationId = Memory.ReadU32((IntPtr)nationObjPtr + 16);
                if (nationId > 0)
                {
                    // Only accept if the ID is a real FM nation (not a random ptr bit that reads as uint)
                    if (NationDatabase.Nations.ContainsKey(nationId) || NationDatabase.GetName(nationId) != "-")
                    {
                        if (seenIds.Add(nationId))
                        {
                            results.Add((nationId, NationDatabase.GetName(nationId), personPtr + 104));
                        }
                    }
                }
            }

            // ── 2) ALL nationalities via Person+0x78 nationality vector ──
            // Vector structure: begin@sub@120+0 .. end@sub@120+8, 16 bytes/slot.
            // raw[10]=8, raw[11]=9 is the FM "nationality manager" pattern.
            ulong nmanPtr = Memory.ReadU64(personPtr + 120);
            if (IsCanonicalPtr(nmanPtr))
            {
                ulong vBegin = Memory.ReadU64((IntPtr)nmanPtr);
                ulong vEnd   = Memory.ReadU64((IntPtr)(nmanPtr + 8));
                // The vector span is capped at 0x4000 bytes, which is at most 1024 slots of 16
                // bytes each.
                if (IsCanonicalPtr(vBegin) && IsCanonicalPtr(vEnd) && vEnd > vBegin && (vEnd - vBegin) <= 0x4000)
                {
                    // Trailing bytes that don't fill a whole 16-byte slot are ignored by the
                    // integer division.
                    int slots = (int)((vEnd - vBegin) / 16);
                    byte[]? vecData = Memory.ReadBytes((IntPtr)vBegin, slots * 16);
                    if (vecData != null)
                    {
                        for (int s = 0; s < slots; s++)
                        {
                            int off = s * 16;
                            ulong raw0 = BitConverter.ToUInt64(vecData, off);
                            byte raw0_10 = vecData[off + 10];
                            byte raw0_11 = vecData[off + 11];

                            // Accept raw[10]=8 with raw[11]=9 (nationality manager)
                            // Also accept raw[11]=14 (alternative slot type)
                            if (raw0_10 != 8) continue;
                            if (raw0_11 != 9 && raw0_11 != 14) continue;

                            if (!IsCanonicalPtr(raw0)) continue;
                            uint natId = Memory.ReadU32((IntPtr)raw0 + 16);
                            // natId is unsigned, so this check only drops 0.
                            if (natId <= 0) continue;
                            // Vector entries must be keys in NationDatabase.Nations, which is
                            // stricter than the active slot's test. ObjectPtr records the slot's
                            // address inside the vector.
                            if (!seenIds.Contains(natId) && NationDatabase.Nations.ContainsKey(natId))
                            {
                                seenIds.Add(natId);
                                string natName = NationDatabase.GetName(natId);
                                results.Add((natId, natName, (IntPtr)((long)vBegin + off)));
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception keeps whatever nationalities were already collected.
            System.Diagnostics.Debug.WriteLine($"[{DateTime.Now:HH:mm:ss}] ReadAllPersonNationalities: {ex.Message}");
        }

        return results;
    }

    /// <summary>
    /// Resolves all nationality names for a player/staff Person pointer,
    /// returning a comma-separated string for display.
    /// </summary>
    private string ResolveNationalities(IntPtr playerPtr)
    {
        try
        {
            // The person record is taken to start 648 bytes into the given object, a different
            // offset from the 256 used for staff objects.
            IntPtr personPtr = playerPtr + 648;
            var results = ReadAllPersonNationalities(personPtr);
            if (results.Count > 0)
                return string.Join(", ", results.Select(r => r.Name));

            // No nationality found gives "-", matching the placeholder used by the staff readers.
            return "-";
        }
        catch { return "-"; }
    }

    /// <summary>
    /// Reads a sub-object nation entity at +104/+120 offsets.
    /// The country ID is at sub@16, NOT at the sub-object itself.
    /// </summary>
    private string ResolveNationEntityName(ulong rawPtr)
    {
        if (!IsCanonicalPtr(rawPtr)) return string.Empty;

        uint nationId = Memory.ReadU32((IntPtr)rawPtr + 16);
        // A zero id and any unresolved name ("-" or a "Nation #…" placeholder) both come back as
        // an empty string, so callers can test for emptiness alone.
        if (nationId == 0) return string.Empty;

        var resolved = NationDatabase.GetName(nationId);
        return (resolved == "-" || resolved.StartsWith("Nation #")) ? string.Empty : resolved;
    }

    /// <summary>
    /// True only for values from 0x10000 to 0x7FFFFFFFFFFF inclusive, the window every pointer read
    /// in this class is checked against.
    /// </summary>
    private static bool IsCanonicalPtr(ulong ptr)
    {
        return ptr is >= 0x10000 and <= 0x7FFFFFFFFFFF;
    }
}
