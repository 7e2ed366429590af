using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Returns up to three recommendations with distinct formations, or an empty list when no
        /// usable squad is found.
        /// </summary>
        public List<OptimalTacticalRecommendation> GetOptimalTacticalBlueprints(List<Player> allPlayers)
        {
            var blueprints = new List<OptimalTacticalRecommendation>();
            if (allPlayers == null || allPlayers.Count == 0) return new List<OptimalTacticalRecommendation>();

            // The squad is every player with positive Ca whose club matches, ignoring case, the
            // club of the first list entry, even if that entry itself has Ca 0. If the first
            // entry's club is null or empty, nothing matches and an empty list comes back.
            var squad = allPlayers.Where(p => p.Ca > 0 && !string.IsNullOrEmpty(p.Club) && p.Club.Equals(allPlayers.FirstOrDefault()?.Club, StringComparison.OrdinalIgnoreCase)).ToList();
            if (squad.Count == 0) return new List<OptimalTacticalRecommendation>();

            // 1. PLAN A (PURE IDENTITY)
            var planAAllowed = new HashSet<string> { "4-3-3 (Flexible)", "4-3-3 (Wide)", "4-2-3-1 (Wide)", "4-4-2 (Wide)", "3-4-2-1 (Wing-Backs)", "3-4-3 (Wing-Backs)", "4-1-4-1 (Wide)" };
            var planAStyles = new HashSet<TacticalStyle> { TacticalStyle.TikiTaka, TacticalStyle.PossessionControl, TacticalStyle.EfficientPossession, TacticalStyle.ManipulativeCounter, TacticalStyle.ProactiveResponsive, TacticalStyle.LowBlockCounter, TacticalStyle.DevastatingCounter, TacticalStyle.NarrativeAscendancy };

            // The 4-3-3 (Wide) EfficientPossession preset inside FindBestTacticWithStylePriority
            // meets both the formation and the style filter, so planA is non-null and is
            // dereferenced below without a check.
            var planA = FindBestTacticWithStylePriority(squad, s => planAAllowed.Contains(s.Formation) && planAStyles.Contains(s.Style)) 
                     ?? FindBestTacticWithStylePriority(squad, s => planAAllowed.Contains(s.Formation));
            
            blueprints.Add(planA);
            if (string.IsNullOrEmpty(squad.FirstOrDefault()?.Club)) return blueprints;

            // 2. PLAN B (TACTICAL PIVOT - Diametrically Opposed World-Class Style from Pure Identity Series)
            var planBAllowed = new HashSet<string> { "4-2-3-1 (Wide)", "3-5-2 (Wide)", "4-5-1 (Wide)", "4-4-2 (Classic)", "4-1-4-1 (Wide)" };
            OptimalTacticalRecommendation planB;
            var planBStyles = new HashSet<TacticalStyle> { TacticalStyle.PositionalAttack, TacticalStyle.ControlledPossession, TacticalStyle.TwoPerPositionalPlay, TacticalStyle.CenteredAttacking, TacticalStyle.PatientPossession };

            // Plan A's formation prefix picks the Plan B pools. Back-three, five-back and 4-2
            // shapes pivot to TikiTaka or PossessionControl. 4-3 shapes pivot to the opposite
            // family of style. Any other prefix, such as 4-4-2 (Wide) or 4-1-4-1 (Wide), keeps the
            // defaults declared above.
            if (planA.Formation.StartsWith("4-2") || planA.Formation.StartsWith("3-4") || planA.Formation.StartsWith("3-2") || planA.Formation.StartsWith("5")) {
                planBAllowed = new HashSet<string> { "4-3-3 (Flexible)", "4-3-3 (Wide)", "3-4-2-1 (Wing-Backs)", "4-4-2 (Wide)", "4-1-4-1 (Wide)", "4-2-3-1 (Wide)" };
                planBStyles = new HashSet<TacticalStyle> { TacticalStyle.TikiTaka, TacticalStyle.PossessionControl };
            } else if (planA.Formation.StartsWith("4-3")) {
                planBAllowed = new HashSet<string> { "4-2-3-1 (Wide)", "4-5-1 (Wide)", "4-4-2 (Wide)", "4-4-2 (Classic)", "3-5-2 (Wide)", "3-5-2 (Narrow)", "3-4-3 (Wide)", "4-1-4-1 (Wide)" };
                // ProactiveResponsive counts as a counter style here, so a 4-3 Plan A using it
                // gets the possession-based Plan B styles.
                var isCounterA = planA.Style == TacticalStyle.ManipulativeCounter || planA.Style == TacticalStyle.LowBlockCounter || planA.Style == TacticalStyle.DevastatingCounter || planA.Style == TacticalStyle.ProactiveResponsive;
                planBStyles = isCounterA 
                    ? new HashSet<TacticalStyle> { TacticalStyle.PositionalAttack, TacticalStyle.PatientPossession, TacticalStyle.EfficientPossession } 
                    : new HashSet<TacticalStyle> { TacticalStyle.LowBlockCounter, TacticalStyle.DevastatingCounter, TacticalStyle.CounterPress, TacticalStyle.ManipulativeCounter };
            }

            // Each step relaxes the filter: pool formation and pool style, then pool formation
            // only, then any formation except the 5-1-2-2 and 5-2-1-2 shapes. Every step excludes
            // Plan A's formation. The three presets have distinct formations, so at least two pass
            // the last step and planB is not null.
            planB = FindBestTacticWithStylePriority(squad, s => planBAllowed.Contains(s.Formation) && s.Formation != planA.Formation && planBStyles.Contains(s.Style))
                 ?? FindBestTacticWithStylePriority(squad, s => planBAllowed.Contains(s.Formation) && s.Formation != planA.Formation)
                 ?? FindBestTacticWithStylePriority(squad, s => s.Formation != planA.Formation && !s.Formation.Contains("5-1-2-2") && !s.Formation.Contains("5-2-1-2"));

            if (planB.Formation != planA.Formation)
                blueprints.Add(planB);

            // 3. PLAN C (PRAGMATIC FALLBACK)
            var planCAllowed = new HashSet<string> { "4-3-3 (Defensive)", "4-2-3-1 (Narrow)", "4-4-2 (Classic)", "4-4-2 (Narrow)", "4-5-1 (Wide)", "4-1-4-1 (Wide)", "3-5-2 (Wide)" };
            var pragmaticStyles = new HashSet<TacticalStyle> { TacticalStyle.ProactiveResponsive, TacticalStyle.LowBlockCounter, TacticalStyle.DevastatingCounter, TacticalStyle.NarrativeAscendancy, TacticalStyle.VerticalDirect, TacticalStyle.PhysicalDominance, TacticalStyle.SetPieceAttacking, TacticalStyle.StringentDefend };

            // None of the three preset formations is in planCAllowed, so only the evaluated pick
            // can qualify and planCRec may be null, hence the check below.
            var planCRec = FindBestTacticWithStylePriority(squad, s => planCAllowed.Contains(s.Formation) && s.Formation != planA.Formation && s.Formation != planB.Formation && pragmaticStyles.Contains(s.Style)) 
                        ?? FindBestTacticWithStylePriority(squad, s => planCAllowed.Contains(s.Formation) && s.Formation != planA.Formation && s.Formation != planB.Formation);

            if (planCRec != null && planCRec.Formation != planA.Formation && planCRec.Formation != planB.Formation) blueprints.Add(planCRec);
            if (blueprints.Count == 3) return blueprints;

            // 4. DIVERSE FILLERS
            var fillerCandidates = new List<OptimalTacticalRecommendation?> 
            { 
                FindBestTacticWithStylePriority(squad, s => s.Formation != planA.Formation && s.Formation != planB.Formation), 
                FindSuboptimalWildcard(squad, planA, blueprints)
            };

            // Candidates are tried in order until three entries exist; nulls and formations
            // already in the list are skipped.
            foreach (var filler in fillerCandidates)
            {
                if (blueprints.Count >= 3) break;
                if (filler == null) continue;
                if (!blueprints.Any(b => b.Formation == filler.Formation)) blueprints.Add(filler);
            }

            return blueprints;
        }

        /// <summary>
        /// Tries every listed formation except Plan A's with every listed style, up to 25 × 18 =
        /// 450 EvaluateTactic calls, and keeps the lowest-scoring exact match. It is returned only
        /// when it scores strictly below Plan A, otherwise null.
        /// </summary>
        private OptimalTacticalRecommendation? FindSuboptimalWildcard(List<Player> squad, OptimalTacticalRecommendation planA, List<OptimalTacticalRecommendation> currentBlueprints)
        {
            var allTactics = new[] { "4-3-3 (Attacking)", "4-3-3 (Wide)", "4-3-3 (Flexible)", "4-3-3 (Control)", "4-3-3 (Defensive)", "4-2-3-1 (Wide)", "4-2-3-1 (Narrow)", "4-4-2 (Wide)", "4-4-2 (Narrow)", "4-5-1 (Wide)", "4-1-4-1 (Wide)", "4-3-2-1 (Narrow)", "4-3-2-1 (Christmas Tree)", "3-5-2 (Wide)", "3-5-2 (Narrow)", "3-3-2-2 (Attacking)", "3-3-2-2 (Control)", "3-4-3 (Wide)", "5-3-2 (Wide)", "5-3-2 (Three-Man Midfield)", "5-4-1 (Wide)", "3-4-1-2 (Wide)", "3-4-1-2 (Narrow)", "3-4-2-1 (Wing-Backs)", "3-2-4-1 (Christmas Tree)" };
            var styles = new[] { TacticalStyle.TikiTaka, TacticalStyle.PossessionControl, TacticalStyle.PositionalAttack, TacticalStyle.EfficientPossession, TacticalStyle.ControlledPossession, TacticalStyle.PatientPossession, TacticalStyle.NarrativeAscendancy, TacticalStyle.ProactiveResponsive, TacticalStyle.TwoPerPositionalPlay, TacticalStyle.ManipulativeCounter, TacticalStyle.LowBlockCounter, TacticalStyle.DevastatingCounter, TacticalStyle.CounterPress, TacticalStyle.CenteredAttacking, TacticalStyle.SetPieceAttacking, TacticalStyle.VerticalDirect, TacticalStyle.PhysicalDominance, TacticalStyle.StringentDefend };
            
            OptimalTacticalRecommendation? worst = null;
            foreach (var f in allTactics)
            {
                if (planA.Formation == f) continue;
                foreach (var s in styles)
                {
                    var rec = EvaluateTactic(squad, OptimizationMode.Pure, o => o.Formation == f && o.Style == s);
                    // EvaluateTactic's result counts only when it is exactly the requested
                    // formation and style pair; any other result is ignored.
                    if (rec.Formation != f || rec.Style != s) continue;
                    
                    // Strict less-than keeps the first pair found among equal lowest scores.
                    // Reason is then overwritten on the evaluated object itself.
                    if (worst == null || rec.EffectiveScore < worst.EffectiveScore) 
                    { 
                        worst = rec; 
                        worst.Reason = $"Extreme Squad Adaptability: Simulating Moneyball architecture of {f} running {s} (Score: {rec.EffectiveScore})"; 
                    }
                }
            }

            return worst != null && worst.EffectiveScore < planA.EffectiveScore ? worst : null;
        }

        /// <summary>
        /// Returns an empty recommendation, not null, when the list or filtered squad is empty.
        /// Otherwise it returns only Plan A, copied field by field with a fixed SquadStrength
        /// label.
        /// </summary>
        public OptimalTacticalRecommendation GetBestTactics(List<Player> allPlayers)
        {
            if (allPlayers == null || allPlayers.Count == 0) return new OptimalTacticalRecommendation();

            var squad = allPlayers
                .Where(p => p.Ca > 0 && !string.IsNullOrEmpty(p.Club) && p.Club.Equals(allPlayers.FirstOrDefault()?.Club, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (squad.Count == 0) return new OptimalTacticalRecommendation();

            // Define Transversal Quality (CA) Tiers for all Formations & Styles
            // Includes Total Football benchmarks (4-3-3, 4-3-3 Flexible, 4-3-3 Wide)
            var formationsSharedCA = new HashSet<string> { "4-3-3 (Attacking)", "4-3-3 (Wide)", "4-3-3 (Flexible)", "4-3-3 (Control)", "4-3-3 (Defensive)", "4-3-3", "4-4-2 (Narrow)", "4-4-2 (Wide)", "4-2-3-1 (Narrow)", "4-2-3-1 (Wide)", "4-5-1 (Wide)", "4-1-4-1 (Wide)", "4-3-2-1 (Narrow)", "4-3-2-1 (Christmas Tree)", "3-5-2 (Wide)", "3-5-2 (Narrow)", "3-4-3 (Flexible)", "3-4-3 (Wide)", "5-3-2 (Wide)", "5-3-2 (Three-Man Midfield)", "5-4-1 (Wide)", "3-4-1-2 (Wide)", "3-4-1-2 (Narrow)", "3-4-2-1 (Wing-Backs)", "3-4-2-1", "3-4-2-1 (Christmas Tree)", "3-2-4-1 (Narrow)", "3-2-4-1 (Wide)", "3-2-4-1 (Christmas Tree)", "5-2-1-2 (Narrow)", "5-2-1-2 (Christmas Tree)", "5-1-2-2 (Tiki Taka)", "5-1-2-2 (Christmas Tree)", "4-2-4 (Christmas Tree)", "3-3-2-2 (Attacking)", "3-3-2-2 (Control)" };
            var stylesSharedCA = new HashSet<TacticalStyle> { TacticalStyle.TikiTaka, TacticalStyle.PossessionControl, TacticalStyle.PositionalAttack, TacticalStyle.EfficientPossession, TacticalStyle.ControlledPossession, TacticalStyle.PatientPossession, TacticalStyle.NarrativeAscendancy, TacticalStyle.ProactiveResponsive, TacticalStyle.TwoPerPositionalPlay };

            // Select Plan A within the shared architectural constraints
            var planA = FindBestTacticWithStylePriority(squad, s => formationsSharedCA.Contains(s.Formation) && stylesSharedCA.Contains(s.Style)) 
                     ?? FindBestTacticWithStylePriority(squad, s => formationsSharedCA.Contains(s.Formation));

            // Return recommendation with alternative backup best elevens for Control and Pure modes
            return new OptimalTacticalRecommendation
            {
                Formation = planA.Formation,
                Style = planA.Style,
                Reason = planA.Reason,
                EffectiveScore = planA.EffectiveScore,
                SquadStrength = "Elite Planned Identity Sequence",
                BestPlayersForRole = planA.BestPlayersForRole,
                BestElevenRankings = planA.BestElevenRankings,
                PureBestElevenRankings = planA.PureBestElevenRankings,
                ControlBestElevenRankings = planA.ControlBestElevenRankings
            };
        }

        /// <summary>
        /// Builds four candidates: the evaluated pick for this condition plus three fixed presets.
        /// The presets never set EffectiveScore, so they stay at 0 and only win if the evaluated
        /// pick fails the condition or scores below 0. OrderByDescending is stable, so on equal
        /// scores the evaluated pick, listed first, wins. If no candidate satisfies the condition,
        /// null is returned so callers can fall back.
        /// </summary>
        private OptimalTacticalRecommendation FindBestTacticWithStylePriority(List<Player> squad, Func<OptimalTacticalRecommendation, bool>? condition)
        {
             // The presets are new objects on every call, so a caller that mutates a returned
             // preset does not change later results.
             var wide = new OptimalTacticalRecommendation { Formation = "4-3-3 (Wide)", Style = TacticalStyle.EfficientPossession, Reason = "World-Class Totaalvoetbal Fallback (Width, Vertical Directness, and total tactical freedom)." };
             var narrowDirect = new OptimalTacticalRecommendation { Formation = "4-2-3-1 (Wide)", Style = TacticalStyle.DevastatingCounter, Reason = "Compact central press and multi-layered creative attacks without spare defensive cover." };
             var defensive = new OptimalTacticalRecommendation { Formation = "4-4-2 (Wide)", Style = TacticalStyle.PhysicalDominance, Reason = "Robust flat four defensive block balanced against target-forward attacking transitions." };

             // The condition is also passed to EvaluateTactic, but its result is still checked
             // against the condition below like the presets.
             var options = new List<OptimalTacticalRecommendation> 
             { 
                 EvaluateTactic(squad, OptimizationMode.Pure, condition),
                 wide,
                 narrowDirect,
                 defensive
             };
             
             // With a null condition all four candidates pass, so the result cannot be null.
             return options.Where(o => condition == null || condition(o)).OrderByDescending(p => p.EffectiveScore).FirstOrDefault();
        }

        /// <summary>
        /// Unlike the other public methods this does not restrict players to one club. Players with
        /// Ca 0 or below are analysed but dropped by the final filter.
        /// </summary>
        public List<PlayerTacticalAnalysis> GetPlayerRankings(List<Player> allPlayers)
        {
            if (allPlayers == null || allPlayers.Count == 0) return new List<PlayerTacticalAnalysis>();

            var analyses = new List<PlayerTacticalAnalysis>();

            foreach (var player in allPlayers)
            {
                // ResponsibilityLoad multiplies the count of non-blank tendencies, with a minimum
                // of one, by Ca/200.0; the double literal keeps the division fractional. Example:
                // three tendencies and Ca 150 give 3 × 0.75 = 2.25, and none with Ca 120 gives 1 ×
                // 0.6 = 0.6.
                var tendencyCount = player.Tendencies.Count(t => !string.IsNullOrWhiteSpace(t));
                if (tendencyCount == 0) tendencyCount = 1; // Normalize

                analyses.Add(new PlayerTacticalAnalysis
                {
                    Player = player,
                    DynamicCa = player.Ca,
                    PotentialScore = player.Ca,
                    Style = player.Style,
                    ResponsibilityLoad = tendencyCount * (player.Ca / 200.0)
                });
            }

            // Sorts by the larger of scaled attributes 23 and 24, breaking ties by DynamicCa,
            // which is a plain copy of Ca here.
            return analyses.Where(a => a.Player.Ca > 0)
                           .OrderByDescending(a => Math.Max(a.Player.ReadScaledAttribute(23), a.Player.ReadScaledAttribute(24)))
                           .ThenByDescending(a => a.DynamicCa)
                           .ToList();
        }
    }

    /// <summary>
    /// Holds one position's candidate pool, ranked scores and chosen player. The collections start
    /// empty rather than null.
    /// </summary>
    public class BestXIPositionSlot
    {
        public string PositionRole { get; set; } = string.Empty;
        public List<Player> AllPlayers { get; set; } = new();
        public List<PlayerRoleScore> RankedPlayers { get; set; } = new();
        public Player? SelectedPlayer { get; set; }
        /// <summary>
        /// Both derived values read through SelectedPlayer and are 0 while no player is selected.
        /// </summary>
        public int SelectedCa => SelectedPlayer?.Ca ?? 0;
        public ushort SelectedPa => SelectedPlayer?.Pa ?? 0;
        public PlayerRoleScore? SelectedScore { get; set; }
        public double StyleFitness { get; set; }
        public double BlueprintRoleFitness { get; set; }
    }
}
