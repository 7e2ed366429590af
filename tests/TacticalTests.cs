using FM26Studio.Models;
using FM26Studio.Services;
using Xunit;

namespace FM26Studio.Tests;

// Lineups hold WPF brushes (BestXIPositionSlot), so GenerateStartingXI and the plans aren't run here.
[Collection("Game")]
public class TacticalTests
{
    private readonly GameStandIn _game;

    public TacticalTests(GameStandIn game) => _game = game;

    // Offsets as AnalyzePlayer reads them (TacticalAdvisorService.StylesAndPlayerAnalysis.cs); attributes are raw 0-100.
    private const int RatingDC = 339, RatingDR = 340, RatingST = 348;
    /// <summary>
    /// The comments name the attributes in order; the numbers are byte offsets into the player
    /// record.
    /// </summary>
    private static readonly int[] Attacking = { 353, 357, 403, 389, 385, 368, 369, 374, 373 }; // Finishing, OffTheBall, Composure, Pace, Acceleration, Anticipation, Decisions, Technique, FirstTouch
    private static readonly int[] Defending = { 360, 356, 371, 354, 387, 390 };               // Tackling, Marking, Positioning, Heading, Strength, JumpingReach

    /// <summary>
    /// Alloc zeroes the 0x200-byte record, so every offset left out of the dictionary reads as 0;
    /// the highest offset used, 403 (0x193), fits inside it.
    /// </summary>
    private Player LayOutPlayer(Dictionary<int, byte> bytes)
    {
        nint record = _game.Alloc(0x200);
        foreach (var (offset, value) in bytes) _game.Memory.WriteBytes(record + offset, new[] { value });
        return new Player { Name = "Test", Ca = 120, BasePointer = record };
    }

    [Fact]
    public void AnalyzePlayerRatesAFinisherAsStrikerAboveDefender()
    {
        // Striker rating 18 against centre-back 12, with attacking attributes at 90 and defending
        // at 30, so forward roles should outscore defensive ones.
        var bytes = new Dictionary<int, byte> { [RatingST] = 18, [RatingDC] = 12 };
        foreach (var o in Attacking) bytes[o] = 90;
        foreach (var o in Defending) bytes[o] = 30;

        var analysis = new TacticalAdvisorService().AnalyzePlayer(LayOutPlayer(bytes));

        // The raw 90 written at the Finishing offset comes back as 18.
        Assert.Equal(18, analysis.Finishing);
        double striker = analysis.TopRoles.Where(r => r.PositionCategory == "FWD").Max(r => r.Score);
        double defender = analysis.TopRoles.Where(r => r.PositionCategory == "DEF").Max(r => r.Score);
        Assert.True(striker > defender, $"striker {striker} <= defender {defender}");
        // Without a keeper rating no goalkeeper roles are scored.
        Assert.DoesNotContain(analysis.TopRoles, r => r.PositionCategory == "GK");
    }

    [Fact]
    public void FullBackSlotPicksAScoredFullBackRole()
    {
        // A centre-back who can play right back: the slot must find his full-back roles by name.
        var bytes = new Dictionary<int, byte> { [RatingDC] = 18, [RatingDR] = 12 };
        foreach (var o in Defending) bytes[o] = 85;

        var analysis = new TacticalAdvisorService().AnalyzePlayer(LayOutPlayer(bytes));
        // Only the role name is checked; the other two tuple values are discarded.
        var (role, _, _) = TacticalAdvisorService.PickOptimalRoleForSlot(analysis, "DR");

        Assert.Contains(role, new[] { "Full Back", "Wing Back", "Inverted Wing Back" });
    }

    [Fact]
    public void AnalyzeOpponentAveragesTheTopPlayersAndAdvisesByTheGap()
    {
        // Eighteen players at Ca 150 and two at 40; the expected average of exactly 150 shows the
        // two weak players are excluded.
        var squad = Enumerable.Range(0, 20).Select(i => new Player { Name = $"P{i}", Ca = (ushort)(i < 18 ? 150 : 40) }).ToList();
        var service = new TacticalAdvisorService();

        // With the user's average (120) below the opponent's 150, the advice is Plan C with
        // Gegenpress; above (170) it gives Plan B with ParkTheBus; equal gives Plan A and no
        // style.
        var strong = service.AnalyzeOpponent(null, squad, userSquadAvgCa: 120);
        Assert.Equal(20, strong.SquadSize);
        Assert.Equal(150.0, strong.AverageCa); // the two weak fringe players are left out
        Assert.Equal(2, strong.KeyPlayerThreats.Count);
        Assert.StartsWith("Plan C", strong.TacticalCounterAdvice);
        Assert.Equal(TacticalStyle.Gegenpress, strong.Style);

        var weak = service.AnalyzeOpponent(null, squad, userSquadAvgCa: 170);
        Assert.StartsWith("Plan B", weak.TacticalCounterAdvice);
        Assert.Equal(TacticalStyle.ParkTheBus, weak.Style);
        var balanced = service.AnalyzeOpponent(null, squad, userSquadAvgCa: 150);
        Assert.StartsWith("Plan A", balanced.TacticalCounterAdvice);
        Assert.Null(balanced.Style);
    }

    [Fact]
    public void StyleCatalogueDefinesEveryStyle()
    {
        var service = new TacticalAdvisorService();
        // Every enum value must map to a definition reporting that same style.
        foreach (var style in Enum.GetValues<TacticalStyle>())
            Assert.Equal(style, service.GetStyleDefinition(style).Style);
    }
}
