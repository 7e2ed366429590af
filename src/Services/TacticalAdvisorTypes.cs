using System.Collections.Generic;

namespace FM26Studio.Services
{
    /// <summary>
    /// Team playing style. The order is the catalogue's (TacticalAdvisorService.StylesAndPlayerAnalysis.cs), since the
    /// recommenders loop over Enum.GetValues and keep the earlier style on a tie.
    /// </summary>
    public enum TacticalStyle
    {
        Gegenpress,
        TikiTaka,
        VerticalTikiTaka,
        ControlPossession,
        WingPlay,
        RouteOne,
        FluidCounterAttack,
        DirectCounterAttack,
        Catenaccio,
        ParkTheBus
    }

    public enum TacticalMentality
    {
        VeryDefensive,
        Defensive,
        Cautious,
        Balanced,
        Positive,
        Attacking,
        VeryAttacking
    }

    /// <summary>
    /// One entry of the style catalogue.
    /// </summary>
    public class TacticalStyleDefinition
    {
        public TacticalStyle Style { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public TacticalMentality DefaultMentality { get; set; }
        public string RecommendedFormation { get; set; } = string.Empty;
        public List<string> KeyAttributes { get; set; } = new();
        public List<TacticalInstructionDirective> InPossessionDirectives { get; set; } = new();
        public List<TacticalInstructionDirective> OutOfPossessionDirectives { get; set; } = new();
    }

    /// <summary>
    /// One team or player instruction with its badge (BadgeColor is #RRGGBB).
    /// </summary>
    public class TacticalInstructionDirective
    {
        public string Category { get; set; } = string.Empty;
        public string Directive { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string BadgeColor { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>
    /// One key attribute shown for a role, on the 1-20 scale.
    /// </summary>
    public class RoleAttributeItem
    {
        public string Name { get; set; } = string.Empty;
        public byte Value { get; set; }
    }

    /// <summary>
    /// Plans A, B and C for a squad, plus the user's preferred plan once one is built.
    /// </summary>
    public class TacticalTriplePlans
    {
        public OptimalTacticalRecommendation PlanA { get; set; } = new();
        public OptimalTacticalRecommendation PlanB { get; set; } = new();
        public OptimalTacticalRecommendation PlanC { get; set; } = new();
        public OptimalTacticalRecommendation? PreferredPlan { get; set; }
        public OppositionTacticalProfile? OpponentProfile { get; set; }
    }

    /// <summary>
    /// Squad fit for one lineup, style and mentality.
    /// </summary>
    public class TeamTacticalReport
    {
        public TacticalStyle Style { get; set; }
        public TacticalMentality Mentality { get; set; }
        public double OverallSynergyScore { get; set; }
        public List<string> KeyStrengths { get; set; } = new();
        public List<string> SquadWarnings { get; set; } = new();
        public List<BestXIPositionSlot> Lineup { get; set; } = new();

        public string SynergyFormatted => $"{OverallSynergyScore:N0}%";
        // Same cut-offs and colours as the slot fit badges (BestXIPositionSlot.StyleFitnessColor).
        public string SynergyRating => OverallSynergyScore >= 80 ? "Elite" : (OverallSynergyScore >= 65 ? "Strong" : (OverallSynergyScore >= 50 ? "Moderate" : "Poor"));
        public string SynergyColor => OverallSynergyScore >= 80 ? "#10B981" : (OverallSynergyScore >= 65 ? "#38BDF8" : (OverallSynergyScore >= 50 ? "#F59E0B" : "#EF4444"));
    }

    /// <summary>
    /// Scouting result for an opponent squad.
    /// </summary>
    public class OppositionTacticalProfile
    {
        public string OpponentClubName { get; set; } = string.Empty;
        public int SquadSize { get; set; }
        // 100 is the average AnalyzeOpponent falls back to when it has no players.
        public double AverageCa { get; set; } = 100.0;
        public double AverageCbPace { get; set; }
        public double AverageMidfieldPassing { get; set; }
        public List<string> KeyPlayerThreats { get; set; } = new();
        public string HighThreatArea { get; set; } = string.Empty;
        public string ExploitableWeakness { get; set; } = string.Empty;
        public string TacticalCounterAdvice { get; set; } = string.Empty;
        // AnalyzeOpponent sets it from the ability bands; null in the balanced band, where the
        // style bonuses in RecommendOptimalTactic stay off.
        public TacticalStyle? Style { get; set; }
    }

    /// <summary>
    /// An in-match alert card (fatigue, card risk or tactical shift).
    /// </summary>
    public class LiveMatchAlert
    {
        public string AlertType { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string BadgeColor { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string ActionRecommendation { get; set; } = string.Empty;
    }
}
