using System;
using System.Collections.Generic;
using FM26Studio.Core;

namespace FM26Studio.Services
{
    /// <summary>Language database and name resolution.</summary>
    public static class LanguageDatabase
    {
        /// <summary>Clean language names indexed by language ID.</summary>
        public static readonly Dictionary<uint, string> KnownLanguages = new()
        {
            [1] = "English", [2] = "French", [3] = "German", [4] = "Italian",
            [5] = "Spanish", [6] = "Portuguese", [7] = "Dutch", [8] = "Russian",
            [9] = "Japanese", [10] = "Chinese", [11] = "Arabic", [12] = "Turkish",
            [13] = "Greek", [14] = "Polish", [15] = "Swedish", [16] = "Danish",
            [17] = "Norwegian", [18] = "Finnish", [19] = "Czech", [20] = "Hungarian",
            [21] = "Romanian", [22] = "Bulgarian", [23] = "Serbian", [24] = "Croatian",
            [25] = "Ukrainian", [26] = "Korean", [27] = "Hebrew", [28] = "Hindi",
            [29] = "Persian", [30] = "Catalan", [31] = "Basque", [32] = "Galician",
            [33] = "Welsh", [34] = "Scottish Gaelic", [35] = "Irish", [36] = "Swahili",
            [37] = "Afrikaans",
        };

        /// <summary>
        /// Resolves a language value (a small language ID or a pointer to a language object) to a clean name.
        /// Strings are looked for at ptr+0x18, ptr+0x20, ptr+0x30 and ptr+0x28.
        /// </summary>
        public static string ResolveLanguageName(ulong langPtr, MemoryReader mem)
        {
            // Zero is reported as "Unknown" rather than as an ID or an address.
            if (langPtr == 0) return "Unknown";

            // Small values are language IDs rather than pointers.
            if (langPtr < 0x10000)
            {
                if (KnownLanguages.TryGetValue((uint)langPtr, out var name))
                    return name;
                // Unknown IDs keep their number visible, for example "Language #42".
                return $"Language #{langPtr}";
            }

            // Above 0x00007FFFFFFFFFFF the value is never read, and its hex text is returned
            // instead.
            if (langPtr > 0x00007FFFFFFFFFFF)
                return $"Language (0x{langPtr:X})";    // not canonical

            // Pattern A: string objects at the candidate offsets
            ulong[] tryOffsets = { 0x18, 0x20, 0x30, 0x28 };

            // Offsets are tried in this order and the first plausible name wins, so 0x30 is
            // checked before 0x28.
            foreach (var off in tryOffsets)
            {
                try
                {
                    string s = mem.ReadSubObjectString(langPtr + off);
                    if (IsPlausibleLanguageName(s))
                        return s.Trim();
                }
                catch { }
            }

            // Pattern B: language ID stored at +0x10 or +0x08
            try
            {
                uint algoId = mem.ReadU32((nint)(langPtr + 0x10));
                // The 1 to 999 range only filters out junk; a value must also be a key of
                // KnownLanguages to be used.
                if (algoId > 0 && algoId < 1000 &&
                    KnownLanguages.TryGetValue(algoId, out var n1))
                    return n1;
                
                // Also check +0x08
                algoId = mem.ReadU32((nint)(langPtr + 0x08));
                if (algoId > 0 && algoId < 1000 &&
                    KnownLanguages.TryGetValue(algoId, out var n2))
                    return n2;
            }
            catch { }

            // Pattern C: try raw text read at candidate offsets (not via string-pointer pattern)
            foreach (var off in tryOffsets)
            {
                try
                {
                    ulong strPtr = mem.ReadU64((nint)(langPtr + off));
                    // The inner pointer must pass the same bounds as langPtr before it is read.
                    if (strPtr >= 0x10000 && strPtr <= 0x00007FFFFFFFFFFF)
                    {
                        // This is a pointer; read text at that pointer
                        byte[]? raw = mem.ReadBytes((nint)strPtr, 48);
                        if (raw != null && raw.Length >= 4)
                        {
                            // Short-string layout where [0..3] = length + [4..] = text
                            int slen = BitConverter.ToInt32(raw, 0);
                            // For "English" the prefix is 7, so bytes 4 to 10 of the 48 read hold
                            // the text. The 35 cap keeps 4 + slen within the buffer.
                            if (slen >= 3 && slen <= 35 && raw.Length >= 4 + slen)
                            {
                                string text = System.Text.Encoding.UTF8.GetString(raw, 4, slen).Trim();
                                if (IsPlausibleLanguageName(text)) return text;
                            }
                            // Or a null-terminated string
                            int nul = Array.IndexOf(raw, (byte)0);
                            // The null-terminated reading starts at byte 0 and accepts 3 to 35
                            // bytes before the first zero.
                            if (nul >= 3 && nul <= 35)
                            {
                                string text = System.Text.Encoding.UTF8.GetString(raw, 0, nul).Trim();
                                if (IsPlausibleLanguageName(text)) return text;
                            }
                        }
                    }
                }
                catch { }
            }

            return $"Language (0x{langPtr:X})";
        }

        internal static bool IsPlausibleLanguageName(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            // Names of 3 to 40 characters pass if they start with a letter and use only letters,
            // spaces, hyphens and apostrophes. "Scottish Gaelic" passes, but "C++" does not.
            if (s.Length < 3 || s.Length > 40) return false;
            if (!char.IsLetter(s[0])) return false;
            foreach (var c in s)
                if (!char.IsLetter(c) && c != ' ' && c != '-' && c != '\'') return false;
            return true;
        }
    }
}
