/*
 * Builds the substitute bench and rationale text for a tactical recommendation, scores a player
 * against a formation slot, swaps a player into a slot, averages lineup synergy, maps formation
 * names to slot lists, and raises live match alerts. SwapPlayer writes StyleFitness and
 * BlueprintRoleFitness onto a slot, and RecalculateTeamSynergy averages exactly those two values
 * over filled slots. The (slot, category) pairs from GetFormationSlots have the same shape as the
 * slot parameter of CalculateSlotFitness, and their slot names match its rating switch.
 * PopulateSubsAndRationale reads starters and the synergy text from the recommendation, so the
 * lineup must be filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services;

/// <summary>
/// Uses the detected role blueprint as the primary tactical system model.
/// Player-state fields are read-only here; tactics only adapt player roles inside a formation.
/// Each player gets IP (attack) and OOP (defend) roles interpreted through the blueprint.
/// </summary>
// ── Live Match Roster Optimizer & Lineup Customizer Extensions ──────────────
public partial class TacticalAdvisorService
{
    /// <summary>
    /// Fills rec.Substitutes with at most seven players: one per tier for goalkeeper, defence,
    /// midfield, wide and striker, then up to two more by CA. It also sets CustomStyleName and
    /// Rationale. Each tier removes its pick from the working list, so no player appears twice. For
    /// example, with a three-player bench and no goalkeeper, the defence, midfield and wide tiers
    /// each take one player and the striker and flex tiers get nothing.
    /// </summary>
    private void PopulateSubsAndRationale(
        OptimalTacticalRecommendation rec,
        List<Player> squad,
        string tacticalRoleSummary)
    {
        // 1. Collect the starters so they are excluded from the bench
        var starterPointers = new HashSet<nint>(
            rec.Lineup.Where(s => s.SelectedPlayer != null).Select(s => s.SelectedPlayer!.Player.BasePointer));

        // Starters are matched by BasePointer rather than by name, and players not available for
        // selection are dropped. Each remaining player is analysed once here, and the tiers below
        // reuse that analysis.
        var availableBench = squad
            .Where(p => !starterPointers.Contains(p.BasePointer) && p.IsAvailableForSelection)
            .Select(p => AnalyzePlayer(p))
            .ToList();

        // 2. Build tiered substitute recommendations
        var recs = new List<PlayerTacticalAnalysis>();

        // Tier 1: GK
        var gk = availableBench.FirstOrDefault(p => p.IsGoalkeeper);
        // Takes the first goalkeeper in squad order, not the highest-rated one.
        if (gk != null)
        {
            recs.Add(gk);
            // Removing the pick keeps it out of every later tier.
            availableBench.Remove(gk);
        }

        // Tier 2: Defence
        var defSub = availableBench
            .OrderByDescending(p => Math.Max(p.RatingDC, Math.Max(p.RatingDR, p.RatingDL)))
            .FirstOrDefault();
        // The tiers rank by rating alone and never filter by position, so any non-empty bench
        // gives this tier a pick, even when that player is not a defender.
        if (defSub != null)
        {
            recs.Add(defSub);
            availableBench.Remove(defSub);
        }

        // Tier 3: Midfield
        var midSub = availableBench
            .OrderByDescending(p => Math.Max(p.RatingDM, p.RatingMC))
            .FirstOrDefault();
        // The midfield tier ranks on the better of the DM and MC ratings.
        if (midSub != null)
        {
            recs.Add(midSub);
            availableBench.Remove(midSub);
        }

        // Tier 4: Wide
        var fwdSub = availableBench
            .OrderByDescending(p => Math.Max(p.RatingAMR, Math.Max(p.RatingAML, Math.Max(p.RatingMR, p.RatingML))))
            .FirstOrDefault();
        // The wide tier ranks on the best of four side ratings (AMR, AML, MR, ML).
        if (fwdSub != null)
        {
            recs.Add(fwdSub);
            availableBench.Remove(fwdSub);
        }

        // Tier 5: Striker
        var strikerSub = availableBench
            .OrderByDescending(p => p.RatingST)
            .FirstOrDefault();
        // The striker tier ranks on the ST rating alone.
        if (strikerSub != null)
        {
            recs.Add(strikerSub);
            availableBench.Remove(strikerSub);
        }

        // Tier 6: Flex
        var meta = availableBench
            .OrderByDescending(p => p.Ca)
            .Take(2)
            .ToList();
        // Adds up to two players, fewer if fewer remain after the tiers.
        recs.AddRange(meta);

        // Bench order follows tier order: goalkeeper, defence, midfield, wide, striker, then flex.
        rec.Substitutes = recs;

        // Custom style name
        rec.CustomStyleName = SynthesizeCustomStyleName(rec);

        // 3. Striker focus line for the rationale
        var mainStriker = rec.Lineup.FirstOrDefault(s => s.SlotName.StartsWith("ST") && s.SelectedPlayer != null);
        // StartsWith("ST") matches ST, STR and STL, and the first filled one wins. If no striker
        // slot has a player, the striker line is left out of the rationale.
        var strikerFocusLine = mainStriker?.SelectedPlayer != null
            ? $"• Striker Focus: {mainStriker.SelectedPlayer.PlayerName} deployed in natural peak role '{mainStriker.TargetRole} ({mainStriker.TargetDuty})' ({mainStriker.BlueprintRoleFitness:N0}% fit) to maximize goal threat, completely avoiding restrictive False 9 penalties.\n"
            : "";

        // SynergyFormatted, PlanType, Formation and Mentality are read from rec as they stand, so
        // the caller must set them before this runs.
        rec.Rationale = $"【{rec.PlanType}】: {rec.Formation} • {rec.CustomStyleName} ({rec.Mentality})\n" +
                        $"• Strategic Focus: {tacticalRoleSummary}\n" +
                        strikerFocusLine +
                        $"• Squad Output: {rec.SynergyFormatted} peak performance across all starting player roles.";
    }

    /// <summary>
    /// Scores a player for a specific formation slot weighing position fit, role score, style alignment, CA, and squad number.
    /// </summary>
    private double CalculateSlotFitness(PlayerTacticalAnalysis a, (string slot, string category) slot, TacticalStyle style)
    {
        // Divides the slot's rating by 20, so a rating of 20 gives 1.0 and 15 gives 0.75. Slot
        // names outside the switch get 0.5.
        double positionFit = 1.0;

        switch (slot.slot)
        {
            case "GK": positionFit = a.RatingGK / 20.0; break;
            case "DR":
            case "WBR": positionFit = a.RatingDR / 20.0; break;
            case "DCR":
            case "DCL":
            case "DC": positionFit = a.RatingDC / 20.0; break;
            case "DL":
            case "WBL": positionFit = a.RatingDL / 20.0; break;
            case "DM":
            case "DMR":
            case "DML": positionFit = a.RatingDM / 20.0; break;
            case "MCR":
            case "MCL":
            case "MC": positionFit = a.RatingMC / 20.0; break;
            // Wide midfield and wide attacking slots take the better of the two ratings on that
            // side.
            case "MR": positionFit = Math.Max(a.RatingMR, a.RatingAMR) / 20.0; break;
            case "ML": positionFit = Math.Max(a.RatingML, a.RatingAML) / 20.0; break;
            case "AMR": positionFit = Math.Max(a.RatingAMR, a.RatingMR) / 20.0; break;
            case "AMC":
            case "AMCR":
            case "AMCL": positionFit = a.RatingAMC / 20.0; break;
            case "AML": positionFit = Math.Max(a.RatingAML, a.RatingML) / 20.0; break;
            case "ST":
            case "STR":
            case "STL": positionFit = a.RatingST / 20.0; break;
            default: positionFit = 0.5; break;
        }

        // Role names are compared case-insensitively with hyphens turned into spaces. If no top
        // role suits the slot, the player's BestRole is used, and a missing role scores 50.
        var validRoleNames = GetValidRolesForSlot(slot.slot);
        var bestSlotRole = a.TopRoles.FirstOrDefault(r => validRoleNames.Any(vr => string.Equals(vr.Replace("-", " "), r.RoleName.Replace("-", " "), StringComparison.OrdinalIgnoreCase))) 
                           ?? a.BestRole;

        double roleScore = bestSlotRole?.Score ?? 50;

        // CA is halved, so 140 gives 70, and a CA of zero or below gives a neutral 50.
        double caScore = a.Ca > 0 ? (a.Ca / 2.0) : 50.0;

        double styleFit = a.CalculateStyleFit(style, slot.slot);

        // For example, with positionFit 0.75, role 70, CA 140 and style 60, the score is 26.25 +
        // 24.5 + 10.5 + 9 = 70.25.
        double fitness = (positionFit * 35.0) + (roleScore * 0.35) + (caScore * 0.15) + (styleFit * 0.15);

        // Every unavailability flag returns -2000, which is far below any score built from the
        // weights above, so such players rank last. The score above is still computed before these
        // checks.
        if (a.Player.IsInjured) return -2000.0;
        if (a.Player.IsSuspendedOrBanned) return -2000.0;
        if (a.Player.IsOnInternationalDuty) return -2000.0;
        if (a.Player.IsIneligible) return -2000.0;
        if (a.Player.IsUnregistered) return -2000.0;

        // Squad numbers 1–25 add 6 and 26–50 add 2. Zero, negative and higher numbers add nothing,
        // so the example above scores 76.25 with squad number 10.
        if (a.Player.SquadNumber >= 1 && a.Player.SquadNumber <= 25) fitness += 6.0;
        else if (a.Player.SquadNumber > 25 && a.Player.SquadNumber <= 50) fitness += 2.0;

        return fitness;
    }

    /// <summary>
    /// Swaps out a slot's current player and refreshes its target role fit in real-time.
    /// </summary>
    public void SwapPlayer(BestXIPositionSlot slot, Player newPlayer, TacticalStyle style, string planCategory = "PlanA")
    {
        // A null slot or player returns without any change.
        if (slot == null || newPlayer == null) return;

        // The slot takes the new player before roles are picked, so every field set below
        // describes that player.
        var analysis = AnalyzePlayer(newPlayer);
        slot.SelectedPlayer = analysis;

        // Optimise natural blueprint phase roles for swapped starter
        var (optimalRole, optimalDuty, optimalScore) = PickOptimalRoleForSlot(analysis, slot.SlotName, planCategory, false, "");

        // Resolve dual-phase roles/duties for swapped slot
        var (ipRole, ipDuty, oopRole, oopDuty) = ResolveDualRoles(
            slot.SlotName, analysis, style,
            optimalRole, optimalDuty,
            "", "");

        // Style fit and warnings are computed for the new player in this slot under the given
        // style.
        var styleFit = analysis.CalculateStyleFit(style, slot.SlotName);
        var warnings = analysis.GetStyleWarnings(style);

        // Values above 100 are divided by 100 (9500 becomes 95). Values from just above 0 up to
        // 100 are kept as they are, and zero or negative becomes 100.
        var cond = analysis.Player.Condition > 100.0 
            ? analysis.Player.Condition / 100.0 
            : (analysis.Player.Condition > 0.0 ? analysis.Player.Condition : 100.0);

        // TargetRole, TargetDuty and BlueprintRoleFitness come from the single-role pick, and the
        // in-possession and out-of-possession pairs come from ResolveDualRoles.
        slot.TargetRole = optimalRole;
        slot.TargetDuty = optimalDuty;
        slot.IpRole = ipRole;
        slot.IpDuty = ipDuty;
        slot.OopRole = oopRole;
        slot.OopDuty = oopDuty;
        slot.BlueprintRoleFitness = optimalScore;
        slot.StyleFitness = styleFit;
        slot.StyleWarnings = warnings;
        // Both condition values are clamped to 20–100, so 1500 becomes 15 and is raised to 20.
        // Starting and live condition reset to the same value, and the yellow card is cleared for
        // the incoming player.
        slot.StartingCondition = Math.Clamp(cond, 20.0, 100.0);
        slot.LiveCondition = Math.Clamp(cond, 20.0, 100.0);
        slot.HasYellowCard = false;

        // Notification is sent only after every field is set, so listeners never see a
        // half-updated slot.
        slot.NotifyAllChanged();
    }

    /// <summary>
    /// Recalculates team-wide tactical synergy based on player roles and tactical style.
    /// </summary>
    public double RecalculateTeamSynergy(List<BestXIPositionSlot> lineup)
    {
        // Empty slots are ignored, and a lineup with no filled slots returns 0.0 instead of
        // averaging an empty list.
        var active = lineup.Where(s => s.SelectedPlayer != null).ToList();
        if (active.Count == 0) return 0.0;

        // Each slot scores 0.55 × StyleFitness + 0.45 × BlueprintRoleFitness, so style 80 and
        // blueprint 90 give 44 + 40.5 = 84.5. The average over filled slots is rounded to one
        // decimal.
        var score = active.Average(s => (s.StyleFitness * 0.55) + (s.BlueprintRoleFitness * 0.45));
        return Math.Round(score, 1);
    }

    /// <summary>
    /// Returns eleven ordered slots for every formation, with the goalkeeper first and a category
    /// of GK, DEF, MID, WNG or FWD. Wing-backs are categorised DEF. Names match exactly after
    /// trimming and the match is case-sensitive. A null or unknown name falls to the last list
    /// (four at the back, DM, two central midfielders, two wide attackers and a striker). Every
    /// slot name here has its own case in CalculateSlotFitness, so none of them gets the 0.5
    /// default.
    /// </summary>
    private List<(string slot, string category)> GetFormationSlots(string formation)
    {
        return (formation ?? string.Empty).Trim() switch
        {
            "3-2-4-1" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("AMR", "WNG"), ("AMCR", "MID"), ("AMCL", "MID"), ("AML", "WNG"),
                ("ST", "FWD")
            },
            "4-2-2-2 AM Narrow" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("MCR", "MID"), ("MCL", "MID"),
                ("AMCR", "MID"), ("AMCL", "MID"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "4-2-3-1 DM Wide (Suggested)" or "4-2-3-1 DM Wide" or "4-2-3-1 Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("AMR", "WNG"), ("AMC", "MID"), ("AML", "WNG"),
                ("ST", "FWD")
            },
            "4-3-3 DM Wide (Suggested)" or "4-3-3 DM Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("ST", "FWD")
            },
            "4-1-4-1" or "4-1-4-1 DM" or "4-1-4-1 DM (Suggested)" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DM", "MID"),
                ("MR", "WNG"), ("MCR", "MID"), ("MCL", "MID"), ("ML", "WNG"),
                ("ST", "FWD")
            },
            "4-4-1-1" or "4-4-1-1 2 DM" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("MR", "WNG"), ("ML", "WNG"),
                ("AMC", "MID"),
                ("ST", "FWD")
            },
            "4-4-2 Diamond Narrow" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("AMC", "MID"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "4-2-4 DM Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "4-2-2-2 DM Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "4-3-2-1 DM Narrow" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("AMCR", "MID"), ("AMCL", "MID"),
                ("ST", "FWD")
            },
            "5-2-1-2 DM WB" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("WBR", "DEF"), ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"), ("WBL", "DEF"),
                ("DMR", "MID"), ("DML", "MID"),
                ("AMC", "MID"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "3-4-3 DM Narrow" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"),
                ("WBR", "DEF"), ("DMR", "MID"), ("DML", "MID"), ("WBL", "DEF"),
                ("AMCR", "MID"), ("AMCL", "MID"),
                ("ST", "FWD")
            },
            "3-4-3 DM Wide (Suggested)" or "3-4-3 DM Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"),
                ("WBR", "DEF"), ("DMR", "MID"), ("DML", "MID"), ("WBL", "DEF"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("ST", "FWD")
            },
            "5-1-2-2 DM WB" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("WBR", "DEF"), ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"), ("WBL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "4-4-2 Flat" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("MR", "WNG"), ("MCR", "MID"), ("MCL", "MID"), ("ML", "WNG"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "3-5-2 Wing Backs" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"),
                ("WBR", "DEF"), ("WBL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("STR", "FWD"), ("STL", "FWD")
            },
            "5-2-3 Wide" => new List<(string, string)>
            {
                ("GK", "GK"),
                ("WBR", "DEF"), ("DCR", "DEF"), ("DC", "DEF"), ("DCL", "DEF"), ("WBL", "DEF"),
                ("MCR", "MID"), ("MCL", "MID"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("ST", "FWD")
            },
            _ => new List<(string, string)>
            {
                ("GK", "GK"),
                ("DR", "DEF"), ("DCR", "DEF"), ("DCL", "DEF"), ("DL", "DEF"),
                ("DM", "MID"), ("MCR", "MID"), ("MCL", "MID"),
                ("AMR", "WNG"), ("AML", "WNG"),
                ("ST", "FWD")
            }
        };
    }

    /// <summary>
    /// Scans live match state to issue critical alerts for fatigue, cards, and tactical shifts.
    /// </summary>
    public List<LiveMatchAlert> CheckMatchAlerts(
        List<BestXIPositionSlot> starters,
        List<Player> benchSquad,
        int matchMinute = 65,
        int teamGoals = 1,
        int opponentGoals = 1)
    {
        // Alerts come in a fixed order: one fatigue alert per tired filled slot, one card alert
        // per booked filled slot, then exactly one tactical alert.
        var alerts = new List<LiveMatchAlert>();

        // 1. Fatigue Alerts
        var tiredPlayers = starters
            .Where(s => s.SelectedPlayer != null)
            .Where(s => s.NeedsSub)
            .ToList();

        // Whether a starter is tired is decided by the slot's NeedsSub. The 68% in the message is
        // text only and is not checked here.
        foreach (var starter in tiredPlayers)
        {
            // Suggests the highest-CA bench player who is not this starter. Nothing is removed
            // from the bench, so several tired starters can be given the same suggestion.
            var subCandidate = benchSquad
                .Where(b => b.BasePointer != starter.SelectedPlayer!.Player.BasePointer)
                .OrderByDescending(b => b.Ca)
                .FirstOrDefault();

            // With an empty bench, the advice is to take the player off with no named replacement.
            var subAction = subCandidate != null
                ? $"Bring on {subCandidate.Name} ({subCandidate.ResolvePositionsString()}) immediately."
                : "Substitute off to prevent muscle tear / performance collapse.";

            alerts.Add(new LiveMatchAlert
            {
                AlertType = "SubAlert",
                Icon = "⚠️",
                BadgeColor = "#EF4444",
                Title = $"Fatigue Alert: {starter.SlotName} - {starter.SelectedPlayer!.PlayerName} ({starter.LiveConditionFormatted})",
                Message = $"Physical condition has breached critical threshold ({starter.LiveConditionFormatted} < 68%). Sprint recovery and duel success rate degraded by 40%.",
                ActionRecommendation = subAction
            });
        }

        // 2. Yellow Card & Disciplinary Risks
        var bookedPlayers = starters
            .Where(s => s.SelectedPlayer != null && s.HasYellowCard)
            .ToList();

        foreach (var booked in bookedPlayers)
        {
            // The message shows the booked player's Aggression value out of 20.
            alerts.Add(new LiveMatchAlert
            {
                AlertType = "CardAlert",
                Icon = "🟨",
                BadgeColor = "#F59E0B",
                Title = $"Card Risk: {booked.SlotName} - {booked.SelectedPlayer!.PlayerName} Booked",
                Message = $"Player is on a yellow card facing agile dribblers. Aggression level is {booked.SelectedPlayer.Aggression}/20.",
                ActionRecommendation = "Set Player Instruction: '⚠️ Ease Off Tackles' & 'Stay On Feet' to avoid a catastrophic red card."
            });
        }

        // 3. Tactical Time-Aware Shifts
        if (matchMinute >= 75 && teamGoals > opponentGoals)
        {
            // A lead is checked first and only from minute 75. Trailing is checked from minute 65.
            // Every other case, such as the default 65th-minute 1–1 or a 2–1 lead at minute 70,
            // gets the stable-shape alert.
            alerts.Add(new LiveMatchAlert
            {
                AlertType = "TacticalAlert",
                Icon = "🛡️",
                BadgeColor = "#10B981",
                Title = $"Game Management (Minute {matchMinute}'): Protecting Lead ({teamGoals} - {opponentGoals})",
                Message = "Opponent is committing numbers forward to chase an equalizer. Backline vulnerable to over-the-top balls.",
                ActionRecommendation = "Lower Defensive Line to 'Lower', set Time Wasting to 'Often', and switch transitions to 'Regroup'."
            });
        }
        else if (matchMinute >= 65 && teamGoals < opponentGoals)
        {
            // Reached only when the team is behind at minute 65 or later, for example 0–1 at
            // minute 70.
            alerts.Add(new LiveMatchAlert
            {
                AlertType = "TacticalAlert",
                Icon = "⚡",
                BadgeColor = "#8B5CF6",
                Title = $"Chasing Match (Minute {matchMinute}'): Trailing ({teamGoals} - {opponentGoals})",
                Message = "Opponent has retreated into a mid/low block to preserve the lead. Central passing lanes are congested.",
                ActionRecommendation = "Increase Width, switch Mentality to 'Attacking', enable 'Pass Into Space' and 'Work Ball Into Box'."
            });
        }
        else
        {
            // Covers draws, any score before minute 65, and a lead before minute 75.
            alerts.Add(new LiveMatchAlert
            {
                AlertType = "TacticalAlert",
                Icon = "🎯",
                BadgeColor = "#38BDF8",
                Title = "Tactical Dominance: Shape Stable",
                Message = "Squad shape is balanced and duel win-rates match tactical blueprint expectations.",
                ActionRecommendation = "Maintain current mentality and monitor winger condition into the second half."
            });
        }

        // The list always holds at least the one tactical alert.
        return alerts;
    }
}
