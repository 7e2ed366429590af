/*
 * Holds the bindable and result types for tactical recommendations: a Best XI slot, a per-position
 * style blueprint, a recommendation bundle and a per-player role score. BestXIPositionSlot wraps a
 * PlayerTacticalAnalysis and exposes role, fitness and condition values, plus text, colour strings
 * and shared frozen brushes derived from them, for WPF binding. Its setters raise PropertyChanged
 * for the changed value and for each property computed from it. OptimalTacticalRecommendation
 * groups several lists of these slots and the substitute analyses with formation, style and
 * mentality. PositionStyleBlueprint and PlayerRoleScore are plain data holders with no change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// One position in a lineup. Only properties with backing fields notify on change; SlotName,
    /// TargetRole, TargetDuty, SelectedPlayer and StartingCondition are plain auto-properties, so
    /// after assigning them callers depend on NotifyAllChanged to refresh bindings.
    /// </summary>
    public class BestXIPositionSlot : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propName with the calling property's name, so setters call it
        /// bare for themselves and pass explicit names for the read-only properties that depend on
        /// them.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public string SlotName { get; set; } = string.Empty;
        public string TargetRole { get; set; } = string.Empty;
        public string TargetDuty { get; set; } = string.Empty;
        public PlayerTacticalAnalysis? SelectedPlayer { get; set; }
        private string _ipRole = string.Empty;
        /// <summary>
        /// Duties default to support in possession and defend out of possession until a caller
        /// assigns roles.
        /// </summary>
        private string _ipDuty = "Support";
        private string _oopRole = string.Empty;
        private string _oopDuty = "Defend";
        /// <summary>
        /// At these defaults StyleFitnessColor and StyleFitnessBrush resolve to their top band, and
        /// SelectionHint lists both fitness reasons because both values are at least 75.
        /// </summary>
        private double _blueprintRoleFitness = 75;
        private double _styleFitness = 80;
        public string IpRole
        {
            get => _ipRole;
            set { if (_ipRole != value) { _ipRole = value; OnPropertyChanged(); OnPropertyChanged("IpRoleDisplay"); } }
        }
        public string IpDuty
        {
            get => _ipDuty;
            set { if (_ipDuty != value) { _ipDuty = value; OnPropertyChanged(); OnPropertyChanged("IpRoleDisplay"); } }
        }
        /// <summary>
        /// With no in-possession role assigned, the display falls back to the slot's target role,
        /// while OopRoleDisplay falls back to a dash.
        /// </summary>
        public string IpRoleDisplay => string.IsNullOrEmpty(IpRole) ? TargetRole : IpRole;
        public string OopRole
        {
            get => _oopRole;
            set { if (_oopRole != value) { _oopRole = value; OnPropertyChanged(); OnPropertyChanged("OopRoleDisplay"); } }
        }
        public string OopDuty
        {
            get => _oopDuty;
            set { if (_oopDuty != value) { _oopDuty = value; OnPropertyChanged(); OnPropertyChanged("OopRoleDisplay"); } }
        }
        public string OopRoleDisplay => string.IsNullOrEmpty(OopRole) ? "-" : OopRole;
        /// <summary>
        /// Read straight from the selected player's best role score, with no notification of its
        /// own; it is 0 when there is no player or no best role, and bindings only see a new value
        /// through NotifyAllChanged.
        /// </summary>
        public double RoleSuitability => SelectedPlayer?.BestRole?.Score ?? 0;
        public double BlueprintRoleFitness
        {
            get => _blueprintRoleFitness;
            // Changes of 0.05 or less are dropped without notification, so setting 75.04 over 75
            // keeps 75 and raises nothing.
            set { if (Math.Abs(_blueprintRoleFitness - value) > 0.05) { _blueprintRoleFitness = value; OnPropertyChanged(); OnPropertyChanged("BlueprintRoleFitnessFormatted"); } }
        }
        public string BlueprintRoleFitnessFormatted => $"{BlueprintRoleFitness:N0}%";
        public double StyleFitness
        {
            get => _styleFitness;
            // Each notification names a property computed from StyleFitness, so any new derived
            // property has to be added here and in NotifyAllChanged, or bindings to it will go
            // stale.
            set { if (Math.Abs(_styleFitness - value) > 0.05) { _styleFitness = value; OnPropertyChanged(); OnPropertyChanged("StyleFitnessFormatted"); OnPropertyChanged("StyleFitnessColor"); OnPropertyChanged("StyleFitnessBrush"); } }
        }
        public string StyleFitnessFormatted => $"{StyleFitness:N0}%";
        /// <summary>
        /// Four bands: 80 and up, 65 to under 80, 50 to under 65, and below 50. StyleFitnessBrush
        /// uses the same cutoffs and the same RGB values, so the string and brush forms agree.
        /// </summary>
        public string StyleFitnessColor => StyleFitness >= 80 ? "#10B981" : (StyleFitness >= 65 ? "#38BDF8" : (StyleFitness >= 50 ? "#F59E0B" : "#EF4444"));
        public double StartingCondition { get; set; } = 100.0;
        private double _liveCondition = 100.0;
        public double LiveCondition
        {
            get => _liveCondition;
            set { if (Math.Abs(_liveCondition - value) > 0.05) { _liveCondition = value; OnPropertyChanged(); OnPropertyChanged("LiveConditionFormatted"); OnPropertyChanged("LiveConditionColor"); OnPropertyChanged("LiveConditionBrush"); OnPropertyChanged("NeedsSub"); } }
        }
        public string LiveConditionFormatted => $"{LiveCondition:N0}%";
        /// <summary>
        /// Three bands with cutoffs at 80 and 68. The 68 cutoff matches NeedsSub, so a condition of
        /// 67.9 gives the last colour and flags a substitution, while 68 does neither.
        /// </summary>
        public string LiveConditionColor => LiveCondition >= 80 ? "#10B981" : (LiveCondition >= 68 ? "#F59E0B" : "#EF4444");
        public bool NeedsSub => LiveCondition < 68;
        /// <summary>
        /// A plain list with no notification; adding warnings does not refresh any binding by
        /// itself.
        /// </summary>
        public List<string> StyleWarnings { get; set; } = new();
        private bool _hasYellowCard = false;
        public bool HasYellowCard
        {
            get => _hasYellowCard;
            set { if (_hasYellowCard != value) { _hasYellowCard = value; OnPropertyChanged(); } }
        }
        /// <summary>
        /// These brushes are static and shared by every slot, so the brush getters return the same
        /// four objects on each read instead of allocating new ones.
        /// </summary>
        private static readonly System.Windows.Media.SolidColorBrush _greenBrush = new(System.Windows.Media.Color.FromRgb(0x10, 0xB9, 0x81));
        private static readonly System.Windows.Media.SolidColorBrush _amberBrush  = new(System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B));
        private static readonly System.Windows.Media.SolidColorBrush _redBrush    = new(System.Windows.Media.Color.FromRgb(0xEF, 0x44, 0x44));
        private static readonly System.Windows.Media.SolidColorBrush _skyBrush    = new(System.Windows.Media.Color.FromRgb(0x38, 0xBD, 0xF8));

        /// <summary>
        /// Freezing makes the shared brushes immutable, which lets WPF use them from any thread
        /// without tracking changes; modifying one afterwards throws.
        /// </summary>
        static BestXIPositionSlot()
        {
            _greenBrush.Freeze();
            _amberBrush.Freeze();
            _redBrush.Freeze();
            _skyBrush.Freeze();
        }

        public System.Windows.Media.SolidColorBrush StyleFitnessBrush =>
            StyleFitness >= 80 ? _greenBrush : StyleFitness >= 65 ? _skyBrush : StyleFitness >= 50 ? _amberBrush : _redBrush;
        public System.Windows.Media.SolidColorBrush LiveConditionBrush =>
            LiveCondition >= 80 ? _greenBrush : LiveCondition >= 68 ? _amberBrush : _redBrush;
        public string SelectionHint
        {
            get
            {
                // Reasons are added in order: each fitness value that is at least 75, CA when
                // positive, then one attribute group chosen by slot name. The parts are joined
                // with bullets, so the result is empty when none apply.
                if (SelectedPlayer == null) return "No suitable player available for this slot";
                var p = SelectedPlayer;
                var reasons = new List<string>();
                
                if (BlueprintRoleFitness >= 75) reasons.Add($"Role Suitability: {BlueprintRoleFitness:N0}%");
                if (StyleFitness >= 75) reasons.Add($"Style Fit: {StyleFitness:N0}%");
                if (p.Ca > 0) reasons.Add($"CA: {p.Ca}");
                
                // Branches test substrings in order and the first match wins. GK must match
                // exactly, any name containing D or WB gets defensive attributes, and M without AM
                // gets midfield ones. For example, AMC contains M but also AM, so it skips the
                // midfield branch and takes the wide attacking group. ST is reached only when
                // nothing earlier matched, and a name matching no branch adds no group.
                if (SlotName == "GK")
                {
                    reasons.Add($"Reflexes: {p.Reflexes}, Handling: {p.Handling}, One-on-Ones: {p.OneOnOnes}");
                }
                else if (SlotName.Contains("D") || SlotName.Contains("WB"))
                {
                    reasons.Add($"Tackling: {p.Tackling}, Positioning: {p.Positioning}, Pace: {p.Pace}");
                }
                else if (SlotName.Contains("M") && !SlotName.Contains("AM"))
                {
                    reasons.Add($"Passing: {p.Passing}, Vision: {p.Vision}, Work Rate: {p.WorkRate}");
                }
                else if (SlotName.Contains("AM") || SlotName.Contains("W"))
                {
                    reasons.Add($"Pace: {p.Pace}, Dribbling: {p.Dribbling}, Crossing: {p.Crossing}");
                }
                else if (SlotName.Contains("ST"))
                {
                    reasons.Add($"Finishing: {p.Finishing}, Composure: {p.Composure}, Anticipation: {p.Anticipation}");
                }
                
                return string.Join(" • ", reasons);
            }
        }
        /// <summary>
        /// Combines the player name with both role displays, e.g. "Name (IP: &lt;role&gt; | OOP:
        /// -)" when no out-of-possession role is set.
        /// </summary>
        public string DisplaySummary => SelectedPlayer == null ? "Empty Slot" : $"{SelectedPlayer.PlayerName} (IP: {IpRoleDisplay} | OOP: {OopRoleDisplay})";

        // ── Display helpers (forwarded from the underlying Player) ────────────
        public bool   HasSquadNumber   => SelectedPlayer?.Player?.HasSquadNumber   ?? false;
        /// <summary>
        /// These helpers fall back when either the analysis or its Player is missing, so an empty
        /// slot shows no squad number or badge, "-" as its number and "Unassigned" as its name.
        /// </summary>
        public string SquadNumberDisplay => SelectedPlayer?.Player?.SquadNumberDisplay ?? "-";
        public bool   HasInf           => SelectedPlayer?.Player?.HasInf           ?? false;
        public string InfBadge         => SelectedPlayer?.Player?.Inf              ?? string.Empty;
        public string PlayerDisplayName => SelectedPlayer?.PlayerName             ?? "Unassigned";

        /// <summary>Raises PropertyChanged for every property so WPF re-evaluates all bindings after an in-place update.</summary>
        public void NotifyAllChanged()
        {
            // Covers the auto-properties that never notify on their own and the computed ones,
            // like RoleSuitability and SelectionHint, that depend on SelectedPlayer. This is what
            // lets a slot be updated in place and refreshed with one call.
            OnPropertyChanged(nameof(SelectedPlayer));
            OnPropertyChanged(nameof(HasSquadNumber));
            OnPropertyChanged(nameof(SquadNumberDisplay));
            OnPropertyChanged(nameof(HasInf));
            OnPropertyChanged(nameof(InfBadge));
            OnPropertyChanged(nameof(PlayerDisplayName));
            OnPropertyChanged(nameof(IpRole));
            OnPropertyChanged(nameof(IpDuty));
            OnPropertyChanged(nameof(IpRoleDisplay));
            OnPropertyChanged(nameof(OopRole));
            OnPropertyChanged(nameof(OopDuty));
            OnPropertyChanged(nameof(OopRoleDisplay));
            OnPropertyChanged(nameof(TargetRole));
            OnPropertyChanged(nameof(TargetDuty));
            OnPropertyChanged(nameof(BlueprintRoleFitness));
            OnPropertyChanged(nameof(BlueprintRoleFitnessFormatted));
            OnPropertyChanged(nameof(StyleFitness));
            OnPropertyChanged(nameof(StyleFitnessFormatted));
            OnPropertyChanged(nameof(StyleFitnessColor));
            OnPropertyChanged(nameof(StyleFitnessBrush));
            OnPropertyChanged(nameof(RoleSuitability));
            OnPropertyChanged(nameof(StartingCondition));
            OnPropertyChanged(nameof(LiveCondition));
            OnPropertyChanged(nameof(LiveConditionFormatted));
            OnPropertyChanged(nameof(LiveConditionColor));
            OnPropertyChanged(nameof(LiveConditionBrush));
            OnPropertyChanged(nameof(NeedsSub));
            OnPropertyChanged(nameof(HasYellowCard));
            OnPropertyChanged(nameof(SelectionHint));
            OnPropertyChanged(nameof(DisplaySummary));
        }
    }

    /// <summary>
    /// Describes the role and duty one position should play under a given style, with traits and
    /// attribute names kept as text; it carries no scores.
    /// </summary>
    public class PositionStyleBlueprint
    {
        public TacticalStyle Style { get; set; }
        public string PositionCategory { get; set; } = "MC"; // e.g., GK, DC, DR, DL, MR, ML, MC, AMR, AML, AMC, STC
        public string RoleName { get; set; } = string.Empty;
        public string Duty { get; set; } = "Support"; // Defend, Support, Attack
        public string Description { get; set; } = string.Empty;
        public string TacticalDemandHint { get; set; } = string.Empty;
        public List<string> Traits { get; set; } = new();
        public List<string> KeyAttributeNames { get; set; } = new();
    }

    /// <summary>
    /// Several slot lists sit side by side (BestElevenRankings, PureBestElevenRankings,
    /// ControlBestElevenRankings, Lineup); each is a separate list, and nothing in this class keeps
    /// them in step.
    /// </summary>
    public class OptimalTacticalRecommendation
    {
        public string Formation { get; set; } = string.Empty;
        public TacticalStyle Style { get; set; }
        public string Reason { get; set; } = string.Empty;
        public double EffectiveScore { get; set; }
        public string SquadStrength { get; set; } = string.Empty;
        public List<PlayerTacticalAnalysis> BestPlayersForRole { get; set; } = new();
        public List<BestXIPositionSlot> BestElevenRankings { get; set; } = new();
        public List<BestXIPositionSlot> PureBestElevenRankings { get; set; } = new();
        public List<BestXIPositionSlot> ControlBestElevenRankings { get; set; } = new();
        public string PlanType { get; set; } = string.Empty;
        public string IpFormation { get; set; } = string.Empty;
        public string OopFormation { get; set; } = string.Empty;
        public TacticalMentality Mentality { get; set; }
        public double OverallSynergyScore { get; set; }
        public List<BestXIPositionSlot> Lineup { get; set; } = new();
        public List<PlayerTacticalAnalysis> Substitutes { get; set; } = new();
        public string Rationale { get; set; } = string.Empty;
        public string CustomStyleName { get; set; } = string.Empty;
        /// <summary>
        /// Formats to a whole percent, e.g. 81.6 shows as 82%.
        /// </summary>
        public string SynergyFormatted => $"{OverallSynergyScore:N0}%";
        /// <summary>
        /// The synthesized custom name once PopulateSubsAndRationale has set it, else the
        /// catalogue name of Style.
        /// </summary>
        public string DisplayStyleName => string.IsNullOrEmpty(CustomStyleName) ? TacticalAdvisorService.Instance.GetStyleDefinition(Style).Name : CustomStyleName;
        /// <summary>
        /// Removes the suggestion marker, e.g. "4-3-3 (Suggested)" becomes "4-3-3"; other text is
        /// left as it is.
        /// </summary>
        public string FormationDisplayShort => Formation.Replace(" (Suggested)", "");
    }

    /// <summary>
    /// Scores one player for one role and duty at a position, with the role's description, traits
    /// and key attributes attached for display.
    /// </summary>
    public class PlayerRoleScore
    {
        public Player Player { get; set; } = null!;
        public double TotalOptimalScore { get; set; }
        public double ControlOptimalScore { get; set; }
        public double CaScore { get; set; }
        /// <summary>
        /// Returns the player's Ca as stored, or 0 when Player was never assigned despite the null!
        /// initializer.
        /// </summary>
        public double CaScaledTo200 => Player?.Ca ?? 0;
        /// <summary>
        /// Defaults to a shared empty array rather than a new list, so a fresh instance reports no
        /// tendencies without allocating.
        /// </summary>
        public IReadOnlyList<string> Tendencies { get; set; } = Array.Empty<string>();
        public string RoleName { get; set; } = string.Empty;
        public string PositionCategory { get; set; } = string.Empty;
        public string Duty { get; set; } = string.Empty;
        public double Score { get; set; }
        public string KeyAttributesSummary { get; set; } = string.Empty;
        public List<string> TacticalTraits { get; set; } = new();
        public string RoleDescription { get; set; } = string.Empty;
        public string TacticalStyleRationale { get; set; } = string.Empty;
        public List<RoleAttributeItem> KeyAttributesList { get; set; } = new();
    }
}
