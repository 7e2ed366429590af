using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Core;
using FM26Studio.Services;

namespace FM26Studio.Models;

/// <summary>
/// Holds fields read from a player record plus helpers that read live memory through
/// GameEngineService. The helpers return 0 or "-" when there is no base pointer or no attached
/// engine.
/// </summary>
public class Player
{
    /// <summary>
    /// Gets or sets the unique identifier (UID) of the player.
    /// </summary>
    public uint    Uid          { get; set; }
    public string  Name         { get; set; } = string.Empty;
    public string  NormalizedName { get; set; } = string.Empty;
    public string  Club         { get; set; } = string.Empty;
    public string  NormalizedClub { get; set; } = string.Empty;
    /// <summary>
    /// The status flags below match Inf by case-insensitive substring, so any text containing
    /// "Inj", "Sus", "Ban", "Int", "Ine" or "Unr" sets the matching flag. An empty Inf sets none.
    /// </summary>
    public string  Inf          { get; set; } = string.Empty;
    /// <summary>
    /// Zero means no memory record; the read helpers and IsUnregistered short-circuit on it.
    /// </summary>
    public nint BasePointer { get; set; }

    /// <summary>
    /// Offset shift of structural data relative to base pointer.
    /// Default is 0.
    /// </summary>
    public int StructShift { get; set; } = 0;
    /// <summary>
    /// Gets or sets the current position string (e.g. "ST (C)", "AM (L)").
    /// </summary>
    public string    Position     { get; set; } = "-";
    /// <summary>
    /// Gets or sets the numeric weighting index for sorting by formation order.
    /// </summary>
    public int       PositionWeight { get; set; } = 999;
    /// <summary>
    /// Gets or sets the squad number of the player.
    /// </summary>
    public int SquadNumber { get; set; }

    /// <summary>
    /// Gets a display string for the squad number (e.g., "7" or "-" if not assigned or out of range).
    /// </summary>
    public string SquadNumberDisplay => (SquadNumber > 0 && SquadNumber <= 99) ? SquadNumber.ToString() : "-";

    /// <summary>
    /// Gets whether the player has a valid squad number assigned (1-99).
    /// </summary>
    public bool HasSquadNumber => SquadNumber > 0 && SquadNumber <= 99;

    /// <summary>
    /// Gets the display name with squad number prefix if assigned (e.g., "7 Name").
    /// </summary>
    public string DisplayNameWithNumber => (SquadNumber > 0 && SquadNumber <= 99) ? $"{SquadNumber} {Name}" : Name;

    /// <summary>
    /// Gets whether the player has a non-empty status text.
    /// </summary>
    public bool HasInf => !string.IsNullOrEmpty(Inf);

    /// <summary>
    /// Gets whether the player has an active memory freeze (read-only) on any of their attributes.
    /// </summary>
    public bool IsFrozen => GameEngineService.Instance?.Freezer.IsFrozen((ulong)BasePointer.ToInt64()) ?? false;

    /// <summary>
    /// Gets whether the player is injured.
    /// </summary>
    public bool IsInjured => (!string.IsNullOrEmpty(Inf) && Inf.Contains("Inj", StringComparison.OrdinalIgnoreCase)) || 
                              (Condition > 0 && Condition < 5000);

    /// <summary>
    /// Gets whether the player is suspended or banned.
    /// </summary>
    public bool IsSuspendedOrBanned => !string.IsNullOrEmpty(Inf) && (Inf.Contains("Sus", StringComparison.OrdinalIgnoreCase) || Inf.Contains("Ban", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets whether the player is on international duty (playing for the national team).
    /// </summary>
    public bool IsOnInternationalDuty => !string.IsNullOrEmpty(Inf) && Inf.Contains("Int", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets whether the player is registered in the club's domestic squad.
    /// </summary>
    public bool IsDomesticRegistered { get; set; }

    /// <summary>
    /// Gets whether the player is unregistered.
    /// </summary>
    public bool IsUnregistered => !IsDomesticRegistered && 
                                  ((!string.IsNullOrEmpty(Inf) && Inf.Contains("Unr", StringComparison.OrdinalIgnoreCase)) || 
                                    (SquadNumber == 0 && BasePointer != nint.Zero));

    /// <summary>
    /// Gets whether the player is ineligible.
    /// </summary>
    public bool IsIneligible => (!string.IsNullOrEmpty(Inf) && (Inf.Contains("Ine", StringComparison.OrdinalIgnoreCase) || Inf.Contains("Unr", StringComparison.OrdinalIgnoreCase))) || IsUnregistered;

    /// <summary>
    /// Gets whether the player is registered (not unregistered and not ineligible).
    /// </summary>
    public bool IsRegistered => !IsUnregistered && !IsIneligible;

    /// <summary>
    /// Gets whether the player is available for selection in a match (not injured, not suspended/banned, not on international duty).
    /// </summary>
    public bool IsAvailableForSelection => !IsInjured && !IsSuspendedOrBanned && !IsOnInternationalDuty && !IsIneligible && !IsUnregistered;

    /// <summary>
    /// Gets a standardized display status string (e.g., "Inj", "Sus", "Ban", "Int", "Ine", "Unr").
    /// </summary>
    public string StatusDisplay
    {
        get
        {
            // The order sets precedence: a player both injured and suspended shows "Inj".
            // IsUnregistered always implies IsIneligible, so the "Ine" check excludes it to let
            // "Unr" appear.
            if (IsInjured) return "Inj";
            if (IsSuspendedOrBanned)
            {
                return Inf.Contains("Ban", StringComparison.OrdinalIgnoreCase) ? "Ban" : "Sus";
            }
            if (IsOnInternationalDuty) return "Int";
            if (IsIneligible && !IsUnregistered) return "Ine";
            if (IsUnregistered) return "Unr";
            // Any other non-empty Inf text is shown unchanged.
            if (!string.IsNullOrEmpty(Inf)) return Inf;
            return string.Empty;
        }
    }
    /// <summary>
    /// Gets or sets the current overall ability rating (0-200 scale).
    /// </summary>
    public ushort    Ca           { get; set; }
    /// <summary>
    /// Gets or sets the potential overall ability rating (0-200 scale).
    /// </summary>
    public ushort    Pa           { get; set; }

    /// <summary>
    /// These are aliases; they always reflect Ca and Pa. Nullable because the tactical advisor
    /// treats an ability as possibly unknown.
    /// </summary>
    public int?      CurrentAbility   => Ca;
    public int?      PotentialAbility => Pa;
    public int       Age          { get; set; }

    public uint      AskingPrice   { get; set; }

    /// <summary>
    /// Gets a formatted string representation of the asking price (e.g. "65,000,000 £" or "-").
    /// </summary>
    public string AskingPriceFormatted
    {
        get
        {
            // AskingPrice is unsigned, so <= 0 only catches zero. uint.MaxValue is also treated as
            // having no price.
            if (AskingPrice <= 0 || AskingPrice >= uint.MaxValue)
                return "-";
            // The symbol comes from the static ActiveCurrencySymbol and is shared by all players.
            // The amount itself is not converted.
            return $"{AskingPrice:N0} {ActiveCurrencySymbol}";
        }
    }

    /// <summary>
    /// Static property indicating the active currency symbol of the currently loaded save file.
    /// Defaults to '£'.
    /// </summary>
    public static string ActiveCurrencySymbol { get; set; } = "£";

    public string    Nationalities { get; set; } = "-";

    /// <summary>
    /// Raw physical condition or match fitness value.
    /// </summary>
    public ushort    Condition     { get; set; } = 10_000;

    public bool      IsFemale      { get; set; }

    /// <summary>
    /// Raw TransferActivity level: 0=Inactive, 1=Inquiries, 2=Partial Negotiations, 3=Offer Agreed, 4=Active Transfer.
    /// </summary>
    public uint TransferActivity { get; set; }
    public string TransferActivityDisplay
    {
        get
        {
            // Codes above 4 print as the bare number.
            return TransferActivity switch
            {
                0 => "0 - Inactive",
                1 => "1 - Inquiries",
                2 => "2 - Partial Negotiations",
                3 => "3 - Offer Agreed",
                4 => "4 - Active Transfer",
                _ => TransferActivity.ToString()
            };
        }
    }
    public string    FirstName    { get; set; } = string.Empty;
    public string    LastName     { get; set; } = string.Empty;
    public string    CommonName   { get; set; } = string.Empty;
    public string    CityOfBirth  { get; set; } = string.Empty;
    public string    DateOfBirth  { get; set; } = string.Empty;
    /// <summary>
    /// Unlike the AddressHex properties elsewhere, a zero pointer prints "0x0" here, not "-".
    /// </summary>
    public string    BasePointerHex => $"0x{BasePointer.ToInt64():X}";

    /// <summary>
    /// First and last name; the display Name when no last name was read.
    /// </summary>
    public string    FullName => !string.IsNullOrEmpty(LastName) ? $"{FirstName} {LastName}".Trim() : Name;

    /// <summary>
    /// Set by the player scan when the player's club is the human manager's club.
    /// </summary>
    public bool      IsCurrentClubPlayer { get; set; }

    // ------------------------------------------------------------------------
    // Additional profile fields
    // ------------------------------------------------------------------------
    public uint   UniqueId         { get; set; }
    public ushort Height           { get; set; }
    public byte   LeftFoot         { get; set; }
    public byte   RightFoot        { get; set; }
    public ushort Caps             { get; set; }
    public ushort Goals            { get; set; }
    public uint   CleanSheetBonus   { get; set; }

    // ------------------------------------------------------------------------
    // Scaled and raw attribute reading helpers
    // ------------------------------------------------------------------------
    public byte ReadScaledAttribute(int offset)
    {
        // Returns 0 when nothing could be read, which is distinct from the minimum of 1 that a
        // real read produces.
        if (BasePointer == nint.Zero) return 0;
        var engine = FM26Studio.Services.GameEngineService.Instance;
        if (engine == null || !engine.IsAttached) return 0;
        // StructShift is added before every attribute offset, so offsets are relative to the
        // shifted base.
        nint attrAddr = BasePointer + StructShift;
        byte raw = engine.Memory.ReadU8(attrAddr + offset);
        // A raw zero maps to 1, so a successful read never reports 0.
        if (raw == 0) return 1;
        // This is raw / 5 rounded up: raw 1–5 gives 1, 6–10 gives 2, 100 gives 20. Raw values
        // above 100 clamp to 20.
        return (byte)Math.Clamp((raw + 4) / 5, 1, 20);
    }

    public byte ReadRawAttribute(int offset)
    {
        if (BasePointer == nint.Zero) return 0;
        var engine = FM26Studio.Services.GameEngineService.Instance;
        if (engine == null || !engine.IsAttached) return 0;
        nint attrAddr = BasePointer + StructShift;
        // Unlike ReadScaledAttribute, zero passes through here, so 0 can mean a detached engine as
        // well as a zero byte.
        return engine.Memory.ReadU8(attrAddr + offset);
    }

    /// <summary>
    /// This is Ca as a percentage of 200, to two decimals, e.g. Ca 150 gives 75.00. A zero Ca gives
    /// 0, which displays as "-".
    /// </summary>
    public double ActualRating => Ca > 0 ? Math.Round((double)Ca / 200.0 * 100.0, 2) : 0;
    public string ActualRatingDisplay => ActualRating > 0 ? $"{ActualRating:N2}" : "-";
    public double PotentialRating => Pa > 0 ? Math.Round((double)Pa / 200.0 * 100.0, 2) : 0;
    public string PotentialRatingDisplay => PotentialRating > 0 ? $"{PotentialRating:N2}" : "-";

    // Offsets as the search filters read them (SearchFilterViewModel.cs:765, 728).
    public byte Pace    => ReadScaledAttribute(389);
    public byte Passing => ReadScaledAttribute(358);

    // A position counts at the same rating of 15 that ResolvePositionsString lists: D (C) at
    // 339, and DM, M (L), M (C), M (R) at 341-344.
    public bool IsCentreBack => ReadRawAttribute(339) >= 15;
    public bool IsMidfielder => Enumerable.Range(341, 4).Any(o => ReadRawAttribute(o) >= 15);

    public string ResolvePositionsString()
    {
        if (BasePointer == nint.Zero) return "-";

        // Each call reads memory separately: twelve single-byte reads at shifted offsets 336 and
        // 338–348. Offset 337 is not read.
        byte gk = ReadRawAttribute(336);
        byte dl = ReadRawAttribute(338);
        byte dc = ReadRawAttribute(339);
        byte dr = ReadRawAttribute(340);
        byte dm = ReadRawAttribute(341);
        byte ml = ReadRawAttribute(342);
        byte mc = ReadRawAttribute(343);
        byte mr = ReadRawAttribute(344);
        byte aml = ReadRawAttribute(345);
        byte amc = ReadRawAttribute(346);
        byte amr = ReadRawAttribute(347);
        byte st = ReadRawAttribute(348);

        var positions = new List<string>();
        // A slot is listed only when its raw value is 15 or more.
        if (gk >= 15) positions.Add("GK");
        
        string defs = (dl >= 15 ? "L" : "") + (dc >= 15 ? "C" : "") + (dr >= 15 ? "R" : "");
        if (!string.IsNullOrEmpty(defs))
        {
            // Letters are built in L, C, R order, and any pair containing R is rewritten with R
            // first. L+R becomes "RL", C+R becomes "RC", all three become "RLC", and single
            // letters stay as they are.
            if (defs.Contains("R") && defs.Contains("L") && defs.Contains("C")) defs = "RLC";
            else if (defs.Contains("R") && defs.Contains("L")) defs = "RL";
            else if (defs.Contains("R") && defs.Contains("C")) defs = "RC";
            else if (defs.Contains("L") && defs.Contains("C")) defs = "LC";
            positions.Add($"D ({defs})");
        }

        if (dm >= 15) positions.Add("DM");

        string mids = (ml >= 15 ? "L" : "") + (mc >= 15 ? "C" : "") + (mr >= 15 ? "R" : "");
        if (!string.IsNullOrEmpty(mids))
        {
            if (mids.Contains("R") && mids.Contains("L") && mids.Contains("C")) mids = "RLC";
            else if (mids.Contains("R") && mids.Contains("L")) mids = "RL";
            else if (mids.Contains("R") && mids.Contains("C")) mids = "RC";
            else if (mids.Contains("L") && mids.Contains("C")) mids = "LC";
            positions.Add($"M ({mids})");
        }

        string ams = (aml >= 15 ? "L" : "") + (amc >= 15 ? "C" : "") + (amr >= 15 ? "R" : "");
        if (!string.IsNullOrEmpty(ams))
        {
            if (ams.Contains("R") && ams.Contains("L") && ams.Contains("C")) ams = "RLC";
            else if (ams.Contains("R") && ams.Contains("L")) ams = "RL";
            else if (ams.Contains("R") && ams.Contains("C")) ams = "RC";
            else if (ams.Contains("L") && ams.Contains("C")) ams = "LC";
            positions.Add($"AM ({ams})");
        }

        if (st >= 15) positions.Add("ST");

        // Groups join in fixed order, e.g. "D (C), DM, M (C)".
        if (positions.Count > 0)
            return string.Join(", ", positions);

        // Fallback: find highest suitability among primary/side fields
        var allSlots = new[] {
            ("GK", gk), ("D (L)", dl), ("D (C)", dc), ("D (R)", dr),
            ("DM", dm), ("M (L)", ml), ("M (C)", mc), ("M (R)", mr),
            ("AM (L)", aml), ("AM (C)", amc), ("AM (R)", amr), ("ST", st)
        };
        // When no slot reaches 15, the single highest one is used. OrderByDescending is stable, so
        // ties go to the earlier slot, e.g. gk 3 and st 12 gives "ST". If all slots are 0, the
        // result is "-".
        var best = allSlots.OrderByDescending(x => x.Item2).FirstOrDefault();
        return best.Item2 > 0 ? best.Item1 : "-";
    }

    // ------------------------------------------------------------------------
    // Compact 64-bit Traits mask helper
    // ------------------------------------------------------------------------
    public ulong ReadTraitsMask()
    {
        if (BasePointer == nint.Zero) return 0;
        var engine = FM26Studio.Services.GameEngineService.Instance;
        if (engine == null || !engine.IsAttached) return 0;
        // The mask is one 64-bit read at base + StructShift + 840 (648 + 192).
        nint attrAddr = BasePointer + 648 + StructShift;
        return engine.Memory.ReadU64(attrAddr + 192);
    }

    public bool HasTrait(int byteOffset, int bitIndex)
    {
        // Each call reads memory afresh, so checking several traits repeats the read.
        ulong mask = ReadTraitsMask();
        // The bit is byteOffset * 8 + bitIndex, e.g. (2, 3) gives bit 19. C# masks ulong shift
        // counts to six bits, so positions must stay below 64 or they wrap to low bits.
        return (mask & (1UL << ((byteOffset * 8) + bitIndex))) != 0;
    }
}
