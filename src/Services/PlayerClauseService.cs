using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services;

/// <summary>
/// The bonuses and clauses in the contracts of a club's squad. Each contract holds a vector of
/// 8-byte entries at contract +104/+112: u32 amount at +0, u16 extra value at +4, u16 type at
/// +6, as the player editor reads and writes them (PlayerEditorView.LoadAndSave.cs).
/// </summary>
public class PlayerClauseService
{
    private const int OffsetClausesBegin = 104;
    private const int OffsetClausesEnd = 112;
    // Player uid, as NationMemoryService.ReadTeamSquad reads it (NationMemoryService.cs:420).
    private const int OffsetPlayerUid = 0x294;
    // The relegation wage drop keeps its value in the 16-bit field.
    private const ushort TypeRelegationWageDrop = 5;

    public static PlayerClauseService Instance { get; } = new();

    private static GameEngineService Engine => GameEngineService.Instance;

    private static string GetClauseTypeName(ushort type) => type switch
    {
        0 => "Release clause",
        1 => "Relegation release clause",
        5 => "Relegation wage drop",
        10 => "Landmark goal bonus",
        32 => "Appearance bonus",
        33 => "Goal bonus",
        34 => "Clean sheet bonus",
        38 => "Unused substitute bonus",
        39 => "Assist bonus",
        _ => $"Clause type {type}"
    };

    private static (ulong Begin, ulong End) ReadClauseVector(nint contract)
    {
        var mem = Engine.Memory;
        ulong begin = mem.ReadU64(contract + OffsetClausesBegin);
        ulong end = mem.ReadU64(contract + OffsetClausesEnd);
        // The player editor's cap of 0x2000 bytes (1024 entries).
        if (begin < 0x10000 || end < begin || end - begin > 0x2000 || (end - begin) % 8 != 0) return (0, 0);
        return (begin, end);
    }

    public List<PlayerClauseItem> ReadClubPlayerClauses(IntPtr clubPtr)
    {
        var clauses = new List<PlayerClauseItem>();
        var engine = Engine;
        if (engine == null || !engine.IsAttached || clubPtr == IntPtr.Zero) return clauses;

        var mem = engine.Memory;
        // The club's name, as SaveClubIdentityDetails reads it (GameEngineService.Staff.cs).
        string clubName = mem.ReadSubObjectString((ulong)clubPtr.ToInt64() + 192);

        foreach (var playerPtr in engine.ReadClubSquadAddresses(clubPtr))
        {
            var player = engine.ReadPlayer(playerPtr);
            nint contract = engine.ResolvePlayerContract(playerPtr, player?.StructShift ?? 0);
            if (contract == IntPtr.Zero) continue;

            var (begin, end) = ReadClauseVector(contract);
            if (begin == end) continue;

            uint uid = mem.ReadU32(playerPtr + OffsetPlayerUid);
            string name = player?.Name ?? $"Player #{uid}";

            for (ulong entry = begin; entry < end; entry += 8)
            {
                uint amount = mem.ReadU32((nint)entry);
                ushort extra = mem.ReadU16((nint)entry + 4);
                ushort type = mem.ReadU16((nint)entry + 6);
                clauses.Add(new PlayerClauseItem
                {
                    PlayerName = name,
                    PlayerUid = uid,
                    ClubName = clubName,
                    ClauseType = GetClauseTypeName(type),
                    Details = (type == TypeRelegationWageDrop ? extra : amount).ToString(),
                    ClauseAddress = (nint)entry
                });
            }
        }
        return clauses;
    }

    /// <summary>
    /// Writes the number in the text (digits only, so "1,500,000" counts) into the clause. False
    /// when the text holds no number or nothing could be written.
    /// </summary>
    public bool UpdateClauseDetails(PlayerClauseItem clause, string newText)
    {
        var engine = Engine;
        if (engine == null || !engine.IsAttached || clause.ClauseAddress == IntPtr.Zero) return false;

        string digits = new string(newText.Where(char.IsDigit).ToArray());
        if (!uint.TryParse(digits, out uint value)) return false;

        // The type is read from memory, as the player editor's save does.
        ushort type = engine.Memory.ReadU16(clause.ClauseAddress + 6);
        bool ok = type == TypeRelegationWageDrop
            ? engine.Memory.WriteBytes(clause.ClauseAddress + 4, BitConverter.GetBytes((ushort)value))
            : engine.Memory.WriteBytes(clause.ClauseAddress, BitConverter.GetBytes(value));
        if (ok) clause.Details = (type == TypeRelegationWageDrop ? (ushort)value : value).ToString();
        return ok;
    }

    /// <summary>
    /// Erases the entry from the contract vector that holds it: the entries after it move down
    /// one place and the vector's end moves back 8 bytes. False when no contract of the club's
    /// squad holds the address.
    /// </summary>
    public bool RemoveClause(IntPtr clubPtr, IntPtr clauseAddress)
    {
        var engine = Engine;
        if (engine == null || !engine.IsAttached || clubPtr == IntPtr.Zero || clauseAddress == IntPtr.Zero) return false;

        var mem = engine.Memory;
        ulong address = (ulong)clauseAddress.ToInt64();
        foreach (var playerPtr in engine.ReadClubSquadAddresses(clubPtr))
        {
            nint contract = engine.ResolvePlayerContract(playerPtr, engine.ReadPlayer(playerPtr)?.StructShift ?? 0);
            if (contract == IntPtr.Zero) continue;

            var (begin, end) = ReadClauseVector(contract);
            if (address < begin || address >= end || (address - begin) % 8 != 0) continue;

            int tail = (int)(end - address - 8);
            if (tail > 0)
            {
                var rest = mem.ReadBytes(clauseAddress + 8, tail);
                if (rest == null || !mem.WriteBytes(clauseAddress, rest)) return false;
            }
            return mem.WriteBytes(contract + OffsetClausesEnd, BitConverter.GetBytes(end - 8));
        }
        return false;
    }
}
