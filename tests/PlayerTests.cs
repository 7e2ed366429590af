/*
 * Tests player reading and the quick edits on raw player layouts built in the GameStandIn
 * fixture's memory. Club writes a club name, and Player lays out a player with its person block,
 * CA, PA and club link. The tests then scan the entity list, read single players, apply the heal,
 * happiness and fitness actions, and freeze values. Each checks what the engine reads or which
 * bytes it writes back. The freeze test unfreezes its player before checking that write-back
 * stops.
 */
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class PlayerTests
{
    private readonly GameStandIn _game;

    public PlayerTests(GameStandIn game) => _game = game;

    /// <summary>
    /// Keeps every reported percentage in order, so the scan's whole progress sequence can be
    /// compared at once.
    /// </summary>
    private sealed class Recorder : IProgress<int>
    {
        public List<int> Values { get; } = new();
        public void Report(int value) => Values.Add(value);
    }

    private nint Club(string name)
    {
        // Only the name pointer at +192 is written, and that is enough for the club name to be
        // read.
        nint club = _game.Alloc(0x100);
        _game.Memory.WriteU64(club + 192, (ulong)_game.Text(name));
        return club;
    }

    /// <summary>Person block at +648 (+shift): names +80/+88, uid +12. CA/PA +612/+614; +304 → team, +48 → club.</summary>
    private nint Player(string first, string last, nint club, ushort ca, int shift = 0)
    {
        var mem = _game.Memory;
        nint p = _game.Alloc(0x500);
        nint person = p + 648 + shift;
        mem.WriteU64(person + 80, (ulong)_game.TextSlot(first));
        mem.WriteU64(person + 88, (ulong)_game.TextSlot(last));
        // The uid is 70000 + CA and PA is CA + 20, so a player made with CA 140 reads back uid
        // 70140 and PA 160.
        mem.WriteU32(person + 12, 70000u + ca);
        mem.WriteU16(p + 612, ca);
        mem.WriteU16(p + 614, (ushort)(ca + 20));
        // The block linked at +304 carries the club pointer at +48.
        mem.WriteU64(_game.Link(p + 304, 64) + 48, (ulong)club);
        return p;
    }

    [Fact]
    public async Task ScanReadsEveryPlayerOfTheEntityListAndReportsProgress()
    {
        var mem = _game.Memory;
        nint home = Club("Home Town");
        nint a = Player("Ada", "Stone", home, 150);
        nint b = Player("Ben", "Moor", Club("Away City"), 120);
        // The list holds three entries with an empty block in the middle, and only the two real
        // players come back.
        _game.Vector(_game.Module(0x4E49678), a, _game.Alloc(0x500) /* no player there */, b);

        // The human manager's club: [+0x4DF1428] +0xBA0 → +0x48 → +0xA0.
        nint g = _game.Link(_game.Module(0x04DF1428), 0xC00);
        nint c2 = _game.Link(_game.Link(g + 0xBA0, 0x50) + 0x48, 0xB0);
        // Ada's club is the very block written here, so only she is flagged as a current club
        // player.
        mem.WriteU64(c2 + 0xA0, (ulong)home);

        var progress = new Recorder();
        var players = await _game.Engine.ScanPlayersAsync(progress);

        Assert.Equal(new[] { "Ada Stone", "Ben Moor" }, players.Select(p => p.Name));
        Assert.Equal(new[] { "Home Town", "Away City" }, players.Select(p => p.Club));
        Assert.Equal(new ushort[] { 150, 120 }, players.Select(p => p.Ca));
        Assert.Equal(new[] { true, false }, players.Select(p => p.IsCurrentClubPlayer));
        // Progress starts at 0 and steps once per list entry, the empty one included: 1/3 and 2/3
        // of 100 truncate to 33 and 66, then 100.
        Assert.Equal(new[] { 0, 33, 66, 100 }, progress.Values);
    }

    [Fact]
    public void ReadPlayerReadsTheLayoutTheFirstWordSelects()
    {
        var mem = _game.Memory;
        nint p = Player("Cleo", "Vance", Club("River FC"), 140);
        mem.WriteU16(p + 648 + 138, 2000); // birth year
        mem.WriteU8(p + 339, 20);          // D (C)

        var player = _game.Engine.ReadPlayer(p);
        Assert.NotNull(player);
        Assert.Equal(("Cleo Vance", "River FC", 70140u), (player!.Name, player.Club, player.Uid));
        // PA is the helper's CA + 20 = 160, and the age is derived from the birth year written
        // above.
        Assert.Equal((140, 160, 26), ((int)player.Ca, (int)player.Pa, player.Age));
        // A weight of 20 at p +339 makes D (C) the reported position, and an unmarked player has
        // StructShift 0.
        Assert.Equal(("D (C)", 20, 0), (player.Position, player.PositionWeight, player.StructShift));

        // The "shifted player" vtable moves the person block 248 bytes further in.
        nint shifted = Player("Dan", "Hale", Club("Lake FC"), 90, shift: 248);
        // Writing that module address as the first word switches the reader to the shifted layout.
        // Uid 70090 proves the person block was read 248 bytes further in.
        mem.WriteU64(shifted, (ulong)_game.Module(0x4785308));
        var s = _game.Engine.ReadPlayer(shifted);
        Assert.NotNull(s);
        Assert.Equal(("Dan Hale", 248, 70090u), (s!.Name, s.StructShift, s.Uid));

        // A block with nothing written is not taken as a player, so ReadPlayer returns null.
        Assert.Null(_game.Engine.ReadPlayer(_game.Alloc(0x500)));
    }

    [Fact]
    public void QuickActionsChangeWhatTheStatusBadgeReads()
    {
        var mem = _game.Memory;
        var engine = _game.Engine;
        nint p = Player("Eli", "Cross", Club("Hill FC"), 100);
        // The block at p +248 has begin and end eight bytes apart, which is one injury record, and
        // the contract is linked at p +816.
        nint block = _game.Link(p + 248, 48), injury = _game.Alloc(8), contract = _game.Link(p + 816, 0x100);
        mem.WriteU64(block, (ulong)injury);
        mem.WriteU64(block + 8, (ulong)(injury + 8));
        mem.WriteU8(contract + 87, 0x0B);        // listed, requested, loan
        mem.WriteU8(contract + 90, unchecked((byte)-50));
        mem.WriteU8(p + 620, 2);                 // morale
        mem.WriteU16(p + 600, 3000);
        mem.WriteU16(p + 604, 4000);

        // Injury outranks the contract flags, so Inj shows until HealPlayer runs. Healing also
        // raises the word at p +600 from 3000 to 10000.
        Assert.Equal("Inj", engine.ResolveStatusBadge(p));
        Assert.True(engine.PlayerMemory.HealPlayer(p));
        Assert.Equal("Trm", engine.ResolveStatusBadge(p));
        Assert.Equal((ushort)10000, mem.ReadU16(p + 600));

        Assert.True(engine.PlayerMemory.RemovePlayerUnhappiness(p));
        Assert.Equal("Trn", engine.ResolveStatusBadge(p)); // only the listing stays
        // Removing unhappiness sets morale at p +620 to 20 and the signed byte at contract +90
        // from -50 to 100.
        Assert.Equal((20, 100), ((int)mem.ReadU8(p + 620), (int)(sbyte)mem.ReadU8(contract + 90)));
        mem.WriteU8(contract + 87, 0);
        // With the flag byte at contract +87 cleared, no badge applies and the result is an empty
        // string.
        Assert.Equal("", engine.ResolveStatusBadge(p));

        Assert.True(engine.PlayerMemory.MaxMatchFitness(p));
        // Match fitness is the word at p +604, raised from 4000 to 10000.
        Assert.Equal((ushort)10000, mem.ReadU16(p + 604));

        // A free agent has no contract to make happy.
        Assert.False(engine.PlayerMemory.RemovePlayerUnhappiness(Player("Fay", "Lund", Club("X"), 80)));
    }

    [Fact]
    public void FrozenPlayerIsWrittenBackUntilUnfrozen()
    {
        var mem = _game.Memory;
        var freezer = _game.Engine.Freezer;
        nint p = Player("Gus", "Reed", Club("Dale FC"), 110);
        mem.WriteU8(p + 389, 75);  // pace
        mem.WriteU8(p + 620, 15);  // morale
        // ReadPlayer gives the Player object the freezer takes, and the player's address unfreezes
        // it later.
        var player = _game.Engine.ReadPlayer(p)!;

        freezer.FreezePlayer(player);
        Assert.True(player.IsFrozen);
        mem.WriteU8(p + 389, 20);
        mem.WriteU8(p + 620, 3);
        // Write-back restores the values held at freeze time, pace 75 and morale 15, over the 20
        // and 3 written since.
        freezer.WriteBackFrozenValues();
        Assert.Equal((75, 15), ((int)mem.ReadU8(p + 389), (int)mem.ReadU8(p + 620)));

        freezer.UnfreezePlayer((ulong)p);
        Assert.False(player.IsFrozen);
        mem.WriteU8(p + 389, 20);
        freezer.WriteBackFrozenValues();
        // Once unfrozen by address, the player is no longer restored, so the changed pace of 20
        // survives write-back.
        Assert.Equal(20, mem.ReadU8(p + 389));
    }
}
