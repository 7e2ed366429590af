using FM26Studio.Core;

namespace FMStudio26.Core.Helpers;

/// <summary>
/// Provides universal, feature-rich multi-term search filtering.
/// </summary>
public static class SearchHelper
{
    /// <summary>
    /// Commas and hyphens split terms as spaces do, so "saint-etienne" searches for "saint" and
    /// "etienne" separately.
    /// </summary>
    private static readonly char[] Separators = { ' ', '\t', ',', '-' };

    /// <summary>
    /// Checks whether the target text contains all words in the query (case-insensitive, accent-insensitive).
    /// </summary>
    public static bool Matches(string targetText, string query)
    {
        // An empty query matches everything, even an empty target. A non-empty query never matches
        // an empty target.
        if (string.IsNullOrWhiteSpace(query)) return true;
        if (string.IsNullOrWhiteSpace(targetText)) return false;

        var terms = query.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0) return true;

        var normalizedTarget = StringUtils.RemoveDiacritics(targetText);

        foreach (var term in terms)
        {
            var normalizedTerm = StringUtils.RemoveDiacritics(term);

            // Match either raw terms or normalized terms (all words must be anywhere in the target string)
            var matchesRaw = targetText.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
            var matchesNorm = normalizedTarget.IndexOf(normalizedTerm, StringComparison.OrdinalIgnoreCase) >= 0;

            if (!matchesRaw && !matchesNorm)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Checks whether ANY of the provided fields match all words in the query,
    /// using accent-insensitive comparison. All terms may be in ANY field.
    /// </summary>
    public static bool MatchesAny(string query, params string[] fields)
    {
        if (string.IsNullOrWhiteSpace(query)) return true;
        // A null or empty field list never matches a non-empty query. Null or blank fields are
        // dropped before joining.
        if (fields == null || fields.Length == 0) return false;

        var terms = query.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0) return true;

        // Join all fields together so all search terms can be in ANY of the fields
        var combinedFields = string.Join(" ", fields.Where(f => !string.IsNullOrWhiteSpace(f)));
        var normalizedFields = StringUtils.RemoveDiacritics(combinedFields);

        foreach (var term in terms)
        {
            var normalizedTerm = StringUtils.RemoveDiacritics(term);

            var matchesRaw = combinedFields.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
            var matchesNorm = normalizedFields.IndexOf(normalizedTerm, StringComparison.OrdinalIgnoreCase) >= 0;

            if (!matchesRaw && !matchesNorm)
                return false;
        }

        return true;
    }
}
