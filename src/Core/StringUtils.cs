using System.Globalization;
using System.Text;

namespace FM26Studio.Core
{
    /// <summary>
    /// Utility string helpers used across the app — diacritics stripping, primarily,
    /// so search can fold "Ibrahimović" and "Pérez" both to ASCII forms.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Returns the input with all combining diacritic marks removed and common
        /// non-decomposable Latin letters (ø, æ, å, ß, ł, đ, ð, þ) replaced with their
        /// closest ASCII equivalents.
        ///
        /// "Ibrahimović"       → "Ibrahimovic"
        /// "Pérez"             → "Perez"
        /// "Grønbæk-Sørensen"  → "Gronbaek-Sorensen"  (after extras replacement)
        /// </summary>
        /// <remarks>
        /// Step 1: replace the Latin letters that <c>NFD</c> normalisation can't decompose
        /// (they're already single codepoints with no bound diacritic). These are the
        /// real "different letter, same name" cases — Ø is not an O with a stroke applied,
        /// it's its own letter that surnames like <c>Østergård</c> use.
        ///
        /// Step 2: NFD-normalise then drop combining marks (U+0300–U+036F). Catches all the
        /// é/ñ/ü/ó/í/á/Š/Č/ě cases that bind a combining mark to a base letter.
        /// </remarks>
        public static string RemoveDiacritics(string? text)
        {
            // Null, empty or whitespace-only input gives an empty string.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            // Step 1 — manual replacements for letters that NFD leaves alone.
            var preReplaced = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    // These replacements are always lowercase, so "Øst" becomes "ost". Other
                    // letters keep their case.
                    case 'Ø' or 'ø': preReplaced.Append('o'); break;
                    case 'Æ' or 'æ': preReplaced.Append("ae"); break;
                    case 'Å' or 'å': preReplaced.Append('a'); break;
                    case 'ß':        preReplaced.Append("ss"); break;
                    case 'Ł' or 'ł': preReplaced.Append('l'); break;
                    case 'Đ' or 'đ': preReplaced.Append('d'); break;
                    case 'Ð' or 'ð': preReplaced.Append('d'); break;
                    case 'Þ' or 'þ': preReplaced.Append("th"); break;
                    case 'Œ':        preReplaced.Append("oe"); break;
                    case 'œ':        preReplaced.Append("oe"); break;
                    default:         preReplaced.Append(c); break;
                }
            }

            // Step 2 — NFD + drop combining marks.
            var normalized = preReplaced.ToString().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(normalized.Length);
            foreach (var c in normalized)
            {
                // Filters by Unicode category, so any non-spacing mark is dropped, not only one
                // code block.
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            // Recomposes and trims. Output length can differ from the input, e.g. "ß" becomes
            // "ss".
            return sb.ToString().Normalize(NormalizationForm.FormC).Trim();
        }
    }
}
