namespace FM26Studio.Models;

/// <summary>
/// One of a stadium's eight stands. In memory each is an 8-byte record: +0 capacity (u32),
/// +4 age, +5 unused here, +6 condition, +7 flags.
/// </summary>
public class StadiumStand
{
    public int StandIndex { get; set; }
    public string Name { get; set; } = string.Empty;
    public string CardinalLabel { get; set; } = string.Empty;
    public int Offset { get; set; }
    public bool IsCorner { get; set; }

    public uint Capacity { get; set; }
    public byte Age { get; set; }
    public byte Condition { get; set; }

    // No code of the program shows which bit of the flags byte holds which of these, so they
    // are not read from it and a save writes the byte back as read. In use and seated follow
    // the capacity, by the editor's own rule (SavePopupToCurrentStand): any seats mean both.
    public bool IsInUse { get; set; }
    public bool IsSeated { get; set; }
    public bool HasTunnel { get; set; }
    public bool HasRoof { get; set; }
    public bool HasRoofSupport { get; set; }
    public bool IsTemporarilyClosed { get; set; }
    public bool IsUnderConstruction { get; set; }

    private byte _flags;

    public void LoadFromBytes(byte[] data, int offset)
    {
        Capacity = BitConverter.ToUInt32(data, offset);
        Age = data[offset + 4];
        Condition = data[offset + 6];
        _flags = data[offset + 7];
        IsInUse = IsSeated = Capacity > 0;
    }

    public byte BuildFlagsByte() => _flags;
}
