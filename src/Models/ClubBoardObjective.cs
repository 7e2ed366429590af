/*
 * Holds one editable club objective for the UI and keeps edits in step with a game process through
 * GameEngineService. Setters for type id, target value and end date write back only when the
 * object has a non-zero ElementAddress and the engine is attached; every other setter only raises
 * change notifications. Text fields are recomputed through ObjectiveTypeCatalog, so setting type,
 * target or item name can replace Type. The static half turns raw values read from the game
 * (codes, flags, deadline words, type ids) into display tuples. It falls back to
 * KnownObjectiveTitles and then to a fixed ten-slot layout, which GetCanonical10Objectives also
 * uses to build a default list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using FM26Studio.Services;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents a single club vision, board, or supporter objective.
    /// </summary>
    public class ClubBoardObjective : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged; many setters fire it several times so that computed
        /// properties bound in the UI refresh too.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// an argument; pass a name explicitly to notify a dependent property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Plain auto-property with no change notification; GetCanonical10Objectives sets it to the
        /// one-based position (i + 1). Unlike DisplayIndex, a binding to it will not refresh when
        /// it changes.
        /// </summary>
        public int Index { get; set; }

        private int _displayIndex = 1;
        /// <summary>
        /// One-based position shown in the UI; it notifies only when the value actually changes.
        /// </summary>
        public int DisplayIndex
        {
            get => _displayIndex;
            set { if (_displayIndex != value) { _displayIndex = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Underlying memory address inside the game.
        /// </summary>
        public IntPtr ElementAddress { get; set; }

        /// <summary>
        /// Raw objective id; GetCanonical10Objectives leaves it at zero for objectives built
        /// without game memory.
        /// </summary>
        public int ObjectiveId { get; set; }
        /// <summary>
        /// Hex form of ObjectiveId for display; an id of 255 shows as 0xFF. It is computed on read
        /// and gets no notification of its own when ObjectiveId changes.
        /// </summary>
        public string ObjectiveIdHex => $"0x{ObjectiveId:X}";

        private byte _objectiveTypeId;
        /// <summary>
        /// Objective type id. A change refreshes the dependent type properties, rebuilds the Type
        /// text and, when attached to a live element, writes the byte to the game.
        /// </summary>
        public byte ObjectiveTypeId
        {
            get => _objectiveTypeId;
            set
            {
                // The equality guard keeps a same-value assignment from triggering a redundant
                // game write and text rebuild.
                if (_objectiveTypeId != value)
                {
                    _objectiveTypeId = value;
                    OnPropertyChanged(nameof(ObjectiveTypeId));
                    OnPropertyChanged(nameof(SelectedTypeDefinition));
                    OnPropertyChanged(nameof(RequiresTargetValue));
                    UpdateTypeDescription();
                    // Objects built in memory (ElementAddress zero) or used while the engine is
                    // detached only change locally; the null-conditional check also covers a
                    // missing engine instance.
                    if (ElementAddress != IntPtr.Zero && GameEngineService.Instance?.IsAttached == true)
                    {
                        GameEngineService.Instance.WriteClubBoardObjectiveType(ElementAddress, value);
                    }
                }
            }
        }

        private int _targetValue;
        /// <summary>
        /// Numeric parameter of the objective, such as an age limit. Like ObjectiveTypeId, a change
        /// rebuilds Type and is written to the game when attached.
        /// </summary>
        public int TargetValue
        {
            get => _targetValue;
            set
            {
                if (_targetValue != value)
                {
                    _targetValue = value;
                    OnPropertyChanged();
                    UpdateTypeDescription();
                    if (ElementAddress != IntPtr.Zero && GameEngineService.Instance?.IsAttached == true)
                    {
                        GameEngineService.Instance.WriteClubBoardObjectiveTargetValue(ElementAddress, value);
                    }
                }
            }
        }

        /// <summary>
        /// Catalog entry for the current type id, for binding to a picker. The getter calls
        /// GetOrCreate, so any id, known or not, yields a definition object.
        /// </summary>
        public FMStudio26.Core.Memory.ObjectiveTypeDefinition SelectedTypeDefinition
        {
            get => FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetOrCreate(_objectiveTypeId);
            set
            {
                // A null selection is ignored. The assignment goes through ObjectiveTypeId, so
                // choosing a definition triggers the same notifications and game write as setting
                // the id directly.
                if (value != null && _objectiveTypeId != value.Id)
                {
                    ObjectiveTypeId = value.Id;
                }
            }
        }

        /// <summary>
        /// Tells the UI whether the current type takes a numeric target value.
        /// </summary>
        public bool RequiresTargetValue
        {
            get
            {
                // Types 81–84, 104, 105 and 107 are answered without a catalog lookup; the live
                // resolver builds their titles from the target value.
                if (_objectiveTypeId is 81 or 82 or 83 or 84 or 104 or 105 or 107) return true;
                // For any other id the answer depends on the catalog entry's name containing an X
                // or age placeholder phrase, compared case-insensitively. An id missing from
                // AllTypes gives false.
                var def = FMStudio26.Core.Memory.ObjectiveTypeCatalog.AllTypes.Find(t => t.Id == _objectiveTypeId);
                return def != null && (def.Name.Contains("age of X", StringComparison.OrdinalIgnoreCase) || 
                       def.Name.Contains("under the age", StringComparison.OrdinalIgnoreCase) ||
                       def.Name.Contains("over Age", StringComparison.OrdinalIgnoreCase) ||
                       def.Name.Contains("X-year", StringComparison.OrdinalIgnoreCase) ||
                       def.Name.Contains("of X", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Rebuilds the Type text from the catalog using the current type id, item name and target.
        /// It is called from the TypeId, TargetValue and ItemName setters, so the last of those set
        /// decides Type. With type id zero it does nothing and leaves Type as it was.
        /// </summary>
        public void UpdateTypeDescription()
        {
            if (_objectiveTypeId > 0)
            {
                // A zero or negative target is passed as null. For example, type 81 with target 34
                // calls GetDescription(81, ItemName, 34), while a target of 0 calls
                // GetDescription(81, ItemName, null).
                uint? targetVal = _targetValue > 0 ? (uint)_targetValue : null;
                Type = FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetDescription(_objectiveTypeId, ItemName, targetVal);
            }
        }

        private string _type = string.Empty;
        /// <summary>
        /// Display title of the objective. It can be set directly, but UpdateTypeDescription
        /// overwrites it whenever the type id is non-zero and the type, target or item name
        /// changes.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                // Name and DisplayTitle both read _type, so they are notified together with Type.
                if (_type != value) { _type = value; OnPropertyChanged(); OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(DisplayTitle)); }
            }
        }

        /// <summary>
        /// Alias of Type sharing the same backing field; setting Name goes through the Type setter
        /// and its notifications.
        /// </summary>
        public string Name { get => _type; set => Type = value; }

        private string _sourceType = "Board";
        /// <summary>
        /// Defaults to "Board". The Is* flags and the badge colour are computed from it, so they
        /// are notified on change.
        /// </summary>
        public string SourceType
        {
            get => _sourceType;
            set { if (_sourceType != value) { _sourceType = value; OnPropertyChanged(); OnPropertyChanged(nameof(SourceBadgeColor)); OnPropertyChanged(nameof(IsBoardObjective)); OnPropertyChanged(nameof(IsSupporterObjective)); } }
        }

        /// <summary>
        /// Both checks ignore case. A value matching neither string makes both flags false.
        /// </summary>
        public bool IsBoardObjective => string.Equals(SourceType, "Board", StringComparison.OrdinalIgnoreCase);
        public bool IsSupporterObjective => string.Equals(SourceType, "Supporter", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Anything that is not a board objective, including an unrecognised source, gets the
        /// second colour.
        /// </summary>
        public string SourceBadgeColor => IsBoardObjective ? "#6366F1" : "#F43F5E";

        private int _weight = 10;
        /// <summary>
        /// Importance on a 1–10 scale over the same _weight field as Weight. The getter clamps on
        /// read, so a Weight of 15 reads back here as 10, and a Weight of 0 reads back as 1.
        /// </summary>
        public int Importance
        {
            get => Math.Clamp(_weight, 1, 10);
            set
            {
                // Input is clamped before comparison: assigning 0 stores 1 and assigning 12 stores
                // 10.
                int val = Math.Clamp(value, 1, 10);
                if (_weight != val)
                {
                    _weight = val;
                    // The description is cached in the field here, so it follows the new value
                    // rather than a stale one.
                    ImportanceDescription = ResolveImportanceDescription(val);
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Weight));
                    OnPropertyChanged(nameof(ImportanceDescription));
                    OnPropertyChanged(nameof(ImportanceBadgeColor));
                    OnPropertyChanged(nameof(DisplayTitle));
                }
            }
        }

        /// <summary>
        /// Unclamped access to the same field as Importance; a value outside 1–10 is stored as
        /// given and only Importance clamps it on read.
        /// </summary>
        public int Weight
        {
            get => _weight;
            set
            {
                // When the value equals the current weight (initially 10), nothing runs, including
                // the description update; the ImportanceDescription getter then falls back to
                // computing it.
                if (_weight != value)
                {
                    _weight = value;
                    ImportanceDescription = ResolveImportanceDescription(value);
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Importance));
                    OnPropertyChanged(nameof(ImportanceDescription));
                    OnPropertyChanged(nameof(ImportanceBadgeColor));
                    OnPropertyChanged(nameof(DisplayTitle));
                }
            }
        }

        private string _itemName = string.Empty;
        /// <summary>
        /// Name of the competition, club or nation the objective refers to. It feeds both
        /// DisplayTitle and the catalog description.
        /// </summary>
        public string ItemName
        {
            get => _itemName;
            set
            {
                if (_itemName != value)
                {
                    _itemName = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(DisplayTitle));
                    // Called only when the name actually changes, so reassigning the same name
                    // keeps any Type set directly.
                    UpdateTypeDescription();
                }
            }
        }

        private bool _forCompetition;
        /// <summary>
        /// Marks objectives tied to a competition; the resolvers set it true for league and cup
        /// goals.
        /// </summary>
        public bool ForCompetition
        {
            get => _forCompetition;
            set { if (_forCompetition != value) { _forCompetition = value; OnPropertyChanged(); } }
        }

        private string _startDate = "07-07-2025";
        /// <summary>
        /// Start date kept as text; the setter also refreshes StartDateValue, which parses it.
        /// </summary>
        public string StartDate
        {
            get => _startDate;
            set { if (_startDate != value) { _startDate = value; OnPropertyChanged(); OnPropertyChanged(nameof(StartDateValue)); } }
        }

        /// <summary>
        /// Date-picker view of StartDate. It returns null when the text cannot be parsed.
        /// </summary>
        public DateTime? StartDateValue
        {
            get
            {
                // The four day-first and ISO layouts are tried with the invariant culture first,
                // so a string like 07-03-… is read as day 7, month 3 regardless of system locale.
                if (DateTime.TryParseExact(_startDate, new[] { "dd-MM-yyyy", "yyyy-MM-dd", "d-M-yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return dt;
                // Only if no fixed layout matches does parsing fall back to the current culture's
                // rules.
                if (DateTime.TryParse(_startDate, out var fallbackDt)) return fallbackDt;
                return null;
            }
            // Assigning null is ignored and keeps the old text. A date is stored in the dd-MM-yyyy
            // layout through the StartDate setter, so notifications fire.
            set { if (value.HasValue) StartDate = value.Value.ToString("dd-MM-yyyy"); }
        }

        private string _endDate = "28-04-2026";
        /// <summary>
        /// End date kept as text. Unlike StartDate, changing it on an attached element also writes
        /// an encoded deadline to the game.
        /// </summary>
        public string EndDate
        {
            get => _endDate;
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(EndDateValue));
                    // Nothing is written when the text cannot be encoded. EncodeDeadline returns 0
                    // in that case, and the check below keeps a zero deadline out of game memory.
                    if (ElementAddress != IntPtr.Zero && GameEngineService.Instance?.IsAttached == true)
                    {
                        uint encoded = EncodeDeadline(value);
                        if (encoded > 0) GameEngineService.Instance.WriteClubBoardObjectiveDeadline(ElementAddress, encoded);
                    }
                }
            }
        }

        /// <summary>
        /// Same parsing chain as StartDateValue, applied to the end date; a date assigned here goes
        /// through the EndDate setter and can therefore reach the game.
        /// </summary>
        public DateTime? EndDateValue
        {
            get
            {
                if (DateTime.TryParseExact(_endDate, new[] { "dd-MM-yyyy", "yyyy-MM-dd", "d-M-yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return dt;
                if (DateTime.TryParse(_endDate, out var fallbackDt)) return fallbackDt;
                return null;
            }
            set { if (value.HasValue) EndDate = value.Value.ToString("dd-MM-yyyy"); }
        }

        /// <summary>
        /// Converts date text into the game's deadline word. Parsing tries the same fixed layouts
        /// as the date properties, then culture parsing, then a year-only regex. It returns 0 for
        /// empty, whitespace or unparseable input, and callers treat 0 as "do not write".
        /// </summary>
        public static uint EncodeDeadline(string? dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr)) return 0;
            // A successful parse is converted by FmDateHelper.ToFmDate; the resulting layout is
            // defined there.
            if (DateTime.TryParseExact(dateStr, new[] { "dd-MM-yyyy", "yyyy-MM-dd", "d-M-yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            {
                return FmDateHelper.ToFmDate(dt);
            }
            if (DateTime.TryParse(dateStr, out var fallbackDt))
            {
                return FmDateHelper.ToFmDate(fallbackDt);
            }
            // Fallback: parse season year inside string like "28-04-2026"
            var match = Regex.Match(dateStr, @"\b(20\d{2})\b");
            // Only a standalone four-digit number starting with 20 is taken, so a run of digits
            // inside a longer number does not match.
            if (match.Success && int.TryParse(match.Groups[1].Value, out int year))
            {
                // Four specific years map to consecutive saved-year values, and any other matched
                // year maps to the default saved year.
                ushort savedYear = year switch {
                    2027 => 2018, 2028 => 2019, 2029 => 2020, 2030 => 2021, _ => (ushort)2017
                };
                // The saved year goes in the upper 16 bits and a fixed constant in the lower 16.
                // ResolveLiveObjective reads the year back from the same upper half.
                return ((uint)savedYear << 16) | 119u;
            }
            return 0;
        }

        private string _importanceDescription = string.Empty;
        /// <summary>
        /// Text label for the importance band. An empty cached value makes the getter compute the
        /// label from _weight, so it is never blank.
        /// </summary>
        public string ImportanceDescription
        {
            get => string.IsNullOrEmpty(_importanceDescription) ? ResolveImportanceDescription(_weight) : _importanceDescription;
            set { if (_importanceDescription != value) { _importanceDescription = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Card title of the form "Type - ItemName (Importance)". For example, Type "Remain in the
        /// League", ItemName "League" and weight 9 give "Remain in the League - League (9)".
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                // A blank item name drops the separator entirely, giving "Type (Importance)".
                string namePart = string.IsNullOrWhiteSpace(ItemName) ? "" : $" - {ItemName}";
                return $"{Type}{namePart} ({Importance})";
            }
        }

        /// <summary>
        /// Grouping label with no change notification; it defaults to "Club Vision" and nothing in
        /// this class changes it.
        /// </summary>
        public string Category { get; set; } = "Club Vision";

        /// <summary>
        /// Badge colour for the clamped importance. It uses the same thresholds as
        /// ResolveImportanceDescription, so a colour always matches its label band.
        /// </summary>
        public string ImportanceBadgeColor
        {
            get
            {
                int imp = Importance;
                // Checked from highest to lowest: 10 and above, then 8–9, 6–7, 3–5, and everything
                // below 3 takes the last colour.
                return imp >= 10 ? "#EF4444" : imp >= 8 ? "#F59E0B" : imp >= 6 ? "#3B82F6" : imp >= 3 ? "#10B981" : "#94A3B8";
            }
        }

        /// <summary>
        /// Maps a weight to its band label without clamping. A weight of 7 gives "Important (6-7)",
        /// 15 gives the critical label, and 0 or negative numbers give the secondary label.
        /// </summary>
        public static string ResolveImportanceDescription(int weight)
        {
            return weight >= 10 ? "Critical / Required (10)" :
                   weight >= 8 ? "Top Priority (8-9)" :
                   weight >= 6 ? "Important (6-7)" :
                   weight >= 3 ? "Preferred / Desired (3-5)" : "Secondary (1-2)";
        }

        /// <summary>
        /// Objective ids paired with their titles. Several titles appear under more than one id.
        /// ResolveLiveObjective uses the table for unmatched codes, and ResolveObjectiveDetails
        /// uses keywords in these titles to pick source and importance.
        /// </summary>
        public static readonly Dictionary<int, string> KnownObjectiveTitles = new Dictionary<int, string>
        {
            { 510279, "Achieve automatic promotion" },
            { 493950, "Gain automatic promotion to the Competition" },
            { 493948, "Win Competition" },
            { 493953, "Establish In League" },
            { 493958, "Yo-Yo Between Divisions" },
            { 486263, "Record a top-half finish" },
            { 486284, "Work within wage budget" },
            { 486315, "Play entertaining football" },
            { 493961, "Maximum one-year contracts for players over the age of X" },
            { 555533, "Finish in mid-table of the competition" },
            { 555544, "Get the better of our rivals" },
            { 555545, "Get the better of our rivals if we happen to play against them" },
            { 555546, "Be competitive against" },
            { 555547, "Be competitive against if we happen to play against them" },
            { 555548, "Finish above club in the league" },
            { 555550, "Forge a higher reputation than" },
            { 395219, "Automatic promotion" },
            { 416567, "Hopeful of automatic promotion" },
            { 422423, "Promised automatic promotion" },
            { 619906, "Gain automatic promotion" },
            { 4259264, "Gain automatic promotion to the Competition" },
            { 4260800, "Remain in the Competition" },
            { 4261312, "Become an established team" },
            { 4262336, "Record a top-half finish" },
            { 4262848, "Work within wage budget" },
            { 4264384, "Maximum one-year contracts for players over the age of X" },
            { 4263360, "Finish above club in the league" },
            { 4264896, "Competitive cup run" },
            { 4219328, "Play attacking football" },
            { 4229056, "Maintain highest level of youth recruitment" }
        };

        /// <summary>
        /// Turns one objective read from game memory into display fields. A non-zero typeId is
        /// checked first and decides the result through the type switch. Only with typeId zero are
        /// the raw code, target entity and title table consulted, and ResolveObjectiveDetails is
        /// the last fallback. Importance and end date are computed once and used by nearly every
        /// branch.
        /// </summary>
        public static (string Title, string SourceType, int Importance, string ItemName, bool ForCompetition, string Start, string End) ResolveLiveObjective(uint code, ushort flags, uint targetEntityId, uint deadlineRaw, int index, string defaultComp = "League", string rivalName = "", byte rawImp = 5, string nation = "Spain", byte typeId = 0, int val = 0, short itemDbId = 0)
        {
            // Flag bit 0x0800 or a raw importance of 2 marks a supporter objective. Several
            // branches below ignore this and force "Board" or "Supporter".
            string source = ((flags & 0x0800) != 0 || rawImp == 2) ? "Supporter" : "Board";

            // A raw importance of 0 gives the middle value 5.
            int mapped = 5;
            // Values 1–10 are used as they are. Larger values are treated as a 0–100 scale: 73
            // becomes Math.Round(7.3) = 7, then is clamped to 1–10.
            if (rawImp >= 1 && rawImp <= 10) mapped = rawImp;
            else if (rawImp > 10) mapped = Math.Clamp((int)Math.Round(rawImp / 10.0), 1, 10);

            // A fixed table of domestic cup names for some nations. Any other non-empty nation
            // becomes "<nation> Cup", and an empty nation gets a generic name.
            string cupName = nation switch
            {
                "Spain" => "Copa del Rey",
                "Germany" => "DFB-Pokal",
                "England" => "FA Cup",
                "France" => "Coupe de France",
                "Italy" => "Coppa Italia",
                "Scotland" => "Scottish Cup",
                "Netherlands" => "KNVB Beker",
                "Portugal" => "Taça de Portugal",
                _ => string.IsNullOrEmpty(nation) ? "Domestic Cup" : $"{nation} Cup"
            };

            // An explicit rivalName wins. Otherwise a usable target entity id (neither 0 nor all
            // ones) is named from a few fixed ids or as "Club #<id>". With no usable target,
            // itemDbId picks a fixed name or the placeholder "Rival".
            string rival = !string.IsNullOrWhiteSpace(rivalName) ? rivalName :
                           (targetEntityId > 0 && targetEntityId != 0xFFFFFFFF) ? (targetEntityId == 0x18DDD ? "Real Murcia" : (targetEntityId == 0x61Cu || targetEntityId == 0x200u ? "Borussia Dortmund" : $"Club #{targetEntityId}")) :
                           (itemDbId == 512 ? "Borussia Dortmund" : itemDbId == 366 ? "Chelsea" : "Rival");

            // 1. Resolve Highly Accurate Season End Date from Binary Deadline
            ushort year = (ushort)(deadlineRaw >> 16);
            // FmDateHelper.ToDateTime decodes the full deadline word. The year read from the upper
            // 16 bits on the line above is used only when decoding fails and by the 0x4040 case
            // below.
            var decoded = FmDateHelper.ToDateTime(deadlineRaw);
            // If decoding fails, four saved-year values select fixed end dates and any other value
            // selects the default. This is the reverse of the year mapping in EncodeDeadline's
            // fallback.
            string endDate = decoded.HasValue ? decoded.Value.ToString("dd-MM-yyyy") : (
                             year == 2018 ? "28-04-2027" :
                             year == 2019 ? "28-04-2028" :
                             year == 2020 ? "28-04-2029" :
                             year == 2021 ? "28-04-2030" : "28-04-2026");

            // Every resolved objective gets the same fixed start date; only the end date varies.
            string startDate = "07-07-2025";

            // 2. Map official objective type ids
            if (typeId > 0)
            {
                // The placeholder age 34 is used only by the maximum-contract types 81–83 when no
                // positive value was read. Types 84, 104, 105 and 107 print val as read, even when
                // it is zero.
                int targetV = val > 0 ? val : 34;
                switch (typeId)
                {
                    // Competition types 1–16 always come back as board objectives with
                    // ForCompetition true and defaultComp as the item, whatever the flags say.
                    case 1: case 13: return ($"Win the {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 2: return ($"Qualify for the {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 3: return ($"Win promotion to {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 4: return ($"Become recognised as best of the rest in {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 5: case 9: case 14: return ($"Challenge for {defaultComp} title", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 6: return ($"Reach the playoffs in {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 7: return ($"Record a top-half finish in {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 8: return ($"Become an established team in {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 10: return ($"Reach latter stages of {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 11: return ($"Reach knockout stages of {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 12: return ($"Reach {defaultComp} proper", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 15: return ($"Remain in {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    case 16: return ($"Gain automatic promotion to {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                    // These ids take their title from the catalog, with the league name as the
                    // item text and val as the target.
                    case 27: case 28: case 29: case 30: case 31: case 32: case 34: case 35: case 36: case 37: case 38: return (FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetDescription(typeId, defaultComp, (uint)val), "Board", mapped, defaultComp, true, startDate, endDate);
                    case 33: {
                        // Cup choice for type 33: index 2 or item id 662 selects one cup name,
                        // item id 661 or an English nation selects another, and anything else uses
                        // the nation-based cup name from above.
                        string compName = (index == 2 || itemDbId == 662) ? "Carabao Cup" : (itemDbId == 661 || nation == "England") ? "The Emirates FA Cup" : cupName;
                        return (FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetDescription(typeId, compName, (uint)val), "Board", mapped, compName, true, startDate, endDate);
                    }
                    // The finance, reputation, youth and playing-style types keep the flag-derived
                    // source. Wage, transfer-restriction and stadium types are forced to "Board".
                    case 40: return ("Become self-sustainable", source, mapped, "", false, startDate, endDate);
                    case 41: return ("Repair club's financial damage", source, mapped, "", false, startDate, endDate);
                    case 42: return ("Increase commercial revenue", source, mapped, "", false, startDate, endDate);
                    case 43: return ("Sign young players to develop for profit", source, mapped, "", false, startDate, endDate);
                    case 44: return ("Work within wage budget", "Board", mapped, "", false, startDate, endDate);
                    case 45: return ("Sign players to sell for profit", source, mapped, "", false, startDate, endDate);
                    case 46: return ("Spend the original transfer budget", "Board", mapped, "", false, startDate, endDate);
                    case 47: return ("Reduce the wage budget", "Board", mapped, "", false, startDate, endDate);
                    case 60: return ("Become the most reputable team in Nation", source, mapped, nation, false, startDate, endDate);
                    case 61: return ("Become the most reputable team in Continent", source, mapped, "", false, startDate, endDate);
                    case 62: return ("Become the most reputable team in the World", source, mapped, "", false, startDate, endDate);
                    case 63: case 64: return ("Grow the club's reputation", source, mapped, "", false, startDate, endDate);
                    case 80: return ("Break even in the transfer market", "Board", mapped, "", false, startDate, endDate);
                    // For example, val 0 gives "...over the age of 34", while val 30 gives
                    // "...over the age of 30".
                    case 81: return ($"Maximum one-year contracts for players over the age of {targetV}", "Board", mapped, "", false, startDate, endDate);
                    case 82: return ($"Maximum two-year contracts for players over the age of {targetV}", "Board", mapped, "", false, startDate, endDate);
                    case 83: return ($"Maximum three-year contracts for players over the age of {targetV}", "Board", mapped, "", false, startDate, endDate);
                    case 84: return ($"Minimum {val} year contracts for first team players", "Board", mapped, "", false, startDate, endDate);
                    case 85: return ("Sell players before buying", "Board", mapped, "", false, startDate, endDate);
                    case 86: return ("Cannot sign non-Basque players", "Board", mapped, "", false, startDate, endDate);
                    case 87: return ("Can only sign African players", "Board", mapped, "", false, startDate, endDate);
                    case 88: return ("Cannot sign non-nation players", "Board", mapped, "", false, startDate, endDate);
                    case 89: return ("Cannot sign non-nation goalkeepers", "Board", mapped, "", false, startDate, endDate);
                    // Uses the nation as both the title text and the item, and falls back to the
                    // word "Nation" when no nation is supplied.
                    case 90: { string targetN = !string.IsNullOrEmpty(nation) ? nation : "Nation"; return ($"Can only sign {targetN} players", "Board", mapped, targetN, false, startDate, endDate); }
                    case 91: return ("Cannot sign players who cannot speak Welsh", "Board", mapped, "", false, startDate, endDate);
                    case 92: return ("Cannot sign any players", "Board", mapped, "", false, startDate, endDate);
                    case 93: return ("Can only sign academy graduates", "Board", mapped, "", false, startDate, endDate);
                    case 94: return ("Recoup funds through player sales", "Board", mapped, "", false, startDate, endDate);
                    case 95: return ("Negative transfer budget business model", "Board", mapped, "", false, startDate, endDate);
                    case 96: return ("Maintain FFP compliance", "Board", mapped, "", false, startDate, endDate);
                    case 99: return ("Match all transfer objectives", "Board", mapped, "", false, startDate, endDate);
                    case 100: return ("Sign players of nationality", source, mapped, "", false, startDate, endDate);
                    case 101: return ("Sign players based in nation", source, mapped, "", false, startDate, endDate);
                    case 102: return ("Sign players from lower levels of domestic game", source, mapped, "", false, startDate, endDate);
                    case 103: return ("Sign high reputation players", source, mapped, "", false, startDate, endDate);
                    case 104: return ($"Sign players under the age of {val} for the first team", source, mapped, "", false, startDate, endDate);
                    case 105: return ($"Sign players under the age of {val} for the future", source, mapped, "", false, startDate, endDate);
                    case 106: return ("Sign players from domestic rivals", source, mapped, "", false, startDate, endDate);
                    case 107: return ($"Don't sign players over {val} age", source, mapped, "", false, startDate, endDate);
                    case 120: return ("Develop players using club's youth system", source, mapped, "", false, startDate, endDate);
                    case 121: return ("Develop the best youth system in the country", source, mapped, nation, false, startDate, endDate);
                    case 122: return ("Develop division best youth system", source, mapped, defaultComp, false, startDate, endDate);
                    case 123: return ("Develop the best youth system in the world", source, mapped, "", false, startDate, endDate);
                    case 124: return ("Develop players for main club", source, mapped, "", false, startDate, endDate);
                    case 125: return ("Give playing time to first team players", source, mapped, "", false, startDate, endDate);
                    case 150: return ("Play attacking football", source, mapped, "", false, startDate, endDate);
                    case 151: return ("Play defensively solid football", source, mapped, "", false, startDate, endDate);
                    case 152: return ("Play possession football", source, mapped, "", false, startDate, endDate);
                    case 153: return ("Play direct football", source, mapped, "", false, startDate, endDate);
                    case 154: return ("Make the most of set pieces", source, mapped, "", false, startDate, endDate);
                    case 155: return ("Play entertaining football", source, mapped, "", false, startDate, endDate);
                    case 156: return ("Play counter attacking football", source, mapped, "", false, startDate, endDate);
                    case 157: return ("Play high tempo pressing football", source, mapped, "", false, startDate, endDate);
                    case 170: return ("Build a new stadium", "Board", mapped, "", false, startDate, endDate);
                    case 171: return ("Expand stadium", "Board", mapped, "", false, startDate, endDate);
                    case 172: return ("Buy current stadium", "Board", mapped, "", false, startDate, endDate);
                    case 180: case 181: case 182: case 183: case 184: case 185:
                    {
                        // Rival objectives 180–185 are always supporter objectives. The catalog
                        // gets the resolved rival name, or the placeholder when none could be
                        // found.
                        string targetR = !string.IsNullOrEmpty(rival) && rival != "Rival" ? rival : "Rival";
                        return (FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetDescription(typeId, targetR, (uint)val), "Supporter", mapped, targetR, false, startDate, endDate);
                    }
                    // Unlisted type ids still get a catalog description, using the flag-derived
                    // source and ForCompetition false.
                    default: return (FMStudio26.Core.Memory.ObjectiveTypeCatalog.GetDescription(typeId, defaultComp, (uint)val), source, mapped, defaultComp, false, startDate, endDate);
                }
            }

            // Exact 1:1 mappings
            if (code == 0x24248 || code == 0x20048 || code == 0x87A1C || (targetEntityId > 0 && targetEntityId != 0xFFFFFFFF && (code == 0 || code == 0x08)))
                return ($"Finish above {rival} in league", "Supporter", mapped, rival, false, startDate, endDate);

            // Reached only when typeId is 0. A code of 0x08 with a usable target entity was
            // already returned as a rival objective above, so the 0x08 case here covers only codes
            // without one.
            switch (code)
            {
                // These code branches keep the deadline-derived end date unless a case names a
                // fixed one.
                case 0x08: case 0x4008: return ($"Sign Players Of Nationality", source, mapped, "", false, startDate, endDate);
                case 0x0C: return ($"Sign Players Based In Nation", source, mapped, "", false, startDate, endDate);
                case 0x10: return ($"Play attacking football", source, mapped, "", false, startDate, endDate);
                case 0x14: case 0x76BAB: return ($"Play entertaining football", source, mapped, "", false, startDate, endDate);
                case 0x18: case 0x4018: case 0x4448: return ($"Play possession football", source, mapped, "", false, startDate, endDate);
                // The remain-in-league codes ignore the decoded deadline and return a fixed end
                // date.
                case 0x1C: case 0x4103C0: return ($"Remain in the {defaultComp}", "Board", mapped, defaultComp, true, startDate, "28-04-2027");
                case 0x20: return ($"Become self-sustainable", source, mapped, "", false, startDate, endDate);
                case 0x28: case 0x50: return ($"Develop players using the club's youth system", source, mapped, "", false, startDate, endDate);
                case 0x30: return ($"Develop the best youth system in the country", source, mapped, "", false, startDate, endDate);
                case 0x38: return ($"Sign players from domestic rivals", source, mapped, "", false, startDate, endDate);
                case 0x44: case 0x48: case 0x8044: case 0x4113C0: return ($"Become competitive in {cupName}", "Board", mapped, cupName, true, startDate, endDate);
                case 0x4000: return ($"Become Most Reputable In Nation", source, mapped, "", false, startDate, endDate);
                case 0x400E: case 0x76B8C: case 0x410BC0: return ($"Work within wage budget", "Board", mapped, "", false, startDate, endDate);
                case 0x4040: case 0x4105C0: 
                    // A deadline year field equal to the listed value, or slot index 4 or 5,
                    // selects the "work towards" wording with the earlier fixed end date.
                    // Otherwise the later date and "Become an established" wording are used.
                    if (year == 2018 || index == 4 || index == 5) return ($"Work towards becoming an established team in {defaultComp}", "Board", mapped, defaultComp, true, startDate, "28-04-2028");
                    return ($"Become an established Team in {defaultComp}", "Board", mapped, defaultComp, true, startDate, "28-04-2029");
                case 0x4044: case 0x76B77: case 0x4109C0: return ($"Record a {defaultComp} top-half finish", "Board", mapped, defaultComp, true, startDate, "28-04-2030");
                // Every automatic-promotion code is marked as a competition objective against
                // defaultComp, with the flag-derived source.
                case 0x4048: case 0x404C: case 0x604C: case 0x7897E: case 0x7C947: case 0x97582: case 0x40FDC0: return ($"Achieve automatic promotion", source, mapped, defaultComp, true, startDate, endDate);
                case 0x78989: case 0x4111C0: return ($"Maximum one-year contracts for players over the age of 34", "Board", mapped, "", false, startDate, endDate);
                case 0x7897C: return ($"Win {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                case 0x78981: return ($"Establish In League - {defaultComp}", "Board", mapped, defaultComp, true, startDate, endDate);
                case 0x78986: return ($"Yo-Yo Between Divisions", "Board", mapped, defaultComp, true, startDate, endDate);
                case 0x04: case 0x4087C0: return ($"Maintain highest level of youth recruitment", source, mapped, "", false, startDate, endDate);
                default:
                    // The code is cast to int for the lookup, and a matching table title is used
                    // directly with defaultComp as the item.
                    if (KnownObjectiveTitles.TryGetValue((int)code, out string? knownTitle))
                        return (knownTitle, source, mapped, defaultComp, false, startDate, endDate);

                    // Only the title, source, item, competition flag and start date come from the
                    // details. Importance and end date stay the values derived from the raw bytes
                    // and the deadline.
                    var details = ResolveObjectiveDetails((int)code, index, defaultComp, rival, cupName);
                    return (details.Title, details.SourceType, mapped, details.ItemName, details.ForCompetition, details.Start, endDate);
            }
        }

        /// <summary>
        /// Gives title, source, importance, item, competition flag and start date for an objective
        /// id. Titles in KnownObjectiveTitles are classified by keyword, and anything left
        /// unmatched falls back to a fixed layout chosen by slot index. Importance values here are
        /// fixed defaults rather than values read from the game.
        /// </summary>
        public static (string Title, string SourceType, int Importance, string ItemName, bool ForCompetition, string Start) ResolveObjectiveDetails(int id, int index, string defaultComp = "League", string rivalName = "Rival", string cupName = "Cup")
        {
            // Keywords are tested in order, case-insensitively, and the first match wins. "Get the
            // better of our rivals" hits the rival test first. "Be competitive against" reaches
            // the competitive branch and becomes a cup objective. "Remain in the Competition" hits
            // the Remain test.
            if (KnownObjectiveTitles.TryGetValue(id, out string? known))
            {
                // Any rival or finish-above title is rewritten around the supplied rival name
                // rather than using the table text.
                if (known.Contains("Finish above club", StringComparison.OrdinalIgnoreCase) || known.Contains("rival", StringComparison.OrdinalIgnoreCase))
                    return ($"Finish above {rivalName} in league", "Supporter", 10, rivalName, false, "07-07-2025");
                if (known.Contains("wage budget", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 10, "", false, "07-07-2025");
                if (known.Contains("one-year contracts", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 1, "", false, "07-07-2025");
                if (known.Contains("top-half", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 9, defaultComp, true, "07-07-2025");
                if (known.Contains("established", StringComparison.OrdinalIgnoreCase) || known.Contains("Establish", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 3, defaultComp, true, "07-07-2025");
                if (known.Contains("Remain", StringComparison.OrdinalIgnoreCase) || known.Contains("Yo-Yo", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 9, defaultComp, true, "07-07-2025");
                // A promotion objective counts as a supporter objective only in slot index 1; in
                // every other slot it is a board objective.
                if (known.Contains("promotion", StringComparison.OrdinalIgnoreCase))
                    return (known, index == 1 ? "Supporter" : "Board", 10, defaultComp, true, "07-07-2025");
                // The "cup" test also matches it inside longer words. Table titles that match no
                // keyword, such as "Win Competition" or the playing-style ones, fall through to
                // the index layout below.
                if (known.Contains("competitive", StringComparison.OrdinalIgnoreCase) || known.Contains("cup", StringComparison.OrdinalIgnoreCase))
                    return (known, "Board", 8, cupName, true, "07-07-2025");
            }

            // Fixed ten-slot layout used when the id gives no answer. Slot 9 is the supporter
            // rival objective, and any index outside 0–9 gets a generic numbered title: index 12
            // gives "Club Objective #13".
            return index switch
            {
                0 => ("Play entertaining football", "Board", 7, "", false, "07-07-2025"),
                1 => ($"Develop players using the club's youth system", "Board", 6, "", false, "07-07-2025"),
                2 => ($"Become competitive in {cupName}", "Board", 8, cupName, true, "07-07-2025"),
                3 => ($"Remain in the {defaultComp} (2026/2027)", "Board", 9, defaultComp, true, "07-07-2025"),
                4 => ($"Work towards becoming an established team in {defaultComp} (2027/2028)", "Board", 3, defaultComp, true, "07-07-2025"),
                5 => ($"Become an established Team in {defaultComp} (2028/2029)", "Board", 3, defaultComp, true, "07-07-2025"),
                6 => ($"Record a {defaultComp} top-half finish (2029/2030)", "Board", 9, defaultComp, true, "07-07-2025"),
                7 => ($"Work within wage budget", "Board", 10, "", false, "07-07-2025"),
                8 => ($"Maximum one-year contract for player over the age of 34", "Board", 1, "", false, "07-07-2025"),
                9 => ($"Finish above {rivalName} in league", "Supporter", 10, rivalName, false, "07-07-2025"),
                _ => ($"Club Objective #{index + 1}", "Board", 5, defaultComp, true, "07-07-2025")
            };
        }

        /// <summary>
        /// Builds a standalone list of the ten default objectives with no game address, so none of
        /// the setters write to the game. Each slot's title, source and importance come from
        /// ResolveObjectiveDetails, with id 0 forcing the index layout.
        /// </summary>
        public static List<ClubBoardObjective> GetCanonical10Objectives(string defaultComp = "League", string rivalName = "Rival", string nation = "Spain")
        {
            // This table lists fewer nations than the one in ResolveLiveObjective. Any other
            // nation, including an empty string, becomes the nation text followed by " Cup".
            string cupName = nation switch
            {
                "Spain" => "Copa del Rey",
                "Germany" => "DFB-Pokal",
                "England" => "FA Cup",
                "France" => "Coupe de France",
                "Italy" => "Coppa Italia",
                _ => $"{nation} Cup"
            };

            var list = new List<ClubBoardObjective>();
            for (int i = 0; i < 10; i++)
            {
                // Id 0 is not a key in KnownObjectiveTitles, so the details always come from the
                // index switch.
                var details = ResolveObjectiveDetails(0, i, defaultComp, rivalName, cupName);
                // Each slot gets a type id matching its details title, such as 155 for
                // entertaining football at slot 0 and 81 for the one-year-contract limit at slot
                // 8; the default arm is never reached for i in 0–9.
                byte typeId = i switch { 0 => 155, 1 => 120, 2 => 33, 3 => 15, 4 => 8, 5 => 8, 6 => 7, 7 => 44, 8 => 81, 9 => 184, _ => 0 };
                // Only slot 8, the contract age limit, carries a target value; it is 34, matching
                // the age in that slot's title.
                int val = i switch { 8 => 34, _ => 0 };
                // Initializer order matters. ObjectiveTypeId and a changed TargetValue rebuild
                // Type from the catalog, and Type is then set to the details title. A non-empty
                // ItemName afterwards runs UpdateTypeDescription again, so slots with an item end
                // with the catalog text. Weight, and then Importance with the same value, sets the
                // weight; the description is assigned explicitly last.
                list.Add(new ClubBoardObjective
                {
                    Index = i + 1,
                    ElementAddress = IntPtr.Zero,
                    ObjectiveId = 0,
                    ObjectiveTypeId = typeId,
                    TargetValue = val,
                    Weight = details.Importance,
                    Importance = details.Importance,
                    Type = details.Title,
                    SourceType = details.SourceType,
                    ItemName = details.ItemName,
                    ForCompetition = details.ForCompetition,
                    StartDate = details.Start,
                    EndDate = i switch { 3 => "28-04-2027", 4 => "28-04-2028", 5 => "28-04-2029", 6 => "28-04-2030", _ => "28-04-2026" },
                    ImportanceDescription = ResolveImportanceDescription(details.Importance)
                });
            }
            // Always holds exactly ten objectives with Index values 1 to 10.
            return list;
        }

        /// <summary>
        /// Shortcut that returns only the title, using the default league, rival and cup names from
        /// ResolveObjectiveDetails.
        /// </summary>
        public static string ResolveObjectiveTitle(int objectiveId, int index)
        {
            return ResolveObjectiveDetails(objectiveId, index).Title;
        }
    }
}
