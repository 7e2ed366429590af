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

    // The flag bits are assumed to follow the order the editor lists the checkboxes in; no
    // source in the project fixes them.
    public bool IsInUse { get; set; }
    public bool IsSeated { get; set; }
    public bool HasTunnel { get; set; }
    public bool HasRoof { get; set; }
    public bool HasRoofSupport { get; set; }
    public bool IsTemporarilyClosed { get; set; }
    public bool IsUnderConstruction { get; set; }

    // Bit 7 has no property; it is kept so a save writes it back as read.
    private byte _flags;

    public void LoadFromBytes(byte[] data, int offset)
    {
        Capacity = BitConverter.ToUInt32(data, offset);
        Age = data[offset + 4];
        Condition = data[offset + 6];
        _flags = data[offset + 7];
        IsInUse = (_flags & 0x01) != 0;
        IsSeated = (_flags & 0x02) != 0;
        HasTunnel = (_flags & 0x04) != 0;
        HasRoof = (_flags & 0x08) != 0;
        HasRoofSupport = (_flags & 0x10) != 0;
        IsTemporarilyClosed = (_flags & 0x20) != 0;
        IsUnderConstruction = (_flags & 0x40) != 0;
    }

    public byte BuildFlagsByte()
    {
        int flags = _flags & 0x80;
        if (IsInUse) flags |= 0x01;
        if (IsSeated) flags |= 0x02;
        if (HasTunnel) flags |= 0x04;
        if (HasRoof) flags |= 0x08;
        if (HasRoofSupport) flags |= 0x10;
        if (IsTemporarilyClosed) flags |= 0x20;
        if (IsUnderConstruction) flags |= 0x40;
        return (byte)flags;
    }
}
