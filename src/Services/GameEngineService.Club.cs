using System;
using System.Collections.Generic;
using System.Linq;

namespace FM26Studio.Services;

/// <summary>
/// The club editor's services that hang off the engine.
/// </summary>
public partial class GameEngineService
{
    private ClubYouthService? _youthService;
    private EligibilityHookService? _eligibilityHook;

    public ClubYouthService YouthService => _youthService ??= new ClubYouthService(this);

    public EligibilityHookService EligibilityHook => _eligibilityHook ??= new EligibilityHookService();

    /// <summary>
    /// A player's contract: the pointer at player +648 +StructShift +168, else at player +816, as
    /// HydrateSquadDetails reads it (GameEngineService.DetailsAndCities.cs). The player editor reads its
    /// dates, wage and transfer fields from the same object. Zero when there is none.
    /// </summary>
    public nint ResolvePlayerContract(nint playerPtr, int structShift = 0)
    {
        if (!IsAttached || playerPtr == IntPtr.Zero) return IntPtr.Zero;
        ulong contract = Memory.ReadU64(playerPtr + 648 + structShift + 168);
        if (contract is < 0x10000 or > 0x7FFFFFFFFFFF) contract = Memory.ReadU64(playerPtr + 816);
        return contract is >= 0x10000 and <= 0x7FFFFFFFFFFF ? (nint)contract : IntPtr.Zero;
    }

    /// <summary>
    /// The club's teams: up to 8 pointers in the array at club +0x18, ending at the first one out
    /// of range, as the club editor walks them (ClubEditorView.xaml.cs).
    /// </summary>
    public List<nint> ReadClubTeams(nint clubPtr)
    {
        var teams = new List<nint>();
        if (!IsAttached || clubPtr == IntPtr.Zero) return teams;
        ulong pile = Memory.ReadU64(clubPtr + 0x18);
        if (pile is < 0x10000 or > 0x7FFFFFFFFFFF) return teams;
        for (int i = 0; i < 8; i++)
        {
            ulong team = Memory.ReadU64((nint)pile + i * 8);
            if (team is < 0x10000 or > 0x7FFFFFFFFFFF) break;
            teams.Add((nint)team);
        }
        return teams;
    }

    /// <summary>
    /// The player pointers of a team: the vector at team +0x38/+0x40, at most 0x400 bytes
    /// (ClubEditorView.xaml.cs).
    /// </summary>
    public List<nint> ReadTeamPlayerAddresses(nint teamPtr)
    {
        var players = new List<nint>();
        ulong begin = Memory.ReadU64(teamPtr + 0x38);
        ulong end = Memory.ReadU64(teamPtr + 0x40);
        if (begin < 0x10000 || end <= begin || end - begin > 0x400) return players;
        for (ulong p = begin; p < end; p += 8)
        {
            ulong player = Memory.ReadU64((nint)p);
            if (player is >= 0x10000 and <= 0x7FFFFFFFFFFF) players.Add((nint)player);
        }
        return players;
    }

    /// <summary>
    /// Every player of every team of the club, each once.
    /// </summary>
    public List<nint> ReadClubSquadAddresses(nint clubPtr)
    {
        var all = new List<nint>();
        foreach (var team in ReadClubTeams(clubPtr))
            all.AddRange(ReadTeamPlayerAddresses(team));
        return all.Distinct().ToList();
    }
}
