/*
 * Lays out game structures in the GameStandIn module room and checks the engine's referee,
 * staff-knowledge, competition, prize and league-table code. Each test reads the structures, edits
 * them, saves and reads again, so it shows that the writers change what a later read returns. Each
 * test builds its objects with Link, Vector and Text. StreamerOf gives the competition tests the
 * chain they share to the streamer object.
 */
using System.Text;
using FM26Studio.Models;
using FM26Studio.ViewModels;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class EditorServiceTests
{
    private readonly GameStandIn _game;

    public EditorServiceTests(GameStandIn game) => _game = game;

    /// <summary>Competition +176, +448, then the streamer (the chain the table and prizes read).</summary>
    private nint StreamerOf(nint comp)
    {
        // The state object is 456 bytes, so its +448 slot lies inside it.
        nint state = _game.Link(comp + 176, 456);
        return _game.Link(_game.Link(state + 448, 8), 248);
    }

    [Fact]
    public void RefereeViewModelLoadsTheActiveOfficialAndSavesAnEditedAttribute()
    {
        var mem = _game.Memory;
        // The active official is reached from a fixed module slot through links at +0x70, +0x68
        // and +0xC88, then the first word of an 8-byte object.
        nint p1 = _game.Link(_game.Module(0x4E44B18), 0x70);
        nint p2 = _game.Link(p1 + 0x68, 0xC90);
        nint official = _game.Link(_game.Link(p2 + 0xC88, 8), 344);
        mem.WriteU64(official + 0x28, (ulong)_game.TextSlot("Marta"));
        mem.WriteU64(official + 0x30, (ulong)_game.TextSlot("Linesman"));
        mem.WriteU32(official + 0x148, 4242);
        mem.WriteI16(official + 0x11C, 110);
        mem.WriteI16(official + 0x11E, 150);
        mem.WriteU8(official + 0x126, 12);

        var vm = new RefereeViewModel(_game.Engine);

        Assert.Equal(official, vm.Referee.EntityBase);
        // FullName joins the name objects at +0x28 and +0x30 with a space.
        Assert.Equal("Marta Linesman", vm.Referee.FullName);
        Assert.Equal(4242u, vm.Referee.UniqueId);
        Assert.Equal(12, vm.Referee.Refereeing);

        vm.Referee.Refereeing = 19;
        vm.Referee.CurrentAbility = 120;
        vm.SaveReferee();

        var back = _game.Engine.RefereeMemory.ReadRefereeEntity(official)!;
        Assert.Equal(19, back.Refereeing);
        Assert.Equal(120, back.CurrentAbility);
        // Potential ability was not edited, so its 150 surviving the save shows that the save
        // leaves untouched fields as they were.
        Assert.Equal(150, back.PotentialAbility);

        // With auto-sync on, the model's change notification alone writes the attribute.
        vm.AutoSync = true;
        vm.Referee.Discipline = 7;
        Assert.Equal(7, _game.Memory.ReadU8(official + 0x123));
    }

    [Fact]
    public void StaffCountryKnowledgeSavedReadsBack()
    {
        var mem = _game.Memory;
        nint staff = _game.Alloc(0xB8);
        nint container = _game.Link(staff + 0xB0, 16);
        // Each knowledge entry holds the country's id at +8 and its level byte at +36; ids 38 and
        // 21 read back as Nigeria and Ghana.
        nint nigeria = _game.Alloc(40), ghana = _game.Alloc(40);
        mem.WriteU64(nigeria + 8, 38);
        mem.WriteU8(nigeria + 36, 40);
        mem.WriteU64(ghana + 8, 21);
        mem.WriteU8(ghana + 36, 60);
        _game.Vector(container, nigeria, ghana);

        var knowledge = _game.Engine.ReadStaffCountryKnowledge(staff, IntPtr.Zero);
        // Entries come back sorted by country name, not in vector order, so Nigeria is index 1.
        Assert.Equal(new[] { "Ghana", "Nigeria" }, knowledge.Select(k => k.CountryName));

        var k = knowledge[1];
        _game.Engine.SaveStaffCountryKnowledge(k.EntryAddress, 85, k.LevelOffset);

        var back = _game.Engine.ReadStaffCountryKnowledge(staff, IntPtr.Zero);
        // Only Nigeria's level changes, from 40 to 85; Ghana keeps 60.
        Assert.Equal(new byte[] { 60, 85 }, back.Select(x => x.Level));
    }

    [Fact]
    public void CompetitionAndPrizeMoneySavedReadBack()
    {
        var mem = _game.Memory;
        nint comp = _game.Alloc(432);
        // The name sits inline at +0x40, and its length, 11 for Second Tier, sits at +0x50.
        mem.WriteBytes(comp + 0x40, Encoding.UTF8.GetBytes("Second Tier"));
        mem.WriteU64(comp + 0x50, 11);
        nint misc = _game.Link(StreamerOf(comp) + 240, 464);
        // The prizes are three consecutive 32-bit ints, one for each league position.
        nint prizes = _game.Link(misc + 456, 12);
        mem.WriteI32(prizes, 3000000);
        mem.WriteI32(prizes + 4, 2000000);
        mem.WriteI32(prizes + 8, 1000000);

        var competition = _game.Engine.ReadCompetition(comp)!;
        Assert.Equal("Second Tier", competition.Name);
        competition.Reputation = 6500;
        competition.TrophyType = 3;
        competition.MaxPitchLength = 105;
        _game.Engine.SaveCompetition(competition);

        var back = _game.Engine.ReadCompetition(comp)!;
        Assert.Equal(6500, back.Reputation);
        Assert.Equal(3, back.TrophyType);
        Assert.Equal(105, back.MaxPitchLength);

        var rows = _game.Engine.ReadLeaguePrizeMoney(comp, 3);
        Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.Position));
        Assert.True(_game.Engine.WritePrizeMoney(rows[1].Address, 2500000));
        // Only the second position's int is rewritten, so 2000000 becomes 2500000.
        Assert.Equal(new[] { 3000000, 2500000, 1000000 }, _game.Engine.ReadLeaguePrizeMoney(comp, 3).Select(r => r.PrizeMoney));
    }

    [Fact]
    public void LeagueTableListsTheLaidOutClubsInOrder()
    {
        var mem = _game.Memory;
        nint comp = _game.Alloc(432);
        nint streamer = StreamerOf(comp);
        var records = new List<nint>();
        // Each record leads to its club's name through three links: record +136 to the team, team
        // +48 to the club, and club +192 to the name.
        foreach (var (name, points) in new[] { ("Leaders FC", (ushort)80), ("Chasers City", (ushort)75), ("Bottom Rovers", (ushort)20) })
        {
            nint team = _game.Alloc(56);
            nint club = _game.Alloc(200);
            mem.WriteU64(team + 48, (ulong)club);
            mem.WriteU64(club + 192, (ulong)_game.Text(name));
            nint record = _game.Alloc(144);
            mem.WriteU16(record + 12, points);
            mem.WriteU8(record + 14, 38);
            mem.WriteU64(record + 136, (ulong)team);
            records.Add(record);
        }
        // The records vector sits at streamer +192; the table keeps its order and numbers the
        // positions from 1.
        _game.Vector(streamer + 192, records.ToArray());

        var table = _game.Engine.ReadLeagueTable(comp);

        Assert.Equal(new[] { "Leaders FC", "Chasers City", "Bottom Rovers" }, table.Select(r => r.TeamName));
        Assert.Equal(new[] { 1, 2, 3 }, table.Select(r => r.Position));
        Assert.Equal(new short[] { 80, 75, 20 }, table.Select(r => r.Points));
        Assert.Equal(records[2], table[2].RecordAddress);
    }
}
