/*
 * Checks the engine's scans for clubs, staff, stadiums, competitions, nations, officials and
 * cities against objects laid out in the GameStandIn module. The club, stadium, competition and
 * city tests link only some of their objects and place a neighbour one fixed stride away that
 * nothing points to. Each of those objects carries the vtable address taken from a fixed module
 * offset, and zeroed slots pad the block. The staff and officials tests fill a begin/end vector at
 * a module offset instead.
 */
using System.Text;
using FM26Studio.Models;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class LoadGameTests
{
    private readonly GameStandIn _game;

    public LoadGameTests(GameStandIn game) => _game = game;

    [Fact]
    public async Task ClubScanWalksThe736ByteStrideFromTheClubsArray()
    {
        var mem = _game.Memory;
        ulong vtable = (ulong)_game.Module(72066328);
        // A zeroed club-sized gap on each side ends the walk.
        nint block = _game.Alloc(736 * 5);
        string[] names = { "Gamma Town", "Alpha FC", "Beta United" };
        for (int i = 0; i < 3; i++)
        {
            // Clubs go in slots 1 to 3: Gamma Town at block +736, Alpha FC at +1472 and Beta
            // United at +2208, with uids 500 to 502.
            nint club = block + 736 * (i + 1);
            mem.WriteU64(club, vtable);
            mem.WriteU32(club + 12, (uint)(500 + i));
            mem.WriteU64(club + 192, (ulong)_game.Text(names[i]));
        }
        // Only the middle club is listed; its neighbours are found by stride.
        _game.Vector(_game.Module(82090032), block + 736 * 2);

        var clubs = await _game.Engine.ScanAllClubsAsync();

        // The result is sorted by name, so clubs[1] is Beta United in the third slot, with uid
        // 502.
        Assert.Equal(new[] { "Alpha FC", "Beta United", "Gamma Town" }, clubs.Select(c => c.ClubName));
        Assert.Equal(block + 736 * 3, clubs[1].BasePointer);
        Assert.Equal(502u, clubs[1].Uid);
    }

    [Fact]
    public async Task StaffScanReadsEveryStaffOfTheMasterArrayAndNoneForAZeroRoot()
    {
        var mem = _game.Memory;
        nint a = _game.Alloc(640), b = _game.Alloc(640);
        foreach (var (staff, first, last, ca) in new[] { (a, "Ann", "Coach", (ushort)120), (b, "Bob", "Scout", (ushort)90) })
        {
            nint person = staff + 256;
            mem.WriteU64(person + 80, (ulong)_game.TextSlot(first));
            mem.WriteU64(person + 88, (ulong)_game.TextSlot(last));
            // The upper 16 bits of the word at person +136 hold the year from which the scan
            // computes the asserted age.
            mem.WriteU32(person + 136, 1980u << 16);
            mem.WriteU16(staff + 218, ca);
            mem.WriteU16(staff + 220, 150);
        }
        // Bit 0x10 of the byte at person +25 marks Ann as female; Bob's byte stays zero.
        mem.WriteU8(a + 256 + 25, 0x10);
        _game.Vector(_game.Module(82089664), a, b);

        var staffList = await _game.Engine.ScanAllStaffAsync();

        Assert.Equal(2, staffList.Count);
        var ann = staffList.Single(s => s.FullName == "Ann Coach");
        // The staff object and its person part, 256 bytes in, are reported as separate addresses.
        Assert.Equal(a, ann.StaffBaseAddress);
        Assert.Equal(a + 256, ann.PersonAddress);
        Assert.Equal(46, ann.Age);
        Assert.Equal(120, ann.Ca);
        Assert.Equal(150, ann.Pa);
        Assert.True(ann.IsFemale);
        Assert.False(staffList.Single(s => s.FullName == "Bob Scout").IsFemale);

        // A zero root gives an empty list, not an exception.
        _game.Memory.WriteU64(_game.Module(82089664), 0);
        // Both the begin and end words of the master vector are cleared.
        _game.Memory.WriteU64(_game.Module(82089672), 0);
        Assert.Empty(await _game.Engine.ScanAllStaffAsync());
    }

    [Fact]
    public async Task StadiumScanFindsTheClubStadiumAndItsNeighbour()
    {
        var mem = _game.Memory;
        ulong vtable = (ulong)_game.Module(73139192);
        // There are four 192-byte slots; only the one at +192 is linked from a club, through club
        // +792.
        nint block = _game.Alloc(192 * 4);
        nint owned = block + 192, neighbour = block + 384;
        foreach (var (stadium, name, total) in new[] { (owned, "Riverside Park", 42000), (neighbour, "Hill Road", 8000) })
        {
            mem.WriteU64(stadium, vtable);
            mem.WriteU32(stadium + 8, 77);
            mem.WriteU64(stadium + 64, (ulong)_game.Text(name));
            mem.WriteI32(stadium + 124, total);
            // The word at +128 holds half the total and comes back as the seating capacity, 21000
            // for 42000.
            mem.WriteI32(stadium + 128, total / 2);
        }
        nint club = _game.Alloc(800);
        mem.WriteU64(club + 792, (ulong)owned);

        var stadiums = await _game.Engine.ScanAllStadiumsAsync(new List<ClubSearchResultItem>
        {
            new() { ClubName = "River FC", BasePointer = club }
        });

        var first = stadiums.Single(s => s.Address == owned);
        Assert.Equal("Riverside Park", first.Name);
        Assert.Equal("River FC", first.ClubName);
        Assert.Equal(club, first.ClubBasePointer);
        Assert.Equal(42000, first.TotalCapacity);
        Assert.Equal(21000, first.SeatingCapacity);
        var second = stadiums.Single(s => s.Address == neighbour);
        Assert.Equal("Hill Road", second.Name);
        // A stadium found only by stride has no owning club and shows '-'.
        Assert.Equal("-", second.ClubName);
    }

    [Fact]
    public async Task CompetitionScanFindsTheClubsCompetitionAndItsNeighbour()
    {
        var mem = _game.Memory;
        ulong vtable = (ulong)_game.Module(72089192);
        nint block = _game.Alloc(432 * 4);
        // The league at +432 and the cup at +864 are one 432-byte stride apart; only the league is
        // linked, from club +784.
        nint league = block + 432, cup = block + 864;
        foreach (var (comp, name, rep) in new[] { (league, "Premier League", (ushort)9000), (cup, "National Cup", (ushort)7000) })
        {
            mem.WriteU64(comp, vtable);
            // A short name sits inline in the string object at +0x40, its size at +0x50.
            mem.WriteBytes(comp + 0x40, Encoding.UTF8.GetBytes(name));
            mem.WriteU64(comp + 0x50, (ulong)name.Length);
            mem.WriteU16(comp + 392, rep);
        }
        nint club = _game.Alloc(800);
        mem.WriteU64(club + 784, (ulong)league);

        var comps = await _game.Engine.ScanAllCompetitionsAsync(new[] { new ClubSearchResultItem { BasePointer = club } });

        Assert.Equal("Premier League", comps.Single(c => c.BasePointer == league).Name);
        Assert.Equal("National Cup", comps.Single(c => c.BasePointer == cup).Name);
        // The cup, found by stride, comes after the club's own competition in the list.
        Assert.True(comps.FindIndex(c => c.BasePointer == league) < comps.FindIndex(c => c.BasePointer == cup));
    }

    [Fact]
    public async Task NationScanReadsTheClubsNationsAndAddsTheRestOfTheDatabase()
    {
        var mem = _game.Memory;
        nint nigeria = _game.Alloc(0x100), ghana = _game.Alloc(0x100);
        mem.WriteU32(nigeria + 0x0C, 38);
        // Ghana's id is written at +0x10, not +0x0C, and the scan still reports 21 for it.
        mem.WriteU32(ghana + 0x10, 21);
        nint club = _game.Alloc(0x100);
        // Club +0xD8 and club +0xF8 each point to a nation.
        mem.WriteU64(club + 0xD8, (ulong)nigeria);
        mem.WriteU64(club + 0xF8, (ulong)ghana);

        var nations = await _game.Engine.ScanAllNationsAsync(new[] { new ClubSearchResultItem { BasePointer = club } });

        Assert.Equal("Nigeria", nations.Single(n => n.BasePointer == nigeria).Name);
        Assert.Equal(21u, nations.Single(n => n.BasePointer == ghana).Uid);
        // Nigeria appears once, so a database entry already found in memory is not added a second
        // time.
        Assert.Single(nations, n => n.Uid == 38);
        // With each nation read from memory counted once, the list is exactly as long as
        // NationDatabase.
        Assert.Equal(FM26Studio.Services.NationDatabase.Nations.Count, nations.Count);
    }

    [Fact]
    public async Task OfficialsScanReadsEveryOfficialOfTheVector()
    {
        var mem = _game.Memory;
        nint a = _game.Alloc(344), b = _game.Alloc(344);
        foreach (var (official, first, last, uid) in new[] { (a, "Pierluigi", "Whistle", 9001u), (b, "Anna", "Flag", 9002u) })
        {
            mem.WriteU64(official + 0x28, (ulong)_game.TextSlot(first));
            mem.WriteU64(official + 0x30, (ulong)_game.TextSlot(last));
            mem.WriteU32(official + 0x148, uid);
            mem.WriteU16(official + 0x62, 1980);
            mem.WriteI16(official + 0x11C, 140);
            mem.WriteU8(official + 0x126, 17);
        }
        // Officials come from a begin/end vector at a fixed module offset and keep its order.
        _game.Vector(_game.Module(0x4E496F0), a, b);

        var officials = await _game.Engine.RefereeMemory.ScanAllOfficialsAsync();

        Assert.Equal(new[] { "Pierluigi Whistle", "Anna Flag" }, officials.Select(o => o.FullName));
        Assert.Equal(9002u, officials[1].UniqueId);
        Assert.Equal(b, officials[1].EntityBase);
        // The asserted age is computed from the year written at +0x62.
        Assert.Equal(46, officials[1].Age);
        Assert.Equal(140, officials[1].CurrentAbility);
        Assert.Equal(17, officials[1].Refereeing);
    }

    [Fact]
    public void CitiesAreFoundFromTheEntityListAndTheirNeighbour()
    {
        var mem = _game.Memory;
        ulong vtable = (ulong)_game.Module(0x45B8698);
        nint block = _game.Alloc(88 * 4);
        nint lagos = block + 88, accra = block + 176;
        foreach (var (city, name) in new[] { (lagos, "Lagos"), (accra, "Accra") })
        {
            mem.WriteU64(city, vtable);
            mem.WriteU64(city + 24, (ulong)_game.Text(name));
        }
        nint entity = _game.Alloc(136);
        // Only Lagos is reached, through entity +128; Accra is its neighbour, one 88-byte stride
        // on.
        mem.WriteU64(entity + 128, (ulong)lagos);
        _game.Vector(_game.Module(0x4E496C0), entity);

        var cities = _game.Engine.GetAllKnownCities();

        Assert.Equal("Lagos", cities.Single(c => c.BasePointer == (ulong)lagos).Name);
        Assert.Equal("Accra", cities.Single(c => c.BasePointer == (ulong)accra).Name);
    }
}
