namespace FMStudio26.Core.Memory;

/// <summary>
/// Defines the origin of a board or contract objective.
/// </summary>
public enum ObjectiveSource : byte
{
    Board = 0,
    Supporter = 1
}

/// <summary>
/// Represents an individual club objective or goal.
/// Mutable backing properties maintain custody of offsets and lookups, while read-only computed properties 
/// supply native mappings to catalog strings and resolved entity values.
/// </summary>
public class ObjectiveItem
{
    /// <summary>
    /// 1-based position in the objectives vector. Null slots are skipped but still counted, so
    /// indices can have gaps.
    /// </summary>
    public int Index { get; set; }
    public ulong Address { get; set; }
    /// <summary>
    /// Inferred while reading, not read from memory; see ReadClubObjectives.
    /// </summary>
    public ObjectiveSource Source { get; set; }

    // Offsets and raw fields:
    // +40 (0x28): target value (uint32)
    // +44 (0x2C): objective type ID (byte)
    // +45 (0x2D): importance (byte)
    // +56 (0x38): current status (byte)
    // +64 (0x40): pointer to target wrapper object
    public byte ObjectiveTypeId { get; set; }
    public uint TargetValue { get; set; }
    public ObjectiveImportance Importance { get; set; }
    public ObjectiveStatus Status { get; set; }

    // Links to underlying entity lookups
    public ulong TargetWrapperAddress { get; set; }
    public ulong ResolvedEntityAddress { get; set; }
    public uint TargetEntityUid { get; set; }

    // Resolved strings and display names
    public string TargetName { get; set; } = string.Empty;
    
    /// <summary>
    /// A zero target is passed as null, so the catalog leaves its X placeholders unfilled.
    /// </summary>
    public string TypeDescription => ObjectiveTypeCatalog.GetDescription(ObjectiveTypeId, TargetName, 
        TargetValue > 0 ? TargetValue : null);

    public string SourceDisplay => Source switch
    {
        ObjectiveSource.Supporter => "Supporter",
        _ => "Board"
    };

    /// <summary>
    /// Named levels show a fixed number. Any other raw byte is shown as its own value.
    /// </summary>
    public string ImportanceDisplay => Importance switch
    {
        ObjectiveImportance.Optional => "1",
        ObjectiveImportance.Preferred => "4",
        ObjectiveImportance.Desired => "5",
        ObjectiveImportance.Important => "7",
        ObjectiveImportance.Required => "8",
        ObjectiveImportance.NonNegotiable => "10",
        _ => ((byte)Importance).ToString()
    };

    public string StatusDisplay => Status switch
    {
        ObjectiveStatus.Active => "Active",
        ObjectiveStatus.OnTrack => "On Track",
        ObjectiveStatus.Completed => "Completed",
        ObjectiveStatus.Failed => "Failed",
        _ => $"Status ({(byte)Status})"
    };
}

/// <summary>
/// Manages the read and write operations for objectives resident in the FM26 runtime process.
/// Navigates the object pointer chain beginning from the club:
///   clubBase + 24 -> domainWrapper
///   domainWrapper -> teamBase
///   teamBase + 160 -> teamEntityBase
///   teamEntityBase + 200 -> biographyBase
///   biographyBase + 120 -> objectivesHubBase
///   objectivesHubBase + 0 -> boardObjectivesVectorBegin
///   objectivesHubBase + 8 -> boardObjectivesVectorEnd
///   clubBase + 72 -> currentCompetitionWrapper
///   currentCompetitionWrapper + 0 -> competitionEntityBase
///   competitionEntityBase + 192/200 -> competitionName (localized sub-objects)
/// </summary>
public static class ObjectivesService
{
    /// <summary>
    /// Upper bound on vector entries. A larger count is taken as a bad pointer chain, and nothing
    /// is returned.
    /// </summary>
    private const int MaxSanityObjectives = 48;

    public static List<ObjectiveItem> ReadClubObjectives(nint processHandle, ulong clubBase, 
        Func<ulong, uint, string>? resolveClubName = null, 
        Func<uint, string>? resolveCompetitionName = null)
    {
        var objectives = new List<ObjectiveItem>();
        if (processHandle == nint.Zero || clubBase == 0) return objectives;

        // 1. Resolve domain wrapper at clubBase + 24
        var domainWrapper = Memory.Read<ulong>(processHandle, clubBase + 24);
        if (domainWrapper == 0) return objectives;

        var teamBase = Memory.Read<ulong>(processHandle, domainWrapper);
        if (teamBase == 0) return objectives;

        var teamEntityBase = Memory.Read<ulong>(processHandle, teamBase + 160);
        if (teamEntityBase == 0) return objectives;

        var biographyBase = Memory.Read<ulong>(processHandle, teamEntityBase + 200);
        if (biographyBase == 0) return objectives;

        var objectivesHubBase = Memory.Read<ulong>(processHandle, biographyBase + 120);
        if (objectivesHubBase == 0) return objectives;

        var vectorBegin = Memory.Read<ulong>(processHandle, objectivesHubBase);
        var vectorEnd = Memory.Read<ulong>(processHandle, objectivesHubBase + 8);

        // The hub holds a begin/end pair of 8-byte slots. An empty, reversed or misaligned range
        // yields an empty list.
        if (vectorBegin == 0 || vectorEnd <= vectorBegin) return objectives;

        var size = vectorEnd - vectorBegin;
        if (size % 8 != 0) return objectives;

        var count = (int)(size / 8);
        if (count > MaxSanityObjectives) return objectives;

        // 2. Resolve statically resident current competition pointer
        string currentCompetitionName = string.Empty;
        var currentCompetitionWrapper = Memory.Read<ulong>(processHandle, clubBase + 72);
        // The competition name is optional: any failure here leaves it empty, and objectives are
        // still read. Lookup order is the sub-object at +192, then +200, then resolveClubName with
        // the uid at +12, or +16 if that is zero.
        if (currentCompetitionWrapper >= 0x10000 && currentCompetitionWrapper <= 0x7FFFFFFFFFFF)
        {
            var compEntityBase = Memory.Read<ulong>(processHandle, currentCompetitionWrapper);
            if (compEntityBase >= 0x10000 && compEntityBase <= 0x7FFFFFFFFFFF)
            {
                currentCompetitionName = Memory.ReadSubObjectString(processHandle, compEntityBase + 192);
                if (string.IsNullOrEmpty(currentCompetitionName))
                    currentCompetitionName = Memory.ReadSubObjectString(processHandle, compEntityBase + 200);
                
                if (string.IsNullOrEmpty(currentCompetitionName) && resolveClubName != null)
                {
                    var compUid = Memory.Read<uint>(processHandle, compEntityBase + 12);
                    if (compUid == 0) compUid = Memory.Read<uint>(processHandle, compEntityBase + 16);
                    currentCompetitionName = resolveClubName(compEntityBase, compUid);
                }
            }
        }

        // 3. Iterate objective pointers
        var seenTypes = new HashSet<byte>();
        for (var i = 0; i < count; i++)
        {
            // Slot i lives at begin + i*8. Reading it as zero skips the item without renumbering
            // the rest.
            var itemAddr = Memory.Read<ulong>(processHandle, vectorBegin + (ulong)(i * 8));
            if (itemAddr == 0) continue;

            var targetValue = Memory.Read<uint>(processHandle, itemAddr + 40);
            var typeId = Memory.Read<byte>(processHandle, itemAddr + 44);
            var importance = Memory.Read<byte>(processHandle, itemAddr + 45);
            var currentStatus = Memory.Read<byte>(processHandle, itemAddr + 56);
            var targetWrapper = Memory.Read<ulong>(processHandle, itemAddr + 64);

            var resolvedEntity = 0UL;
            var entityUid = 0U;
            var targetName = string.Empty;

            // The name comes from the sub-object at +64, then +72, then resolveCompetitionName
            // with the uid at +16. Without a callback, a nonzero uid becomes "Competition #uid"
            // and zero leaves it empty.
            if (targetWrapper >= 0x10000)
            {
                resolvedEntity = Memory.Read<ulong>(processHandle, targetWrapper);
                if (resolvedEntity >= 0x10000)
                {
                    entityUid = Memory.Read<uint>(processHandle, resolvedEntity + 16);
                    
                    // Resolve proper name from underlying database sub-objects (offsets 64 or 72)
                    targetName = Memory.ReadSubObjectString(processHandle, resolvedEntity + 64);
                    if (string.IsNullOrEmpty(targetName))
                        targetName = Memory.ReadSubObjectString(processHandle, resolvedEntity + 72);

                    if (string.IsNullOrEmpty(targetName))
                        targetName = resolveCompetitionName != null ? resolveCompetitionName(entityUid) : (entityUid > 0 ? $"Competition #{entityUid}" : string.Empty);
                }
            }
            else
            {
                // A rival objective (typeId=184) without a target wrapper uses the name resolved in step 2
                if (typeId == 184)
                {
                    // Falls back to the literal "Rival" when step 2 found no name.
                    targetName = !string.IsNullOrWhiteSpace(currentCompetitionName) ? currentCompetitionName : "Rival";
                }
            }

            var source = ObjectiveSource.Board;
            // Source is a guess. Type 184 is always Supporter. Otherwise the first objective of a
            // type is Board and any later one of the same type is Supporter, so vector order
            // decides which duplicate counts as Board.
            if (typeId == 184 || seenTypes.Contains(typeId))
            {
                source = ObjectiveSource.Supporter;
            }
            else
            {
                seenTypes.Add(typeId);
            }

            objectives.Add(new ObjectiveItem
            {
                Index = i + 1,
                Address = itemAddr,
                Source = source,
                ObjectiveTypeId = typeId,
                TargetValue = targetValue,
                Importance = (ObjectiveImportance)importance,
                Status = (ObjectiveStatus)currentStatus,
                TargetWrapperAddress = targetWrapper,
                ResolvedEntityAddress = resolvedEntity,
                TargetEntityUid = entityUid,
                TargetName = targetName
            });
        }

        return objectives;
    }

    /// <summary>Flips an objective item's status.</summary>
    public static bool SetObjectiveStatus(nint processHandle, ulong objectiveItemAddress, ObjectiveStatus status)
    {
        // Each setter writes one raw field at the offset listed on ObjectiveItem. No ObjectiveItem
        // is updated, so read again to see the change.
        if (processHandle == nint.Zero || objectiveItemAddress == 0) return false;
        return Memory.Write(processHandle, objectiveItemAddress + 56, (byte)status);
    }

    /// <summary>Flips an objective item's importance priority.</summary>
    public static bool SetObjectiveImportance(nint processHandle, ulong objectiveItemAddress, ObjectiveImportance importance)
    {
        if (processHandle == nint.Zero || objectiveItemAddress == 0) return false;
        return Memory.Write(processHandle, objectiveItemAddress + 45, (byte)importance);
    }

    /// <summary>Flips an objective item's core typeId.</summary>
    public static bool SetObjectiveType(nint processHandle, ulong objectiveItemAddress, byte typeId)
    {
        if (processHandle == nint.Zero || objectiveItemAddress == 0) return false;
        return Memory.Write(processHandle, objectiveItemAddress + 44, typeId);
    }

    /// <summary>Sets objective's target metric parameters.</summary>
    public static bool SetObjectiveTargetValue(nint processHandle, ulong objectiveItemAddress, uint targetValue)
    {
        if (processHandle == nint.Zero || objectiveItemAddress == 0) return false;
        // Writes all four bytes of the uint32 at +40.
        return Memory.Write(processHandle, objectiveItemAddress + 40, targetValue);
    }
}
