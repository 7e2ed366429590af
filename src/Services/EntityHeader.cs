using System;

namespace FM26Studio.Services
{
    public class EntityHeader
    {
        public int DbIndex { get; set; }

        public int GameUid { get; set; }

        /// <summary>
        /// With an empty Name and GameUid 42, this shows "Club #42".
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Name) ? $"Club #{GameUid}" : $"{Name} (ID: {GameUid})";

        public nint MemoryAddress { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}
