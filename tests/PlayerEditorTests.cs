/*
 * Exercises the player editor's memory edits on the shared GameStandIn fixture. Each test lays out
 * raw structures with Alloc and Memory writes at fixed offsets. It then reads and saves through
 * the engine, a RelationshipManager or a ComparisonViewModel, and checks the values or bytes that
 * come back. All classes in the "Game" collection share one fixture instance, so each test
 * allocates its own blocks instead of reusing addresses.
 */
using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.ViewModels;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class PlayerEditorTests
{
    private readonly GameStandIn _game;

    public PlayerEditorTests(GameStandIn game) => _game = game;

    [Fact]
    public void SpokenLanguageReadAndProficiencySaved()
    {
        var mem = _game.Memory;
        nint player = _game.Alloc(0x300);
        nint person = player + 648; // the editor's detailsPtr
        // Each vector entry is 16 bytes: a pointer to the language object at +0 and the
        // proficiency byte at +8. The language's name pointer sits at +0x18 of that object.
        nint language = _game.Alloc(0x40), entry = _game.Alloc(0x10);
        mem.WriteU64(language + 0x18, (ulong)_game.Text("Spanish"));
        mem.WriteU64(entry, (ulong)language);
        mem.WriteU8(entry + 8, 6);
        _game.Vector(person + 0xF0, entry);

        var lang = Assert.Single(_game.Engine.ReadSpokenLanguages(person));
        Assert.Equal("Spanish", lang.LanguageName);
        Assert.Equal(6, lang.Proficiency);

        // The save goes through the entry address taken from the read, so the reread must show 9
        // where 6 was.
        _game.Engine.SaveSpokenLanguage(lang.EntryAddress, 9);
        Assert.Equal(9, Assert.Single(_game.Engine.ReadSpokenLanguages(person)).Proficiency);

        // No entity in the game's pool speaks German, so the change is refused and nothing written.
        Assert.False(_game.Engine.ReplaceSpokenLanguage(lang.EntryAddress, 3, 2));
        // Reading again proves the refused replace changed neither the language pointer nor the
        // proficiency saved above.
        var back = Assert.Single(_game.Engine.ReadSpokenLanguages(person));
        Assert.Equal(("Spanish", 9), (back.LanguageName, (int)back.Proficiency));
    }

    // The editor's Remove then Save: the id 0xFFFFFFFF takes the secondary nationality's row
    // out of the vector at person +0x78, the later rows moving down.
    [Fact]
    public void RemovedSecondaryNationalityLeavesTheVector()
    {
        var mem = _game.Memory;
        nint person = _game.Alloc(0x80), rows = _game.Alloc(32);
        // Each nation is a 0x20 block with its id at +16. Person +104 holds the primary one, id 5,
        // which is read first.
        nint Nation(uint id) { nint n = _game.Alloc(0x20); mem.WriteU32(n + 16, id); return n; }
        mem.WriteU64(person + 104, (ulong)Nation(5));
        foreach (var (row, id) in new[] { (rows, 6u), (rows + 16, 7u) })
        {
            mem.WriteU64(row, (ulong)Nation(id));
            mem.WriteU8(row + 10, 8); mem.WriteU8(row + 11, 9);
        }
        // The vector's begin is rows and its end is rows + 32, so two 16-byte rows, ids 6 and 7,
        // follow the primary.
        nint vector = _game.Link(person + 120, 24);
        mem.WriteU64(vector, (ulong)rows);
        mem.WriteU64(vector + 8, (ulong)(rows + 32));
        Assert.Equal(new uint[] { 5, 6, 7 }, _game.Engine.ReadAllPersonNationalities(person).Select(n => n.Id));

        Assert.True(_game.Engine.SaveSecondaryNationality(person, uint.MaxValue));
        Assert.Equal(new uint[] { 5, 7 }, _game.Engine.ReadAllPersonNationalities(person).Select(n => n.Id));
        // The end pointer moves back one 16-byte row, from rows + 32 to rows + 16, and the first
        // slot now points at nation 7.
        Assert.Equal((ulong)(rows + 16), mem.ReadU64(vector + 8));
    }

    // Category 0 rows: the other categories look names up through MainWindow, a WPF type.
    [Fact]
    public void RelationshipIntensityWrittenAndReadBack()
    {
        var mem = _game.Memory;
        nint person = _game.Alloc(0x80), rows = _game.Alloc(32);
        nint block = _game.Link(person + RelationshipManager.PersonRelationshipsOffset, 24);
        // Rows are 16 bytes with the category at +10, another byte at +11 and the value at +12, so
        // row 0 holds 5 and row 1 holds 8.
        mem.WriteU8(rows + 10, 0); mem.WriteU8(rows + 11, 71); mem.WriteU8(rows + 12, 5);
        mem.WriteU8(rows + 16 + 10, 0); mem.WriteU8(rows + 16 + 11, 3); mem.WriteU8(rows + 16 + 12, 8);
        mem.WriteU64(block, (ulong)rows);
        mem.WriteU64(block + 8, (ulong)(rows + 32));
        // All three words of the block are set: begin is rows, and end and the word at +16 are
        // both rows + 32.
        mem.WriteU64(block + 16, (ulong)(rows + 32));

        var manager = new RelationshipManager(_game.Engine);
        // Index 1 selects the second row, so its 8 becomes 17 while row 0 keeps 5.
        Assert.True(manager.WriteRelationshipIntensity((ulong)person, 1, 17));

        var back = manager.ReadRelationships((ulong)person);
        Assert.Equal(2, back.Count);
        Assert.Equal(5, back[0].Value);
        Assert.Equal(17, back[1].Value);
    }

    [Fact]
    public void ComparisonFillsBothSlotsWithAttributes()
    {
        var mem = _game.Memory;
        nint first = _game.Alloc(0x300), second = _game.Alloc(0x300);
        // CA is the 16-bit word at +612 and PA the one at +614.
        mem.WriteU16(first + 612, 150); mem.WriteU16(first + 614, 170);
        mem.WriteU8(first + 358, 75);  // Passing 15
        mem.WriteU8(first + 389, 100); // Pace 20
        mem.WriteU16(second + 612, 120); mem.WriteU16(second + 614, 140);
        mem.WriteU8(second + 358, 50); // Passing 10
        // The raw bytes show on the 1 to 20 scale, and 61 is expected as 13, not the 12 a
        // truncating divide by 5 would give.
        mem.WriteU8(second + 389, 61); // Pace 13

        var vm = new ComparisonViewModel(_game.Engine);
        vm.LoadSlotFromPlayer(1, new Player { Name = "First", BasePointer = first });
        vm.LoadSlotFromPlayer(2, new Player { Name = "Second", BasePointer = second });

        Assert.Equal(150, vm.Player1.Ca);
        Assert.Equal(15, vm.Player1.GetAttribute(PlayerAttribute.Passing));
        Assert.Equal(20, vm.Player1.GetAttribute(PlayerAttribute.Pace));
        Assert.Equal(140, vm.Player2.Pa);
        Assert.Equal(10, vm.Player2.GetAttribute(PlayerAttribute.Passing));
        Assert.Equal(13, vm.Player2.GetAttribute(PlayerAttribute.Pace));

        var pace = vm.AttributeRows.Single(r => r.Name == nameof(PlayerAttribute.Pace));
        Assert.Equal(20, pace.Val1);
        Assert.Equal(13, pace.Val2);
        // The difference is slot 1 minus slot 2, 20 - 13, shown with an explicit plus sign.
        Assert.Equal("+7", pace.DiffDisplay);
    }
}
