/*
 * Tests that club view models, services and engine calls read club data from memory blocks
 * allocated through _game, write edits back, and read them again. Each test allocates blocks,
 * chains them through pointer fields at the offsets the code under test follows, fills the fields
 * it reads, then checks both the returned values and the raw bytes afterward. ClubWithSquad builds
 * the club, team and player chain that the deal and clause tests share.
 */
using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.ViewModels;
using Xunit;

namespace FM26Studio.Tests;

/// <summary>
/// xUnit runs test classes in the same collection one after another, so these tests don't run in
/// parallel with others in the "Game" collection.
/// </summary>
[Collection("Game")]
public class ClubTests
{
    private readonly GameStandIn _game;

    public ClubTests(GameStandIn game) => _game = game;

    /// <summary>A club whose first team (club +0x18 → [team]) lists one player (+0x38/+0x40) per contract (player +816).</summary>
    private nint ClubWithSquad(params nint[] contracts)
    {
        nint club = _game.Alloc(0x200);
        // The team is reached through two pointer hops starting at club + 0x18, and its player
        // list sits at team + 0x38.
        nint team = _game.Link(_game.Link(club + 0x18, 16), 0x80);
        var players = contracts.Select((contract, i) =>
        {
            nint player = _game.Alloc(0x400);
            // Each player gets the id 9000 plus its index, which is why the first deal below is
            // named "Player #9000".
            _game.Memory.WriteU32(player + 0x294, 9000u + (uint)i);
            _game.Memory.WriteU64(player + 816, (ulong)contract);
            return player;
        }).ToArray();
        _game.Vector(team + 0x38, players);
        return club;
    }

    [Fact]
    public void YouthAcademySetupIsWrittenThenReadBack()
    {
        var mem = _game.Memory;
        nint club = _game.Alloc(0x200);
        nint facilities = _game.Link(club + 0x100, 0x200);
        // The ownership type shares the byte the youth upgrade flag was once given (+0x121).
        mem.WriteU8(facilities + 0x121, 7);

        var model = new Club { BasePointer = club, Name = "Test FC" };
        var youth = new ClubYouthViewModel(_game.Engine, model)
        {
            YouthFacilities = 12, YouthCoaching = 13, YouthRecruitment = 14, YouthImportance = 15,
            IsAcademyActiveBool = true, CategoryIndex = 2, YouthUpgradeFlag = 1
        };
        // The save must report success before a second view model reloads the same club.
        Assert.True(youth.SaveInfrastructure());

        var reloaded = new ClubYouthViewModel(_game.Engine, new Club { BasePointer = club });
        Assert.Equal((byte)12, reloaded.YouthFacilities);
        Assert.Equal((byte)13, reloaded.YouthCoaching);
        Assert.Equal((byte)14, reloaded.YouthRecruitment);
        Assert.Equal((byte)15, reloaded.YouthImportance);
        Assert.True(reloaded.IsAcademyActiveBool);
        // CategoryIndex 2 reads back as AcademyCategory 3, so the saved category is one more than
        // the index.
        Assert.Equal((byte)3, reloaded.AcademyCategory);
        // The byte set to 7 at +0x121 keeps its value after saving YouthUpgradeFlag = 1, so the
        // save must leave that byte alone.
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
        // Only withDeal has these fields filled, so exactly one deal is listed.
        var deal = Assert.Single(service.GetDealsForClub("Test FC", club));
        Assert.Equal("Player #9000", deal.PlayerName);
        Assert.Equal("Offer made", deal.Status);
        Assert.Equal(1200, deal.WagesWeekly);
        Assert.Equal(new DateTime(2027, 6, 30), deal.ExpiryDate);

        // This raw status reads back as "Confirmed" after saving.
        deal.StatusRaw = 0x000701;
        deal.WagesWeekly = 5000;
        deal.ExpiryDate = new DateTime(2029, 6, 30);
        service.SaveDeal(deal);

        // A new service reads the deal again, so the checks come from memory and not from the
        // first service.
        var again = Assert.Single(new TransferDealService(_game.Engine).ReadClubDeals(club, false));
        Assert.Equal("Confirmed", again.Status);
        Assert.Equal(5000, again.WagesWeekly);
        Assert.Equal(new DateTime(2029, 6, 30), again.ExpiryDate);

        Assert.True(service.ForceAcceptOffer(again));
        // Force-accepting changes the status field to 0x00FF02.
        Assert.Equal(0x00FF02u, mem.ReadU32(withDeal + 0x224));

        // Renew writes the contract's expiry; the deals listed next show it, so Save Offer keeps it.
        mem.WriteU32(withDeal + 0x48, FmDateHelper.ToFmDate(new DateTime(2032, 6, 30)));
        // The listing picks up the 2032 expiry written directly, and saving that deal writes the
        // same date back.
        var listed = Assert.Single(service.GetDealsForClub("Test FC", club));
        Assert.Equal(new DateTime(2032, 6, 30), listed.ExpiryDate);
        service.SaveDeal(listed);
        Assert.Equal(new DateTime(2032, 6, 30), FmDateHelper.ToDateTime(mem.ReadU32(withDeal + 0x48)));
    }

    [Fact]
    public void ClauseIsRemovedFromTheClubsList()
    {
        var mem = _game.Memory;
        nint contract = _game.Alloc(0x240);
        nint entries = _game.Alloc(24);
        // 8-byte entries: u32 amount, u16 extra value, u16 type.
        mem.WriteU32(entries, 50_000_000);
        // The second entry holds amount 2,000 and type 32 at its +6.
        mem.WriteU32(entries + 8, 2_000);
        mem.WriteU16(entries + 14, 32);
        // The third entry holds extra value 25 at +4 and type 5 at +6.
        mem.WriteU16(entries + 20, 25);
        mem.WriteU16(entries + 22, 5);
        // Contract +104 and +112 hold the start and end of the list, 24 bytes apart for three
        // 8-byte entries.
        mem.WriteU64(contract + 104, (ulong)entries);
        mem.WriteU64(contract + 112, (ulong)(entries + 24));
        nint club = ClubWithSquad(contract);

        var clauses = PlayerClauseService.Instance.ReadClubPlayerClauses(club);
        Assert.Equal(new[] { "Release clause", "Appearance bonus", "Relegation wage drop" }, clauses.Select(c => c.ClauseType));
        // The third clause's details show its extra value, 25, rather than its zero amount.
        Assert.Equal("25", clauses[2].Details);

        Assert.True(PlayerClauseService.Instance.RemoveClause(club, clauses[1].ClauseAddress));

        var left = PlayerClauseService.Instance.ReadClubPlayerClauses(club);
        Assert.Equal(new[] { "Release clause", "Relegation wage drop" }, left.Select(c => c.ClauseType));
        // The remaining clauses keep their own data after the middle one is removed.
        Assert.Equal(new[] { "50000000", "25" }, left.Select(c => c.Details));
        // The address read earlier for the third entry no longer matches a clause, so removal
        // returns false.
        Assert.False(PlayerClauseService.Instance.RemoveClause(club, clauses[2].ClauseAddress));
    }

    [Fact]
    public void BoardObjectivesLoadAndTheirWeightsSave()
    {
        var mem = _game.Memory;
        // club +0x18 → +0x00 → +0xA0 → +0xC8 → +0x78 → begin/end of the objective vector.
        nint club = _game.Alloc(0x200);
        // p30 is the block two hops from club + 0x18; the objectives chain continues from its +
        // 0xA0.
        nint p30 = _game.Link(_game.Link(club + 0x18, 16), 0x100);
        nint details = _game.Link(_game.Link(p30 + 0xA0, 0x100) + 0xC8, 0x100);
        var elements = new[] { _game.Alloc(0x48), _game.Alloc(0x48) };
        // Same type twice: the first is the board's, the second the supporters'. Type 0x51 with
        // target 0 is shown with the default target 34, which loading must not write.
        foreach (var e in elements)
        {
            mem.WriteU8(e + 0x2C, 0x51);
            // Both elements start with weight 5 at + 0x2D, where later saves are checked.
            mem.WriteU8(e + 0x2D, 5);
        }
        _game.Vector(_game.Link(details + 0x78, 16), elements);

        var board = new ClubBoardViewModel { CurrentClubPointer = club };
        board.LoadObjectives();
        // Objectives are listed in the vector's element order.
        Assert.Equal(elements, board.FilteredObjectives.Select(o => o.ElementAddress));
        Assert.Equal(34, board.FilteredObjectives[0].TargetValue);
        // The target field at + 0x28 stays zero, so 34 exists only in the view model.
        Assert.All(elements, e => Assert.Equal(0u, mem.ReadU32(e + 0x28)));
        // With the "Supporter" filter, only the second element of the same type is shown.
        board.CurrentFilter = "Supporter";
        Assert.Equal(elements[1], Assert.Single(board.FilteredObjectives).ElementAddress);

        // This writes weight 10 to both elements, including the one the filter hides.
        board.SetAllObjectiveWeights(10);
        Assert.All(elements, e => Assert.Equal((byte)10, mem.ReadU8(e + 0x2D)));

        board.FilteredObjectives[0].Importance = 3;
        // Index 0 of the filtered list is elements[1], so only that element gets 3 and the first
        // keeps 10.
        board.SaveObjectives();
        Assert.Equal((byte)10, mem.ReadU8(elements[0] + 0x2D));
        Assert.Equal((byte)3, mem.ReadU8(elements[1] + 0x2D));
    }

    [Fact]
    public void HumanManagerIsReadFromTheTeamThatHoldsHim()
    {
        // The club's first team has an AI manager; the human (a name at staff +1104) manages the
        // team the search row points at.
        nint club = _game.Alloc(0x200);
        nint firstTeam = _game.Link(_game.Link(club + 0x18, 16), 0x90);
        // The first team's manager sits at + 128 but has no name set.
        _game.Link(firstTeam + 128, 0x500);
        nint team = _game.Alloc(0x90);
        nint human = _game.Link(team + 128, 0x500);
        // The name is a text pointer at staff + 1104 + 0x60.
        _game.Memory.WriteU64(human + 1104 + 0x60, (ulong)_game.Text("Alex Human"));

        // The manager is found through the row's TeamPointer, not through the club's first team.
        var manager = _game.Engine.FindHumanManager(new[] { new ClubSearchResultItem { ClubName = "Town", BasePointer = club, TeamPointer = team } })!;
        Assert.Equal((human, "Alex Human", "Town"), (manager.StaffBaseAddress, manager.FullName, manager.ClubName));
    }

    [Fact]
    public void ClubSearchFiltersEachFacilityOnItsOwnByte()
    {
        // Training facilities at club +0x100 → +0x118; corporate at club +0x150 → +0x8B5.
        nint club = _game.Alloc(0x200);
        // Training facilities are set to 5 and corporate facilities to 17.
        _game.Memory.WriteU8(_game.Link(club + 0x100, 0x200) + 0x118, 5);
        _game.Memory.WriteU8(_game.Link(club + 0x150, 0x900) + 0x8B5, 17);
        var clubs = new[] { new ClubSearchResultItem { ClubName = "Town", BasePointer = club } };

        var search = new SearchFilterViewModel();
        // A corporate minimum of 15 keeps the club, since its value is 17.
        search.ClubCorporateFacilities.Min = 15;
        Assert.Single(search.ClubEngine.Apply(clubs));
        // A training maximum of 4 removes it, since its training byte is 5, showing each filter
        // reads its own byte.
        search.ClubTrainingFacilities.Max = 4;
        Assert.Empty(search.ClubEngine.Apply(clubs));
    }

    // The engine writes the view's BtnSaveClub_Click calls.
    [Fact]
    public void SaveWritesTheBankBalanceAndSponsorValues()
    {
        var mem = _game.Memory;
        nint club = _game.Alloc(0x200);
        // The bank balance is resolved through the block linked at club + 0x150.
        _game.Link(club + 0x150, 0x40);
        // A negative balance reads back unchanged.
        _game.Engine.WriteClubBankBalance(club, -1_234_567);
        Assert.Equal(-1_234_567, _game.Engine.ResolveClubBankBalance(club));

        nint sponsor = _game.Alloc(24);
        // The sponsor list at club + 0x130 holds one entry.
        _game.Vector(_game.Link(club + 0x130, 24), sponsor);
        // A known pattern in the neighbouring field shows the value write doesn't spill into it.
        mem.WriteU32(sponsor + 0x0C, 0xA5A5A5A5);
        mem.WriteU32(sponsor + 0x14, 4);

        Assert.True(_game.Engine.WriteSponsorValue(sponsor, 750_000));
        var read = Assert.Single(_game.Engine.ReadClubSponsors(club));
        // The written value comes back as the sponsor's TotalValue.
        Assert.Equal(750_000, read.TotalValue);
        // The value is the 4-byte field ReadClubSponsors reads; its neighbour stays.
        Assert.Equal(0xA5A5A5A5u, mem.ReadU32(sponsor + 0x0C));
    }
}
