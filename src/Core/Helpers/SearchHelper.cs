namespace FM26Studio.Core.Helpers
{
    /// <summary>
    /// Thin delegation shim — the canonical implementation lives in FMStudio26.Core.Helpers.SearchHelper.
    /// </summary>
    public static class SearchHelper
    {
        /// <summary>
        /// Forwards unchanged. All matching rules live in the FMStudio26 helper.
        /// </summary>
        public static bool Matches(string? targetText, string? query)
            => FMStudio26.Core.Helpers.SearchHelper.Matches(targetText, query);

        public static bool MatchesAny(string query, params string?[] fields)
            => FMStudio26.Core.Helpers.SearchHelper.MatchesAny(query, fields);
    }
}
