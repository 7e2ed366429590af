/*
 * Holds the data models that the editor's views bind to: club lookups and search results,
 * sponsors, competitions, option lists, transfer activity, nations and nation agreements taken
 * from the attached game's memory. Most of them only store a base pointer and values that other
 * code has already read. ClubSearchResultItem is different: it reads live memory on demand through
 * GameEngineService.Instance by following a pointer held in the club object, and it range-checks
 * that pointer before reading through it. Nation and NationAgreement raise PropertyChanged only
 * when a value really changes, and they raise it again for each display property derived from that
 * value. Packed dates go through FmDateHelper, and ClubSponsor formats its separate day and year
 * fields itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using FM26Studio.Services;

namespace FM26Studio.Models
{
    /// <summary>
    /// Identifies a club by its database index, its game UID and its base pointer, so it can be
    /// picked in a list.
    /// </summary>
    public class ClubLookupItem
    {
        public int DbIndex { get; set; }
        public int GameUid { get; set; }
        public IntPtr BasePointer { get; set; }

        /// <summary>
        /// Builds the label from GameUid first and then DbIndex; for example, GameUid 42 and
        /// DbIndex 7 give "Club #42 (Idx: 7)".
        /// </summary>
        public string DisplayName => $"Club #{GameUid} (Idx: {DbIndex})";

        /// <summary>
        /// Returns the same text as DisplayName, so a list or combo box with no display member path
        /// still shows the label.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
    /// <summary>
    /// Holds one club search result. The name, nation, manager and counts are set by the search
    /// code, while ReadFacility and ReadFinance read live values at the moment they are called, and
    /// nothing is cached between calls.
    /// </summary>
    public class ClubSearchResultItem
    {
        public string ClubName { get; set; } = string.Empty;
        public string Nation { get; set; } = string.Empty;
        public string Manager { get; set; } = string.Empty;
        public int PlayerCount { get; set; }
        public uint Uid { get; set; }
        public short Reputation { get; set; }
        public IntPtr BasePointer { get; set; }
        public IntPtr TeamPointer { get; set; }
        /// <summary>
        /// The X8 format pads to at least eight hex digits, so 0x1234 shows as "0x00001234" and a
        /// longer address keeps all of its digits.
        /// </summary>
        public string BasePointerHex => $"0x{BasePointer.ToInt64():X8}";
        public bool IsFemale { get; set; }
        /// <summary>
        /// Returns -1 when the club, engine or facilities pointer is unavailable. Otherwise it
        /// returns one byte (0–255), so -1 never collides with a real value. The block is the
        /// facilities object at club +0x100 unless another club slot is given.
        /// </summary>
        public int ReadFacility(int offset, int block = 256)
        {
            // A result with no base pointer has nothing to follow, so it returns the sentinel
            // before it touches the engine.
            if (BasePointer == IntPtr.Zero)
                return -1;

            // The engine is looked up again on every call, so a detach between two calls gives -1
            // and not a stale read.
            var ge = GameEngineService.Instance;
            if (ge == null || !ge.IsAttached)
                return -1;

            // Read the block pointer from the club model (+ 0x100 unless given)
            ulong facilitiesPtr = ge.Memory.ReadU64(BasePointer + block);
            // A pointer below 65536 or above 140737488355327 is treated as unavailable and is not
            // read through.
            if (facilitiesPtr < 65536 || facilitiesPtr > 140737488355327)
                return -1;

            // The offset is added to the block's address and not to the club's address, and only
            // one byte is read there.
            return ge.Memory.ReadU8((IntPtr)facilitiesPtr + offset);
        }

        /// <summary>
        /// Follows the same steps as ReadFacility, but with the block slot fixed at club +0x88. On
        /// failure it returns 0, which is the same value a stored zero would give.
        /// </summary>
        public long ReadFinance(int offset)
        {
            if (BasePointer == IntPtr.Zero)
                return 0;

            var ge = GameEngineService.Instance;
            if (ge == null || !ge.IsAttached)
                return 0;

            // Read finance block pointer from club model (+ 0x88)
            ulong financePtr = ge.Memory.ReadU64(BasePointer + 136);
            if (financePtr < 65536 || financePtr > 140737488355327)
                return 0;

            // Reads a signed 32-bit value at the finance block plus offset and widens it to long,
            // so the result stays within the Int32 range.
            return ge.Memory.ReadI32((IntPtr)financePtr + offset);
        }
    }


    /// <summary>
    /// Describes one sponsor or income entry. The type, the annual value and the start and end
    /// dates are copied from memory by other code, and this class only turns them into display
    /// text.
    /// </summary>
    public class ClubSponsor
    {
        public IntPtr Address { get; set; } // Address of the pointer in the vector
        public int IncomeType { get; set; }
        
        public string TypeDescription 
        {
            // Types of 256 and above are reduced to their low byte before the lookup. For example,
            // 257 becomes 1 ("Kit Sponsor"), 275 becomes 19 ("Shirt Sleeve"), and 512 becomes 0,
            // which has no name.
            get
            {
                // Handle vector flags (e.g., 257 for main kit sponsor means type 1 with main kit flag 256)
                int baseType = (IncomeType >= 256) ? (IncomeType & 0xFF) : IncomeType;
                
                if (AvailableIncomeTypes != null && AvailableIncomeTypes.TryGetValue(baseType, out var name))
                    return name;
                
                // Try exact match next (e.g., 265)
                if (AvailableIncomeTypes != null && AvailableIncomeTypes.TryGetValue(IncomeType, out var exactName))
                    return exactName;

                // When neither lookup finds a name, the switch gives "Sponsor #N", and that is
                // turned into "Other / Type N". For example, type 20 displays as "Other / Type
                // 20".
                var unknown = GetIncomeTypeName(IncomeType);
                if (string.IsNullOrEmpty(unknown) || unknown.StartsWith("Sponsor #"))
                    return $"Other / Type {IncomeType}";
                return unknown;

            }
        }
        
        public long TotalValue { get; set; } // Annual Value
        public ushort StartDay { get; set; }   // Day of year
        public ushort StartYear { get; set; }
        public ushort EndDay { get; set; }     // Day of year
        public ushort EndYear { get; set; }
        
        public string StartDateDisplay => FormatFMDate(StartDay, StartYear);
        public string EndDateDisplay => FormatFMDate(EndDay, EndYear);

        /// <summary>
        /// Turns a day-of-year and a year into a calendar date; for example, day 32 of 2025 gives
        /// 01/02/2025.
        /// </summary>
        public static string FormatFMDate(ushort dayOfYear, ushort year)
        {
            // A year outside 1900–2100, or day 0, is shown as "-". Day 0 is the only day value
            // rejected here, so no date is built from it.
            if (year < 1900 || year > 2100 || dayOfYear == 0)
                return "-";
            
            try {
                // The day is not capped at 366, so a larger value runs on into later years instead
                // of failing; day 367 of 2025, for instance, lands on 2 January 2026.
                var dt = new DateTime(year, 1, 1).AddDays(dayOfYear - 1);
                // In a custom format the "/" is replaced by the current culture's date separator,
                // so the output can show a separator other than a slash.
                return dt.ToString("dd/MM/yyyy");
            } catch {
                return $"{dayOfYear}/{year}";
            }
        }

        // Basic income type mapping for FM26
        public static readonly Dictionary<int, string> AvailableIncomeTypes = new()
        {
            { 1, "Kit Sponsor" },
            { 2, "Government / Council Grant" },
            { 3, "Stadium Sponsor" },
            { 4, "General Sponsor" },
            { 5, "Individual TV Deal" },
            { 6, "Other Income" },
            { 7, "Club Membership" },
            { 8, "Kit Sponsor (Secondary)" },
            { 9, "Kit Sponsor (Other)" },
            { 10, "Parachute Payment" },
            { 11, "Back of Shirt" },
            { 12, "Shorts" },
            { 13, "Training Kit" },
            { 14, "Youth Team" },
            { 15, "Training Ground" },
            { 16, "Continental Competition" },
            { 17, "Equity Injection" },
            { 18, "Total Commercial Income" },
            { 19, "Shirt Sleeve" },
            { 22, "Kit Manufacturer" },
            { 23, "Stadium" },
            { 257, "Kit Sponsor" },
            { 265, "Kit Sponsor (Other)" },
            { 275, "Shirt Sleeve" },
            { 278, "Kit Manufacturer" }
        };

        /// <summary>
        /// Uses the same names as AvailableIncomeTypes. Any other value falls back to "Sponsor #N",
        /// and TypeDescription relies on that prefix to spot an unknown type.
        /// </summary>
        private static string GetIncomeTypeName(int type)
        {
            return type switch
            {
                1 => "Kit Sponsor",
                2 => "Government / Council Grant",
                3 => "Stadium Sponsor",
                4 => "General Sponsor",
                5 => "Individual TV Deal",
                6 => "Other Income",
                7 => "Club Membership",
                8 => "Kit Sponsor (Secondary)",
                9 => "Kit Sponsor (Other)",
                10 => "Parachute Payment",
                11 => "Back of Shirt",
                12 => "Shorts",
                13 => "Training Kit",
                14 => "Youth Team",
                15 => "Training Ground",
                16 => "Continental Competition",
                17 => "Equity Injection",
                18 => "Total Commercial Income",
                19 => "Shirt Sleeve",
                22 => "Kit Manufacturer",
                23 => "Stadium",
                257 => "Kit Sponsor",
                265 => "Kit Sponsor (Other)",
                275 => "Shirt Sleeve",
                278 => "Kit Manufacturer",
                _ => $"Sponsor #{type}"
            };
        }
    }


    /// <summary>
    /// Plain holder for a competition's names, reputation, pitch limits and identifiers as read by
    /// other code. Nation and Continent start as "-" until they are filled in.
    /// </summary>
    public class Competition
    {
        public IntPtr BasePointer { get; set; }
        public string Name { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string ThreeLetterName { get; set; } = string.Empty;
        public string Nation { get; set; } = "-";
        public string Continent { get; set; } = "-";
        public ushort Reputation { get; set; }
        public ushort OriginalReputation { get; set; }
        public byte TrophyType { get; set; }
        public byte LowestCategory { get; set; }
        public short MinPitchLength { get; set; }
        public short MinPitchWidth { get; set; }
        public short MaxPitchLength { get; set; }
        public short MaxPitchWidth { get; set; }
        public int RowId { get; set; }
        public uint Uid { get; set; }
        /// <summary>
        /// Formats the address without padding, so 0x1234 shows as "0x1234", unlike the padded
        /// BasePointerHex on search results.
        /// </summary>
        public string AddressHex => $"0x{BasePointer.ToInt64():X}";
    }

    /// <summary>
    /// Pairs a stored playing-time byte with its label for selection lists; ToString returns the
    /// label.
    /// </summary>
    public class PlayingTimeOption
    {
        public byte Value { get; set; }
        public string Name { get; set; } = string.Empty;
        public override string ToString() => Name;

        /// <summary>
        /// Builds a new list on each call, so one caller's changes never reach another caller. The
        /// values run from 0 to 9.
        /// </summary>
        public static List<PlayingTimeOption> GetOptions()
        {
            return new List<PlayingTimeOption>
            {
                new() { Value = 0, Name = "Unset / None" },
                new() { Value = 1, Name = "Star Player" },
                new() { Value = 2, Name = "Important Player" },
                new() { Value = 3, Name = "Regular Starter" },
                new() { Value = 4, Name = "Squad Player" },
                new() { Value = 5, Name = "Impact Sub" },
                new() { Value = 6, Name = "Fringe Player" },
                new() { Value = 7, Name = "Emergency Backup" },
                new() { Value = 8, Name = "Surplus to Requirements" },
                new() { Value = 9, Name = "Youngster" }
            };
        }
    }

    /// <summary>
    /// Pairs a transfer-activity code from 0 to 4 with a label that repeats the code, for selection
    /// lists.
    /// </summary>
    public class TransferActivityOption
    {
        public uint Value { get; set; }
        public string Name { get; set; } = string.Empty;
        public override string ToString() => Name;

        public static List<TransferActivityOption> GetOptions()
        {
            return new List<TransferActivityOption>
            {
                new() { Value = 0, Name = "0 - Inactive / Standard (No Bids)" },
                new() { Value = 1, Name = "1 - Inquiries Received" },
                new() { Value = 2, Name = "2 - Partial Negotiations" },
                new() { Value = 3, Name = "3 - Offer Agreed" },
                new() { Value = 4, Name = "4 - Active Transfer" }
            };
        }
    }

    /// <summary>
    /// Describes one contract clause: its amount, type name, category (Bonus by default) and an
    /// optional target count.
    /// </summary>
    public class ContractClauseItem
    {
        public uint Value { get; set; }
        public string TypeName { get; set; } = string.Empty;
        public string Category { get; set; } = "Bonus";
        public uint TargetCount { get; set; }
        /// <summary>
        /// A target count of 0 means the clause has no count, so views can hide the field.
        /// </summary>
        public bool HasTargetCount => TargetCount > 0;
        
        /// <summary>
        /// The N0 format groups the digits by culture and drops decimals, so 25000 shows as "25,000
        /// £".
        /// </summary>
        public string FormattedValue => $"{Value:N0} £";
    }

    /// <summary>
    /// Describes one transfer or loan activity for a club. The player details come from the Player
    /// it refers to, and the amounts and dates are shown as "-" when they are missing.
    /// </summary>
    public class ClubTransferActivityItem
    {
        public Player? Player { get; set; }
        /// <summary>
        /// With no Player set, the pointer becomes IntPtr.Zero and the name becomes "-", so rows
        /// without a player still display.
        /// </summary>
        public IntPtr PlayerPointer => Player?.BasePointer ?? IntPtr.Zero;
        public string PersonName => Player?.Name ?? "-";
        public uint TargetClubId { get; set; }
        public uint Value { get; set; }
        /// <summary>
        /// A value of 0 shows as "-" and not as "0 £", so a value of zero cannot be told apart from
        /// one that was never set.
        /// </summary>
        public string ValueFormatted => Value > 0 ? $"{Value:N0} £" : "-";
        public string Type { get; set; } = "Transfer Offer";
        public uint ActivityStatusCode { get; set; }
        public string FromClub { get; set; } = string.Empty;
        public string ToClub { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public uint Wages { get; set; }
        public string WagesFormatted => Wages > 0 ? $"{Wages:N0} £ / wk" : "-";
        public DateTime? StartedDate { get; set; }
        /// <summary>
        /// The hyphens are literal text in the pattern, so this format does not change with the
        /// culture, unlike the slash in FormatFMDate.
        /// </summary>
        public string StartedDateDisplay => StartedDate?.ToString("dd-MM-yyyy") ?? "-";
        public DateTime? ExpiryDate { get; set; }
        public string ExpiryDateDisplay => ExpiryDate?.ToString("dd-MM-yyyy") ?? "-";
        public string ContractType { get; set; } = "Full Time Contract";
    }

    /// <summary>
    /// Converts dates packed into one uint, with the year in the high 16 bits and the day of the
    /// year in the low 16 bits.
    /// </summary>
    public static class FmDateHelper
    {
        public static DateTime? ToDateTime(uint rawDate)
        {
            // 0 and 0xFFFFFFFF are treated as "no date" and give null.
            if (rawDate == 0 || rawDate == 0xFFFFFFFF) return null;
            // For example, 132710445 is 0x07E9002D, which splits into year 2025 and day 45 and
            // gives 14 February 2025.
            int year = (int)((rawDate >> 16) & 0xFFFF);
            int day = (int)(rawDate & 0xFFFF);
            // A year outside 1900–2150, or a day outside 1–366, gives null. Day 366 of a non-leap
            // year rolls over to 1 January of the next year.
            if (year >= 1900 && year <= 2150 && day >= 1 && day <= 366)
            {
                try { return new DateTime(year, 1, 1).AddDays(day - 1); }
                catch { return null; }
            }
            return null;
        }
        /// <summary>
        /// Does the reverse of ToDateTime. The day of the year is always between 1 and 366, but the
        /// year is not checked, so a date from outside 1900–2150 packs fine yet reads back as null.
        /// </summary>
        public static uint ToFmDate(DateTime dt)
        {
            int year = dt.Year;
            uint day = (uint)dt.DayOfYear;
            // Shifting the year by 16 places it in the high half; for example, 14 February 2025
            // gives (2025 << 16) | 45 = 132710445.
            return (uint)(year << 16) | (day & 0xFFFF);
        }
    }

    /// <summary>
    /// View model for a nation. Every setter raises PropertyChanged only when the new value
    /// differs, and each derived hex or display property is notified together with the field it
    /// depends on.
    /// </summary>
    public class Nation : System.ComponentModel.INotifyPropertyChanged
    {
        #region Runtime Addresses
        private nint _basePointer = IntPtr.Zero;
        public nint BasePointer 
        { 
            get => _basePointer;
            set { if (_basePointer != value) { _basePointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(BasePointerHex)); } }
        }
        /// <summary>
        /// A zero pointer shows as "-". The other pointer hex properties follow the same rule and
        /// are notified from their own setters.
        /// </summary>
        public string BasePointerHex => BasePointer == IntPtr.Zero ? "-" : $"0x{BasePointer.ToInt64():X}";

        private nint _secondaryPointer = IntPtr.Zero;
        public nint SecondaryPointer 
        { 
            get => _secondaryPointer;
            set { if (_secondaryPointer != value) { _secondaryPointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(SecondaryPointerHex)); } }
        }
        public string SecondaryPointerHex => SecondaryPointer == IntPtr.Zero ? "-" : $"0x{SecondaryPointer.ToInt64():X}";

        private nint _currencyPointer = IntPtr.Zero;
        public nint CurrencyPointer 
        { 
            get => _currencyPointer;
            set { if (_currencyPointer != value) { _currencyPointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(CurrencyPointerHex)); } }
        }
        public string CurrencyPointerHex => CurrencyPointer == IntPtr.Zero ? "-" : $"0x{CurrencyPointer.ToInt64():X}";

        private nint _attendancePointer = IntPtr.Zero;
        public nint AttendancePointer 
        { 
            get => _attendancePointer;
            set { if (_attendancePointer != value) { _attendancePointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(AttendancePointerHex)); } }
        }
        public string AttendancePointerHex => AttendancePointer == IntPtr.Zero ? "-" : $"0x{AttendancePointer.ToInt64():X}";

        private nint _transferValuesPointer = IntPtr.Zero;
        public nint TransferValuesPointer 
        { 
            get => _transferValuesPointer;
            set { if (_transferValuesPointer != value) { _transferValuesPointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(TransferValuesPointerHex)); } }
        }
        public string TransferValuesPointerHex => TransferValuesPointer == IntPtr.Zero ? "-" : $"0x{TransferValuesPointer.ToInt64():X}";

        private uint _uid;
        public uint Uid
        {
            get => _uid;
            set { if (_uid != value) { _uid = value; OnPropertyChanged(); } }
        }

        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }

        private string _threeLetterName = string.Empty;
        public string ThreeLetterName
        {
            get => _threeLetterName;
            set { if (_threeLetterName != value) { _threeLetterName = value; OnPropertyChanged(); } }
        }

        private ulong _capital;
        public ulong Capital
        {
            get => _capital;
            set { if (_capital != value) { _capital = value; OnPropertyChanged(); OnPropertyChanged(nameof(CapitalHex)); } }
        }
        
        /// <summary>
        /// Capital is kept as a raw 64-bit value, and zero shows as "-".
        /// </summary>
        public string CapitalHex => Capital == 0 ? "-" : $"0x{Capital:X}";
        
        private string _capitalCityName = string.Empty;
        public string CapitalCityName
        {
            // When no city name has been set, or it is only whitespace, the hex value of Capital
            // is shown instead.
            get => string.IsNullOrWhiteSpace(_capitalCityName) ? CapitalHex : _capitalCityName;
            set { if (_capitalCityName != value) { _capitalCityName = value; OnPropertyChanged(); } }
        }

        private ulong _continent;
        public ulong Continent
        {
            get => _continent;
            // ContinentDisplayName is derived from Continent, so it is notified here as well.
            set { if (_continent != value) { _continent = value; OnPropertyChanged(); OnPropertyChanged(nameof(ContinentHex)); OnPropertyChanged(nameof(ContinentDisplayName)); } }
        }
        
        public string ContinentHex => Continent == 0 ? "-" : $"0x{Continent:X}";
        
        private string _continentName = string.Empty;
        public string ContinentName
        {
            // When no name has been set, this falls back to the built-in mapping below.
            get => string.IsNullOrWhiteSpace(_continentName) ? ContinentDisplayName : _continentName;
            set { if (_continentName != value) { _continentName = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Codes 1 to 6 have fixed names; any other non-zero value shows as "Continent #N", so 7
        /// shows as "Continent #7", and 0 shows as "-".
        /// </summary>
        public string ContinentDisplayName => Continent switch
        {
            0x01 => "Europe",
            0x02 => "South America",
            0x03 => "North America",
            0x04 => "Africa",
            0x05 => "Asia",
            0x06 => "Oceania",
            _ => Continent > 0 ? $"Continent #{Continent}" : "-"
        };

        private int _reputation;
        public int Reputation
        {
            get => _reputation;
            set { if (_reputation != value) { _reputation = value; OnPropertyChanged(); OnPropertyChanged(nameof(ReputationFormatted)); } }
        }

        /// <summary>
        /// Formats the reputation against a fixed 10,000; for example, 8500 shows as "8,500 /
        /// 10,000", with the digit grouping set by the culture.
        /// </summary>
        public string ReputationFormatted => $"{Reputation:N0} / 10,000";

        private Team _seniorTeam;
        public Team SeniorTeam
        {
            get => _seniorTeam;
            set { if (_seniorTeam != value) { _seniorTeam = value; OnPropertyChanged(); } }
        }

        private byte _economicFactor;
        public byte EconomicFactor
        {
            get => _economicFactor;
            set { if (_economicFactor != value) { _economicFactor = value; OnPropertyChanged(); } }
        }

        private byte _faFinancialPower;
        public byte FaFinancialPower
        {
            get => _faFinancialPower;
            set { if (_faFinancialPower != value) { _faFinancialPower = value; OnPropertyChanged(); } }
        }

        private byte _yearsToGainNationality;
        public byte YearsToGainNationality
        {
            get => _yearsToGainNationality;
            set { if (_yearsToGainNationality != value) { _yearsToGainNationality = value; OnPropertyChanged(); } }
        }

        private GainNationalityType _gainNationalityType;
        public GainNationalityType GainNationalityType
        {
            get => _gainNationalityType;
            set { if (_gainNationalityType != value) { _gainNationalityType = value; OnPropertyChanged(); } }
        }

        private bool _doesNotAllowDualNationality;
        public bool DoesNotAllowDualNationality
        {
            get => _doesNotAllowDualNationality;
            set { if (_doesNotAllowDualNationality != value) { _doesNotAllowDualNationality = value; OnPropertyChanged(); } }
        }

        private byte _maxYouthAge;
        public byte MaxYouthAge
        {
            get => _maxYouthAge;
            set { if (_maxYouthAge != value) { _maxYouthAge = value; OnPropertyChanged(); } }
        }

        private NationDevelopmentState _stateOfDevelopment;
        public NationDevelopmentState StateOfDevelopment
        {
            get => _stateOfDevelopment;
            set { if (_stateOfDevelopment != value) { _stateOfDevelopment = value; OnPropertyChanged(); } }
        }

        private NationGameImportance _gameImportance;
        public NationGameImportance GameImportance
        {
            get => _gameImportance;
            set { if (_gameImportance != value) { _gameImportance = value; OnPropertyChanged(); } }
        }

        private bool _allowMultipleAssistantManagers;
        public bool AllowMultipleAssistantManagers
        {
            get => _allowMultipleAssistantManagers;
            set { if (_allowMultipleAssistantManagers != value) { _allowMultipleAssistantManagers = value; OnPropertyChanged(); } }
        }

        private ushort _yearAffiliated;
        public ushort YearAffiliated
        {
            get => _yearAffiliated;
            set { if (_yearAffiliated != value) { _yearAffiliated = value; OnPropertyChanged(); } }
        }

        private ushort _yearAffiliatedToFederation;
        public ushort YearAffiliatedToFederation
        {
            get => _yearAffiliatedToFederation;
            set { if (_yearAffiliatedToFederation != value) { _yearAffiliatedToFederation = value; OnPropertyChanged(); } }
        }

        private ushort _yearAssociationFormed;
        public ushort YearAssociationFormed
        {
            get => _yearAssociationFormed;
            set { if (_yearAssociationFormed != value) { _yearAssociationFormed = value; OnPropertyChanged(); } }
        }

        private byte _foreignManagerLikelihood;
        public byte ForeignManagerLikelihood
        {
            get => _foreignManagerLikelihood;
            set { if (_foreignManagerLikelihood != value) { _foreignManagerLikelihood = value; OnPropertyChanged(); } }
        }

        private byte _faPatience;
        public byte FaPatience
        {
            get => _faPatience;
            set { if (_faPatience != value) { _faPatience = value; OnPropertyChanged(); } }
        }

        private byte _youthRating;
        public byte YouthRating
        {
            get => _youthRating;
            set { if (_youthRating != value) { _youthRating = value; OnPropertyChanged(); } }
        }

        private uint _foregroundColour;
        public uint ForegroundColour
        {
            get => _foregroundColour;
            set { if (_foregroundColour != value) { _foregroundColour = value; OnPropertyChanged(); OnPropertyChanged(nameof(ForegroundColourHex)); } }
        }

        public string ForegroundColourHex
        {
            get
            {
                // Only the low 24 bits are kept, so the top byte is dropped; 0xFF1A2B3C shows as
                // "#1A2B3C". BackgroundColourHex does the same.
                var c = ForegroundColour & 0xFFFFFF;
                return $"#{c:X6}";
            }
        }

        private uint _backgroundColour;
        public uint BackgroundColour
        {
            get => _backgroundColour;
            set { if (_backgroundColour != value) { _backgroundColour = value; OnPropertyChanged(); OnPropertyChanged(nameof(BackgroundColourHex)); } }
        }

        public string BackgroundColourHex
        {
            get
            {
                var c = BackgroundColour & 0xFFFFFF;
                return $"#{c:X6}";
            }
        }

        /// <summary>
        /// These child objects and collections are created once here, and their setters raise no
        /// PropertyChanged.
        /// </summary>
        public NationCurrencyInfo Currency { get; set; } = new NationCurrencyInfo();
        public NationAttendanceInfo Attendance { get; set; } = new NationAttendanceInfo();
        public ObservableCollection<NationRivalItem> Rivals { get; set; } = new();
        public ObservableCollection<NationTransferValueItem> TransferValues { get; set; } = new();
        public ObservableCollection<NationAgreement> Agreements { get; set; } = new();

        /// <summary>
        /// Seeds TransferValues with the default tiers, so a new nation lists them before any
        /// values are read in.
        /// </summary>
        public Nation()
        {
            foreach (var tier in NationTransferValueItem.CreateDefaultTiers())
            {
                TransferValues.Add(tier);
            }
        }
        #endregion

        #region Offsets
        /// <summary>
        /// Holds byte offsets that are added to an object's address. Several constants share a
        /// number (0x0C, 0x18, 0x20, 0xA8), so they cannot all apply to the same object, and the
        /// code that reads them decides which base each one is added to.
        /// </summary>
        public static class Offsets
        {
            public const int Name = 0x18;
            public const int ShortName = 0x20;
            public const int AgreementsPointer = 0x20;
            public const int ThreeLetterName = 0x28;
            public const int UniqueId = 0x0C;
            public const int NationsTreatedAsNonForeignVector = 0x90;
            public const int NationsTreatedAsEUVector = 0xA8;
            public const int Capital = 0xE8;
            public const int Continent = 0xF0;
            public const int CurrencyPointer = 0x100;
            public const int EconomicFactor = 0x1F0;
            public const int YearsToGainNationality = 0x1ED;
            public const int GainNationalityType = 0x1EB;
            public const int DoesNotAllowDualNationality = 0x1E9;
            public const int StateOfDevelopment = 0x1EC;
            public const int SecondaryPointer = 0x108;
            public const int SecondaryToAttendancePointer = 0xB0;
            public const int SecondaryToTransferValuesPointer = 0x1A8;
            public const int SecondaryToRivalsVector = 0x48;
            public const int FaFinancialPower = 0x87B;
            public const int MaxYouthAge = 0x87C;
            public const int GameImportance = 0x79D;
            public const int AllowMultipleAssistantManagers = 0x876;
            public const int YearAffiliated = 0x85C;
            public const int YearAffiliatedToFederation = 0x85E;
            public const int YearAssociationFormed = 0x860;
            public const int ForeignManagerLikelihood = 0x87E;
            public const int FaPatience = 0x87D;
            public const int YouthRating = 0x864;
            public const int CurrencyId = 0x0C;
            public const int CurrencyFullName = 0x18;
            public const int CurrencyShortName = 0x20;
            public const int CurrencySymbol = 0x30;
            public const int CurrencyExchangeRate = 0x38;
            public const int Reputation = 0x178;
            public const int AverageAttendance = 0x68;
            public const int MinimumAttendance = 0x6C;
            public const int MaximumAttendance = 0x70;
            public const int ForegroundColour = 0xA0;
            public const int BackgroundColour = 0xA8;
            public const int TransferValuesCount = 0x14;
            public const int TransferValueStride = 0x04;
            /// <summary>
            /// The seven entries are kept in a fixed order, and the code that uses them depends on
            /// that order.
            /// </summary>
            public static readonly int[] ReputationOffsetChain = { 0x18, 0xC8, 0x08, 0x188, 0xA8, 0x08, 0xA8 };
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so a setter can call this
        /// with no argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// View model for one agreement or rule between nations. The defaults describe a treaty that is
    /// open-ended and active until other code fills in the real values.
    /// </summary>
    public class NationAgreement : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

        private nint _basePointer = IntPtr.Zero;
        public nint BasePointer
        {
            get => _basePointer;
            set { if (_basePointer != value) { _basePointer = value; OnPropertyChanged(); OnPropertyChanged(nameof(BasePointerHex)); } }
        }
        public string BasePointerHex => BasePointer == IntPtr.Zero ? "-" : $"0x{BasePointer.ToInt64():X}";

        private string _category = "Treated as EU";
        public string Category
        {
            get => _category;
            set { if (_category != value) { _category = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// DisplayName depends on ItemType and Name, so the setters of both also notify it.
        /// </summary>
        private string _itemType = "Agreement";
        public string ItemType
        {
            get => _itemType;
            set { if (_itemType != value) { _itemType = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayName)); } }
        }

        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(); OnPropertyChanged(nameof(DisplayName)); } }
        }

        /// <summary>
        /// This is a plain auto-property, so setting it raises no PropertyChanged.
        /// </summary>
        public uint NationUid { get; set; }
        /// <summary>
        /// Gives "ItemType - Name" when both are set, for example "Agreement - Spain". It gives
        /// just Name when ItemType is empty, and "-" when Name is empty.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(ItemType) || string.IsNullOrEmpty(Name) ? (string.IsNullOrEmpty(Name) ? "-" : Name) : $"{ItemType} - {Name}";

        private string _agreementType = "Trade & Free Movement Treaty";
        public string AgreementType
        {
            get => _agreementType;
            set { if (_agreementType != value) { _agreementType = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// The dates are kept as display text, so "-" and "Indefinite" can be used for values that
        /// are unknown or open-ended.
        /// </summary>
        private string _startDate = "-";
        public string StartDate
        {
            get => _startDate;
            set { if (_startDate != value) { _startDate = value; OnPropertyChanged(); } }
        }

        private string _endDate = "Indefinite";
        public string EndDate
        {
            get => _endDate;
            set { if (_endDate != value) { _endDate = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// An agreement counts as active unless it is set otherwise.
        /// </summary>
        private bool _isActive = true;
        public bool IsActive
        {
            get => _isActive;
            set { if (_isActive != value) { _isActive = value; OnPropertyChanged(); } }
        }
    }
}
