using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services;

/// <summary>
/// Transfer activity of a club's squad. A deal is the pending transfer held in a player's
/// contract, at the offsets the player editor reads (PlayerEditorView.LoadAndSave.cs):
/// wage +0x20, started +0x44, expiry +0x48, transfer status +0x224, activity +0x228 and the
/// future club's uid +0x22C. The program shows no place for a deal's fee, so the fee is neither
/// read nor written.
/// </summary>
public class TransferDealService
{
    private const int OffsetWage = 0x20;
    private const int OffsetStarted = 0x44;
    private const int OffsetExpiry = 0x48;
    private const int OffsetStatus = 0x224;
    private const int OffsetActivity = 0x228;
    private const int OffsetFutureClub = 0x22C;
    // Player uid, as NationMemoryService.ReadTeamSquad reads it (NationMemoryService.cs:420).
    private const int OffsetPlayerUid = 0x294;

    private readonly GameEngineService _engine;
    private readonly object _lock = new();
    // Deals and squad of every club read so far, so the grid fills without a new read and a
    // refresh knows which players to read again.
    private readonly Dictionary<nint, List<TransferDealModel>> _dealsByClub = new();
    private readonly Dictionary<nint, List<nint>> _squadByClub = new();

    public TransferDealService(GameEngineService engine)
    {
        _engine = engine;
    }

    public static void DebugLog(string message = "")
    {
        Debug.WriteLine($"[TransferDeals] {message}");
    }

    public static string GetStatusString(int raw) => raw switch
    {
        0x00FF00 => "Offer made",
        0x00FF02 => "Offer Accepted",
        0x000700 => "Player accepted",
        0x000701 => "Confirmed",
        0x0100FF02 => "Delayed",
        0x00FF04 => "Rejected",
        0x00FF05 => "Cancelled",
        _ => $"Status 0x{raw:X}"
    };

    /// <summary>
    /// One deal per squad player whose contract holds a transfer status (neither 0 nor all bits
    /// set). The result is kept as the club's deals.
    /// </summary>
    public List<TransferDealModel> ReadSquadFutureTransfers(nint clubPtr, List<nint> squadAddresses, bool logDeals)
    {
        var deals = new List<TransferDealModel>();
        if (!_engine.IsAttached) return deals;

        var mem = _engine.Memory;
        foreach (var playerPtr in squadAddresses)
        {
            var player = _engine.ReadPlayer(playerPtr);
            nint contract = _engine.ResolvePlayerContract(playerPtr, player?.StructShift ?? 0);
            if (contract == IntPtr.Zero) continue;

            uint status = mem.ReadU32(contract + OffsetStatus);
            if (status == 0 || status == uint.MaxValue) continue;

            string name = player?.Name ?? $"Player #{mem.ReadU32(playerPtr + OffsetPlayerUid)}";

            var deal = new TransferDealModel
            {
                DealAddress = contract,
                ContractAddress = contract,
                PlayerAddress = playerPtr,
                PlayerName = name,
                FromClubAddress = clubPtr
            };
            ReadDealValues(deal);
            deals.Add(deal);
            if (logDeals) DebugLog($"{deal.PlayerName}: {deal.Status} -> {deal.ToClubName} (contract 0x{contract.ToInt64():X})");
        }

        lock (_lock)
        {
            _dealsByClub[clubPtr] = deals;
            _squadByClub[clubPtr] = squadAddresses;
        }
        return deals;
    }

    /// <summary>
    /// The deals of every player of every team of the club.
    /// </summary>
    public List<TransferDealModel> ReadClubDeals(nint clubPtr, bool logDeals)
    {
        return ReadSquadFutureTransfers(clubPtr, _engine.ReadClubSquadAddresses(clubPtr), logDeals);
    }

    /// <summary>
    /// Reads the deals of every club read so far again, from the same players.
    /// </summary>
    public void RefreshDealPointers()
    {
        List<KeyValuePair<nint, List<nint>>> squads;
        lock (_lock) squads = _squadByClub.ToList();
        foreach (var squad in squads)
            ReadSquadFutureTransfers(squad.Key, squad.Value, false);
    }

    /// <summary>
    /// The club's deals at the contracts last found, reading them first if they never were, each
    /// deal's values read afresh. The deals leave from this club, so it is their selling side.
    /// </summary>
    public List<TransferDealModel> GetDealsForClub(string clubName, nint clubPtr)
    {
        List<TransferDealModel>? deals;
        lock (_lock) _dealsByClub.TryGetValue(clubPtr, out deals);
        deals ??= ReadClubDeals(clubPtr, false);
        foreach (var deal in deals)
        {
            if (_engine.IsAttached) ReadDealValues(deal);
            deal.FromClubName = clubName;
        }
        return deals;
    }

    /// <summary>
    /// Reads the deal's status, future club, activity, wage and dates from its contract.
    /// </summary>
    private void ReadDealValues(TransferDealModel deal)
    {
        var mem = _engine.Memory;
        nint contract = deal.ContractAddress;
        uint status = mem.ReadU32(contract + OffsetStatus);
        uint futureClub = mem.ReadU32(contract + OffsetFutureClub);
        uint wage = mem.ReadU32(contract + OffsetWage);
        deal.ToClubName = futureClub == 0 || futureClub == uint.MaxValue ? "-" : ClubResolver.ResolveClubName(futureClub, _engine);
        deal.DealTypeRaw = (int)mem.ReadU32(contract + OffsetActivity);
        deal.StatusRaw = (int)status;
        deal.Status = GetStatusString((int)status);
        deal.WagesWeekly = wage == uint.MaxValue ? 0 : (int)wage;
        deal.StartedDate = FmDateHelper.ToDateTime(mem.ReadU32(contract + OffsetStarted));
        deal.ExpiryDate = FmDateHelper.ToDateTime(mem.ReadU32(contract + OffsetExpiry));
    }

    /// <summary>
    /// Writes the status, and the wage and dates when set, back to the player's contract.
    /// </summary>
    public void SaveDeal(TransferDealModel deal)
    {
        if (!_engine.IsAttached || deal.ContractAddress == IntPtr.Zero) return;

        var mem = _engine.Memory;
        mem.WriteU32(deal.ContractAddress + OffsetStatus, (uint)deal.StatusRaw);
        if (deal.WagesWeekly > 0) mem.WriteU32(deal.ContractAddress + OffsetWage, (uint)deal.WagesWeekly);
        if (deal.StartedDate.HasValue) mem.WriteU32(deal.ContractAddress + OffsetStarted, FmDateHelper.ToFmDate(deal.StartedDate.Value));
        if (deal.ExpiryDate.HasValue) mem.WriteU32(deal.ContractAddress + OffsetExpiry, FmDateHelper.ToFmDate(deal.ExpiryDate.Value));
    }

    /// <summary>
    /// Sets the deal to "Offer Accepted" and writes that status. False when it could not be
    /// written.
    /// </summary>
    public bool ForceAcceptOffer(TransferDealModel deal)
    {
        const int accepted = 0x00FF02;
        deal.StatusRaw = accepted;
        deal.Status = GetStatusString(accepted);
        if (!_engine.IsAttached || deal.ContractAddress == IntPtr.Zero) return false;
        return _engine.Memory.WriteBytes(deal.ContractAddress + OffsetStatus, BitConverter.GetBytes((uint)accepted));
    }
}
