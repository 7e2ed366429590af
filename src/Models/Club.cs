using System;
using System.Collections.Generic;

namespace FM26Studio.Models
{
    /// <summary>
    /// Plain data holder with no change notification, so bound views do not refresh when a property
    /// is set. The constants are byte offsets into game structures.
    /// </summary>
    public class Club
    {
        public const int OffsetClubStatus = 0x16A;
        public const int OffsetSeniorTeamFromClub = 0x18;
        public const int OffsetTeamLicensedKit = 0x2E;
        /// <summary>
        /// This mask is a single bit in the byte at OffsetTeamLicensedKit. Test it with (b &amp;
        /// 0x08) != 0, and keep the other bits of that byte when writing.
        /// </summary>
        public const byte TeamLicensedKitBitmask = 0x08;

        public const int OffsetChairmanStatus = 0x48;
        public const int OffsetMorale = 0x50;

        // Facilities
        public const int OffsetFacilitiesBridge = 0x100;

        // Stadium
        public const int OffsetTeamToStadium = 0x78;
        public const int OffsetStadiumNameContainer = 0x40;
        public const int OffsetStadiumCapacity = 0x7C;
        public const int OffsetStadiumSeatingCapacity = 0x80;
        public const int OffsetStadiumUsedCapacity = 0x84;
        public const int OffsetStadiumAllSeaterCapacity = 0x88;
        public const int OffsetStadiumExpansionCapacity = 0x8C;

        // Attendance
        public const int OffsetAverageAttendance = 0x68;
        public const int OffsetMinimumAttendance = 0x6C;
        public const int OffsetMaxAttend = 0x70;

        // Season Tickets
        public const int OffsetSeasonTicketsRoot = 0x100;
        public const int OffsetSeasonTicketsSub = 0xCD8;
        public const int OffsetSeasonTicketsValue = 0xB8;


        public const int OffsetSocialMedia = 0xF0;

        public const int OffsetTrainingFacilities = 0x118;

        // Youth
        public const int OffsetYouthImportance = 0x11E;
        public const int OffsetYouthAcademyActive = 0x120;
        public const int OffsetYouthUpgradeFlag = 0x121;
        public const int OffsetAcademyCategory = 0x122;
        // Youth Facilities
        public const int OffsetYouthFacilities = 0x123;
        public const int OffsetJuniorCoaching = 0x124;
        /// <summary>
        /// This is an alias of OffsetJuniorCoaching. Both names address the same byte, so a write
        /// through either changes both.
        /// </summary>
        public const int OffsetYouthCoaching = OffsetJuniorCoaching;
        public const int OffsetYouthRecruitment = 0x125;

        public const int OffsetClubToSupportersContainer = 0x1000;
        public const int OffsetSupportersStruct = 0xF0;
        public const int OffsetSocialFollowers = 0x00;
        public const int OffsetSocialStature = 0x04;
        public const int OffsetSocialTrendiness = 0x06;

        // Fan Distribution (offsets 0x0E-0x13 in _Supporters)
        public const int OffsetDistHardcore = 0x0E;
        public const int OffsetDistCore = 0x0F;
        public const int OffsetDistFamily = 0x10;
        public const int OffsetDistFairWeather = 0x11;
        public const int OffsetDistCorporate = 0x12;
        public const int OffsetDistCasual = 0x13;

        // Supporter Personality (offsets 0x14-0x19 in _Supporters)
        public const int OffsetSuppLoyalty = 0x14;
        public const int OffsetSuppPassion = 0x15;
        public const int OffsetSuppPatience = 0x16;
        public const int OffsetSuppAffluence = 0x17;
        public const int OffsetSuppTemperament = 0x18;
        public const int OffsetSuppExpectations = 0x19;
        public uint Uid { get; set; }
        public string Name { get; set; } = string.Empty;
        public string NormalizedName { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string Nickname { get; set; } = string.Empty;
        public string SixLetterName { get; set; } = string.Empty;
        public string Nation { get; set; } = string.Empty;
        public nint BasePointer { get; set; } = nint.Zero;

        public nint TeamPointer { get; set; } = nint.Zero;
        public int StadiumCapacity { get; set; }
        public int Reputation { get; set; }
        /// <summary>
        /// Like City, there is no zero check, so an unset pointer shows "0x0".
        /// </summary>
        public string BasePointerHex => $"0x{BasePointer.ToInt64():X}";

        public byte Status { get; set; } = 0;
        public bool HasLicensedKit { get; set; } = false;
        public int ChairmanStatus { get; set; } = 0;
        public int Morale { get; set; } = 0;

        public int AverageAttendance { get; set; } = 0;
        public int MinimumAttendance { get; set; } = 0;
        public int MaxAttend { get; set; } = 0;
        public int SeasonTicketHolders { get; set; }

        // Facilities
        public int CorporateFacilities { get; set; } = 0;
        public int TrainingFacilities { get; set; } = 0;

        // Youth
        public int YouthFacilities { get; set; } = 0;
        public int YouthImportance { get; set; } = 0;
        public byte YouthAcademyActive { get; set; } = 0;
        public byte YouthUpgradeFlag { get; set; } = 0;
        /// <summary>
        /// This defaults to 1, while every other youth field starts at 0.
        /// </summary>
        public byte AcademyCategory { get; set; } = 1;
        public int JuniorCoaching { get; set; } = 0;
        public int YouthRecruitment { get; set; } = 0;

        public string StadiumName { get; set; } = string.Empty;

        public long SocialMediaFollowers { get; set; } = 0;

        public ushort SocialStature { get; set; } = 0;
        public ushort SocialTrendiness { get; set; } = 0;

        // Fan distribution (raw bytes)
        public byte DistHardcore { get; set; } = 0;
        public byte DistCore { get; set; } = 0;
        public byte DistFamily { get; set; } = 0;
        public byte DistFairWeather { get; set; } = 0;
        public byte DistCorporate { get; set; } = 0;
        public byte DistCasual { get; set; } = 0;

        // Supporter personality
        public byte SupporterLoyalty { get; set; } = 0;
        public byte SupporterPassion { get; set; } = 0;
        public byte SupporterPatience { get; set; } = 0;
        public byte SupporterAffluence { get; set; } = 0;
        public byte SupporterTemperament { get; set; } = 0;
        public byte SupporterExpectations { get; set; } = 0;

        // Ownership
        public List<ClubSponsor> Sponsors { get; set; } = new();
        public List<StaffMember> BoardMembers { get; set; } = new();

        public List<StaffMember> CoachingStaff { get; set; } = new();
        public List<StaffMember> RecruitmentStaff { get; set; } = new();
        public List<StaffMember> MedicalStaff { get; set; } = new();
        public List<ClubBoardObjective> BoardObjectives { get; set; } = new();
        public byte OwnershipType { get; set; } = 0;

        // Colours
        public uint PrimaryColorRaw { get; set; } = 0;
        public uint SecondaryColorRaw { get; set; } = 0;
        public uint TextColorRaw { get; set; } = 0;

        /// <summary>
        /// The fallback colours are shown only while the raw value is exactly 0.
        /// </summary>
        public string PrimaryColorHex => FormatColorHex(PrimaryColorRaw, "#174696");
        public string SecondaryColorHex => FormatColorHex(SecondaryColorRaw, "#1E222B");
        public string TextColorHex => FormatColorHex(TextColorRaw, "#FFFFFF");

        // Converts a raw colour value to #RRGGBB, dropping the top byte
        private static string FormatColorHex(uint rawColor, string fallback) {
            // Zero counts as unset. A raw black with a non-zero top byte, such as 0xFF000000,
            // still shows "#000000".
            if (rawColor == 0) return fallback;
            
            // Red comes from bits 16 to 23, green from bits 8 to 15 and blue from bits 0 to 7. For
            // example, 0xFFC81E32 gives "#C81E32".
            byte r = (byte)((rawColor >> 16) & 0xFF);
            byte g = (byte)((rawColor >> 8) & 0xFF);
            byte b = (byte)(rawColor & 0xFF);
            
            return $"#{r:X2}{g:X2}{b:X2}";
        }
    }
}
