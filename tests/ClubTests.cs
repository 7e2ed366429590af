using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.ViewModels;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class ClubTests
{
    private readonly GameStandIn _game;

    public ClubTests(GameStandIn game) => _game = game;

    /// <summary>
    /// A club whose one team (club +0x18 → [team]) holds the given players (team +0x38/+0x40),
    /// each player's contract at player +816.
    /// </summary>
    private nint ClubWithSquad(params nint[] contracts)
    {
        var mem = _game.Memory;
        nint club = _game.Alloc(0x200);
        nint teams = _game.Alloc(16);
        nint team = _game.Alloc(0x80);
        nint players = _game.Alloc(8 * contracts.Length);
        mem.WriteU64(club + 0x18, (ulong)teams);
        mem.WriteU64(teams, (ulong)team);
        mem.WriteU64(team + 0x38, (ulong)players);
        mem.WriteU64(team + 0x40, (ulong)(players + 8 * contracts.Length));
        for (int i = 0; i < contracts.Length; i++)
        {
            nint player = _game.Alloc(0x400);
            mem.WriteU32(player + 0x294, 9000u + (uint)i);
            mem.WriteU64(player + 816, (ulong)contracts[i]);
            mem.WriteU64(players + 8 * i, (ulong)player);
        }
        return club;
    }

    [Fact]
    public void YouthAcademySetupIsWrittenThenReadBack()
    {
        var mem = _game.Memory;
        nint club = _game.Alloc(0x200);
        nint facilities = _game.Alloc(0x200);
        mem.WriteU64(club + 0x100, (ulong)facilities);
        // The ownership type shares the byte the youth upgrade flag was once given (+0x121).
        mem.WriteU8(facilities + 0x121, 7);

        var model = new Club { BasePointer = club, Name = "Test FC" };
        var youth = new ClubYouthViewModel(_game.Engine, model)
        {
            YouthFacilities = 12, YouthCoaching = 13, YouthRecruitment = 14, YouthImportance = 15,
            IsAcademyActiveBool = true, CategoryIndex = 2, YouthUpgradeFlag = 1
        };
        Assert.True(youth.SaveInfrastructure());

        var reloaded = new ClubYouthViewModel(_game.Engine, new Club { BasePointer = club });
        Assert.Equal((byte)12, reloaded.YouthFacilities);
        Assert.Equal((byte)13, reloaded.YouthCoaching);
        Assert.Equal((byte)14, reloaded.YouthRecruitment);
        Assert.Equal((byte)15, reloaded.YouthImportance);
        Assert.True(reloaded.IsAcademyActiveBool);
        Assert.Equal((byte)3, reloaded.AcademyCategory);
        Assert.Equal((byte)7, mem.ReadU8(facilities + 0x121));
    }

    [Fact]
    public void ClubDealsAreReadSavedAndReadAgain()
    {
        var mem = _game.Memory;
        nint withDeal = _game.Alloc(0x240);
        nint withoutDeal = _game.Alloc(0x240);
        mem.WriteU32(withDeal + 0x224, 0x00FF00);
        mem.WriteU32(withDeal + 0x22C, uint.MaxValue);
        mem.WriteU32(withDeal + 0x20, 1200);
        mem.WriteU32(withDeal + 0x48, FmDateHelper.ToFmDate(new DateTime(2027, 6, 30)));
        nint club = ClubWithSquad(withDeal, withoutDeal);

        var service = new TransferDealService(_game.Engine);
        var deal = Assert.Single(service.GetDealsForClub("Test FC", club));
        Assert.Equal("Player #9000", deal.PlayerName);
        Assert.Equal("Test FC", deal.FromClubName);
        Assert.Equal("Offer made", deal.Status);
        Assert.Equal(1200, deal.WagesWeekly);
        Assert.Equal(new DateTime(2027, 6, 30), deal.ExpiryDate);

        deal.StatusRaw = 0x000701;
        deal.WagesWeekly = 5000;
        deal.ExpiryDate = new DateTime(2029, 6, 30);
        service.SaveDeal(deal);

        var again = Assert.Single(new TransferDealService(_game.Engine).ReadClubDeals(club, false));
        Assert.Equal("Confirmed", again.Status);
        Assert.Equal(5000, again.WagesWeekly);
        Assert.Equal(new DateTime(2029, 6, 30), again.ExpiryDate);

        Assert.True(service.ForceAcceptOffer(again));
        Assert.Equal(0x00FF02u, mem.ReadU32(withDeal + 0x224));
    }

    [Fact]
    public void ClauseIsRemovedFromTheClubsList()
    {
        var mem = _game.Memory;
        nint contract = _game.Alloc(0x240);
        nint entries = _game.Alloc(24);
        // 8-byte entries: u32 amount, u16 extra value, u16 type.
        mem.WriteU32(entries, 50_000_000);
        mem.WriteU32(entries + 8, 2_000);
        mem.WriteU16(entries + 14, 32);
        mem.WriteU16(entries + 20, 25);
        mem.WriteU16(entries + 22, 5);
        mem.WriteU64(contract + 104, (ulong)entries);
        mem.WriteU64(contract + 112, (ulong)(entries + 24));
        nint club = ClubWithSquad(contract);

        var clauses = PlayerClauseService.Instance.ReadClubPlayerClauses(club);
        Assert.Equal(new[] { "Release clause", "Appearance bonus", "Relegation wage drop" }, clauses.Select(c => c.ClauseType));
        Assert.Equal("25", clauses[2].Details);

        Assert.True(PlayerClauseService.Instance.RemoveClause(club, clauses[1].ClauseAddress));

        var left = PlayerClauseService.Instance.ReadClubPlayerClauses(club);
        Assert.Equal(new[] { "Release clause", "Relegation wage drop" }, left.Select(c => c.ClauseType));
        Assert.Equal(new[] { "50000000", "25" }, left.Select(c => c.Details));
        Assert.False(PlayerClauseService.Instance.RemoveClause(club, clauses[2].ClauseAddress));
    }

    [Fact]
    public void BoardObjectivesLoadAndTheirWeightsSave()
    {
        var mem = _game.Memory;
        // club +0x18 → +0x00 → +0xA0 → +0xC8 → +0x78 → begin/end of the objective vector.
        nint club = _game.Alloc(0x200);
        nint p24 = _game.Alloc(16), p30 = _game.Alloc(0x100), kit = _game.Alloc(0x100), details = _game.Alloc(0x100);
        nint vector = _game.Alloc(16), slots = _game.Alloc(16);
        mem.WriteU64(club + 0x18, (ulong)p24);
        mem.WriteU64(p24, (ulong)p30);
        mem.WriteU64(p30 + 0xA0, (ulong)kit);
        mem.WriteU64(kit + 0xC8, (ulong)details);
        mem.WriteU64(details + 0x78, (ulong)vector);
        mem.WriteU64(vector, (ulong)slots);
        mem.WriteU64(vector + 8, (ulong)(slots + 16));
        var elements = new[] { _game.Alloc(0x48), _game.Alloc(0x48) };
        for (int i = 0; i < 2; i++)
        {
            // Same type twice: the first is the board's, the second the supporters'.
            mem.WriteU8(elements[i] + 0x2C, 120);
            mem.WriteU8(elements[i] + 0x2D, 5);
            mem.WriteU64(slots + 8 * i, (ulong)elements[i]);
        }

        var board = new ClubBoardViewModel { CurrentClubPointer = club };
        board.LoadObjectives();
        Assert.Equal(elements, board.FilteredObjectives.Select(o => o.ElementAddress));
        board.CurrentFilter = "Supporter";
        Assert.Equal(elements[1], Assert.Single(board.FilteredObjectives).ElementAddress);

        board.SetAllObjectiveWeights(10);
        Assert.All(elements, e => Assert.Equal((byte)10, mem.ReadU8(e + 0x2D)));

        board.FilteredObjectives[0].Importance = 3;
        board.SaveObjectives();
        Assert.Equal((byte)10, mem.ReadU8(elements[0] + 0x2D));
        Assert.Equal((byte)3, mem.ReadU8(elements[1] + 0x2D));
    }

    /// <summary>
    /// The club's Save button lives in the view (BtnSaveClub_Click); these are the engine writes
    /// it calls for the balance and the sponsors.
    /// </summary>
    [Fact]
    public void SaveWritesTheBankBalanceAndSponsorValues()
    {
        var mem = _game.Memory;
        nint club = _game.Alloc(0x200);
        nint bank = _game.Alloc(0x40);
        mem.WriteU64(club + 0x150, (ulong)bank);
        _game.Engine.WriteClubBankBalance(club, -1_234_567);
        Assert.Equal(-1_234_567, _game.Engine.ResolveClubBankBalance(club));

        nint sponsors = _game.Alloc(24), slots = _game.Alloc(8), sponsor = _game.Alloc(24);
        mem.WriteU64(club + 0x130, (ulong)sponsors);
        mem.WriteU64(sponsors, (ulong)slots);
        mem.WriteU64(sponsors + 8, (ulong)(slots + 8));
        mem.WriteU64(slots, (ulong)sponsor);
        mem.WriteU32(sponsor + 0x0C, 0xA5A5A5A5);
        mem.WriteU32(sponsor + 0x14, 4);

        Assert.True(_game.Engine.WriteSponsorValue(sponsor, 750_000));
        var read = Assert.Single(_game.Engine.ReadClubSponsors(club));
        Assert.Equal(750_000, read.TotalValue);
        // The value is the 4-byte field ReadClubSponsors reads; its neighbour stays.
        Assert.Equal(0xA5A5A5A5u, mem.ReadU32(sponsor + 0x0C));
    }
}
