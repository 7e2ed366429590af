/*
 * Checks player filtering without any game memory. One test runs a FilterEngine built from text,
 * range and tri-state criteria over a fixed list of four players. The other runs SearchHelper's
 * accent-folding quick search over any number of fields.
 */
using FM26Studio.Models;
using FM26Studio.ViewModels;
using FMStudio26.Core.Helpers;
using Xunit;

namespace FM26Studio.Tests;

public class SearchTests
{
    /// <summary>
    /// Three players share the surname Larsson, and their ages and sexes are set so that each
    /// criterion removes someone.
    /// </summary>
    private static readonly Player[] Players =
    {
        new Player { Uid = 1, Name = "Anna Larsson", Age = 19, IsFemale = true },
        new Player { Uid = 2, Name = "Erik Larsson", Age = 22, IsFemale = false },
        new Player { Uid = 3, Name = "Erik Nilsson", Age = 30, IsFemale = false },
        new Player { Uid = 4, Name = "Olof Larsson", Age = 35, IsFemale = false },
    };

    [Fact]
    public void FilterEngineKeepsOnlyMatchesAndResetAllLetsAllThrough()
    {
        // Built as SearchFilterViewModel builds its player criteria.
        var engine = new FilterEngine<Player>();
        var name = new TextFilterCriterion<Player>("Name", p => p.Name);
        var age = new RangeFilterCriterion<Player, int>("Age", p => p.Age, minRange: 0, maxRange: 100, sliderColumnOffset: 130, inputColumnWidth: 48);
        var female = new TriStateFilterCriterion<Player>("Female", p => p.IsFemale);
        // Left at its full range it must filter nothing and never run its selector (many read memory).
        var untouched = new RangeFilterCriterion<Player, long>("Wages", p => throw new InvalidOperationException(), minRange: 0, maxRange: 50000000, sliderColumnOffset: 130, inputColumnWidth: 80, "£");
        engine.AddCriterion(name); engine.AddCriterion(age); engine.AddCriterion(female); engine.AddCriterion(untouched);

        Assert.Equal(new uint[] { 1, 2, 3, 4 }, engine.Apply(Players).Select(p => p.Uid));

        name.Text = " larsson ";
        age.Min = 19;
        age.Max = 30;
        female.State = false;
        // The name text is trimmed and matched without regard to case. Anna is dropped by sex,
        // Olof by age 35 and Erik Nilsson by name, leaving uid 2.
        Assert.Equal(new uint[] { 2 }, engine.Apply(Players).Select(p => p.Uid));

        female.State = true;
        // Flipping only the tri-state keeps the other filters, so Anna, aged 19, passes the
        // inclusive lower age bound.
        Assert.Equal(new uint[] { 1 }, engine.Apply(Players).Select(p => p.Uid));

        engine.ResetAll();
        Assert.Equal(new uint[] { 1, 2, 3, 4 }, engine.Apply(Players).Select(p => p.Uid));
        // ResetAll returns each criterion to its neutral state: the full 0 to 100 range, empty
        // text and a null tri-state.
        Assert.Equal((0, 100, "", (bool?)null), (age.Min, age.Max, name.Text, female.State));
    }

    [Fact]
    public void QuickSearchFindsAccentedNamesTypedWithoutAccentsAndNothingElse()
    {
        Assert.True(SearchHelper.MatchesAny("jose gonzalez", "José González", "Málaga"));
        // Words may sit in different fields, in any order.
        Assert.True(SearchHelper.MatchesAny("malaga jose", "José González", "Málaga"));
        // Letters such as ø fold to a plain o, so Sorensen finds a hyphenated compound surname.
        Assert.True(SearchHelper.MatchesAny("Sorensen", "Grønbæk-Sørensen"));
        // Every query word must be found somewhere, and perez appears in no field.
        Assert.False(SearchHelper.MatchesAny("jose perez", "José González", "Málaga"));

        // An empty query matches all; blank fields match no query.
        Assert.True(SearchHelper.MatchesAny("  ", "José González"));
        Assert.False(SearchHelper.MatchesAny("jose", null, "", "  "));
        Assert.False(SearchHelper.MatchesAny("jose"));
    }
}
