/*
 * Maps one-byte objective type ids to English text and builds display descriptions from an id, an
 * optional target name and an optional number. GetDescription looks the id up in the shared
 * AllTypes list and substitutes the number into fixed placeholder phrases. For a set of ids that
 * take a named target, it returns a sentence built around that name instead. GetOrCreate returns
 * the list's entry for an id, or appends an "Unknown" entry when there is none, so AllTypes can
 * grow at run time and later lookups see the added entry.
 */
namespace FMStudio26.Core.Memory;

/// <summary>
/// Represents a catalog entry mapping an objective's type ID to its description string.
/// </summary>
public class ObjectiveTypeDefinition
{
    public byte Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Name also serves as DisplayText and ToString, so a control that shows either property, or
    /// calls ToString, renders the same text.
    /// </summary>
    public string DisplayText => Name;

    public override string ToString() => Name;
}

/// <summary>
/// Defines the lookup map for all known objective typeIds.
/// Exposes the complete typeId list, allowing unknown ids to be registered dynamically.
/// </summary>
public static class ObjectiveTypeCatalog
{
    /// <summary>Returns the description for the given typeId, filled in with the target name and parameter.</summary>
    public static string GetDescription(byte typeId, string? targetName = null, uint? paramX = null)
    {
        // Find is a linear scan that returns the first entry with this id. An id with no entry
        // falls back to "Unknown" plus the number, so 17 gives "Unknown 17".
        var def = AllTypes.Find(t => t.Id == typeId);
        var desc = def?.Name ?? $"Unknown {typeId}";

        // The number is applied only when it is present and above zero, so null and 0 both leave
        // the phrase as written. Each Replace matches an exact, case-sensitive phrase. For
        // example, id 104 with 21 becomes "Sign players under the age of 21 for the first team",
        // and id 107 with 30 becomes "Don't sign players over 30".
        if (paramX.HasValue && paramX.Value > 0)
        {
            desc = desc.Replace("Age of X", $"Age of {paramX.Value}")
                       .Replace("age of X", $"age of {paramX.Value}")
                       .Replace("Under X Age", $"Under {paramX.Value} Age")
                       .Replace("under the age of X", $"under the age of {paramX.Value}")
                       .Replace("Minimum X-year", $"Minimum {paramX.Value}-year")
                       .Replace("over Age", $"over {paramX.Value}");
        }

        // A blank or whitespace name skips this block. With a name, the listed ids return a
        // sentence built around it, which discards the catalog text and any number substituted
        // above. Every other id, unknown ones included, appends " - " and the name to the
        // description.
        if (!string.IsNullOrWhiteSpace(targetName))
        {
            switch (typeId)
            {
                // Ids 27 to 37 put the name where the catalog text says "the competition", with
                // small wording changes. Id 30 becomes "Reach {name}", and ids 33, 35 and 36 drop
                // the "the" before the name.
                case 27: return $"Challenge for promotion to the {targetName}";
                case 28: return $"Attempt to avoid finishing bottom of the {targetName}";
                case 29: return $"Attempt to avoid relegation from the {targetName}";
                case 30: return $"Reach {targetName}";
                case 31: return $"Be competitive in the {targetName}";
                case 32: return $"Finish in mid-table of the {targetName}";
                case 33: return $"Be competitive in {targetName}";
                case 34: return $"Qualify from the {targetName}";
                case 35: return $"Challenge for promotion from {targetName}";
                case 36: return $"Avoid relegation from {targetName}";
                case 37: return $"Avoid finishing bottom of the {targetName}";
                // The number is used as a place count only when it exceeds 1, so 4 gives "top 4
                // places". Null, 0 and 1 all give the fixed "top one places" text.
                case 38: return paramX.HasValue && paramX.Value > 1 ? $"Finish in the {targetName}'s top {paramX.Value} places" : $"Finish in the {targetName}'s top one places";
                // Id 90 puts the name where the catalog says "nation". Ids 180 to 185 insert the
                // name after the words that name the other side, and 184 uses it in place of
                // "club".
                case 90: return $"Can only sign {targetName} players";
                case 180: return $"Get the better of our rivals {targetName}";
                case 181: return $"Get the better of our rivals {targetName} if we happen to play against them";
                case 182: return $"Be competitive against {targetName}";
                case 183: return $"Be competitive against {targetName} if we happen to play against them";
                case 184: return $"Finish above {targetName} in the league";
                case 185: return $"Forge a higher reputation than {targetName}";
                // For example, id 1 with the name "Cup" gives "Win Competition - Cup".
                default: return $"{desc} - {targetName}";
            }
        }
        // Without a name, the result is the catalog text after placeholder substitution, or the
        // "Unknown" fallback.
        return desc;
    }
    /// <summary>
    /// Entries are listed in ascending id order with gaps between groups, but lookups do not depend
    /// on that order because Find scans the whole list. The readonly modifier only fixes the
    /// reference. The list itself is a public, shared, mutable List, and GetOrCreate appends to it.
    /// </summary>
    public static readonly List<ObjectiveTypeDefinition> AllTypes = new()
    {
        new ObjectiveTypeDefinition { Id = 1, Name = "Win Competition" },
        new ObjectiveTypeDefinition { Id = 2, Name = "Qualify For Competition" },
        new ObjectiveTypeDefinition { Id = 3, Name = "Gain Promotion" },
        new ObjectiveTypeDefinition { Id = 4, Name = "Become recognised as the 'best of the rest'" },
        new ObjectiveTypeDefinition { Id = 5, Name = "Title Challenge" },
        new ObjectiveTypeDefinition { Id = 6, Name = "Reach Playoffs" },
        new ObjectiveTypeDefinition { Id = 7, Name = "Record a top-half finish" },
        new ObjectiveTypeDefinition { Id = 8, Name = "Establish In League" },
        new ObjectiveTypeDefinition { Id = 9, Name = "Reach Final Of Cup" },
        new ObjectiveTypeDefinition { Id = 10, Name = "Reach Later Stages Of Cup" },
        new ObjectiveTypeDefinition { Id = 11, Name = "Reach Knockout Stages Of Cup" },
        new ObjectiveTypeDefinition { Id = 12, Name = "Reach Proper Stages Of Cup" },
        new ObjectiveTypeDefinition { Id = 13, Name = "Win silverware" },
        new ObjectiveTypeDefinition { Id = 14, Name = "Challenge for silverware" },
        new ObjectiveTypeDefinition { Id = 15, Name = "Remain in the competition" },
        new ObjectiveTypeDefinition { Id = 16, Name = "Gain automatic promotion" },
        new ObjectiveTypeDefinition { Id = 27, Name = "Challenge for promotion to the competition" },
        new ObjectiveTypeDefinition { Id = 28, Name = "Attempt to avoid finishing bottom of the competition" },
        new ObjectiveTypeDefinition { Id = 29, Name = "Attempt to avoid relegation from the competition" },
        new ObjectiveTypeDefinition { Id = 30, Name = "Reach competition" },
        new ObjectiveTypeDefinition { Id = 31, Name = "Be competitive in the competition" },
        new ObjectiveTypeDefinition { Id = 32, Name = "Finish in mid-table of the competition" },
        new ObjectiveTypeDefinition { Id = 33, Name = "Be competitive in the competition" },
        new ObjectiveTypeDefinition { Id = 34, Name = "Qualify from the competition" },
        new ObjectiveTypeDefinition { Id = 35, Name = "Challenge for promotion from the competition" },
        new ObjectiveTypeDefinition { Id = 36, Name = "Avoid relegation from the competition" },
        new ObjectiveTypeDefinition { Id = 37, Name = "Avoid finishing bottom of the competition" },
        new ObjectiveTypeDefinition { Id = 38, Name = "Finish in the competition's top places" },
        new ObjectiveTypeDefinition { Id = 40, Name = "Become self-sustainable" },
        new ObjectiveTypeDefinition { Id = 41, Name = "Repair the club's financial damage" },
        new ObjectiveTypeDefinition { Id = 42, Name = "Increase commercial revenue" },
        new ObjectiveTypeDefinition { Id = 43, Name = "Sign young players to develop for profit" },
        new ObjectiveTypeDefinition { Id = 44, Name = "Work within wage Budget" },
        new ObjectiveTypeDefinition { Id = 45, Name = "Sign young players to develop for profit" },
        new ObjectiveTypeDefinition { Id = 46, Name = "Spend the original transfer budget" },
        new ObjectiveTypeDefinition { Id = 47, Name = "Reduce the wage budget" },
        new ObjectiveTypeDefinition { Id = 60, Name = "Become the most reputable team in Nation" },
        new ObjectiveTypeDefinition { Id = 61, Name = "Become the most reputable team in continent" },
        new ObjectiveTypeDefinition { Id = 62, Name = "Become the most reputable team in the world" },
        new ObjectiveTypeDefinition { Id = 63, Name = "Grow the club's global reputation" },
        new ObjectiveTypeDefinition { Id = 64, Name = "Grow the club's reputation" },
        new ObjectiveTypeDefinition { Id = 80, Name = "Break even in the transfer market" },
        new ObjectiveTypeDefinition { Id = 81, Name = "Maximum one-year contracts for players over the age of X" },
        new ObjectiveTypeDefinition { Id = 82, Name = "Maximum two-year contracts for players over the age of X" },
        new ObjectiveTypeDefinition { Id = 83, Name = "Maximum three-year contracts for players over the age of X" },
        new ObjectiveTypeDefinition { Id = 84, Name = "Minimum X-year contracts for first-team players" },
        new ObjectiveTypeDefinition { Id = 85, Name = "Sign players to sell for Profit" },
        new ObjectiveTypeDefinition { Id = 86, Name = "Cannot sign non-Basque players" },
        new ObjectiveTypeDefinition { Id = 87, Name = "Can only sign African players" },
        new ObjectiveTypeDefinition { Id = 88, Name = "Cannot sign non-nation players" },
        new ObjectiveTypeDefinition { Id = 89, Name = "Cannot sign non-nation goalkeepers" },
        new ObjectiveTypeDefinition { Id = 90, Name = "Can only sign nation players" },
        new ObjectiveTypeDefinition { Id = 91, Name = "Cannot sign players who cannot speak Welsh" },
        new ObjectiveTypeDefinition { Id = 92, Name = "Cannot sign any players" },
        new ObjectiveTypeDefinition { Id = 93, Name = "Can only sign academy graduates" },
        new ObjectiveTypeDefinition { Id = 94, Name = "Recoup funds through player sales" },
        new ObjectiveTypeDefinition { Id = 95, Name = "Negative transfer budget business model" },
        new ObjectiveTypeDefinition { Id = 96, Name = "Maintain FFP compliance" },
        new ObjectiveTypeDefinition { Id = 99, Name = "Match all transfer objectives" },
        new ObjectiveTypeDefinition { Id = 100, Name = "Sign players of nationality" },
        new ObjectiveTypeDefinition { Id = 101, Name = "Sign players based in nation" },
        new ObjectiveTypeDefinition { Id = 102, Name = "Sign players from the lower levels of the domestic game" },
        new ObjectiveTypeDefinition { Id = 103, Name = "Sign high reputation players" },
        new ObjectiveTypeDefinition { Id = 104, Name = "Sign players under the age of X for the first team" },
        new ObjectiveTypeDefinition { Id = 105, Name = "Sign players under the age of X for the future" },
        new ObjectiveTypeDefinition { Id = 106, Name = "Sign players from domestic rivals" },
        new ObjectiveTypeDefinition { Id = 107, Name = "Don't sign players over Age" },
        new ObjectiveTypeDefinition { Id = 120, Name = "Develop players using clubs youth system" },
        new ObjectiveTypeDefinition { Id = 121, Name = "Develop the best youth system in the country" },
        new ObjectiveTypeDefinition { Id = 122, Name = "Develop division best youth system" },
        new ObjectiveTypeDefinition { Id = 123, Name = "Develop the best youth system in the world" },
        new ObjectiveTypeDefinition { Id = 124, Name = "Develop players for main club" },
        new ObjectiveTypeDefinition { Id = 125, Name = "Give playing time to first team players" },
        new ObjectiveTypeDefinition { Id = 150, Name = "Play attacking football" },
        new ObjectiveTypeDefinition { Id = 151, Name = "Play defensively solid football" },
        new ObjectiveTypeDefinition { Id = 152, Name = "Play possession football" },
        new ObjectiveTypeDefinition { Id = 153, Name = "Play direct football" },
        new ObjectiveTypeDefinition { Id = 154, Name = "Make the most of set pieces" },
        new ObjectiveTypeDefinition { Id = 155, Name = "Play entertaining football" },
        new ObjectiveTypeDefinition { Id = 156, Name = "Play counter-attacking football" },
        new ObjectiveTypeDefinition { Id = 157, Name = "Play high tempo pressing football" },
        new ObjectiveTypeDefinition { Id = 170, Name = "Build a new stadium" },
        new ObjectiveTypeDefinition { Id = 171, Name = "Expand stadium" },
        new ObjectiveTypeDefinition { Id = 172, Name = "Buy current stadium" },
        new ObjectiveTypeDefinition { Id = 180, Name = "Get the better of our rivals" },
        new ObjectiveTypeDefinition { Id = 181, Name = "Get the better of our rivals if we happen to play against them" },
        new ObjectiveTypeDefinition { Id = 182, Name = "Be competitive against" },
        new ObjectiveTypeDefinition { Id = 183, Name = "Be competitive against if we happen to play against them" },
        new ObjectiveTypeDefinition { Id = 184, Name = "Finish above club in the league" },
        new ObjectiveTypeDefinition { Id = 185, Name = "Forge a higher reputation than" },
    };

    /// <summary>Returns or registers an object representing the given typeId.</summary>
    public static ObjectiveTypeDefinition GetOrCreate(byte id)
    {
        // This uses the same first-match Find as GetDescription, so once an entry is added here,
        // both methods return it for that id.
        var existing = AllTypes.Find(t => t.Id == id);
        if (existing != null) return existing;

        // A new id gets the same "Unknown {id}" text that GetDescription falls back to, so its
        // description reads the same before and after registration. Later callers receive this
        // same object, so changing its Name changes what every lookup shows.
        var def = new ObjectiveTypeDefinition { Id = id, Name = $"Unknown {id}" };
        AllTypes.Add(def);
        return def;
    }
}
