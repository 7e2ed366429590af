/*
 * Reads and edits a per-person array of 16-byte relationship records in an attached process's
 * memory, through GameEngineService.Memory. Each person holds, at a fixed offset, a pointer to a
 * block of begin, end and capacity pointers. ReadRelationships decodes each record into a
 * PlayerRelationshipItem, labels it by its category and sub-context bytes, and names its target
 * through ResolveEntityId and ResolveEntityName; these fall back from UI caches to resolvers to
 * raw string reads. Writers either patch one byte in place, or update a matching record or append
 * a new one through AppendRelationRecord, which moves the array to a larger buffer when end
 * reaches capacity. Squad methods walk a team's pointer array and add 648 to each entry before
 * calling the per-person methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// Holds no state beyond the engine reference. Each call reads target memory afresh, so results
    /// reflect the process at call time and nothing is cached between calls.
    /// </summary>
    public class RelationshipManager
    {
        /// <summary>
        /// Byte offset inside a person object of the pointer to its relationship block. That block
        /// holds begin at +0, end at +8 and capacity at +16, each a 64-bit address.
        /// </summary>
        public const int PersonRelationshipsOffset = 0x78;
        /// <summary>
        /// Size of one relationship record. Layout used throughout: +0 target pointer (8 bytes), +8
        /// relation type (ushort), +10 category byte, +11 sub-context byte, +12 value byte, +13 to
        /// +15 flag bytes.
        /// </summary>
        public const int ItemStride = 16;
        /// <summary>
        /// Offset of the value byte within a record. The same byte serves as intensity, as a period
        /// code on formed-at rows and as a registration code on category 4 rows.
        /// </summary>
        public const int IntensityOffsetInItem = 12;

        private readonly GameEngineService _engine;

        public RelationshipManager(GameEngineService? engine = null)
        {
            // Prefers an injected engine, falls back to the shared instance, and throws if neither
            // exists, so a constructed manager always holds a non-null engine.
            _engine = engine ?? GameEngineService.Instance ?? throw new InvalidOperationException("GameEngineService is not available");
        }

        /// <summary>
        /// Reads all relationships for a given player/staff person base.
        /// </summary>
        public List<PlayerRelationshipItem> ReadRelationships(ulong personBase)
        {
            // Every rejected input returns this empty list, never null, so callers can iterate
            // without null checks.
            var result = new List<PlayerRelationshipItem>();
            if (personBase == 0 || !_engine.IsAttached)
                return result;

            var mem = _engine.Memory;

            // Relationships pointer is at personBase + 0x78
            ulong relBlockPtr = mem.ReadU64((IntPtr)(personBase + PersonRelationshipsOffset));
            // The 0x10000 to 0x7FFF_FFFF_FFFF window rejects null, very low and out-of-range
            // values before they are dereferenced. The same check recurs in most methods here.
            if (relBlockPtr == 0 || relBlockPtr < 0x10000 || relBlockPtr > 0x0000_7FFF_FFFF_FFFF)
                return result; // Empty array

            ulong arrBegin = mem.ReadU64((IntPtr)relBlockPtr);
            ulong arrEnd = mem.ReadU64((IntPtr)(relBlockPtr + 8));
            // A person with no relationships has begin equal to end, which yields an empty list
            // here.
            if (arrBegin == 0 || arrEnd <= arrBegin)
                return result;

            // Example: begin 0x2000_0000 and end 0x2000_0030 give 48 / 16 = 3 records. A trailing
            // partial record would be dropped by the integer division.
            int count = (int)((long)(arrEnd - arrBegin) / ItemStride);
            // Counts above 256 produce an empty list rather than a large read. The same cap in
            // IsPlayerRegisteredForDomestic makes such arrays report false there too.
            if (count <= 0 || count > 256)
                return result;

            // One bulk read of the whole array, followed by decoding from the local copy, keeps
            // the item loop free of per-field memory calls.
            byte[] bytes = mem.ReadBytes((IntPtr)arrBegin, count * ItemStride);
            // A short read aborts the whole decode instead of returning a partial list.
            if (bytes == null || bytes.Length < (count * ItemStride))
                return result;

            for (int i = 0; i < count; i++)
            {
                int offset = i * ItemStride;

                ulong targetEntityPtr = BitConverter.ToUInt64(bytes, offset + 0);
                ushort relType = BitConverter.ToUInt16(bytes, offset + 8);
                byte bA = bytes[offset + 10];
                byte bB = bytes[offset + 11];
                byte intensityVal = bytes[offset + IntensityOffsetInItem];
                byte flag13 = bytes[offset + 13];
                byte flag14 = bytes[offset + 14];
                byte flag15 = bytes[offset + 15];

                // ID fallback sequence:
                // 1. ID at +16
                // 2. Alternative ID at +12
                // 3. Raw ID at +8
                int entityId = ResolveEntityId(targetEntityPtr);

                // typeLabel and groupLabel are assigned in every branch below. Period and
                // registration stay empty unless a branch fills them.
                string typeLabel;
                string itemName = string.Empty;
                string period = string.Empty;
                string registration = string.Empty;
                bool hasValue = false;
                string groupLabel;

                // Branching is on the category byte first and the sub-context byte second. relType
                // only chooses between variants inside categories 3 and 1.
                if (bA == 3) // Person relations
                {
                    groupLabel = "Person";
                    // relType 7 selects the negative label. Every other type value on a category 3
                    // row reads as the positive one.
                    typeLabel = relType == 7 ? "Dislikes Person" : "Likes Person";
                    hasValue = true;
                }
                else if (bA == 1) // Club relations
                {
                    groupLabel = "Club";
                    // Sub-context 72 rows carry a period code in the value byte instead of an
                    // intensity, so HasValue is false.
                    if (bB == 72)
                    {
                        typeLabel = "Formed at Club";
                        // Example: value 1 gives the first fixed label, 2 the second, and 5 falls
                        // through to "5 Years".
                        period = intensityVal == 1 ? "3 Years (15-21)" : intensityVal == 2 ? "0-3 Years (15-21)" : $"{intensityVal} Years";
                        hasValue = false;
                    }
                    else if (bB == 106)
                    {
                        typeLabel = "Games Played";
                        hasValue = true;
                    }
                    else if (relType == 8)
                    {
                        typeLabel = "Rival / Dislikes Team";
                        hasValue = true;
                    }
                    else
                    {
                        typeLabel = "Likes Team";
                        hasValue = true;
                    }
                }
                else if (bA == 8) // Nationality / Country relations
                {
                    groupLabel = "Nation";
                    if (bB == 70)
                    {
                        // Uses the same period decoding as the club formed-at case above.
                        typeLabel = "Formed at Country";
                        period = intensityVal == 1 ? "3 Years (15-21)" : intensityVal == 2 ? "0-3 Years (15-21)" : $"{intensityVal} Years";
                        hasValue = false;
                    }
                    else if (bB == 9)
                    {
                        typeLabel = "Other Nationality";
                        hasValue = false;
                    }
                    else
                    {
                        typeLabel = "Nation Affiliation";
                        hasValue = true;
                    }
                }
                else if (bA == 4) // Club Registrations / Matches
                {
                    groupLabel = "Club";
                    if (bB == 25)
                    {
                        // The value byte is a registration code here. 19, 8 and 0 map to named
                        // kinds, and any other value, say 3, becomes "Comp (3)". Codes 8 and 0 are
                        // the ones the Register methods write.
                        typeLabel = "Competition Registration";
                        registration = intensityVal == 19 ? "Training Camp" : intensityVal == 8 ? "Domestic" : intensityVal == 0 ? "UEFA" : $"Comp ({intensityVal})";
                        hasValue = false;
                    }
                    else if (bB == 67)
                    {
                        // Value 0 changes both the type label and the registration text; value 8
                        // changes only the registration text.
                        typeLabel = intensityVal == 0 ? "Played UEFA Game" : "Played Match";
                        registration = intensityVal == 8 ? "Domestic" : intensityVal == 0 ? "UEFA" : $"Type {intensityVal}";
                        hasValue = false;
                    }
                    else
                    {
                        // Unrecognised sub-contexts are shown as two hex digits, so 10 becomes
                        // "Club Registration (0A)".
                        typeLabel = $"Club Registration ({bB:X2})";
                        hasValue = false;
                    }
                }
                else if (bA == 7) // Competitions
                {
                    groupLabel = "Competition";
                    // Competition rows show the sub-context in decimal, unlike the hex used for
                    // unknown category 4 rows.
                    typeLabel = $"Competition ({bB})";
                    hasValue = true;
                }
                else if (bA == 0) // Player Metrics
                {
                    groupLabel = "Metric";
                    if (bB == 71)
                    {
                        typeLabel = "Training Happiness";
                        hasValue = true;
                    }
                    else
                    {
                        typeLabel = $"Player Metric ({bB})";
                        hasValue = true;
                    }
                }
                else
                {
                    // Any category byte outside 0, 1, 3, 4, 7 and 8 lands here, with both raw
                    // bytes kept in the label.
                    groupLabel = "Other";
                    typeLabel = $"Unknown ({bA},{bB})";
                    hasValue = true;
                }

                // Resolve name for non-metric entities
                string resolvedName;
                // Category 0 rows have no named target, so name resolution and its memory reads
                // are skipped.
                if (bA == 0)
                {
                    resolvedName = string.Empty;
                }
                else
                {
                    // Run secondary safe name resolution using entity block
                    resolvedName = ResolveEntityName(targetEntityPtr, bA, bB, entityId, relType);
                }

                // Index is the position in the native array, and it is what
                // WriteRelationshipIntensity expects as itemIndex.
                var relItem = new PlayerRelationshipItem
                {
                    Index = i,
                    TargetEntityPointer = targetEntityPtr,
                    TargetId = entityId,
                    Type = typeLabel,
                    Name = resolvedName,
                    Period = period,
                    Registration = registration,
                    CategoryGroup = groupLabel,
                    RawCategory = bA,
                    SubContext = bB,
                    RawRelationType = relType,
                    RelationFlag = flag13,
                    HasValue = hasValue,
                    Value = intensityVal,
                    Icon = PlayerRelationshipItem.GetRelationIcon(typeLabel)
                };

                result.Add(relItem);
            }

            return result;
        }

        /// <summary>
        /// Returns the first of three 32-bit reads, at +16, +12 and +8, that lies strictly between
        /// 0 and 250,000,000. It returns 0 when none does. Example: if +16 reads -1 and +12 reads
        /// 4021, then 4021 is returned and +8 is never read.
        /// </summary>
        public int ResolveEntityId(ulong targetEntityPtr)
        {
            if (targetEntityPtr == 0 || !_engine.IsAttached)
                return 0;

            var mem = _engine.Memory;

            // 1. ID at entity + 16
            int idAtPlus16 = mem.ReadI32((IntPtr)(targetEntityPtr + 16));
            // The bounds reject zero, negatives and values at or above 250,000,000, so a word that
            // is not an ID falls through to the next offset.
            if (idAtPlus16 > 0 && idAtPlus16 < 250_000_000)
                return idAtPlus16;

            // 2. ID at entity + 12
            int idAtPlus12 = mem.ReadI32((IntPtr)(targetEntityPtr + 12));
            if (idAtPlus12 > 0 && idAtPlus12 < 250_000_000)
                return idAtPlus12;

            // 3. Raw ID at entity + 8
            int rawPtrId = mem.ReadI32((IntPtr)(targetEntityPtr + 8));
            if (rawPtrId > 0 && rawPtrId < 250_000_000)
                return rawPtrId;

            // 0 is the shared no-ID value. ResolveEntityName treats any id of 0 or below as
            // absent.
            return 0;
        }

        /// <summary>
        /// Chooses a source chain by the category byte bA and returns the first non-blank result.
        /// Each chain ends in an "Unknown ..." text or an ID placeholder, so the method's own
        /// returns are never null.
        /// </summary>
        public string ResolveEntityName(ulong targetEntityPtr, byte bA, byte bB, int entityId, ushort relType)
        {
            if (!_engine.IsAttached)
                return entityId > 0 ? $"Entity #{entityId}" : string.Empty;

            var mem = _engine.Memory;

            if (bA == 3) // Person relationships
            {
                // 1. Try Cached Players first (by ID)
                if (entityId > 0)
                {
                    // Searches the UI's player cache by UID. The null-conditional chain skips this
                    // step when the window or the list is absent.
                    var details = MainWindow.Instance?.AllPlayers?.FirstOrDefault(p => (int)p.Uid == entityId);
                    if (details != null && !string.IsNullOrWhiteSpace(details.Name))
                        return details.Name;
                }

                // 2. Try Cached Staff members next
                if (entityId > 0)
                {
                    var staff = MainWindow.Instance?.CachedStaff?.FirstOrDefault(s => s.Uid == entityId);
                    if (staff != null && !string.IsNullOrWhiteSpace(staff.FullName))
                        return staff.FullName;
                }

                // Try matching pointer resolution from cached players/staff list (base or person root)
                if (MainWindow.Instance?.AllPlayers != null)
                {
                    // A target pointer may be either a player's BasePointer or that address plus
                    // 648. The squad methods add the same 648 to team entries to get a person
                    // base, so both forms are matched.
                    var details = MainWindow.Instance.AllPlayers.FirstOrDefault(p => p.BasePointer.ToInt64() == (long)targetEntityPtr || (p.BasePointer.ToInt64() + 648) == (long)targetEntityPtr);
                    if (details != null && !string.IsNullOrWhiteSpace(details.Name))
                        return details.Name;
                }

                if (MainWindow.Instance?.CachedStaff != null)
                {
                    var staff = MainWindow.Instance.CachedStaff.FirstOrDefault(s => s.Address.ToInt64() == (long)targetEntityPtr || s.PersonAddress.ToInt64() == (long)targetEntityPtr);
                    if (staff != null && !string.IsNullOrWhiteSpace(staff.FullName))
                        return staff.FullName;
                }

                // 3. Try the name resolver
                try
                {
                    // Each fallback is wrapped in its own try block, so a resolver error or a
                    // failed read moves on to the next source instead of aborting the decode.
                    var resolver = new FMNameResolver(mem);
                    string name = resolver.GetPersonName((long)targetEntityPtr);
                    // Results that start with the resolver's own placeholder prefixes are ignored,
                    // so the raw reads below still get a chance.
                    if (!string.IsNullOrWhiteSpace(name) && !name.StartsWith("Player #") && !name.StartsWith("Staff #"))
                        return name;
                }
                catch { }

                // 4. Then person +80 / +88 first/last names
                try
                {
                    ulong firstPtr = mem.ReadU64((IntPtr)(targetEntityPtr + 80));
                    ulong lastPtr = mem.ReadU64((IntPtr)(targetEntityPtr + 88));
                    string first = mem.ReadSubObjectString(firstPtr);
                    string last = mem.ReadSubObjectString(lastPtr);
                    // Either half alone is enough. Trim removes the joining space when one half is
                    // blank.
                    if (!string.IsNullOrWhiteSpace(first) || !string.IsNullOrWhiteSpace(last))
                        return (first + " " + last).Trim();
                }
                catch { }

                // 5. Safe pointer offset checks
                try
                {
                    // Name pointer at offset +712
                    ulong namePtr = mem.ReadU64((IntPtr)(targetEntityPtr + 712));
                    if (namePtr >= 0x10000 && namePtr <= 0x0000_7FFF_FFFF_FFFF)
                    {
                        string txt = mem.ReadSubObjectString(namePtr);
                        if (!string.IsNullOrWhiteSpace(txt))
                            return txt;
                        // When the sub-object read yields nothing, the same address is read
                        // directly as up to 64 bytes of UTF-8 text.
                        string directStr = mem.ReadStringUtf8((IntPtr)namePtr, 64);
                        if (!string.IsNullOrWhiteSpace(directStr))
                            return directStr;
                    }
                }
                catch { }

                // An ID of 0 or below gives the generic text; otherwise the ID stays visible in
                // the placeholder.
                if (entityId <= 0) return "Unknown Person";
                return $"Person #{entityId}";
            }
            else if (bA == 1 || bA == 4) // Club entity or Club registration parent
            {
                // 0. Try the shared club resolver
                string highConf = ClubResolver.GetClubName((IntPtr)targetEntityPtr, _engine);
                // Results that are blank, exactly "Unknown", or start with "Club 0x" or "-" count
                // as misses, so cached and raw sources are still tried.
                if (!string.IsNullOrWhiteSpace(highConf) && highConf != "Unknown" && !highConf.StartsWith("Club 0x") && !highConf.StartsWith("-"))
                    return highConf;

                // 1. Try Cached Clubs first
                if (entityId > 0)
                {
                    var cachedClub = MainWindow.Instance?.CachedClubs?.FirstOrDefault(c => (int)c.Uid == entityId);
                    if (cachedClub != null && !string.IsNullOrWhiteSpace(cachedClub.ClubName))
                        return cachedClub.ClubName;
                }

                if (entityId > 0)
                {
                    // ResolveClubName works from the ID alone, unlike GetClubName above, which
                    // takes the pointer.
                    string resolved = ClubResolver.ResolveClubName((uint)entityId, _engine);
                    if (!string.IsNullOrWhiteSpace(resolved) && !resolved.StartsWith("Club #") && !resolved.StartsWith("Unknown"))
                        return resolved;
                }

                // Read club name +192 / +200 offsets safely
                try
                {
                    // These two offsets are passed straight to ReadSubObjectString as addresses,
                    // while +80 below is first dereferenced as a pointer.
                    string txt = mem.ReadSubObjectString(targetEntityPtr + 192);
                    if (!string.IsNullOrWhiteSpace(txt))
                        return txt;
                    string txt2 = mem.ReadSubObjectString(targetEntityPtr + 200);
                    if (!string.IsNullOrWhiteSpace(txt2))
                        return txt2;

                    ulong namePtr = mem.ReadU64((IntPtr)(targetEntityPtr + 80));
                    if (namePtr >= 0x10000 && namePtr <= 0x0000_7FFF_FFFF_FFFF)
                    {
                        string v = mem.ReadSubObjectString(namePtr);
                        if (!string.IsNullOrWhiteSpace(v))
                            return v;
                        string directStr = mem.ReadStringUtf8((IntPtr)namePtr, 64);
                        if (!string.IsNullOrWhiteSpace(directStr))
                            return directStr;
                    }
                }
                catch { }

                if (entityId <= 0) return "Unknown Club";
                return $"Club #{entityId}";
            }
            else if (bA == 8) // Nationality entity
            {
                if (entityId > 0)
                {
                    // Try the nation database first
                    string nationName = NationDatabase.GetName((uint)entityId);
                    // The nation table is tried before the UI cache. Results of "-" or starting
                    // with "Nation #" count as misses.
                    if (!string.IsNullOrWhiteSpace(nationName) && nationName != "-" && !nationName.StartsWith("Nation #"))
                        return nationName;
                }
                
                // Try Cached Nations list next
                if (entityId > 0)
                {
                    var cachedNation = MainWindow.Instance?.CachedNations?.FirstOrDefault(n => (int)n.Uid == entityId);
                    if (cachedNation != null && !string.IsNullOrWhiteSpace(cachedNation.Name))
                        return cachedNation.Name;
                }

                // Try typical string offsets for nation
                try
                {
                    ulong namePtr = mem.ReadU64((IntPtr)(targetEntityPtr + 80));
                    if (namePtr >= 0x10000 && namePtr <= 0x0000_7FFF_FFFF_FFFF)
                    {
                        string txt = mem.ReadSubObjectString(namePtr);
                        if (!string.IsNullOrWhiteSpace(txt))
                            return txt;
                    }
                }
                catch { }

                if (entityId <= 0) return "Unknown Nation";
                return $"Nation #{entityId}";
            }
            else if (bA == 7) // Competition entity
            {
                // ID 11 returns a fixed name before any cache or memory lookup.
                if (entityId == 11) return "Premier League";
                
                // try cached competitions first
                if (MainWindow.Instance?.CachedCompetitions != null)
                {
                    // Competitions are matched against the UI cache by pointer, not by ID.
                    var comp = MainWindow.Instance.CachedCompetitions.FirstOrDefault(c => c.BasePointer.ToInt64() == (long)targetEntityPtr);
                    if (comp != null && !string.IsNullOrWhiteSpace(comp.Name))
                        return comp.Name;
                }

                try
                {
                    ulong namePtr = mem.ReadU64((IntPtr)(targetEntityPtr + 80));
                    if (namePtr >= 0x10000 && namePtr <= 0x0000_7FFF_FFFF_FFFF)
                    {
                        string txt = mem.ReadSubObjectString(namePtr);
                        if (!string.IsNullOrWhiteSpace(txt))
                            return txt;
                    }
                }
                catch { }

                if (entityId <= 0) return "Unknown Competition";
                return $"Competition #{entityId}";
            }
            else if (bA == 0)
            {
                return string.Empty;
            }
            else
            {
                // Unrecognised categories give an ID placeholder or an empty string, and never
                // trigger a memory read.
                if (entityId <= 0) return string.Empty;
                return $"Entity #{entityId}";
            }
        }

        /// <summary>
        /// Writes a new intensity level into the given relationship item.
        /// </summary>
        public bool WriteRelationshipIntensity(ulong personBase, int itemIndex, byte newLevel)
        {
            if (personBase == 0 || !_engine.IsAttached)
                return false;

            var mem = _engine.Memory;
            ulong relBlockPtr = mem.ReadU64((IntPtr)(personBase + PersonRelationshipsOffset));
            if (relBlockPtr == 0 || relBlockPtr < 0x10000 || relBlockPtr > 0x0000_7FFF_FFFF_FFFF)
                return false;

            ulong arrBegin = mem.ReadU64((IntPtr)relBlockPtr);
            if (arrBegin < 0x10000 || arrBegin > 0x0000_7FFF_FFFF_FFFF)
                return false;

            // Example: index 2 gives arrBegin + 32, and the value byte at arrBegin + 44. The end
            // pointer is not read, so the index must come from a current ReadRelationships result
            // for the same person.
            ulong itemAddr = arrBegin + (ulong)(itemIndex * ItemStride);
            ulong intensityAddr = itemAddr + IntensityOffsetInItem;

            // Only the single value byte is written; the category, sub-context and flag bytes are
            // left untouched. The result is whatever WriteBytes reports.
            return mem.WriteBytes((IntPtr)intensityAddr, new byte[] { newLevel });
        }

        /// <summary>
        /// Appends a "type 4/25 registration" row, or updates it in-place if it exists.
        /// This triggers domestic or UEFA competition eligibility inside the game.
        /// </summary>
        public bool ApplyCompetitionRegistration(ulong personBase, ulong teamPtr, byte registrationType)
        {
            if (personBase == 0 || teamPtr == 0 || !_engine.IsAttached)
                return false;

            var mem = _engine.Memory;
            ulong relBlockPtr = mem.ReadU64((IntPtr)(personBase + PersonRelationshipsOffset));
            if (relBlockPtr == 0 || relBlockPtr < 0x10000 || relBlockPtr > 0x0000_7FFF_FFFF_FFFF)
                return false;

            ulong arrBegin = mem.ReadU64((IntPtr)relBlockPtr);
            ulong arrEnd = mem.ReadU64((IntPtr)(relBlockPtr + 8));
            ulong arrCap = mem.ReadU64((IntPtr)(relBlockPtr + 16));

            // A null begin or an inverted pair counts as an empty array and goes straight to the
            // append path. Unlike ReadRelationships, there is no 256 cap here.
            int count = (arrBegin > 0 && arrEnd >= arrBegin) ? (int)((arrEnd - arrBegin) / ItemStride) : 0;

            // Check if this registration already exists
            if (arrBegin > 0 && count > 0)
            {
                byte[] bytes = mem.ReadBytes((IntPtr)arrBegin, count * ItemStride);
                if (bytes != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        int offset = i * ItemStride;
                        byte bA = bytes[offset + 10];
                        byte bB = bytes[offset + 11];
                        byte val = bytes[offset + IntensityOffsetInItem];

                        // A row matches only when its value equals the requested code. A domestic
                        // (8) row and a UEFA (0) row for the same person therefore stay separate
                        // records.
                        if (bA == 4 && bB == 25 && val == registrationType)
                        {
                            // The matching row is repointed at the new team and its flags are
                            // reset in place. relType at +8 keeps its old value, and the method
                            // returns without appending.
                            mem.WriteU64((IntPtr)((long)arrBegin + offset), teamPtr); // Overwrite target team pointer
                            mem.WriteU8((IntPtr)((long)arrBegin + offset + 13), 0); // Clear status flag 13
                            mem.WriteU8((IntPtr)((long)arrBegin + offset + 14), 0); // Clear flag 14
                            mem.WriteU8((IntPtr)((long)arrBegin + offset + 15), 0xFF); // Mark as Official
                            return true;
                        }
                    }
                }
            }

            // Row not found -> Build and append a new 16-byte item
            byte[] newRecord = new byte[ItemStride];
            // New rows mirror the in-place update: team pointer, relType 0, category 4,
            // sub-context 25, the registration code, flags 13 and 14 cleared, and flag 15 set to
            // 0xFF.
            BitConverter.GetBytes(teamPtr).CopyTo(newRecord, 0);
            BitConverter.GetBytes((short)0).CopyTo(newRecord, 8);
            newRecord[10] = 4;
            newRecord[11] = 25; // Competition registration
            newRecord[IntensityOffsetInItem] = registrationType;
            newRecord[13] = 0;
            newRecord[14] = 0;
            newRecord[15] = 0xFF; // Mark as Official

            // The append result becomes the method's result, so an allocation failure surfaces as
            // false.
            return AppendRelationRecord(relBlockPtr, newRecord);
        }

        /// <summary>
        /// Appends Home-Grown standard memory records for club and nation if not present.
        /// </summary>
        public bool EnsureHomeGrownStatus(ulong personBase, ulong clubPtr, ulong nationPtr, bool clubGrown = true, bool nationGrown = true)
        {
            if (personBase == 0 || !_engine.IsAttached)
                return false;

            var mem = _engine.Memory;
            ulong relBlockPtr = mem.ReadU64((IntPtr)(personBase + PersonRelationshipsOffset));
            if (relBlockPtr == 0 || relBlockPtr < 0x10000 || relBlockPtr > 0x0000_7FFF_FFFF_FFFF)
                return false;

            // We can just append these if they are missing.
            var relationships = ReadRelationships(personBase);

            // Existing records are read once, before either append. A row with the same category
            // and sub-context is enough to skip an append, whatever its target or value. Pointers
            // below 0x10000 skip their record.
            if (clubGrown && clubPtr >= 0x10000)
            {
                var hasClubGrown = relationships.FirstOrDefault(r => r.RawCategory == 1 && r.SubContext == 72) != null;
                if (!hasClubGrown)
                {
                    byte[] clubRecord = new byte[ItemStride];
                    BitConverter.GetBytes(clubPtr).CopyTo(clubRecord, 0);
                    BitConverter.GetBytes((short)0).CopyTo(clubRecord, 8);
                    clubRecord[10] = 1;
                    clubRecord[11] = 72;
                    // Value 1 is the code ReadRelationships shows with the first fixed period
                    // label. Flag 13 is 0xFF on the club record but 0 on the nation record.
                    clubRecord[IntensityOffsetInItem] = 1;
                    clubRecord[13] = 0xFF;
                    clubRecord[14] = 0;
                    clubRecord[15] = 0xFF;
                    AppendRelationRecord(relBlockPtr, clubRecord);
                }
            }

            if (nationGrown && nationPtr >= 0x10000)
            {
                var hasNationGrown = relationships.FirstOrDefault(r => r.RawCategory == 8 && r.SubContext == 70) != null;
                if (!hasNationGrown)
                {
                    byte[] nationRecord = new byte[ItemStride];
                    BitConverter.GetBytes(nationPtr).CopyTo(nationRecord, 0);
                    BitConverter.GetBytes((short)0).CopyTo(nationRecord, 8);
                    nationRecord[10] = 8;
                    nationRecord[11] = 70;
                    nationRecord[IntensityOffsetInItem] = 1;
                    nationRecord[13] = 0;
                    nationRecord[14] = 0;
                    nationRecord[15] = 0xFF;
                    AppendRelationRecord(relBlockPtr, nationRecord);
                }
            }

            // Returns true once the block pointer has passed its check, whether or not a record
            // was appended, and ignores both append results.
            return true;
        }

        /// <summary>
        /// Treats the block as begin, end and capacity pointers. It either writes the record into
        /// spare capacity or moves the array to a newly allocated buffer.
        /// </summary>
        private bool AppendRelationRecord(ulong relBlockPtr, byte[] record)
        {
            var mem = _engine.Memory;
            ulong arrBegin = mem.ReadU64((IntPtr)relBlockPtr);
            ulong arrEnd = mem.ReadU64((IntPtr)(relBlockPtr + 8));
            ulong arrCap = mem.ReadU64((IntPtr)(relBlockPtr + 16));
            int count = (arrBegin > 0 && arrEnd >= arrBegin) ? (int)((arrEnd - arrBegin) / ItemStride) : 0;

            // Spare room exists while end is below capacity. In that case the record goes at end
            // and end advances by 16, leaving begin and capacity alone.
            if (arrBegin > 0 && arrEnd < arrCap)
            {
                // Direct append
                mem.WriteBytes((IntPtr)arrEnd, record);
                mem.WriteU64((IntPtr)(relBlockPtr + 8), arrEnd + (ulong)ItemStride);
                return true;
            }

            // Need to resize the native buffer
            int newCap = Math.Max(count + 8, ItemStride);
            // Capacity becomes the current count plus 8 items, with a floor of 16 items. Example:
            // 3 items give max(11, 16) = 16 items, or 256 bytes; 20 items give 28 items, or 448
            // bytes.
            IntPtr newBlock = mem.Allocate(newCap * ItemStride);
            if (newBlock == IntPtr.Zero)
                return false;

            // Existing records are copied before the block pointers change, so the block never
            // points at a buffer missing its old contents.
            if (arrBegin > 0 && count > 0)
            {
                byte[] existing = mem.ReadBytes((IntPtr)arrBegin, count * ItemStride);
                if (existing != null)
                {
                    mem.WriteBytes(newBlock, existing);
                }
            }

            // The new record goes directly after the copied ones. For an empty array count is 0,
            // so it becomes the first item.
            mem.WriteBytes(IntPtr.Add(newBlock, count * ItemStride), record);

            // Update vector begin, end and capacity pointers
            mem.WriteU64((IntPtr)relBlockPtr, (ulong)newBlock.ToInt64());
            // End is the new begin plus (count + 1) * 16, and capacity is the new begin plus
            // newCap * 16. Example: count 3 puts end at +64 and capacity at +256.
            mem.WriteU64((IntPtr)(relBlockPtr + 8), (ulong)newBlock.ToInt64() + (ulong)((count + 1) * ItemStride));
            mem.WriteU64((IntPtr)(relBlockPtr + 16), (ulong)newBlock.ToInt64() + (ulong)(newCap * ItemStride));

            return true;
        }

        /// <summary>
        /// Checks if a player is already registered for Domestic competition (type 4, sub-type 25, val 8).
        /// </summary>
        public bool IsPlayerRegisteredForDomestic(ulong personBase)
        {
            if (personBase == 0 || !_engine.IsAttached)
                return false;

            var mem = _engine.Memory;
            ulong relBlockPtr = mem.ReadU64((IntPtr)(personBase + PersonRelationshipsOffset));
            if (relBlockPtr == 0 || relBlockPtr < 0x10000 || relBlockPtr > 0x0000_7FFF_FFFF_FFFF)
                return false;

            ulong arrBegin = mem.ReadU64((IntPtr)relBlockPtr);
            ulong arrEnd = mem.ReadU64((IntPtr)(relBlockPtr + 8));

            if (arrBegin == 0 || arrEnd <= arrBegin)
                return false;

            int count = (int)((arrEnd - arrBegin) / ItemStride);
            if (count <= 0 || count > 256)
                return false;

            byte[] bytes = mem.ReadBytes((IntPtr)arrBegin, count * ItemStride);
            if (bytes == null)
                return false;

            for (int i = 0; i < count; i++)
            {
                int offset = i * ItemStride;
                byte bA = bytes[offset + 10];
                byte bB = bytes[offset + 11];
                byte intensityVal = bytes[offset + IntensityOffsetInItem];

                // Matches category 4, sub-context 0x19 (25) and value 8, the same triple
                // ApplyCompetitionRegistration writes for the domestic case. The target team is
                // not compared, so a domestic row for any team counts.
                if (bA == 4 && bB == 0x19 && intensityVal == 0x08)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers a player for Domestic competitions.
        /// </summary>
        public bool RegisterPlayerForDomestic(ulong personBase, IntPtr clubPtr)
        {
            if (personBase == 0 || !_engine.IsAttached)
                return false;

            IntPtr resolvedTeam = IntPtr.Zero;
            if (clubPtr != IntPtr.Zero)
            {
                // Only a non-zero result from the engine's ResolveTeamPtr is used. A zero result
                // falls through to the bound-team read below.
                resolvedTeam = _engine.ResolveTeamPtr(clubPtr);
            }

            // Fallback to bound team pointer (+304) if club pointer is missing
            if (resolvedTeam == IntPtr.Zero)
            {
                // Subtracting 648 reverses the squad methods' +648 step. The slot at +304 of that
                // address is read as the team pointer; an out-of-range value leaves resolvedTeam
                // at zero, and the method returns false.
                ulong playerRootPtr = personBase - 648;
                ulong boundTeamPtr = _engine.Memory.ReadU64((IntPtr)(playerRootPtr + 304));
                if (boundTeamPtr >= 0x10000 && boundTeamPtr <= 0x0000_7FFF_FFFF_FFFF)
                {
                    resolvedTeam = (IntPtr)boundTeamPtr;
                }
            }

            if (resolvedTeam == IntPtr.Zero)
                return false;

            // Registration code 8 is the value ReadRelationships labels Domestic.
            return ApplyCompetitionRegistration(personBase, (ulong)resolvedTeam.ToInt64(), 0x08);
        }

        /// <summary>
        /// Registers eligible squad members for Domestic competitions.
        /// </summary>
        public int RegisterSquadForDomestic(IntPtr clubPtr)
        {
            if (clubPtr == IntPtr.Zero || !_engine.IsAttached)
                return 0;

            var mem = _engine.Memory;
            IntPtr teamPtr = _engine.ResolveTeamPtr(clubPtr);
            if (teamPtr == IntPtr.Zero)
                return 0;

            // The team holds a packed array of 8-byte pointers between the addresses stored at
            // +0x38 and +0x40. The loop reads one pointer per 8-byte step.
            ulong arrBegin = mem.ReadU64(IntPtr.Add(teamPtr, 0x38));
            ulong arrEnd = mem.ReadU64(IntPtr.Add(teamPtr, 0x40));
            if (arrBegin == 0 || arrEnd <= arrBegin)
                return 0;

            int count = 0;
            for (ulong p = arrBegin; p < arrEnd; p += 8)
            {
                ulong personRootPtr = mem.ReadU64((IntPtr)p);
                if (personRootPtr >= 0x10000 && personRootPtr <= 0x0000_7FFF_FFFF_FFFF)
                {
                    // Adding 648 turns the array entry into the person base that the relationship
                    // offset is applied to.
                    ulong personBase = personRootPtr + 648;
                    if (ApplyCompetitionRegistration(personBase, (ulong)teamPtr.ToInt64(), 0x08))
                    {
                        // Counts members whose registration call succeeded, including rows updated
                        // in place as well as new appends.
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Sets a player as Registered for UEFA competitions (type 4, sub-type 25, val 0), 
        /// and ensures Home-Grown records are added.
        /// </summary>
        public bool RegisterPlayerForUefa(ulong personBase, IntPtr clubPtr)
        {
            if (personBase == 0 || clubPtr == IntPtr.Zero || !_engine.IsAttached)
                return false;

            IntPtr resolvedTeam = _engine.ResolveTeamPtr(clubPtr);
            if (resolvedTeam == IntPtr.Zero)
                return false;

            // The nation pointer comes from club +0xD8, or from +0xE8 when the first value falls
            // outside the address window. The second value is not range-checked here, but
            // EnsureHomeGrownStatus skips any pointer below 0x10000.
            ulong nationPtr = _engine.Memory.ReadU64(IntPtr.Add(clubPtr, 0xD8));
            if (nationPtr < 0x10000 || nationPtr > 0x0000_7FFF_FFFF_FFFF)
                nationPtr = _engine.Memory.ReadU64(IntPtr.Add(clubPtr, 0xE8));

            // Code 0 is the value ReadRelationships labels UEFA. The home-grown step runs even if
            // registration failed, and its result does not affect the return value.
            bool success = ApplyCompetitionRegistration(personBase, (ulong)resolvedTeam.ToInt64(), 0x00);
            EnsureHomeGrownStatus(personBase, (ulong)clubPtr.ToInt64(), nationPtr);
            return success;
        }

        /// <summary>
        /// Registers eligible squad members for UEFA competitions and adds Home-Grown status.
        /// </summary>
        public (int RegisteredCount, int HomeGrownCount) RegisterSquadForUefa(IntPtr clubPtr)
        {
            if (clubPtr == IntPtr.Zero || !_engine.IsAttached)
                return (0, 0);

            var mem = _engine.Memory;
            IntPtr teamPtr = _engine.ResolveTeamPtr(clubPtr);
            if (teamPtr == IntPtr.Zero)
                return (0, 0);

            // The nation pointer is read once per squad rather than once per member.
            ulong nationPtr = mem.ReadU64(IntPtr.Add(clubPtr, 0xD8));
            if (nationPtr < 0x10000 || nationPtr > 0x0000_7FFF_FFFF_FFFF)
                nationPtr = mem.ReadU64(IntPtr.Add(clubPtr, 0xE8));

            ulong arrBegin = mem.ReadU64(IntPtr.Add(teamPtr, 0x38));
            ulong arrEnd = mem.ReadU64(IntPtr.Add(teamPtr, 0x40));
            if (arrBegin == 0 || arrEnd <= arrBegin)
                return (0, 0);

            int regCount = 0;
            int hgCount = 0;
            for (ulong p = arrBegin; p < arrEnd; p += 8)
            {
                ulong personRootPtr = mem.ReadU64((IntPtr)p);
                if (personRootPtr >= 0x10000 && personRootPtr <= 0x0000_7FFF_FFFF_FFFF)
                {
                    ulong personBase = personRootPtr + 648;
                    if (ApplyCompetitionRegistration(personBase, (ulong)teamPtr.ToInt64(), 0x00))
                    {
                        regCount++;
                    }
                    // hgCount counts members for whom EnsureHomeGrownStatus returned true, which
                    // includes members that already had both records.
                    if (EnsureHomeGrownStatus(personBase, (ulong)clubPtr.ToInt64(), nationPtr))
                    {
                        hgCount++;
                    }
                }
            }
            return (regCount, hgCount);
        }
    }
}
