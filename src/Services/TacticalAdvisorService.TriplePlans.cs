using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Returns three plans that share one opponent profile. If no pairing can fill all eleven
        /// slots, one fallback recommendation is used for all three plans.
        /// </summary>
        public TacticalTriplePlans GenerateTriplePlans(List<Player> squad, OppositionTacticalProfile? opposition = null)
        {
            // Only players with a CurrentAbility count toward the squad average. An empty result
            // becomes 100 through DefaultIfEmpty, so Average never sees an empty sequence.
            double avgCa = squad.Where(p => p.CurrentAbility.HasValue).Select(p => p.CurrentAbility!.Value).DefaultIfEmpty(100).Average();
            // 88 is kept as the potential baseline unless the global player list holds at least 20
            // club players.
            double avgPa = 88;
            if (MainWindow.Instance?.AllPlayers != null)
            {
                var clubPlayers = MainWindow.Instance.AllPlayers.Where(p => p.IsCurrentClubPlayer).ToList();
                if (clubPlayers.Count >= 20)
                {
                    // A club player with no PotentialAbility counts as 90 in this average.
                    avgPa = clubPlayers.Average(p => p.PotentialAbility ?? 90);
                }
            }

            // With the default avgPa of 88, a squad average CA of 91 is enough. With avgPa 92 and
            // avgCa 93, both tests fail (93 < 95 and 93 < 96), so the squad is not high quality.
            bool highQualitySquad = avgCa >= (avgPa + 3.0) || avgCa >= 96;
            // Either absolute strength or the gap counts. With our average CA at 110 and the
            // opponent's at 130, the gap of 20 exceeds 18, so the opponent is treated as dominant
            // even though 130 is under 135.
            bool eliteOpponentDominance = opposition != null && (opposition.AverageCa > 135 || (opposition.AverageCa - avgCa) > 18);

            var allCandidates = new List<OptimalTacticalRecommendation>();
            // These strings must match the allowed-formation sets below exactly, ignoring case,
            // because plan selection uses set membership. Scoring uses substring checks instead,
            // so "4-2-2-2" matches both 4-2-2-2 entries.
            var formations = new[] { "4-2-3-1 DM Wide (Suggested)", "4-3-3 DM Wide (Suggested)", "5-2-1-2 DM WB", "4-4-2 Diamond Narrow", "3-2-4-1", "4-3-2-1 DM Narrow", "4-2-4 DM Wide", "4-2-2-2 DM Wide", "4-2-2-2 AM Narrow", "3-4-3 DM Narrow", "3-4-3 DM Wide", "5-1-2-2 DM WB" };
            var allStyles = Enum.GetValues<TacticalStyle>();

            foreach (var form in formations)
            {
                foreach (var style in allStyles)
                {
                    var def = GetStyleDefinition(style);
                    var mentality = def.DefaultMentality;

                    // Every candidate is built under the "PlanA" tag and the style's default
                    // mentality. Plans B and C later rebuild their lineups with their own
                    // mentality and tag.
                    var slots = GenerateStartingXI(squad, form, style, mentality, "PlanA");
                    var assigned = slots.Where(s => s.SelectedPlayer != null).ToList();
                    // Pairings that cannot put a player in all eleven slots are dropped from the
                    // candidate pool entirely.
                    if (assigned.Count < 11) continue;

                    double avgStyle = assigned.Average(s => s.StyleFitness);
                    double avgRole = assigned.Average(s => s.BlueprintRoleFitness);
                    // Style fit and role fit are weighted equally. For example, averages of 80 and
                    // 70 give a base score of 75.
                    double baseScore = (avgStyle * 0.5) + (avgRole * 0.5);

                    // These flags overlap. Both defensive styles are also transitional, so they
                    // collect every counter-style penalty as well.
                    bool isDefensiveStyle = style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus;
                    bool isTransitionalCounterStyle = isDefensiveStyle || style == TacticalStyle.DirectCounterAttack || style == TacticalStyle.FluidCounterAttack;
                    bool isOwnershipStyle = style == TacticalStyle.Gegenpress || style == TacticalStyle.TikiTaka || style == TacticalStyle.VerticalTikiTaka || style == TacticalStyle.WingPlay || style == TacticalStyle.ControlPossession;

                    double popWeight = GetFormationPopularityWeight(form);
                    double effectiveScore = baseScore;

                    // The else-if means an ownership style in any other formation gets neither the
                    // bonus nor the penalty. The -30 also hits any style played in 5-1-2-2.
                    if (highQualitySquad)
                    {
                        if (isOwnershipStyle && (form.Contains("4-2-3-1") || form.Contains("4-3-3") || form.Contains("4-4-2 Diamond")))
                            effectiveScore += 12.0;
                        else if (isDefensiveStyle || form.Contains("5-1-2-2"))
                            effectiveScore -= 30.0;
                    }

                    // The penalties below stack. Park the Bus in 4-2-4 loses 35 here and 40 in the
                    // next block, plus 30 more for a high-quality squad, for 105 in total.
                    if (isTransitionalCounterStyle && (form.Contains("4-2-4") || form.Contains("4-2-2-2")))
                    {
                        effectiveScore -= 35.0;
                    }

                    if (isDefensiveStyle && (form.Contains("4-3-3") || form.Contains("4-2-4") || form.Contains("3-4-3") || form.Contains("3-2-4-1")))
                    {
                        effectiveScore -= 40.0;
                    }

                    if (eliteOpponentDominance)
                    {
                        // Against a dominant opponent, only the three counter or low-block styles
                        // in these shapes gain. Other styles in these shapes are left unchanged.
                        bool isSafeAnchor = form.Contains("4-2-3-1") || form.Contains("5-2-1-2") || form.Contains("5-1-2-2") || form.Contains("4-3-2-1");
                        if (isSafeAnchor)
                        {
                            if (style == TacticalStyle.Catenaccio || style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack)
                                effectiveScore += 12.0;
                        }
                        else if (form.Contains("4-3-3") || form.Contains("4-2-4") || form.Contains("3-2-4-1"))
                        {
                            effectiveScore -= 20.0;
                        }
                    }
                    else if (opposition != null)
                    {
                        if (opposition.AverageCa > 120 && (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack || style == TacticalStyle.Catenaccio))
                            effectiveScore += 4.5;
                        else if (opposition.AverageCa < 90 && isOwnershipStyle)
                            effectiveScore += 6.0;
                    }

                    // Popularity can add at most 4.0, for 4-2-3-1 at weight 10. 5-1-2-2 adds only
                    // 0.04, so this mostly breaks near-ties.
                    effectiveScore += popWeight * 0.4;

                    allCandidates.Add(new OptimalTacticalRecommendation
                    {
                        Formation = form,
                        IpFormation = form,
                        OopFormation = ResolveCanonicalOopFormation(form),
                        Style = style,
                        Mentality = mentality,
                        OverallSynergyScore = Math.Clamp(baseScore, 40.0, 95.0),
                        EffectiveScore = effectiveScore,
                        Lineup = slots
                    });
                }
            }

            if (allCandidates.Count == 0)
            {
                // The same fallback object is shared by all three plans, so changing one plan
                // changes the others.
                var fallback = RecommendOptimalTactic(squad, opposition);
                fallback.IpFormation = fallback.Formation;
                fallback.OopFormation = ResolveCanonicalOopFormation(fallback.Formation);
                return new TacticalTriplePlans
                {
                    PlanA = fallback,
                    PlanB = fallback,
                    PlanC = fallback,
                    OpponentProfile = opposition
                };
            }

            var allowedFormationsA = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "4-2-3-1 DM Wide (Suggested)", "4-3-3 DM Wide (Suggested)", "4-4-2 Diamond Narrow"
            };
            var allowedStylesA = new HashSet<TacticalStyle> { TacticalStyle.Gegenpress, TacticalStyle.ControlPossession, TacticalStyle.TikiTaka, TacticalStyle.VerticalTikiTaka, TacticalStyle.WingPlay };

            // Selection falls back in three steps: allowed formation and allowed style, then
            // allowed formation only, then any candidate. The last First cannot throw because the
            // pool is non-empty here. OrderByDescending is stable, so ties keep the loop order,
            // formation first and then style enum order.
            var planA = allCandidates
                .Where(c => allowedFormationsA.Contains(c.Formation) && allowedStylesA.Contains(c.Style))
                .OrderByDescending(c => c.EffectiveScore)
                .FirstOrDefault() 
                ?? allCandidates
                   .Where(c => allowedFormationsA.Contains(c.Formation))
                   .OrderByDescending(c => c.EffectiveScore)
                   .FirstOrDefault()
                ?? allCandidates.OrderByDescending(c => c.EffectiveScore).First();

            // Plan A is the candidate object itself, so it keeps its EffectiveScore and its
            // "PlanA" lineup.
            planA.PlanType = "Plan A • Primary Identity";
            string summaryA;
            if (!highQualitySquad)
            {
                // The counter-scouting text needs both a dominant opponent and a non-null profile.
                // A high-quality squad always gets the contender text instead.
                summaryA = eliteOpponentDominance && opposition != null
                    ? $"Counter-Scouting vs {opposition.OpponentClubName}: Resilient structure transitioning from {planA.Formation} to {planA.OopFormation} to exploit transitional spaces."
                    : "Balanced primary system maximizing individual player proficiencies and natural roles.";
            }
            else
            {
                summaryA = $"League Contender & Board Vision: High-tempo, dominant {planA.DisplayStyleName} system configured in a {planA.Formation} to command possession, pin opponents back, and maximize scoring output.";
            }
            PopulateSubsAndRationale(planA, squad, summaryA);

            var allowedFormationsB = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "4-3-3 DM Wide (Suggested)", "4-2-3-1 DM Wide (Suggested)", "4-4-2 Diamond Narrow", "3-4-3 DM Wide", "3-2-4-1"
            };
            var allowedStylesB = new HashSet<TacticalStyle> { TacticalStyle.TikiTaka, TacticalStyle.VerticalTikiTaka, TacticalStyle.Gegenpress, TacticalStyle.ControlPossession, TacticalStyle.WingPlay };

            // This pool covers every formation and style of Plan A's first step, so Plan B can
            // pick the same pairing as Plan A. It then differs only in its Positive mentality and
            // the lineup rebuilt for it.
            var planBRec = allCandidates
                .Where(c => allowedFormationsB.Contains(c.Formation) && allowedStylesB.Contains(c.Style))
                .OrderByDescending(c => c.EffectiveScore)
                .FirstOrDefault()
                ?? allCandidates
                   .Where(c => allowedFormationsB.Contains(c.Formation))
                   .OrderByDescending(c => c.EffectiveScore)
                   .FirstOrDefault()
                ?? allCandidates.OrderByDescending(c => c.EffectiveScore).First();

            // The lineup is rebuilt for Positive mentality under the "PlanB" tag. The candidate's
            // EffectiveScore is not copied to the new recommendation.
            var slotsB = GenerateStartingXI(squad, planBRec.Formation, planBRec.Style, TacticalMentality.Positive, "PlanB");
            var planB = new OptimalTacticalRecommendation
            {
                PlanType = "Plan B • Attacking & Dominance",
                Formation = planBRec.Formation,
                IpFormation = planBRec.Formation,
                OopFormation = ResolveCanonicalOopFormation(planBRec.Formation),
                Style = planBRec.Style,
                Mentality = TacticalMentality.Positive,
                OverallSynergyScore = planBRec.OverallSynergyScore,
                Lineup = slotsB
            };
            PopulateSubsAndRationale(planB, squad, "High-tempo, front-foot tactical variation designed to overload channels, break stubborn defensive blocks, and chase victories.");

            var allowedFormationsC = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "5-2-1-2 DM WB", "5-1-2-2 DM WB", "4-3-2-1 DM Narrow", "4-2-3-1 DM Wide (Suggested)", "4-3-3 DM Wide (Suggested)"
            };
            var pragmaticStyles = new HashSet<TacticalStyle> { TacticalStyle.FluidCounterAttack, TacticalStyle.DirectCounterAttack, TacticalStyle.Catenaccio, TacticalStyle.RouteOne, TacticalStyle.ParkTheBus };

            // Unlike Plans A and B, the last fallback here takes the first candidate in loop
            // order, not the highest score.
            var planCRec = allCandidates
                .Where(c => allowedFormationsC.Contains(c.Formation) && pragmaticStyles.Contains(c.Style))
                .OrderByDescending(c => c.EffectiveScore)
                .FirstOrDefault()
                ?? allCandidates
                   .Where(c => allowedFormationsC.Contains(c.Formation))
                   .OrderByDescending(c => c.EffectiveScore)
                   .FirstOrDefault()
                ?? allCandidates.First();

            // The lineup is rebuilt for Cautious mentality under the "PlanC" tag, in the same way
            // as Plan B.
            var slotsC = GenerateStartingXI(squad, planCRec.Formation, planCRec.Style, TacticalMentality.Cautious, "PlanC");
            var planC = new OptimalTacticalRecommendation
            {
                PlanType = "Plan C • Pragmatic & Counter",
                Formation = planCRec.Formation,
                IpFormation = planCRec.Formation,
                OopFormation = ResolveCanonicalOopFormation(planCRec.Formation),
                Style = planCRec.Style,
                Mentality = TacticalMentality.Cautious,
                OverallSynergyScore = planCRec.OverallSynergyScore,
                Lineup = slotsC
            };
            PopulateSubsAndRationale(planC, squad, "Disciplined, compact counter-attacking structure designed to preserve leads, manage difficult away fixtures, or neutralize superior opposition.");

            return new TacticalTriplePlans
            {
                PlanA = planA,
                PlanB = planB,
                PlanC = planC,
                OpponentProfile = opposition
            };
        }

        /// <summary>
        /// The checks run in order and the first substring match wins. "4-2-2-2 AM Narrow" is
        /// tested before plain "4-2-2-2", so it gets 3.5 while "4-2-2-2 DM Wide" gets 1.0. A null
        /// or unmatched formation gets 2.0.
        /// </summary>
        public static double GetFormationPopularityWeight(string formation)
        {
            string f = formation?.Trim() ?? "";
            if (f.Contains("4-2-3-1"))
                return 10.0;
            if (f.Contains("4-3-3"))
                return 9.5;
            if (f.Contains("5-2-1-2") || f.Contains("5-3-2"))
                return 8.0;
            if (f.Contains("4-4-2 Diamond"))
                return 6.0;
            if (f.Contains("3-2-4-1"))
                return 5.0;
            if (f.Contains("4-3-2-1"))
                return 4.0;
            if (f.Contains("4-2-2-2 AM Narrow"))
                return 3.5;
            if (f.Contains("3-4-3"))
                return 2.0;
            if (f.Contains("4-2-4"))
                return 1.5;
            if (f.Contains("4-2-2-2"))
                return 1.0;
            if (f.Contains("5-1-2-2"))
                return 0.1;
            return 2.0;
        }

        /// <summary>
        /// Builds a single recommendation for a formation, style and mentality the caller chooses.
        /// Its synergy score is adjusted only for defensive fit.
        /// </summary>
        public OptimalTacticalRecommendation BuildCustomTactic(List<Player> squad, string formation, TacticalStyle style, TacticalMentality mentality, OppositionTacticalProfile? opposition = null)
        {
            // A blank formation falls back to 4-2-3-1; any other value is trimmed and passed on as
            // given.
            string form = string.IsNullOrWhiteSpace(formation) ? "4-2-3-1 DM Wide (Suggested)" : formation.Trim();
            // The attacking mentalities map to the "PlanB" lineup tag and the defensive ones to
            // "PlanC". Every other mentality uses "PlanA".
            string planType = mentality == TacticalMentality.VeryAttacking || mentality == TacticalMentality.Attacking || mentality == TacticalMentality.Positive ? "PlanB"
                            : mentality == TacticalMentality.Cautious || mentality == TacticalMentality.Defensive || mentality == TacticalMentality.VeryDefensive ? "PlanC"
                            : "PlanA";

            var slots = GenerateStartingXI(squad, form, style, mentality, planType);
            var assigned = slots.Where(s => s.SelectedPlayer != null).ToList();

            // If no slot gets a player, both fits default to 50, so the combined score starts at
            // 50.
            double avgStyleFit = assigned.Count > 0 ? assigned.Average(s => s.StyleFitness) : 50.0;
            double avgRoleFit = assigned.Count > 0 ? assigned.Average(s => s.BlueprintRoleFitness) : 50.0;
            double combinedScore = (avgStyleFit * 0.5) + (avgRoleFit * 0.5);

            bool defensiveMentality = mentality == TacticalMentality.Defensive || mentality == TacticalMentality.VeryDefensive;
            // A defensive style or mentality is penalised in open shapes and rewarded in back-five
            // or 4-3-2-1 shapes. For example, Park the Bus in 4-3-3 with a fit of 70 drops to 45,
            // which the clamp leaves alone.
            if ((style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || defensiveMentality))
            {
                if (form.Contains("4-3-3") || form.Contains("4-2-4") || form.Contains("4-2-2-2") || form.Contains("3-4-3") || form.Contains("3-2-4-1"))
                    combinedScore -= 25.0;
                else if (form.Contains("5-2-1-2") || form.Contains("5-1-2-2") || form.Contains("4-3-2-1"))
                    combinedScore += 8.0;
            }

            var custom = new OptimalTacticalRecommendation
            {
                PlanType = "Custom Selection",
                Formation = form,
                IpFormation = form,
                OopFormation = ResolveCanonicalOopFormation(form),
                Style = style,
                Mentality = mentality,
                OverallSynergyScore = Math.Clamp(combinedScore, 30.0, 99.0),
                Lineup = slots
            };

            // The name has to be set after Lineup and PlanType exist. "Custom Selection" contains
            // neither "Plan B" nor "Plan C", so only the general naming rules apply.
            custom.CustomStyleName = SynthesizeCustomStyleName(custom);
            PopulateSubsAndRationale(custom, squad, $"Custom tailored tactical setup engineered for {form} playing {custom.DisplayStyleName} on {mentality} mentality.");
            return custom;
        }

        public OptimalTacticalRecommendation OptimizePreferredFormation(List<Player> squad, string preferredFormation, OppositionTacticalProfile? opposition = null)
        {
            // A null or empty squad goes straight to RecommendOptimalTactic with an empty list.
            if (squad == null || squad.Count == 0)
                return RecommendOptimalTactic(new List<Player>(), opposition);

            // A blank formation falls back to 4-3-3 here, not 4-2-3-1 as in BuildCustomTactic.
            string form = string.IsNullOrWhiteSpace(preferredFormation) ? "4-3-3 DM Wide (Suggested)" : preferredFormation.Trim();
            var styles = Enum.GetValues<TacticalStyle>();
            OptimalTacticalRecommendation? best = null;
            // Starting at -1 lets the first valid score win. The strict greater-than keeps the
            // earlier style when two scores tie.
            double bestScore = -1;

            foreach (var style in styles)
            {
                var mentality = GetStyleDefinition(style).DefaultMentality;
                var slots = GenerateStartingXI(squad, form, style, mentality, "PlanA");
                var assigned = slots.Where(s => s.SelectedPlayer != null).ToList();
                if (assigned.Count < 11) continue;

                double avgStyle = assigned.Average(s => s.StyleFitness);
                double avgRole = assigned.Average(s => s.BlueprintRoleFitness);
                double score = (avgStyle * 0.5) + (avgRole * 0.5);

                if (opposition != null)
                {
                    // Against a weak opponent only Tiki-Taka, Wing Play and Gegenpress gain, by
                    // 4.5. That list is narrower than the ownership set in GenerateTriplePlans,
                    // and there is no popularity term here.
                    if (opposition.AverageCa > 120 && (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack || style == TacticalStyle.Catenaccio))
                        score += 4.5;
                    else if (opposition.AverageCa < 90 && (style == TacticalStyle.TikiTaka || style == TacticalStyle.WingPlay || style == TacticalStyle.Gegenpress))
                        score += 4.5;
                }

                if (score > bestScore)
                {
                    bestScore = score;
                    // This recommendation sets no IpFormation or OopFormation, unlike the other
                    // builders in this class.
                    best = new OptimalTacticalRecommendation
                    {
                        PlanType = "⭐ Preferred Formation",
                        Formation = form,
                        Style = style,
                        Mentality = mentality,
                        OverallSynergyScore = Math.Clamp(score, 30.0, 99.0),
                        Lineup = slots
                    };
                }
            }

            if (best == null)
            {
                // If no style fills eleven slots, Gegenpress on Positive is used with a fixed
                // synergy of 75. Its lineup may then be incomplete.
                var fallbackStyle = TacticalStyle.Gegenpress;
                best = new OptimalTacticalRecommendation
                {
                    PlanType = "⭐ Preferred Formation",
                    Formation = form,
                    Style = fallbackStyle,
                    Mentality = TacticalMentality.Positive,
                    OverallSynergyScore = 75.0,
                    Lineup = GenerateStartingXI(squad, form, fallbackStyle, TacticalMentality.Positive, "PlanA")
                };
            }

            PopulateSubsAndRationale(best, squad, $"Custom tactical configuration engineered specifically around your preferred {form} structure.");
            return best;
        }

        /// <summary>
        /// Picks a label from substring checks on the lineup's target roles, with separate rules
        /// for Plan B, for Plan C and for everything else. Within each group the first matching
        /// rule wins. For example, a Plan B lineup with an Inside Forward and a Poacher gets
        /// "Front-Foot Inside Overload" even if it also has a Winger and a Target Forward.
        /// </summary>
        public static string SynthesizeCustomStyleName(OptimalTacticalRecommendation rec)
        {
            var roles = rec.Lineup.Select(s => s.TargetRole).ToList();
            bool hasAF = roles.Any(r => r.Contains("Advanced Forward"));
            bool hasPoacher = roles.Any(r => r.Contains("Poacher"));
            bool hasTarget = roles.Any(r => r.Contains("Target Forward"));
            bool hasIF = roles.Any(r => r.Contains("Inside Forward"));
            bool hasWinger = roles.Any(r => r.Contains("Winger"));
            bool hasMezzala = roles.Any(r => r.Contains("Mezzala"));
            // Both words must appear in the same role name, so a Deep role without "Playmaker"
            // does not count.
            bool hasPlaymaker = roles.Any(r => r.Contains("Deep") && r.Contains("Playmaker"));
            bool hasWB = roles.Any(r => r.Contains("Wing Back"));
            bool hasBPD = roles.Any(r => r.Contains("Ball Playing"));

            if (rec.PlanType.Contains("Plan B"))
            {
                if (hasIF && (hasAF || hasPoacher)) return "AI Custom: Front-Foot Inside Overload";
                if (hasWinger && hasTarget) return "AI Custom: High-Wing Cross Bombardment";
                if (hasMezzala || hasPlaymaker) return "AI Custom: High-Tempo Penetrative Attack";
                return "AI Custom: Front-Foot Attacking Dominance";
            }

            // Because the Plan B check comes first, a PlanType containing both "Plan B" and "Plan
            // C" gets a Plan B name.
            if (rec.PlanType.Contains("Plan C"))
            {
                if (hasAF || hasPoacher) return "AI Custom: Direct Transition & Breakout";
                if (hasTarget) return "AI Custom: Aerial Target & Second Ball Strike";
                return "AI Custom: Disciplined Low-Block Counter";
            }

            // In the general rules, any Poacher or Target Forward role still earns a specific name
            // if none of the pairings above match.
            if (hasIF && hasAF) return "AI Custom: Vertical Fluid Penetration";
            if (hasWB && hasWinger) return "AI Custom: Dynamic Flank Overload";
            if (hasBPD && hasPlaymaker) return "AI Custom: Constructive Possession Control";
            if (hasPoacher) return "AI Custom: Clinical Transition Finishing";
            if (hasTarget) return "AI Custom: Direct Physical Target System";

            return "AI Custom: Balanced Tactical Synergy";
        }
    }
}
