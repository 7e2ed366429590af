/*
 * Reads and writes club data in an attached game process through the Memory helper, following
 * pointer chains that start at a club's base address. Most methods first check IsAttached and a
 * non-zero pointer, wrap their reads in try/catch, and return a fixed fallback such as "England",
 * "League", 0, -1 or an empty list instead of throwing. Pointers read from the game are usually
 * accepted only inside 0x10000..0x7FFFFFFFFFFF before being followed. The sponsor methods share
 * one view of the club+0x130 object as an 8-byte-pointer vector with begin, end and capacity
 * fields. ReadClubBoardObjectives uses the competition and nation resolvers and ClubResolver to
 * build records whose ElementAddress the WriteClubBoardObjective* methods later target.
 * HydrateClubDetails fills a Club in one pass and calls the sponsor, licence and objective readers
 * along the way.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using FM26Studio;
using System;
using System.Collections.Concurrent;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// GameEngineService
    /// Central integration layer for the FM26Studio application.
    /// Handles attaching to FM26.exe, resolving key base pointers,
    /// and managing the live game's memory connection lifecycle.
    /// </summary>
    public partial class GameEngineService
    {
            /// <summary>
            /// Resolves the nation name for a club by checking its internal pointers,
            /// matching against known nation IDs or the nation database.
            /// </summary>
            public string ResolveClubNation(nint clubBasePtr)
            {
                // Without an attached process or with a null club pointer this returns the same
                // "England" fallback as the end of the method, so callers always get a non-empty
                // name: cached and freshly resolved names are also checked for emptiness first.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return "England";

                try
                {
                    // Four candidate slots in the club object are tried in this order. The first
                    // slot whose pointer yields an acceptable name wins, so a later slot is
                    // consulted only when the earlier ones are not canonical or give no usable
                    // name.
                    var offsets = new ulong[] { 0xD8, 0xE8, 0xF0, 0xF8 };
                    foreach (var offset in offsets)
                    {
                        var ptr = Memory.ReadU64(clubBasePtr + (nint)offset);
                        // Only values that pass IsCanonicalPtr are followed. Any other value just
                        // moves the loop on to the next offset.
                        if (IsCanonicalPtr(ptr))
                        {
                            // Look up cache first
                            if (_nationPtrCache.TryGetValue(ptr, out var cachedNation))
                            {
                                // The cache is keyed by the address of the pointed-to nation
                                // object, not by the club. Different clubs referencing the same
                                // object therefore share one entry and skip the id read.
                                return cachedNation;
                            }

                            // The id at +0x10 maps three values inline. Any other id from 1 to
                            // 4999 goes to NationDatabase.GetName, and 0 or anything from 5000 up
                            // yields an empty string. For example, 0x31C gives "Spain", while 7000
                            // gives "", fails the check below, and the next offset is tried.
                            uint myId = Memory.ReadU32((nint)ptr + 0x10);
                            string name = myId switch
                            {
                                0x301 => "France",
                                0x303 => "Germany",
                                0x31C => "Spain",
                                _ => myId > 0 && myId < 5000 ? NationDatabase.GetName(myId) : string.Empty
                            };

                            // Empty names, "-" and names starting with "Nation #" count as
                            // unresolved. Such names are neither cached nor returned, so only
                            // accepted names ever enter _nationPtrCache.
                            if (!string.IsNullOrEmpty(name) && name != "-" && !name.StartsWith("Nation #"))
                            {
                                _nationPtrCache[ptr] = name;
                                return name;
                            }
                        }
                    }
                }
                catch { }

                // Reached when every slot fails or when a read throws. The empty catch ends the
                // loop at that point, so remaining offsets are not tried after an exception.
                return "England";
            }

            /// <summary>
            /// Resolves the active league / competition name.
            /// </summary>
            public string ResolveClubCompetitionName(nint clubBasePtr, nint teamPtr)
            {
                // This guard checks the process handle rather than the pointers. With both club
                // and team pointers zero, the method falls straight through to the "League"
                // fallback.
                if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero) return "League";

                try
                {
                    // When no team pointer is supplied, the value at club+0x18 is used as-is if it
                    // lies in user-mode range. Unlike ResolveTeamPtr, there is no back-pointer
                    // check and no dereference here.
                    if (teamPtr == IntPtr.Zero && clubBasePtr != IntPtr.Zero)
                    {
                        ulong ptr24 = Memory.ReadU64((nint)(clubBasePtr.ToInt64() + 0x18));
                        if (ptr24 >= 0x10000 && ptr24 <= 0x7FFFFFFFFFFF)
                            teamPtr = (nint)ptr24;
                    }

                    if (teamPtr != IntPtr.Zero)
                    {
                        // The competition pointer sits at team+0x50. A name that is blank or
                        // starts with "Competition #0" counts as unresolved, and the club+0x310
                        // source below is tried next.
                        ulong compPtr = Memory.ReadU64(teamPtr + 0x50);
                        if (compPtr >= 0x10000 && compPtr <= 0x7FFFFFFFFFFF)
                        {
                            var comp = ReadCompetition((nint)compPtr);
                            if (comp != null && !string.IsNullOrWhiteSpace(comp.Name) && !comp.Name.StartsWith("Competition #0"))
                                return comp.Name;
                        }
                    }

                    if (clubBasePtr != IntPtr.Zero)
                    {
                        // This is the second source, a competition pointer stored directly on the
                        // club at +0x310. It uses the same acceptance rules as the team-based
                        // lookup above.
                        ulong compPtrAlt = Memory.ReadU64((nint)(clubBasePtr.ToInt64() + 0x310));
                        if (compPtrAlt >= 0x10000 && compPtrAlt <= 0x7FFFFFFFFFFF)
                        {
                            var comp = ReadCompetition((nint)compPtrAlt);
                            if (comp != null && !string.IsNullOrWhiteSpace(comp.Name) && !comp.Name.StartsWith("Competition #0"))
                                return comp.Name;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // ReadClubBoardObjectives compares against this exact string to detect that no
                // competition was found.
                return "League";
            }
            /// <summary>
            /// Resolves the club's founding year.
            /// </summary>
            public int ResolveYearFound(nint clubBasePtr)
            {
                // A result of 0 means unknown, whether from the guards, a null pointer, an
                // out-of-range year or an exception.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return 0;

                try
                {
                    // The pointer at club+0x100 is the same slot that HydrateClubDetails reads for
                    // stadium, facilities and six-letter name. Only a non-zero value is required
                    // here, with no range check.
                    ulong compPtr = Memory.ReadU64(clubBasePtr + 0x100);
                    var compAddr = new IntPtr((long)compPtr);
                    if (compAddr != IntPtr.Zero)
                    {
                        uint yearFound = Memory.ReadU32(compAddr + 0xD0);
                        // Only years from 1850 through 2026 inclusive are accepted. For example,
                        // 1899 is returned, while 1700 or 0xFFFFFFFF falls through to 0.
                        if (yearFound >= 1850 && yearFound <= 2026)
                        {
                            return (int)yearFound;
                        }
                    }
                }
                catch (Exception)
                {
                }

                return 0;
            }

            /// <summary>
            /// Resolves the club's league status (Professional, Semi-Professional, Amateur).
            /// </summary>
            public string ResolveClubStatus(nint clubBasePtr)
            {
                // The -1 failure value and any byte other than 1, 2 or 3 both become "-".
                int status = ResolveClubStatusRaw(clubBasePtr);
                return status switch
                {
                    1 => "Professional",
                    2 => "Semi-Professional",
                    3 => "Amateur",
                    _ => "-"
                };
            }

            /// <summary>
            /// Returns the raw club status byte: 1=Pro, 2=Semi-Pro, 3=Amateur.
            /// </summary>
            public int ResolveClubStatusRaw(nint clubBasePtr)
            {
                // Because the byte is widened to int, -1 cannot clash with any real value from 0
                // to 255 and marks a failed or impossible read.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return -1;
                try
                {
                    // This is the same byte that HydrateClubDetails copies into club.Status and
                    // WriteClubStatus overwrites.
                    return Memory.ReadU8(clubBasePtr + 0x16A);
                }
                catch (Exception) { return -1; }
            }

            /// <summary>
            /// Writes the raw club status byte at offset 0x16A.
            /// 1=Pro, 2=Semi-Pro, 3=Amateur.
            /// </summary>
            public void WriteClubStatus(nint clubBasePtr, byte status)
            {
                // Any byte is written as given, with no restriction to 1–3. ResolveClubStatus
                // shows "-" for values outside that range.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return;
                try
                {
                    // Exceptions are swallowed, so the caller gets no signal that a write failed.
                    Memory.WriteU8(clubBasePtr + 0x16A, status);
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Read kit licensing state — bit 3 (0x08) of TeamPtr/GameClub offset 0x2E.
            /// 0 = Official Kit Maker License held (shows in kit selection).
            /// 1 = generic / unlicensed club.
            /// </summary>
            public bool ReadLicensedKit(nint clubBasePtr, nint teamPtr = 0)
            {
                // A result of false covers three cases: the club is unlicensed, the target could
                // not be resolved, or a read threw. Callers cannot tell these apart.
                if (!IsAttached) return false;
                try
                {
                    // An explicit teamPtr wins. Otherwise the object at club+0x18 is used, or the
                    // pointer in its first qword when that is above 0x10000. For example, ptr24
                    // 0x20000000 whose first qword is 0x30000000 gives target 0x30000000, and a
                    // first qword of 0 gives 0x20000000. WriteLicensedKit and HydrateClubDetails
                    // resolve the same way, so reads and writes land on one object.
                    nint target = teamPtr;
                    if (target == IntPtr.Zero && clubBasePtr != IntPtr.Zero)
                    {
                        ulong ptr24 = Memory.ReadU64(clubBasePtr + 0x18);
                        if (ptr24 > 0x10000)
                        {
                            ulong sub = Memory.ReadU64((nint)ptr24);
                            target = sub > 0x10000 ? (nint)sub : (nint)ptr24;
                        }
                    }
                    if (target == IntPtr.Zero) return false;
                    // Bit 3 clear means licensed. For example, flags 0x2C have the bit set and
                    // give false, and flags 0x24 give true.
                    byte flags = Memory.ReadU8(target + 0x2E);
                    return (flags & 0x08) == 0;
                }
                catch (Exception) { return false; }
            }

            /// <summary>
            /// Write kit licensing state — toggles bit 3 (0x08) of flags at offset 0x2E.
            /// </summary>
            public void WriteLicensedKit(nint clubBasePtr, nint teamPtr, bool isLicensed)
            {
                // Not attached means nothing is written and nothing is reported.
                if (!IsAttached) return;
                try
                {
                    // The target is resolved exactly as in ReadLicensedKit, so a toggle followed
                    // by a read sees the same byte.
                    nint target = teamPtr;
                    if (target == IntPtr.Zero && clubBasePtr != IntPtr.Zero)
                    {
                        ulong ptr24 = Memory.ReadU64(clubBasePtr + 0x18);
                        if (ptr24 > 0x10000)
                        {
                            ulong sub = Memory.ReadU64((nint)ptr24);
                            target = sub > 0x10000 ? (nint)sub : (nint)ptr24;
                        }
                    }
                    if (target == IntPtr.Zero) return;
                    // This is a read-modify-write that changes only bit 3 and keeps every other
                    // flag. For example, 0x2C becomes 0x24 when licensing and stays 0x2C when
                    // unlicensing.
                    byte flags = Memory.ReadU8(target + 0x2E);
                    byte newFlags = isLicensed
                        ? (byte)(flags & ~0x08)  // licensed = bit cleared
                        : (byte)(flags |  0x08); // unlicensed = bit set
                    // Writing back the whole byte means a change to the other bits between the
                    // read and this write would be overwritten.
                    Memory.WriteU8(target + 0x2E, newFlags);
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Dynamically resolves the Database Root pointer address (DbtRecord address) directly,
            /// avoiding unnecessary allocations and pointer offsets.
            /// </summary>
            public nint ResolveDbtRecordAddress()
            {
                // A zero ModuleBase is treated like not being attached.
                if (!IsAttached || ModuleBase == IntPtr.Zero) return IntPtr.Zero;
                
                try
                {
                    // The address is computed purely as module base plus a fixed offset. No memory
                    // is read, so a non-zero result does not show that anything valid lives there.
                    nint dbtAddr = (nint)(ModuleBase + 0x04E49890); 
                    if (dbtAddr == IntPtr.Zero) return IntPtr.Zero;

                    // Storing the address in CurrentDbtRecord is a side effect; code that reads
                    // CurrentDbtRecord depends on this method having run first.
                    CurrentDbtRecord = dbtAddr;     // Store exactly address (no offset) for node patching
                    return CurrentDbtRecord;
                }
                catch (Exception)
                {
                }

                // Reached only if the assignment above throws.
                return IntPtr.Zero;
            }

            /// <summary>
            /// Dynamically resolves the current club base pointer chain
            /// starting from ModuleBase + 0x04DF1428.
            /// Path: Global -> Offset 0xBA0 (ContainerPtr A) -> Offset 0x48 (ContainerPtr B) -> Offset 0xA0 (Actual Game Club Memory Pointer)
            /// </summary>
            public nint GetClubBase()
            {
                // A result of IntPtr.Zero means either not attached or a broken chain; callers
                // cannot distinguish the two.
                if (!IsAttached || ModuleBase == IntPtr.Zero) return IntPtr.Zero;
                
                try
                {
                    // Each hop of the four-step chain aborts with Zero when it reads 0.
                    // Intermediate values are tested only for zero, not for range, and the final
                    // club value is returned without any check.
                    ulong globalPtr = Memory.ReadU64((nint)(ModuleBase + 0x04DF1428));
                    if (globalPtr == 0) return IntPtr.Zero;
                    
                    ulong ptr1 = Memory.ReadU64((nint)(globalPtr + 0xBA0));
                    if (ptr1 == 0) return IntPtr.Zero;
                    
                    ulong ptr2 = Memory.ReadU64((nint)(ptr1 + 0x48));
                    if (ptr2 == 0) return IntPtr.Zero;
                    
                    ulong clubBase = Memory.ReadU64((nint)(ptr2 + 0xA0));
                    return (nint)clubBase;
                }
                catch (Exception)
                {
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Resolves the TeamPtr from a club's base pointer.
            /// Prefers the sub-object pattern (A -> B -> self with B == ClubBase) and validates the back-pointer.
            /// </summary>
            public nint ResolveTeamPtr(nint clubPtr)
            {
                // Zero is returned for every failure, including an out-of-range pointer at
                // club+0x18.
                if (!IsAttached || clubPtr == IntPtr.Zero) return IntPtr.Zero;
                try
                {
                    // The club's own address is the value that a team object's back-pointer at
                    // +0x30 is expected to hold.
                    ulong clubUid = (ulong)clubPtr.ToInt64();
                    ulong ptr24 = Memory.ReadU64((nint)(clubPtr.ToInt64() + 0x18));
                    if (ptr24 >= 0x10000 && ptr24 <= 0x7FFFFFFFFFFF)
                    {
                        // When the candidate's +0x30 field points back at this club, the candidate
                        // is taken as the team object itself.
                        ulong backPtr = Memory.ReadU64((nint)(ptr24 + 0x30));
                        if (backPtr == clubUid)
                        {
                            return (nint)ptr24;
                        }
                        // Without a matching back-pointer, the first qword of the candidate is
                        // returned if it is in range, otherwise the candidate itself. Any in-range
                        // value at club+0x18 therefore yields a non-zero result.
                        ulong innerPtr = Memory.ReadU64((nint)ptr24);
                        if (innerPtr >= 0x10000 && innerPtr <= 0x7FFFFFFFFFFF)
                        {
                            ulong innerBackPtr = Memory.ReadU64((nint)(innerPtr + 0x30));
                            return (nint)innerPtr;
                        }
                        else
                        {
                            return (nint)ptr24;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached when club+0x18 is out of range or a read throws.
                return IntPtr.Zero;
            }

            /// <summary>
            /// Resolves the live bank balance directly from the Bank Account object at club offset 0x150.
            /// </summary>
            public long ResolveClubBankBalance(nint clubBasePtr)
            {
                // A result of 0 is also what every failure path returns, so it cannot be told
                // apart from a genuine zero balance.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return 0;
                try
                {
                    // The bank object hangs off club+0x150. The balance is a signed 32-bit value
                    // at +0x14 even though the method returns long, so results lie between
                    // -2,147,483,648 and 2,147,483,647.
                    ulong bankPtr = Memory.ReadU64((nint)(clubBasePtr.ToInt64() + 0x150));
                    if (bankPtr > 0x10000)
                    {
                        var buf = Memory.ReadBytes((nint)(bankPtr + 0x14), 4);
                        if (buf != null && buf.Length >= 4)
                        {
                            return BitConverter.ToInt32(buf, 0);
                        }
                    }
                }
                catch (Exception) { }
                return 0;
            }

            /// <summary>
            /// Writes the updated bank balance directly to the Bank Account object at club offset 0x150.
            /// </summary>
            public void WriteClubBankBalance(nint clubBasePtr, long newBalance)
            {
                // Nothing is written when not attached or when the club pointer is null.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return;
                try
                {
                    ulong bankPtr = Memory.ReadU64((nint)(clubBasePtr.ToInt64() + 0x150));
                    if (bankPtr > 0x10000)
                    {
                        // The cast to int keeps only the low 32 bits, so out-of-range values wrap.
                        // For example, 3,000,000,000 is stored as -1,294,967,296. The write
                        // happens only when the bank pointer is above 0x10000.
                        byte[] valueBytes = BitConverter.GetBytes((int)newBalance);
                        Memory.WriteBytes((nint)(bankPtr + 0x14), valueBytes);
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Reads the list of active sponsors for a given club from offset 0x130 vector.
            /// </summary>
            public System.Collections.Generic.List<ClubSponsor> ReadClubSponsors(nint clubBasePtr)
            {
                // The list is created before any guard, so every exit returns a list, never null.
                var sponsors = new System.Collections.Generic.List<ClubSponsor>();
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return sponsors;
                
                try
                {
                    ulong structPtr = Memory.ReadU64((nint)(clubBasePtr.ToInt64() + 0x130));
                    // The object at club+0x130 is the vector header: begin at +0x00, end at +0x08,
                    // and capacity at +0x10, which AddClubSponsor also uses.
                    if (structPtr < 0x10000 || structPtr > 0x7FFFFFFFFFFF) return sponsors;
                    
                    ulong begin = Memory.ReadU64((nint)(structPtr + 0x00));
                    ulong end = Memory.ReadU64((nint)(structPtr + 0x08));
                    
                    // A zero begin or an end that is not past begin means an empty or unreadable
                    // vector.
                    if (begin == 0 || end <= begin) return sponsors;
                    
                    // The count is the number of 8-byte pointers, capped at 64. For example, a
                    // span of 0x28 bytes gives 5 sponsors, while a span above 64 entries returns
                    // an empty list rather than the first 64.
                    int count = (int)((end - begin) / 8);
                    if (count <= 0 || count > 64) return sponsors;
                    
                    for (int i = 0; i < count; i++)
                    {
                        // Out-of-range entries are skipped silently, so the list may be shorter
                        // than count. The index still advances over them.
                        ulong sponsorPtr = Memory.ReadU64((nint)begin + i * 8);
                        if (sponsorPtr >= 0x10000 && sponsorPtr <= 0x7FFFFFFFFFFF)
                        {
                            nint addr = (nint)sponsorPtr;
                            // Each record is 24 bytes: four 16-bit date parts at 0–7, a 32-bit
                            // value at 0x08 and a 32-bit income type at 0x14. Bytes 0x0C–0x13 are
                            // not read, and AddClubSponsor builds records with the same layout.
                            byte[] buf = Memory.ReadBytes(addr, 24);
                            if (buf != null && buf.Length >= 24)
                            {
                                var s = new ClubSponsor
                                {
                                    Address = addr,
                                    StartDay = BitConverter.ToUInt16(buf, 0x00),
                                    StartYear = BitConverter.ToUInt16(buf, 0x02),
                                    EndDay = BitConverter.ToUInt16(buf, 0x04),
                                    EndYear = BitConverter.ToUInt16(buf, 0x06),
                                    TotalValue = BitConverter.ToInt32(buf, 0x08),
                                    IncomeType = BitConverter.ToInt32(buf, 0x14)
                                };
                                // Address keeps the record location, which RemoveClubSponsor
                                // matches on and WriteSponsorValue writes through.
                                sponsors.Add(s);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                
                // If a read throws partway through, the sponsors gathered so far are still
                // returned.
                return sponsors;
            }

            /// <summary>
            /// Sets the total sponsorship income field (bank account + 0x568)
            /// </summary>
            public bool UpdateClubTotalSponsorshipIncome(nint clubBasePtr, int newTotal)
            {
                // Returns false only for a null club or a bank pointer at or below 0x10000.
                // Otherwise the result is whatever WriteBytes reports.
                if (clubBasePtr == System.IntPtr.Zero) return false;
                
                ulong bankPtr = Memory.ReadU64(clubBasePtr + 0x150);
                if (bankPtr <= 0x10000) return false;
                
                // The total is a 4-byte int at bank+0x568, in the same bank object whose +0x14
                // field holds the balance.
                nint addr = (nint)(bankPtr + 0x568);
                return Memory.WriteBytes(addr, System.BitConverter.GetBytes(newTotal));
            }

            /// <summary>
            /// Removes a sponsor record from the game.
            /// </summary>
            public bool RemoveClubSponsor(nint clubBasePtr, nint sponsorAddress)
            {
                // A zero sponsorAddress can never match a vector entry, so it is rejected up
                // front.
                if (!IsAttached || clubBasePtr == IntPtr.Zero || sponsorAddress == IntPtr.Zero) return false;
                try
                {
                    // The vector header is located and validated the same way as in
                    // ReadClubSponsors.
                    ulong structPtrUlong = Memory.ReadU64(clubBasePtr + 0x130);
                    if (structPtrUlong < 0x10000 || structPtrUlong > 0x7FFFFFFFFFFF) return false;
                    nint structPtr = (nint)structPtrUlong;
                    
                    ulong begin = Memory.ReadU64(structPtr + 0x00);
                    ulong end = Memory.ReadU64(structPtr + 0x08);
                    if (begin == 0 || end <= begin) return false;
                    
                    // Unlike ReadClubSponsors, no 64-entry cap applies here, so every slot up to
                    // end is searched.
                    int count = (int)((end - begin) / 8);
                    int indexToRemove = -1;
                    for (int i = 0; i < count; i++)
                    {
                        // Entries are matched by address, so sponsorAddress must be the Address of
                        // a ClubSponsor from ReadClubSponsors. Only the first matching slot is
                        // removed.
                        ulong ptr = Memory.ReadU64((nint)((long)begin + i * 8));
                        if ((long)ptr == sponsorAddress.ToInt64())
                        {
                            indexToRemove = i;
                            break;
                        }
                    }
                    // When no slot matches, the method returns false and writes nothing.
                    if (indexToRemove == -1) return false;
                    
                    // Each later pointer is copied one slot down, which keeps the order. For
                    // example, removing B from [A, B, C] writes C into slot 1, and the end
                    // adjustment then leaves [A, C]. The 24-byte record itself stays where it is.
                    for (int i = indexToRemove; i < count - 1; i++)
                    {
                        ulong nextPtr = Memory.ReadU64((nint)((long)begin + (i + 1) * 8));
                        Memory.WriteU64((nint)((long)begin + i * 8), nextPtr);
                    }
                    
                    // Moving end back by one pointer drops the now-duplicated last slot. Capacity
                    // is left unchanged.
                    Memory.WriteU64(structPtr + 0x08, end - 8);
                    
                    return true;
                }
                catch { return false; }
            }

            /// <summary>
            /// Adds a new sponsor record to the game.
            /// </summary>
            public bool AddClubSponsor(nint clubBasePtr, int incomeType, int totalValue,
                                       ushort startDay, ushort startYear, ushort endDay, ushort endYear)
            {
                // The header is read and range-checked as in the other sponsor methods.
                if (!IsAttached || clubBasePtr == IntPtr.Zero) return false;
                try
                {
                    ulong structPtrUlong = Memory.ReadU64(clubBasePtr + 0x130);
                    if (structPtrUlong < 0x10000 || structPtrUlong > 0x7FFFFFFFFFFF) return false;
                    nint structPtr = (nint)structPtrUlong;
                    
                    ulong begin = Memory.ReadU64(structPtr + 0x00);
                    ulong end = Memory.ReadU64(structPtr + 0x08);
                    // Capacity is an end-of-storage address, not a count; the next two lines turn
                    // it into a slot count.
                    ulong capacity = Memory.ReadU64(structPtr + 0x10);
                    
                    // A zero begin, or end or capacity below begin, yields 0. A cap of 0 forces
                    // the reallocation branch below.
                    int count = (begin > 0 && end >= begin) ? (int)((end - begin) / 8) : 0;
                    int cap = (begin > 0 && capacity >= begin) ? (int)((capacity - begin) / 8) : 0;
                    
                    // The 24-byte record is allocated inside the game process. Its layout mirrors
                    // what ReadClubSponsors decodes, and bytes 0x0C–0x13 stay zero because buf
                    // starts zeroed.
                    nint sponsorBlock = Memory.Allocate(24);
                    if (sponsorBlock == IntPtr.Zero) return false;
                    
                    byte[] buf = new byte[24];
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(startDay), 0, buf, 0x00, 2);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(startYear), 0, buf, 0x02, 2);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(endDay), 0, buf, 0x04, 2);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(endYear), 0, buf, 0x06, 2);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(totalValue), 0, buf, 0x08, 4);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(incomeType), 0, buf, 0x14, 4);
                    
                    // If the record cannot be written, nothing is linked into the vector.
                    if (!Memory.WriteBytes(sponsorBlock, buf)) return false;
                    
                    // With spare capacity the pointer goes into the slot at end, and end advances
                    // by 8. The end != 0 test keeps an uninitialised vector from being written at
                    // address 0.
                    if (count < cap && end != 0)
                    {
                        Memory.WriteU64((nint)end, (ulong)sponsorBlock);
                        Memory.WriteU64(structPtr + 0x08, end + 8);
                    }
                    else
                    {
                        // Otherwise a new array of max(16, (cap + 1) * 2) slots is allocated. For
                        // example, cap 0 gives 16 slots and cap 10 gives 22.
                        int newCap = System.Math.Max(16, (cap + 1) * 2);
                        nint newArray = Memory.Allocate(newCap * 8);
                        if (newArray == IntPtr.Zero) return false;
                        
                        // The existing count * 8 bytes of pointers are copied across, so the
                        // entries keep their order ahead of the new one.
                        if (count > 0 && begin != 0)
                        {
                            byte[] existing = Memory.ReadBytes((nint)begin, count * 8);
                            if (existing != null)
                                Memory.WriteBytes(newArray, existing);
                        }
                        
                        // For example, with newArray 0x5000, count 3 and newCap 16, the entry goes
                        // to 0x5018, end becomes 0x5020 and capacity becomes 0x5080.
                        nint newEntryAddr = newArray + count * 8;
                        Memory.WriteU64(newEntryAddr, (ulong)sponsorBlock);
                        
                        ulong newBeginUlong = (ulong)newArray;
                        ulong newEndUlong = newBeginUlong + (ulong)(count + 1) * 8UL;
                        ulong newCapUlong = newBeginUlong + (ulong)newCap * 8UL;
                        
                        // All three header fields are rewritten to describe the new array.
                        Memory.WriteU64(structPtr + 0x00, newBeginUlong);
                        Memory.WriteU64(structPtr + 0x08, newEndUlong);
                        Memory.WriteU64(structPtr + 0x10, newCapUlong);
                    }
                    // True means the record was written and linked, by either branch.
                    return true;
                }
                catch (Exception)
                {
                    // Any exception gives false. A record allocated before the failure stays
                    // allocated.
                    return false;
                }
            }

            /// <summary>
            /// Writes a new value to a specific sponsor.
            /// </summary>
            public bool WriteSponsorValue(nint sponsorPtr, long newValue)
            {
                // sponsorPtr is expected to be a ClubSponsor.Address. As with the bank balance,
                // the cast to int wraps values outside the 32-bit range.
                if (!IsAttached || sponsorPtr == IntPtr.Zero) return false;
                try
                {
                    // 4 bytes: ReadClubSponsors reads the value as an Int32 at +0x08.
                    return Memory.WriteBytes(sponsorPtr + 0x08, System.BitConverter.GetBytes((int)newValue));
                }
                catch { return false; }
            }

            /// <summary>
            /// Populates the detail fields of the given club from the live game memory.
            /// </summary>
            public void HydrateClubDetails(Club club)
            {
                // The empty catch below means a failing read leaves the fields set before it
                // filled and the later fields unchanged.
                if (!IsAttached || club == null || club.BasePointer == IntPtr.Zero) return;
                try
                {
                    // Uid is filled only when it is still 0. The method tries club+0x0C, then
                    // club+0x10 if the first value is 0 or above 2,500,000,000, then team+0x0C if
                    // still 0. The team fallback uses the TeamPointer the Club already had,
                    // because this method sets TeamPointer only further down. Only values from 1
                    // to 2,500,000,000 are stored.
                    if (club.Uid == 0 && club.BasePointer != IntPtr.Zero)
                    {
                        uint uidVal = Memory.ReadU32(club.BasePointer + 0x0C);
                        if (uidVal == 0 || uidVal > 2500000000u)
                        {
                            uidVal = Memory.ReadU32(club.BasePointer + 0x10);
                        }
                        if (uidVal == 0 && club.TeamPointer != IntPtr.Zero)
                        {
                            uidVal = Memory.ReadU32(club.TeamPointer + 0x0C);
                        }
                        if (uidVal > 0 && uidVal <= 2500000000u)
                        {
                            club.Uid = uidVal;
                        }
                    }

                    // Team Pointer (offset 0x18)
                    ulong ptr24 = Memory.ReadU64(club.BasePointer + 0x18);
                    // The team is resolved as in ReadLicensedKit: dereference the object at
                    // club+0x18, falling back to that object when the inner value is below
                    // 0x10000.
                    ulong resolvedTeamPtr = 0;
                    if (ptr24 > 0x10000)
                    {
                        resolvedTeamPtr = Memory.ReadU64((nint)ptr24);
                        if (resolvedTeamPtr < 0x10000) resolvedTeamPtr = ptr24;
                    }
                    // TeamPointer is overwritten only when resolution succeeds, otherwise it keeps
                    // its previous value.
                    if (resolvedTeamPtr > 0x10000)
                    {
                        club.TeamPointer = (nint)resolvedTeamPtr;

                        // Club Reputation (Team + 0xA8)
                        ushort rep = Memory.ReadU16(club.TeamPointer + 0xA8);
                        // Reputation is stored only for 1 to 10000, so 0 or a larger value leaves
                        // the old value in place.
                        if (rep > 0 && rep <= 10000)
                        {
                            club.Reputation = (short)rep;
                        }
                    }

                    // Core Reference Pointer (offset 0xB0)
                    ulong corePtrUlong = Memory.ReadU64(club.BasePointer + 0xB0);
                    // The core object at club+0xB0 needs only to be non-zero. Its four 32-bit
                    // fields are cast to int, so values above int.MaxValue turn negative.
                    nint corePtr = (nint)corePtrUlong;
                    if (corePtr != IntPtr.Zero)
                    {
                        club.AverageAttendance = (int)Memory.ReadU32(corePtr + 0x68);
                        club.MinimumAttendance = (int)Memory.ReadU32(corePtr + 0x6C);
                        // Club MaxAttend (Core + 0x70)
                        club.MaxAttend = (int)Memory.ReadU32(corePtr + 0x70);
                        // Social media followers come from the same core object, at +0xF0.
                        club.SocialMediaFollowers = (int)Memory.ReadU32(corePtr + 0xF0);
                    }

                    // Stadium Pointer (offset 0x100)
                    ulong stadiumPtr = Memory.ReadU64(club.BasePointer + 0x100);
                    // Season ticket holders come from the object at club+0x100.
                    if (stadiumPtr > 0x10000)
                    {
                        // SeasonTicketHolders (Stadium + 0xB8)
                        club.SeasonTicketHolders = (int)Memory.ReadU32((nint)stadiumPtr + 0xB8);
                    }

                    // Facilities Pointer (offset 0x100 -> 0x118)
                    ulong facilitiesPtr = Memory.ReadU64(club.BasePointer + 0x100);
                    // This reads the same club+0x100 slot again and takes seven byte-sized
                    // facility fields between +0x118 and +0x125 from it.
                    if (facilitiesPtr > 0x10000)
                    {
                        nint fPtr = (nint)facilitiesPtr;
                        // Training Facilities (fPtr + 0x118)
                        club.TrainingFacilities = Memory.ReadU8(fPtr + 0x118);
                        // Youth Importance (fPtr + 0x11E)
                        club.YouthImportance = Memory.ReadU8(fPtr + 0x11E);
                        // YouthAcademyActive (fPtr + 0x120)
                        club.YouthAcademyActive = Memory.ReadU8(fPtr + 0x120);
                        // YouthUpgradeFlag is reset to 0 on every hydration rather than read from
                        // memory.
                        club.YouthUpgradeFlag = 0;
                        // AcademyCategory (fPtr + 0x122)
                        club.AcademyCategory = Memory.ReadU8(fPtr + 0x122);
                        // YouthFacilities (fPtr + 0x123)
                        club.YouthFacilities = Memory.ReadU8(fPtr + 0x123);
                        // JuniorCoaching (fPtr + 0x124)
                        club.JuniorCoaching = Memory.ReadU8(fPtr + 0x124);
                        // YouthRecruitment (fPtr + 0x125)
                        club.YouthRecruitment = Memory.ReadU8(fPtr + 0x125);
                    }

                    // Finance Pointer (offset 0x150)
                    ulong financePtr = Memory.ReadU64(club.BasePointer + 0x150);
                    // Corporate facilities is a single byte at finance+0x8B5, in the same object
                    // that holds the bank balance at +0x14.
                    if (financePtr > 0x10000)
                    {
                        // Corporate Facilities (Finance + 0x8B5)
                        club.CorporateFacilities = Memory.ReadU8((nint)financePtr + 0x8B5);
                    }

                    // Read Sponsors Vector (offset 0x130)
                    club.Sponsors = ReadClubSponsors(club.BasePointer);

                    // Club Status (direct: base+0x16A)
                    club.Status = Memory.ReadU8(club.BasePointer + 0x16A);

                    // Club Licence: bit 3 (0x08) of TeamPtr/GameClub+0x2E. 0 = held, 1 = removed.
                    club.HasLicensedKit = ReadLicensedKit(club.BasePointer, club.TeamPointer);

                    // Name (offset 0xC0 sub-String)
                    string resolvedName = Memory.ReadSubObjectString((ulong)(club.BasePointer.ToInt64() + 0xC0));
                    // The name is replaced only when a non-empty string comes back, whereas
                    // ShortName below always takes whatever ReadSubObjectString returns.
                    if (!string.IsNullOrEmpty(resolvedName))
                    {
                        club.Name = resolvedName;
                    }

                    // Abbreviation (offset 0xC8 sub-String)
                    club.ShortName = Memory.ReadSubObjectString((ulong)(club.BasePointer.ToInt64() + 0xC8));

                    // Nickname, Primary Color, and Secondary Color (from Team Entity / Sub-object at offset 0xB0)
                    ulong teamPtrColor = Memory.ReadU64(club.BasePointer + 0xB0);
                    // This reads the same club+0xB0 slot as the core object above, here with a
                    // range check. A missing nickname falls back to ShortName.
                    if (teamPtrColor >= 0x10000 && teamPtrColor <= 0x7FFFFFFFFFFF)
                    {
                        string nickname = Memory.ReadSubObjectString(teamPtrColor + 0x90);
                        if (string.IsNullOrEmpty(nickname)) nickname = club.ShortName;
                        club.Nickname = nickname;
                        club.PrimaryColorRaw = Memory.ReadU32((nint)(teamPtrColor + 0xA8));
                        club.SecondaryColorRaw = Memory.ReadU32((nint)(teamPtrColor + 0xA0));
                        // The text color is a copy of the secondary color, not a separate memory
                        // read.
                        club.TextColorRaw = club.SecondaryColorRaw;
                    }

                    // 6-Letter Name and Ownership Type (from Pointer at offset 0x100)
                    ulong kitPtr = Memory.ReadU64(club.BasePointer + 0x100);
                    // This is the third use of club+0x100. The six-letter name is read at the
                    // pointer itself, then at +8 when blank, and the ownership byte sits at
                    // +0x121.
                    if (kitPtr >= 0x10000 && kitPtr <= 0x7FFFFFFFFFFF)
                    {
                        string sixLetter = Memory.ReadSubObjectString(kitPtr);
                        if (string.IsNullOrWhiteSpace(sixLetter))
                        {
                            sixLetter = Memory.ReadSubObjectString(kitPtr + 8);
                        }
                        club.SixLetterName = sixLetter;
                        club.OwnershipType = Memory.ReadU8((nint)(kitPtr + 0x121));
                    }

                    // Read Board Objectives
                    club.BoardObjectives = ReadClubBoardObjectives(club.BasePointer);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Reads board objectives and supporter objectives from the Club structure.
            /// </summary>
            public System.Collections.Generic.List<ClubBoardObjective> ReadClubBoardObjectives(nint clubBasePtr)
            {
                // Objectives are appended here in element order, and each one's Index is taken
                // from the running count.
                var list = new System.Collections.Generic.List<ClubBoardObjective>();
                if (!IsAttached || clubBasePtr == IntPtr.Zero)
                {
                    // Without a process or a club, the canonical ten objectives come back with the
                    // fixed "League", "Rival" and "Spain" placeholders.
                    return ClubBoardObjective.GetCanonical10Objectives("League", "Rival", "Spain");
                }
                try
                {
                    // The resolver's "League" fallback is swapped for "Division", so elements
                    // without their own competition show "Division".
                    string currentComp = ResolveClubCompetitionName(clubBasePtr, IntPtr.Zero);
                    if (string.IsNullOrWhiteSpace(currentComp) || currentComp == "League")
                    {
                        currentComp = "Division";
                    }
                    // The nation is resolved once here and passed to every objective.
                    string currentNat = ResolveClubNation(clubBasePtr);

                    // allEls keeps element order, while seenEls drops duplicate pointers across
                    // both discovery paths.
                    var allEls = new System.Collections.Generic.List<ulong>();
                    var seenEls = new System.Collections.Generic.HashSet<ulong>();

                    // === Primary: Dynamic native pointer boundary resolver ===
                    ulong ptr24 = Memory.ReadU64(clubBasePtr + 0x18);
                    // The primary path follows club+0x18, then [0], then +0xA0, then +0xC8, then
                    // +0x78 to reach a begin/end vector. Each hop must be in range.
                    if (ptr24 >= 0x10000 && ptr24 <= 0x7FFFFFFFFFFF)
                    {
                        ulong ptr30 = Memory.ReadU64((nint)ptr24 + 0x00);
                        if (ptr30 >= 0x10000 && ptr30 <= 0x7FFFFFFFFFFF)
                        {
                            ulong kitPtr = Memory.ReadU64((nint)ptr30 + 0xA0);
                            if (kitPtr >= 0x10000 && kitPtr <= 0x7FFFFFFFFFFF)
                            {
                                ulong detailsPtr = Memory.ReadU64((nint)kitPtr + 0xC8);
                                if (detailsPtr >= 0x10000 && detailsPtr <= 0x7FFFFFFFFFFF)
                                {
                                    ulong boardVecPtr = Memory.ReadU64((nint)detailsPtr + 0x78);
                                    if (boardVecPtr >= 0x10000 && boardVecPtr <= 0x7FFFFFFFFFFF)
                                    {
                                        ulong boardBegin = Memory.ReadU64((nint)boardVecPtr);
                                        ulong boardEnd = Memory.ReadU64((nint)boardVecPtr + 0x08);
                                        // A valid span must be a whole number of pointers. Counts
                                        // above 48 are rejected outright rather than truncated.
                                        if (boardBegin >= 0x10000 && boardEnd > boardBegin && (boardEnd - boardBegin) % 8 == 0)
                                        {
                                            int count = (int)((boardEnd - boardBegin) / 8);
                                            if (count > 0 && count <= 48)
                                            {
                                                for (int i = 0; i < count; i++)
                                                {
                                                    ulong elPtr = Memory.ReadU64((nint)boardBegin + (i * 8));
                                                    if (elPtr >= 0x10000 && elPtr <= 0x7FFFFFFFFFFF)
                                                    {
                                                        // A pointer that appears twice is kept once, at its
                                                        // first position.
                                                        if (seenEls.Add(elPtr))
                                                        {
                                                            allEls.Add(elPtr);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // === Scanning Fallback: scan club pointer container for element vectors ===
                    if (allEls.Count == 0)
                    {
                        // The fallback scans qword pairs at club+0x118 offsets 0 to 0x320 as
                        // candidate begin/end pairs. A pair qualifies when its span is 40 to 0xF0
                        // bytes and a multiple of 8, which means 5 to 30 pointers. For example,
                        // begin 0x1000 and end 0x1050 give 10 elements.
                        ulong boardPtr = Memory.ReadU64(clubBasePtr + 0x118);
                        if (boardPtr >= 0x10000 && boardPtr <= 0x7FFFFFFFFFFF)
                        {
                            for (int scanOff = 0x000; scanOff <= 0x320; scanOff += 8)
                            {
                                ulong begin = Memory.ReadU64((nint)boardPtr + scanOff);
                                ulong end = Memory.ReadU64((nint)boardPtr + scanOff + 8);
                                
                                if (begin >= 0x10000 && end > begin && (end - begin) <= 0x1000)
                                {
                                    long diff = (long)(end - begin);
                                    if (diff % 8 == 0 && diff >= 40 && diff <= 0xF0)
                                    {
                                        int count = (int)(diff / 8);
                                        for (int i = 0; i < count; i++)
                                        {
                                            ulong elPtr = Memory.ReadU64((nint)begin + (i * 8));
                                            if (elPtr >= 0x10000 && elPtr <= 0x7FFFFFFFFFFF)
                                            {
                                                if (seenEls.Add(elPtr))
                                                {
                                                    allEls.Add(elPtr);
                                                }
                                            }
                                        }
                                        // The scan stops at the first qualifying pair that
                                        // contributed any element, so later vectors are ignored.
                                        if (allEls.Count > 0) break;
                                    }
                                }
                            }
                        }
                    }

                    // Dynamically fetch club's full name from the TeamPtr
                    string clubNameForFriendly = string.Empty;
                    // The club's full name is taken from club+0x48, then [0], then the string at
                    // +0xC0, falling back to +0xC8. This one name is used for every element.
                    ulong teamPtrFriendly = Memory.ReadU64(clubBasePtr + 0x48);
                    if (teamPtrFriendly >= 0x10000 && teamPtrFriendly <= 0x7FFFFFFFFFFF)
                    {
                        ulong teamPtrExt = Memory.ReadU64((nint)teamPtrFriendly);
                        if (teamPtrExt >= 0x10000 && teamPtrExt <= 0x7FFFFFFFFFFF)
                        {
                            clubNameForFriendly = Memory.ReadSubObjectString(teamPtrExt + 0xC0);
                            if (string.IsNullOrEmpty(clubNameForFriendly))
                            {
                                clubNameForFriendly = Memory.ReadSubObjectString(teamPtrExt + 0xC8);
                            }
                        }
                    }

                    // Create a set to track which objective types have already been assigned as the primary board objective.
                    // Any subsequent objective of that type will be marked as "Supporter".
                    var seenPrimaryTypes = new System.Collections.Generic.HashSet<byte>();

                    // Each surviving element pointer is decoded as an objective in the order
                    // collected.
                    for (int i = 0; i < allEls.Count; i++)
                    {
                        ulong elPtr = allEls[i];

                        // 1. Read objective contextual fields at native offsets (0x08 to 0x2D)
                        short targetValue = (short)Memory.ReadU16((nint)(elPtr + 0x08));
                        // Element layout: 16-bit target at 0x08, team-kind byte at 0x0B, id at
                        // 0x10, league id at 0x14, objective id at 0x1C, deadline at 0x20, 32-bit
                        // target at 0x28, type at 0x2C and weight at 0x2D.
                        byte isTeam2 = Memory.ReadU8((nint)(elPtr + 0x0B));
                        uint storedCompId = Memory.ReadU32((nint)(elPtr + 0x10));
                        ushort storedLeagueId = Memory.ReadU16((nint)(elPtr + 0x14));
                        uint nativeObjIdId = Memory.ReadU32((nint)(elPtr + 0x1C));
                        uint deadlineRaw = Memory.ReadU32((nint)(elPtr + 0x20));
                        int nativeTargetValue = (int)Memory.ReadU32((nint)(elPtr + 0x28));
                        byte objectiveType = Memory.ReadU8((nint)(elPtr + 0x2C));
                        byte nativeWeight = Memory.ReadU8((nint)(elPtr + 0x2D));

                        // An element is kept only if its type or objective id is non-zero, or its
                        // stored id is neither 0 nor 0xFFFFFFFF. Skipped elements do not consume
                        // an Index.
                        if (objectiveType != 0 || nativeObjIdId != 0 || (storedCompId != 0 && storedCompId != 0xFFFFFFFF))
                        {
                            // The default is the club's competition. It is overridden from
                            // element+0x40, then [0], using the string at +0x40 or +0x48. If both
                            // are blank, "Competition #<id>" is built from +0x10 when that id is
                            // non-zero.
                            string resolvedCompName = currentComp;

                            // Resolve competition name from the element's competition pointer
                            ulong compsPtr = Memory.ReadU64((nint)(elPtr + 0x40));
                            if (compsPtr >= 0x10000 && compsPtr <= 0x7FFFFFFFFFFF)
                            {
                                ulong compPtrInt = Memory.ReadU64((nint)compsPtr);
                                if (compPtrInt >= 0x10000 && compPtrInt <= 0x7FFFFFFFFFFF)
                                {
                                    string compText = Memory.ReadSubObjectString(compPtrInt + 0x40);
                                    if (string.IsNullOrEmpty(compText))
                                    {
                                        compText = Memory.ReadSubObjectString(compPtrInt + 0x48);
                                    }
                                    if (!string.IsNullOrWhiteSpace(compText))
                                    {
                                        resolvedCompName = compText;
                                    }
                                    else
                                    {
                                        uint compIdInt = Memory.ReadU32((nint)(compPtrInt + 0x10));
                                        if (compIdInt > 0)
                                        {
                                            resolvedCompName = $"Competition #{compIdInt}";
                                        }
                                    }
                                }
                            }

                            // Resolve club name, falling back to ClubResolver
                            string? resolvedClubName = !string.IsNullOrWhiteSpace(clubNameForFriendly) ? clubNameForFriendly : string.Empty;
                            // ClubResolver is consulted only when no club name was found. Type-3
                            // elements with a positive targetValue use that value as the club id,
                            // and others use storedCompId. If neither applies, the name stays
                            // empty.
                            if (string.IsNullOrWhiteSpace(resolvedClubName))
                            {
                                // For Type 3 elements, match against the target value
                                if (isTeam2 == 3 && targetValue > 0)
                                {
                                    resolvedClubName = ClubResolver.ResolveClubName((uint)targetValue, this);
                                }
                                // Otherwise match against storedCompId (Club UID)
                                else if (storedCompId > 0 && storedCompId != 0xFFFFFFFF)
                                {
                                    resolvedClubName = ClubResolver.ResolveClubName(storedCompId, this);
                                }
                            }

                            // ResolveLiveObjective receives list.Count, the number of objectives
                            // already accepted. Item1, Item3 and Item4 through Item7 of its result
                            // fill the record below.
                            var resolved = ClubBoardObjective.ResolveLiveObjective(
                                nativeObjIdId,
                                storedLeagueId,
                                storedCompId,
                                deadlineRaw,
                                list.Count,
                                resolvedCompName,
                                resolvedClubName,
                                nativeWeight,
                                currentNat,
                                objectiveType,
                                nativeTargetValue,
                                targetValue
                            );
                            // Determine if this goal is a board objective or a supporter goal
                            string sourceType;
                            // Types 180–185 are always Supporter, and so is any repeat of a type
                            // already seen. Only the first occurrence of each other type is Board.
                            // For example, types 81, 81, 182 give Board, Supporter, Supporter.
                            if ((objectiveType >= 180 && objectiveType <= 185) || seenPrimaryTypes.Contains(objectiveType))
                            {
                                sourceType = "Supporter";
                            }
                            else
                            {
                                seenPrimaryTypes.Add(objectiveType);
                                sourceType = "Board";
                            }

                            // Resolve target value (prefer native 0x28, fallback to a default promotion target)
                            int resolvedTargetValue = nativeTargetValue;
                            // A zero target is replaced only for types 0x51–0x53, which get 34.
                            // Every other type keeps 0.
                            if (resolvedTargetValue == 0)
                            {
                                if (objectiveType == 0x51 || objectiveType == 0x52 || objectiveType == 0x53)
                                {
                                    resolvedTargetValue = 34; // Default promotion standing target (2nd / Promotion Playoff)
                                }
                            }

                            // Index is 1-based, and the same resolved weight fills Weight,
                            // Importance and the importance description.
                            list.Add(new ClubBoardObjective
                            {
                                Index = list.Count + 1,
                                ObjectiveId = (int)nativeObjIdId,
                                ObjectiveTypeId = objectiveType,
                                TargetValue = resolvedTargetValue,
                                Weight = resolved.Item3,
                                Importance = resolved.Item3,
                                Type = resolved.Item1,
                                SourceType = sourceType,
                                ItemName = resolved.Item4,
                                ForCompetition = resolved.Item5,
                                StartDate = resolved.Item6,
                                EndDate = resolved.Item7,
                                ImportanceDescription = ClubBoardObjective.ResolveImportanceDescription(resolved.Item3),
                                // Last, so the write-through setters above only load the values.
                                ElementAddress = (nint)elPtr
                            });
                        }
                    }
                }
                catch (Exception)
                {
                }

                // If game's memory container was missing or uninitialized (match day), fall back to the canonical 10-objective structure.
                if (list.Count == 0)
                {
                    // This runs for any empty result, including after an exception. Here the raw
                    // competition name is passed, so the "League" fallback is not renamed
                    // "Division".
                    string currentC = ResolveClubCompetitionName(clubBasePtr, IntPtr.Zero);
                    string currentN = ResolveClubNation(clubBasePtr);
                    list = ClubBoardObjective.GetCanonical10Objectives(currentC, "Rival", currentN);
                }

                // The result is never empty, since an empty list is replaced by the canonical ten
                // objectives.
                return list;
            }



            /// <summary>
            /// Writes the board objective weight/importance byte at element offset 0x2D.
            /// </summary>
            public bool WriteClubBoardObjectiveWeight(nint elementBase, int weight)
            {
                // The weight is clamped to 1–10, and that byte times 5 (5–50) is also written to
                // 0x31 and 0x32. For example, a weight of 14 stores 10 and 50. True reflects only
                // the guards, because the write results are not examined.
                if (!IsAttached || elementBase == IntPtr.Zero) return false;
                byte writeW = (byte)System.Math.Clamp(weight, 1, 10);
                Memory.WriteU8(elementBase + 0x2D, writeW);
                
                // Write widget domain type at 0x31 (Promotion/Objective = writeW * 5)
                byte typeDomain = (byte)(writeW * 5);
                Memory.WriteU8(elementBase + 0x31, typeDomain);
                
                // Write widget progress tracker at 0x32 (also writeW * 5)
                Memory.WriteU8(elementBase + 0x32, typeDomain);
                
                return true;
            }

            /// <summary>
            /// Writes the board objective type/category byte at element offset 0x2C.
            /// </summary>
            public bool WriteClubBoardObjectiveType(nint elementBase, byte typeId)
            {
                if (!IsAttached || elementBase == IntPtr.Zero) return false;
                // The byte at 0x2C is the one ReadClubBoardObjectives uses for Board or Supporter
                // classification and for the default target.
                Memory.WriteU8(elementBase + 0x2C, typeId);
                return true;
            }

            /// <summary>
            /// Writes the target standing / bounded value at element offset 0x28.
            /// </summary>
            public bool WriteClubBoardObjectiveTargetValue(nint elementBase, int value)
            {
                if (!IsAttached || elementBase == IntPtr.Zero) return false;
                // Negative values are stored as 0. This is the 32-bit field at 0x28 that the
                // reader prefers as the target.
                Memory.WriteU32(elementBase + 0x28, (uint)System.Math.Max(0, value));
                return true;
            }

            /// <summary>
            /// Writes the objective completion progress/status byte at element offset 0x38.
            /// </summary>
            public bool WriteClubBoardObjectiveStatus(nint elementBase, byte status)
            {
                if (!IsAttached || elementBase == IntPtr.Zero) return false;
                // The byte at 0x38 is not read by ReadClubBoardObjectives, so this change does not
                // show up in a re-read.
                Memory.WriteU8(elementBase + 0x38, status);
                return true;
            }

            /// <summary>
            /// Writes the calendar deadline day-of-year at element offset 0x20.
            /// </summary>
            public bool WriteClubBoardObjectiveDeadline(nint elementBase, uint deadlineRaw)
            {
                if (!IsAttached || elementBase == IntPtr.Zero) return false;
                // The raw value is stored unchanged at 0x20, the same field the reader passes to
                // ResolveLiveObjective as deadlineRaw.
                Memory.WriteU32(elementBase + 0x20, deadlineRaw);
                return true;
            }

            /// <summary>
            /// Registers a player into the domestic competition registration list.
            /// Ensures newly created players are fully awake and selectable in matches.
            /// </summary>
            public bool RegisterPlayerForDomesticDivision(nint playerPtr)
            {
                if (!IsAttached || playerPtr == IntPtr.Zero)
                    return false;

                try
                {
                    // The player's own address is range-checked like the other pointers before it
                    // is used.
                    ulong uid = (ulong)playerPtr.ToInt64();
                    if (uid < 0x10000 || uid > 0x7FFFFFFFFFFF)
                        return false;

                    // The first value handed on is the player address plus 0x288.
                    ulong compVal = uid + 0x288UL;

                    nint contractPtr = IntPtr.Zero;
                    // The contract comes from player+0x130, then +0x30. If either hop is out of
                    // range, IntPtr.Zero is passed instead.
                    ulong contractRaw = Memory.ReadU64(playerPtr + 0x130);
                    if (contractRaw >= 0x10000 && contractRaw <= 0x7FFFFFFFFFFF)
                    {
                        ulong innerContractPtr = Memory.ReadU64((nint)contractRaw + 0x30);
                        if (innerContractPtr >= 0x10000 && innerContractPtr <= 0x7FFFFFFFFFFF)
                        {
                            contractPtr = (nint)innerContractPtr;
                        }
                    }

                    // The result is whatever Relationships.RegisterPlayerForDomestic reports, and
                    // an exception gives false.
                    return Relationships.RegisterPlayerForDomestic(compVal, contractPtr);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Registers all current squad members of the given club into the domestic division list.
            /// </summary>
            public int RegisterAllPlayersForDomesticDivision(nint clubPtr)
            {
                // Zero is returned when not attached, when the club pointer is null, or when the
                // delegated call throws.
                if (!IsAttached || clubPtr == IntPtr.Zero)
                    return 0;

                try
                {
                    // The squad work is handed to Relationships.RegisterSquadForDomestic, and its
                    // integer result is returned unchanged.
                    return Relationships.RegisterSquadForDomestic(clubPtr);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
    }
}
