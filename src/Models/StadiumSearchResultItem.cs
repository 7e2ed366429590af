using System;

namespace FM26Studio.Models
{
    /// <summary>
    /// One stadium search row: the stadium object, its capacities and the club that owns it.
    /// </summary>
    public class StadiumSearchResultItem
    {
        public string Name { get; set; } = string.Empty;
        public string ClubName { get; set; } = string.Empty;
        public int TotalCapacity { get; set; }
        public int SeatingCapacity { get; set; }
        public IntPtr Address { get; set; }
        public IntPtr ClubBasePointer { get; set; }
    }
}
