using System;

namespace FM26Studio.Models
{
    /// <summary>
    /// One prize-money row of a league: the finishing position and the 4-byte amount at Address.
    /// </summary>
    public class PrizeMoneyItem
    {
        public int Position { get; set; }
        public int PrizeMoney { get; set; }
        public IntPtr Address { get; set; }
    }
}
