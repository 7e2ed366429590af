using System;

namespace FM26Studio.Models
{
    /// <summary>
    /// One country-knowledge entry of a staff member. LevelOffset is the byte (36 or 32) the level
    /// was read from, so the save writes back to the same place.
    /// </summary>
    public class StaffCountryKnowledge
    {
        public IntPtr EntryAddress { get; set; }
        public int LevelOffset { get; set; } = 36;
        public uint NationId { get; set; }
        public string CountryName { get; set; } = string.Empty;
        public byte Level { get; set; }
    }
}
