/*
 * Checks nation and city editing against structures laid out in the GameStandIn module. Nation
 * details, foreign-player agreements and a city are each read, edited, saved and read again. The
 * agreement test also shows that a save holding a rule with no matching game entry returns false
 * and leaves memory as it was.
 */
using FM26Studio.Models;
using Xunit;

namespace FM26Studio.Tests;

// No agent test: no code shows where an agent lives in the game's memory, so AgentService finds and writes nothing.
[Collection("Game")]
public class EditorTests
{
    private readonly GameStandIn _game;

    public EditorTests(GameStandIn game) => _game = game;

    [Fact]
    public void NationDetailsSavedReadBack()
    {
        var mem = _game.Memory;
        // The nation holds its id at +12 and pointers to the currency and secondary objects at
        // +256 and +264; the secondary points to attendance at +176.
        nint nation = _game.Alloc(0x200), secondary = _game.Alloc(0x880), attendance = _game.Alloc(0xB0), currency = _game.Alloc(0x40);
        mem.WriteU32(nation + 12, 38);
        mem.WriteU64(nation + 256, (ulong)currency);
        mem.WriteU64(nation + 264, (ulong)secondary);
        mem.WriteU64(secondary + 176, (ulong)attendance);

        var nat = _game.Engine.ReadNation(nation)!;
        nat.EconomicFactor = 7;
        nat.YearsToGainNationality = 5;
        nat.GainNationalityType = GainNationalityType.Continuous;
        nat.StateOfDevelopment = NationDevelopmentState.Developed;
        nat.GameImportance = NationGameImportance.Useless;
        nat.FaPatience = 15;
        nat.YearAffiliated = 1904;
        nat.Attendance.AverageAttendance = 25000;
        nat.Currency.ExchangeRate = 1.25f;
        // One SaveNationDetails call covers the fields of the nation, its attendance and its
        // currency, as the read back shows.
        Assert.True(_game.Engine.SaveNationDetails(nat));

        var back = _game.Engine.ReadNation(nation)!;
        Assert.Equal(7, back.EconomicFactor);
        Assert.Equal(5, back.YearsToGainNationality);
        Assert.Equal(GainNationalityType.Continuous, back.GainNationalityType);
        Assert.Equal(NationDevelopmentState.Developed, back.StateOfDevelopment);
        Assert.Equal(NationGameImportance.Useless, back.GameImportance);
        Assert.Equal(15, back.FaPatience);
        Assert.Equal(1904, back.YearAffiliated);
        Assert.Equal(25000, back.Attendance.AverageAttendance);
        Assert.Equal(1.25f, back.Currency.ExchangeRate);
    }

    [Fact]
    public void NationAgreementsSavedReadBackAndNewRulesFail()
    {
        var mem = _game.Memory;
        var nationMemory = _game.Engine.NationMemory;
        nint nation = _game.Alloc(0x200), treated = _game.Alloc(0x20), east = _game.Alloc(0x10), isles = _game.Alloc(0x10);
        mem.WriteU32(nation + 12, 38);
        // A treated-nation entry points at offset 0 to a nation object, here with id 34 at +0x0C,
        // which reads as Morocco. A region entry points at +0x18 to an object whose id is at +8.
        mem.WriteU32(treated + 0x0C, 34);
        mem.WriteU64(east + 8, 3);
        mem.WriteU64(isles + 8, 12);
        nint e1 = _game.Alloc(0x30), e2 = _game.Alloc(0x30), e3 = _game.Alloc(0x30);
        mem.WriteU64(e1, (ulong)treated);
        // Packs 2000 into the upper 16 bits, 12 into the next byte and 5 into the lowest byte; the
        // read turns this into the StartDate asserted below.
        mem.WriteU32(e1 + 0x28, (2000u << 16) | (12u << 8) | 5u);
        mem.WriteU64(e2 + 0x18, (ulong)east);
        mem.WriteU64(e3 + 0x18, (ulong)isles);
        // Two entries go into the treated-as-EU vector and one into the treated-as-non-foreign
        // vector; the read lists them in that order.
        _game.Vector(nation + Nation.Offsets.NationsTreatedAsEUVector, e1, e2);
        _game.Vector(nation + Nation.Offsets.NationsTreatedAsNonForeignVector, e3);

        var nat = _game.Engine.ReadNation(nation)!;
        nat.Agreements = nationMemory.ReadNationAgreements(nation, nat.Name, nat.Uid);
        Assert.Equal(new[] { "Nation - Morocco", "Region - Eastern Europe", "Region - UK & Ireland" }, nat.Agreements.Select(a => a.DisplayName));
        Assert.Equal("12/05/2000", nat.Agreements[0].StartDate);

        // Edit a date, drop a rule and move one into the other category.
        nat.Agreements[0].EndDate = "31/12/2030";
        nat.Agreements.RemoveAt(1);
        nat.Agreements[1].Category = "Treated as EU";
        Assert.True(_game.Engine.SaveNationAgreements(nat));

        var back = nationMemory.ReadNationAgreements(nation, nat.Name, nat.Uid);
        // The save rewrites both vectors: Eastern Europe is gone and UK & Ireland now counts as
        // treated as EU.
        Assert.Equal(new[] { "Nation - Morocco", "Region - UK & Ireland" }, back.Select(a => a.DisplayName));
        Assert.All(back, a => Assert.Equal("Treated as EU", a.Category));
        Assert.Equal("31/12/2030", back[0].EndDate);
        // The start date was not edited and survives the rewrite.
        Assert.Equal("12/05/2000", back[0].StartDate);

        // A rule the game holds no entry for cannot be written, and nothing is.
        back.Add(new NationAgreement { Name = "Custom" });
        back.RemoveAt(0);
        nat.Agreements = back;
        // Morocco is removed in the same edit, and the unchanged count of 2 shows that the failing
        // save wrote none of it.
        Assert.False(_game.Engine.SaveNationAgreements(nat));
        Assert.Equal(2, nationMemory.ReadNationAgreements(nation, nat.Name, nat.Uid).Count);
    }

    [Fact]
    public void CitySavedReadBack()
    {
        var mem = _game.Memory;
        nint city = _game.Alloc(88);
        // The city's id sits at +12, and a pointer to its length-prefixed name sits at +24.
        mem.WriteU32(city + 12, 4242);
        nint oldName = _game.Text("Oldton");
        mem.WriteU64(city + 24, (ulong)oldName);

        var c = _game.Engine.ReadCity((ulong)city)!;
        Assert.Equal("Oldton", c.Name);
        c.Name = "Newport";
        c.Altitude = 350.5f;
        c.InhabitantsRange = 9;
        c.Attraction = 4;
        Assert.True(_game.Engine.SaveCity(c));

        var back = _game.Engine.ReadCity((ulong)city)!;
        // Id 4242 was never edited and comes back unchanged.
        Assert.Equal(("Newport", 350.5f, (sbyte)9, (sbyte)4, 4242u), (back.Name, back.Altitude, back.InhabitantsRange, back.Attraction, back.UniqueId));
        // A name longer than the stored one goes to a new buffer; the old one is not overrun.
        Assert.NotEqual((ulong)oldName, mem.ReadU64(city + 24));
    }
}
