using System;

namespace FM26Studio.Models
{
    /// <summary>
    /// Unified UI model representing a scanned national team record in memory.
    /// Combines memory pointers (hex), Name, Abbreviation, and Reputation in a single, clean list format.
    /// </summary>
    public class NationSearchResultItem
    {
        /// <summary>
        /// Hexadecimal memory address in the game process.
        /// </summary>
        public string AddressHex
        {
            // This type has no change notifications, so bound views only see values that are set
            // before binding.
            get
            {
                // A zero pointer shows as "-" rather than a zero address.
                if (BasePointer == IntPtr.Zero) return "-";
                // X8 pads to at least eight hex digits but never truncates. 0x1A2B becomes
                // "0x00001A2B", and wider 64-bit addresses print in full.
                return $"0x{BasePointer.ToInt64():X8}";
            }
        }

        /// <summary>
        /// Base memory address pointer.
        /// </summary>
        public IntPtr BasePointer { get; set; }

        /// <summary>
        /// Full national team name (e.g. "Argentina", "Korea Republic").
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 3-letter national team abbreviation (e.g. "ARG", "KOR").
        /// </summary>
        public string ThreeLetterName { get; set; } = string.Empty;

        /// <summary>
        /// Global/reputation score of the nation.
        /// </summary>
        public int Reputation { get; set; } = 0;

        /// <summary>
        /// Formatted reputation for clean display grids.
        /// </summary>
        public string ReputationFormatted => Reputation > 0 ? $"{Reputation:N0}" : "-";

        /// <summary>
        /// Unique national team identifier (UID) inside the game engine.
        /// </summary>
        public uint Uid { get; set; }

        /// <summary>
        /// Assigned global continent (e.g. "Europe", "South America").
        /// </summary>
        public string Continent { get; set; } = string.Empty;

        /// <summary>
        /// Assigned national capital city (e.g. "Buenos Aires").
        /// </summary>
        public string CapitalCity { get; set; } = string.Empty;
    }
}
