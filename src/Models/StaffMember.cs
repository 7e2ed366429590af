using System;
using FM26Studio.Services;

namespace FM26Studio.Models
{
    /// <summary>
    /// One staff member (manager, coach, scout, board member...) as read by the staff scans.
    /// Address is the staff base; the person record is usually 256 bytes after it.
    /// </summary>
    public class StaffMember
    {
        public IntPtr Address { get; set; }
        public IntPtr StaffBaseAddress { get; set; }
        public IntPtr PersonAddress { get; set; }
        public int RowId { get; set; }
        public int Uid { get; set; }

        public string FullName { get; set; } = string.Empty;
        public string Role { get; set; } = string.Empty;
        public string ClubName { get; set; } = string.Empty;
        public string Nationality { get; set; } = string.Empty;
        public string CoachingLicense { get; set; } = string.Empty;
        public int Age { get; set; }
        public ushort Ca { get; set; }
        public ushort Pa { get; set; }
        public bool IsFemale { get; set; }

        public string AddressHex => Address == IntPtr.Zero ? "-" : $"0x{Address.ToInt64():X}";

        /// <summary>
        /// Reads one attribute byte live from the staff base, as the staff editor does
        /// (StaffEditorView.LoadDataFromMemory): is50Scale bytes are shown divided by 5 and
        /// clamped to 1-20, the others raw. Without an attached game it gives 0.
        /// </summary>
        public byte ReadStaffAttribute(int offset, bool is50Scale)
        {
            var engine = GameEngineService.Instance;
            IntPtr staffBase = StaffBaseAddress != IntPtr.Zero ? StaffBaseAddress : Address;
            if (engine == null || !engine.IsAttached || staffBase == IntPtr.Zero) return 0;

            byte val = engine.Memory.ReadU8(staffBase + offset);
            return is50Scale ? (byte)Math.Clamp((int)Math.Round(val / 5.0, MidpointRounding.AwayFromZero), 1, 20) : val;
        }
    }
}
