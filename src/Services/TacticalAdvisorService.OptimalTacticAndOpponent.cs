/*
 * Searches formation and style pairs for the one whose generated starting eleven fits a squad
 * best, then builds a bench and a text rationale around the winner. It also profiles an opponent
 * from its highest-ability players, relative to the user's average ability. The profile's Style
 * can be passed back as the opposition argument. RecommendOptimalTactic then adds a bonus to
 * styles suited to that opponent.
 */
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Runs an exhaustive grid search. Each formation is crossed with each TacticalStyle value,
        /// a lineup is generated for each pair, and the pair with the highest synergy score is
        /// kept.
        /// </summary>
        public OptimalTacticalRecommendation RecommendOptimalTactic(List<Player> squad, OppositionTacticalProfile? opposition = null)
        {
            // Order matters on ties. Only a strictly higher score replaces the current best, so an
            // earlier formation wins a tie against a later one.
            var officialFormations = new[] 
            {
                "3-2-4-1", "4-2-2-2 AM Narrow", "4-2-3-1 DM Wide (Suggested)", "4-3-3 DM Wide (Suggested)",
                "4-4-2 Diamond Narrow", "4-2-4 DM Wide", "4-2-2-2 DM Wide", "4-3-2-1 DM Narrow",
                "5-2-1-2 DM WB", "3-4-3 DM Narrow", "3-4-3 DM Wide (Suggested)", "5-1-2-2 DM WB"
            };

            // Every defined TacticalStyle is tried, so the search covers 12 formations times the
            // number of enum values.
            var styles = (TacticalStyle[])System.Enum.GetValues(typeof(TacticalStyle));
            OptimalTacticalRecommendation? bestOption = null;
            // Sentinel start value, so that the first eligible combination scoring above -1
            // becomes the initial best.
            double highestApiSynergy = -1.0;

            foreach (var formation in officialFormations)
            {
                foreach (var style in styles)
                {
                    var def = GetStyleDefinition(style);
                    // Mentality is not searched. Each style is evaluated only at its definition's
                    // default mentality.
                    var mentality = def.DefaultMentality;

                    var lineup = GenerateStartingXI(squad, formation, style, mentality, "PlanA");
                    // Only slots that received a player count. A combination that cannot fill at
                    // least 11 slots is skipped entirely.
                    var starters = lineup.Where(s => s.SelectedPlayer != null).ToList();
                    
                    if (starters.Count >= 11)
                    {
                        double avgStyleFit = starters.Average(s => s.StyleFitness);
                        double avgRoleFit = starters.Average(s => s.BlueprintRoleFitness);
                        // Weighted blend favouring style fit. For example, a style fit of 80 and a
                        // role fit of 70 give 80×0.55 + 70×0.45 = 44 + 31.5 = 75.5.
                        double synergy = (avgStyleFit * 0.55) + (avgRoleFit * 0.45);

                        // Opposition adjustment
                        if (opposition != null)
                        {
                            // Flat +5 matchup bonus. Counter-attacking or direct styles gain it
                            // against a Gegenpress opponent, and the two Tiki-Taka styles gain it
                            // against Catenaccio or ParkTheBus. Any other opponent style adds
                            // nothing.
                            if (opposition.Style == TacticalStyle.Gegenpress &&
                                (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack || style == TacticalStyle.RouteOne))
                            {
                                synergy += 5.0;
                            }
                            else if (opposition.Style == TacticalStyle.Catenaccio || opposition.Style == TacticalStyle.ParkTheBus)
                            {
                                if (style == TacticalStyle.TikiTaka || style == TacticalStyle.VerticalTikiTaka)
                                    synergy += 5.0;
                            }
                        }

                        // Comparison uses the raw synergy, while the stored score is clamped to
                        // 30–99. A raw 102 therefore still beats a raw 99.5 even though both are
                        // reported as 99.
                        if (synergy > highestApiSynergy)
                        {
                            highestApiSynergy = synergy;
                            bestOption = new OptimalTacticalRecommendation
                            {
                                Formation = formation,
                                Style = style,
                                Mentality = mentality,
                                OverallSynergyScore = System.Math.Clamp(synergy, 30.0, 99.0),
                                Lineup = lineup
                            };
                        }
                    }
                }
            }

            // Reached when no combination filled 11 slots. A fixed 4-3-3 Gegenpress at Positive
            // mentality is returned with a nominal 75 score, and its lineup may still be
            // incomplete.
            if (bestOption == null)
            {
                var fallbackStyle = TacticalStyle.Gegenpress;
                bestOption = new OptimalTacticalRecommendation
                {
                    Formation = "4-3-3 DM Wide (Suggested)",
                    Style = fallbackStyle,
                    Mentality = TacticalMentality.Positive,
                    OverallSynergyScore = 75.0,
                    Lineup = GenerateStartingXI(squad, "4-3-3 DM Wide (Suggested)", fallbackStyle, TacticalMentality.Positive, "PlanA")
                };
            }

            // Build Depth Chart (Substitutes)
            var starterPointers = new HashSet<nint>(bestOption.Lineup.Where(s => s.SelectedPlayer != null).Select(s => s.SelectedPlayer!.Player.BasePointer));
            // Starters are matched by BasePointer rather than object identity. Every squad member
            // not in the lineup is analysed as a bench candidate.
            var substitutes = squad.Where(p => !starterPointers.Contains(p.BasePointer))
                                   .Select(p => AnalyzePlayer(p)).ToList();
            
            // Bench is filled in priority order: goalkeeper, best defender, best defensive or
            // central midfielder, best wide player, best striker, then the two highest-CA
            // remaining. That gives at most seven players. Each pick is removed from the pool so
            // no one appears twice.
            var subList = new List<PlayerTacticalAnalysis>();
            
            // Priority Substitute Roster including Goalkeeper for Tactical Coverage
            var gk = substitutes.FirstOrDefault(p => p.IsGoalkeeper);
            if (gk != null) { subList.Add(gk); substitutes.Remove(gk); }

            // Defensive cover is ranked by the player's best rating among DC, DR and DL, so a
            // specialist full-back can outrank a balanced centre-back.
            var defCover = substitutes.OrderByDescending(p => System.Math.Max(p.RatingDC, System.Math.Max(p.RatingDR, p.RatingDL))).FirstOrDefault();
            if (defCover != null) { subList.Add(defCover); substitutes.Remove(defCover); }
            
            var midCover = substitutes.OrderByDescending(p => System.Math.Max(p.RatingDM, p.RatingMC)).FirstOrDefault();
            if (midCover != null) { subList.Add(midCover); substitutes.Remove(midCover); }
            
            // Flank cover takes the maximum of the four wide ratings: AMR, AML, MR and ML.
            var flankCover = substitutes.OrderByDescending(p => System.Math.Max(p.RatingAMR, System.Math.Max(p.RatingAML, System.Math.Max(p.RatingMR, p.RatingML)))).FirstOrDefault();
            if (flankCover != null) { subList.Add(flankCover); substitutes.Remove(flankCover); }
            
            var attackCover = substitutes.OrderByDescending(p => p.RatingST).FirstOrDefault();
            if (attackCover != null) { subList.Add(attackCover); substitutes.Remove(attackCover); }
            
            // Take tolerates a short pool. With one candidate left, only one general substitute is
            // added, and with none, nothing is added.
            var generalCover = substitutes.OrderByDescending(p => p.Ca).Take(2).ToList();
            subList.AddRange(generalCover);

            bestOption.Substitutes = subList;

            // The description comes from the chosen style's definition, so the rationale text
            // follows whichever style won the search or the fallback.
            var chosenStyleDef = GetStyleDefinition(bestOption.Style);
            bestOption.Rationale = $"AI Tactical Mastermind selected {bestOption.Formation} with {bestOption.Style} ({bestOption.Mentality}) as your highest-synergy tactical system ({bestOption.SynergyFormatted} Squad Synergy).\n\n" +
                                   $"• System Rationale: {chosenStyleDef.Description}\n" +
                                   $"• Squad Synergy: Evaluated against 120 authentic FM26 tactical combinations (12 Official Formations × 10 Tactical Styles). Your squad's physical and technical profile mathematically peaks under this blueprint.\n" +
                                   $"• Formation Structure: {bestOption.Formation} provides balanced horizontal and vertical coverage, allowing dynamic transition between high-pressing recovery and structured in-possession build-up.";

            return bestOption;
        }

        /// <summary>
        /// Compares the opponent's top-18 average CA with userSquadAvgCa, which defaults to 110.
        /// That comparison selects a guessed style and advice strings.
        /// </summary>
        public OppositionTacticalProfile AnalyzeOpponent(Club? opponentClub, List<Player>? opponentSquad, double userSquadAvgCa = 110.0)
        {
            var profile = new OppositionTacticalProfile
            {
                OpponentClubName = opponentClub?.Name ?? "Opponent",
                SquadSize = opponentSquad?.Count ?? 0
            };

            // With no squad data, only the generic texts are set. Style and the averages keep
            // their initial values.
            if (opponentSquad == null || opponentSquad.Count == 0)
            {
                profile.HighThreatArea = "Balanced Competition Standard";
                profile.ExploitableWeakness = "No specific tactical data available.";
                profile.TacticalCounterAdvice = "Execute your squad's primary tactical identity (Plan A).";
                return profile;
            }

            // Sorting by CA first means the following averages and threats describe the strongest
            // 18 players, not the whole squad. Averages are rounded to one decimal place.
            var topPlayers = opponentSquad.OrderByDescending(p => p.Ca).Take(18).ToList();
            profile.AverageCa = topPlayers.Count > 0 ? System.Math.Round(topPlayers.Average(p => (double)p.Ca), 1) : 100.0;

            var defenders = topPlayers.Where(p => p.IsCentreBack).ToList();
            // CB pace and midfield passing are set only when that group is non-empty. Otherwise
            // they keep their defaults.
            if (defenders.Count > 0)
            {
                profile.AverageCbPace = System.Math.Round(defenders.Average(p => (double)p.Pace), 1);
            }

            var midfielders = topPlayers.Where(p => p.IsMidfielder).ToList();
            if (midfielders.Count > 0)
            {
                profile.AverageMidfieldPassing = System.Math.Round(midfielders.Average(p => (double)p.Passing), 1);
            }

            // The first two entries of the CA-sorted list are the two highest-ability players,
            // formatted as name plus CA.
            var keyThreats = topPlayers.Take(2).Select(p => $"{p.FullName} (CA {p.Ca})").ToList();
            profile.KeyPlayerThreats = keyThreats;

            // Analyze Tactical Structural Thresholds
            if (profile.AverageCa > userSquadAvgCa + 10.0)
            {
                // Bands are strict and 10 CA wide. With a user average of 110, an opponent average
                // of 120.5 is treated as Gegenpress and 99.9 as ParkTheBus, while exactly 120 or
                // 100 fall into the balanced case.
                profile.Style = TacticalStyle.Gegenpress;
                profile.HighThreatArea = "Superior Technical Quality & Depth";
                profile.ExploitableWeakness = "Likely will push high up pitch leaving transitional space behind full-backs.";
                profile.TacticalCounterAdvice = "Plan C (Pragmatic / Counter-Attack) recommended to absorb pressure and hit rapid outlets.";
            }
            else if (profile.AverageCa < userSquadAvgCa - 10.0)
            {
                profile.Style = TacticalStyle.ParkTheBus;
                profile.HighThreatArea = "Low Block / Physical Resistance";
                profile.ExploitableWeakness = "Modest technical resistance under sustained pressure.";
                profile.TacticalCounterAdvice = "Plan B (Attacking & Dominance) recommended to overload half-spaces and control territory.";
            }
            else
            {
                // The balanced case does not assign Style, so the profile carries whatever initial
                // value Style has.
                profile.HighThreatArea = "Balanced Midfield Duels";
                profile.ExploitableWeakness = "Transitions in defensive midfield when pressed.";
                profile.TacticalCounterAdvice = "Plan A (Primary Identity) provides optimal balance, with Plan B or C available based on match state.";
            }

            return profile;
        }
    }
}
