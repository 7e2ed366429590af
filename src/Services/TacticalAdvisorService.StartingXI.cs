/*
 * Builds a recommended starting lineup and its supporting advice from a squad's attribute
 * analyses. GenerateStartingXI fills formation slots one at a time. For each slot it takes the
 * unassigned player with the highest slot fitness and picks a role for them. ResolveDualRoles then
 * turns that role into separate in-possession (IP) and out-of-possession (OOP) roles and duties.
 * The roles already given to a slot's mirror partner are passed in, so that centre-back,
 * defensive-midfield and central-midfield pairs avoid duplicating a role.
 * EvaluateSquadTacticalReport wraps that lineup in a scored summary with strengths and capped
 * warnings, and GenerateTacticalDirectives derives per-player instruction cards from raw attribute
 * thresholds.
 */
using FM26Studio.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FM26Studio.Services;

/// <summary>
/// On-device logical engine providing player analysis and Best XIs.
/// </summary>
public partial class TacticalAdvisorService
{
    /// <summary>
    /// Generates individual standard tactical instruction recommendations based on attributes.
    /// </summary>
    private List<TacticalInstructionDirective> GenerateTacticalDirectives(PlayerTacticalAnalysis a)
    {
        // Categories are appended in a fixed order. Forward Runs always adds exactly one card, and
        // each of the other four categories adds at most one, so the result holds between one and
        // five directives.
        var list = new List<TacticalInstructionDirective>();

        // 1. Forward Runs (OTB, Decisions, Pace, WorkRate)
        bool canRunForward = a.OffTheBall >= 12 && a.Decisions >= 11 && a.Acceleration >= 12 && a.WorkRate >= 11;
        // Any single condition here is enough, but it is only consulted when canRunForward is
        // false. A player who meets every run threshold gets the forward-run card even with
        // Positioning 18.
        bool shouldStayBack = a.Positioning >= 13 || a.Pace <= 10 || a.Stamina <= 10;

        // Precedence is run first, then hold, then balanced. For example, OffTheBall 14, Decisions
        // 12, Acceleration 13 and WorkRate 12 passes all four run thresholds and never reaches the
        // hold check.
        if (canRunForward)
        {
            list.Add(new TacticalInstructionDirective
            {
                Category = "Forward Runs",
                Directive = "🟢 Get Further Forward / Take Deep Runs",
                Icon = "🚀",
                BadgeColor = "#10B981",
                Reason = $"Lethal movement: Off The Ball ({a.OffTheBall}), Decisions ({a.Decisions}) and Pace ({a.Pace}) exploit gaps unmarked."
            });
        }
        else if (shouldStayBack)
        {
            list.Add(new TacticalInstructionDirective
            {
                Category = "Forward Runs",
                Directive = "🛡️ Hold Position / Stay for Defence",
                Icon = "⚓",
                BadgeColor = "#3B82F6",
                Reason = $"Solid anchor: High Positioning ({a.Positioning}) protects against counter-attacks. Low pace ({a.Pace}) prevents tracking back."
            });
        }
        else
        {
            // Reached when a run threshold fails and none of the hold conditions apply. For
            // example, Acceleration 11 blocks runs, and Positioning 12, Pace 13 and Stamina 14 all
            // miss the hold limits, so the balanced card is used.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Forward Runs",
                Directive = "⚖️ Balanced Runs",
                Icon = "↔️",
                BadgeColor = "#94A3B8",
                Reason = "Make runs only when tactical situations clearly present themselves."
            });
        }

        // 2. Passing Distribution (Vision & Passing & Decisions)
        if (a.Vision >= 14 && a.Passing >= 13 && a.Decisions >= 13)
        {
            // All three attributes must clear their thresholds together. Vision 15 with Passing 12
            // does not qualify, however high Decisions is.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Passing",
                Directive = "🎯 Take More Direct Risks / Killer Balls",
                Icon = "✦",
                BadgeColor = "#8B5CF6",
                Reason = $"Playmaker elite: Vision ({a.Vision}) and Passing ({a.Passing}) unlock tight low blocks."
            });
        }
        else if (a.Decisions <= 10 || a.Passing <= 10)
        {
            // Values between the two passing branches produce no passing card at all. For example,
            // Decisions 12 and Passing 12 fail the playmaker test but also stay above the ≤ 10
            // limit here.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Passing",
                Directive = "🛡️ Play Simpler / Shorter Passes",
                Icon = "🔒",
                BadgeColor = "#F59E0B",
                Reason = $"Reduce turnovers: Decisions ({a.Decisions}) and Passing ({a.Passing}) mean risky balls lead to counter-attacks."
            });
        }

        // 3. Tackling Engagement (Tackling & Aggression & Dirtiness)
        if (a.Aggression >= 15 && (a.Tackling <= 11 || a.Dirtiness >= 12))
        {
            // The card-risk warning needs Aggression of at least 15 plus either weak Tackling or
            // high Dirtiness, and it outranks the tackle-harder card. For example, Aggression 16,
            // Tackling 10 and Dirtiness 5 triggers the warning through Tackling alone.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Tackling",
                Directive = "⚠️ Ease Off Tackles (Card Risk!)",
                Icon = "🟨",
                BadgeColor = "#EF4444",
                Reason = $"Red Card Alert: Aggression ({a.Aggression}) + Dirtiness ({a.Dirtiness}) with modest Tackling ({a.Tackling}) draws reckless cards."
            });
        }
        else if (a.Tackling >= 14 && a.Decisions >= 13)
        {
            // Reached only when the card-risk test fails. Aggression 16, Tackling 15, Dirtiness 8
            // and Decisions 14 skips the warning because Tackling is above 11 and Dirtiness is
            // below 12, so the player lands here.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Tackling",
                Directive = "💥 Tackle Harder",
                Icon = "🧱",
                BadgeColor = "#10B981",
                Reason = $"Clean ball winner: Tackling ({a.Tackling}) and Decisions ({a.Decisions}) win duels cleanly."
            });
        }

        // 4. Crossing Context (Crossing & Pace)
        if (a.Crossing >= 13 && a.Pace >= 14)
        {
            // Both crossing cards need Crossing of at least 13, and Pace decides between them.
            // Crossing 15 with Pace 14 gives the byline card, while Crossing 15 with Pace 12 falls
            // to the cross-from-deep card below.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Crossing",
                Directive = "🏃 Hit Byline & Cross Low",
                Icon = "⚡",
                BadgeColor = "#6366F1",
                Reason = $"Sprint power: Pace ({a.Pace}) beats fullbacks on the outside for dangerous cutbacks."
            });
        }
        else if (a.Crossing >= 13)
        {
            list.Add(new TacticalInstructionDirective
            {
                Category = "Crossing",
                Directive = "📐 Cross From Deep",
                Icon = "🎯",
                BadgeColor = "#3B82F6",
                Reason = $"Pinpoint deliveries: Crossing ({a.Crossing}) without needing to outpace defenders to the touchline."
            });
        }

        // 5. Roaming / Free Role (FFA)
        if (a.Vision >= 13 && a.OffTheBall >= 13 && a.WorkRate >= 13)
        {
            // This check is independent of the forward-run result, so a roaming card can appear
            // alongside a Hold Position card when all three attributes reach 13.
            list.Add(new TacticalInstructionDirective
            {
                Category = "Positioning",
                Directive = "🌪️ Roam From Position",
                Icon = "🌀",
                BadgeColor = "#EC4899",
                Reason = "Free spirit: Finds open pockets across the pitch and overloads opponent half-spaces."
            });
        }

        // The caller receives the cards in category order: runs, passing, tackling, crossing, then
        // positioning.
        return list;
    }

    /// <summary>
    /// Resolves role labels and duties (IP and OOP) for each slot based on tactical mapping and player properties.
    /// Supports role selection to implement proper forbidden partner complementary pairing.
    /// </summary>
    public (string ipRole, string ipDuty, string oopRole, string oopDuty) ResolveDualRoles(
        string slotName,
        PlayerTacticalAnalysis player,
        TacticalStyle style,
        string targetRole = "",
        string targetDuty = "",
        string forbiddenIpRole = "",
        string forbiddenOopRole = "")
    {
        // Each case picks the IP role from an ordered if-chain, where the first matching rule
        // wins, and then picks the OOP role from a separate chain. Forbidden-role swaps happen
        // only in the centre-back, defensive-midfield and central-midfield cases. targetRole is
        // honoured only for defensive-midfield and striker slots, and forbiddenOopRole is used
        // only in the defensive-midfield case.
        switch (slotName)
        {
            case "GK":
                // IP/OOP
                string gkIpRole = "Goalkeeper";
                string gkIpDuty = "Defend";
                // && binds tighter than ||, so this reads as (Passing ≥ 11 and Composure ≥ 11) or
                // either tiki-taka style. A keeper with Passing 8 still becomes a ball-playing
                // keeper under TikiTaka, because the No-Nonsense branch is never reached.
                if (player.Passing >= 11 && player.Composure >= 11 || style == TacticalStyle.TikiTaka || style == TacticalStyle.VerticalTikiTaka)
                {
                    gkIpRole = "Ball-Playing Goalkeeper";
                    gkIpDuty = "Support";
                }
                else if (style == TacticalStyle.RouteOne || style == TacticalStyle.ParkTheBus || player.Passing <= 8)
                {
                    gkIpRole = "No-Nonsense Goalkeeper";
                    gkIpDuty = "Defend";
                }

                // The OOP keeper role is chosen without looking at the IP result, so a No-Nonsense
                // Goalkeeper in possession can still be a Sweeper Keeper out of possession, for
                // example with Pace 12 and Reflexes 13.
                string gkOopRole = "Goalkeeper";
                string gkOopDuty = "Defend";
                if (style == TacticalStyle.Gegenpress || style == TacticalStyle.VerticalTikiTaka || (player.Pace >= 11 && player.Reflexes >= 12))
                {
                    gkOopRole = "Sweeper Keeper";
                    gkOopDuty = "Support";
                }
                else if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || player.Positioning >= 13)
                {
                    gkOopRole = "Line-Holding Keeper";
                    gkOopDuty = "Defend";
                }

                return (gkIpRole, gkIpDuty, gkOopRole, gkOopDuty);

            // Full-backs and wing-backs on both flanks share one rule set, and the side plays no
            // part in the outcome.
            case "DR":
            case "DL":
            case "WBR":
            case "WBL":
                // IP/OOP
                string fbIpRole = "Full-Back";
                string fbIpDuty = "Support";
                // Order matters here. A player with Vision 14, Passing 14, Pace 15 and Crossing 14
                // in a Gegenpress side misses the first style-bound branch and gets Playmaking
                // Wing-Back, never reaching the Wing-Back/Attack branch.
                if ((style == TacticalStyle.TikiTaka || style == TacticalStyle.ControlPossession) && player.Passing >= 12 && player.Decisions >= 12)
                {
                    fbIpRole = "Inside Wing-Back";
                    fbIpDuty = "Support";
                }
                else if (player.Vision >= 13 && player.Passing >= 13)
                {
                    fbIpRole = "Playmaking Wing-Back";
                    fbIpDuty = "Support";
                }
                else if (player.Pace >= 13 && player.Crossing >= 12)
                {
                    fbIpRole = "Wing-Back";
                    fbIpDuty = "Attack";
                }
                else if ((style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus) && player.Positioning >= 12 && player.Tackling >= 12)
                {
                    fbIpRole = "Inside Full-Back";
                    fbIpDuty = "Defend";
                }

                string fbOopRole = "Full-Back";
                string fbOopDuty = "Defend";
                // Gegenpress or WorkRate ≥ 14 is checked before the defensive styles. A Catenaccio
                // full-back with WorkRate 15 therefore presses rather than holds.
                if (style == TacticalStyle.Gegenpress || player.WorkRate >= 14)
                {
                    fbOopRole = "Pressing Full-Back";
                    fbOopDuty = "Support";
                }
                else if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || player.Positioning >= 14)
                {
                    fbOopRole = "Holding Full-Back";
                    fbOopDuty = "Defend";
                }

                return (fbIpRole, fbIpDuty, fbOopRole, fbOopDuty);

            case "DC":
            case "DCR":
            case "DCL":
                // IP/OOP: Prevent identical role pairing for dual centre-backs
                string cbIpRole = "Central Defender";
                string cbIpDuty = "Defend";
                // The second branch gives the same role for any style once Passing and Composure
                // both reach 11, so the first branch changes nothing for players who also clear
                // that lower bar. The No-Nonsense branch is reached only when Passing or Composure
                // is below 11.
                if ((style == TacticalStyle.Gegenpress || style == TacticalStyle.TikiTaka) && player.Passing >= 13 && player.Decisions >= 13)
                {
                    cbIpRole = "Ball-Playing Defender";
                    cbIpDuty = "Defend";
                }
                else if (player.Passing >= 11 && player.Composure >= 11)
                {
                    cbIpRole = "Ball-Playing Defender";
                    cbIpDuty = "Defend";
                }
                else if (style == TacticalStyle.RouteOne || style == TacticalStyle.ParkTheBus || (player.Strength >= 13 && player.Heading >= 13 && player.Passing <= 9))
                {
                    cbIpRole = "No-Nonsense Centre-Back";
                    cbIpDuty = "Defend";
                }

                // Roles are compared after turning hyphens into spaces, trimming and ignoring
                // case, so a partner listed as "ball playing defender" still counts as a match. On
                // a match the role flips between Ball-Playing Defender and Central Defender, and
                // the duty stays Defend.
                if (!string.IsNullOrEmpty(forbiddenIpRole) && 
                    string.Equals(cbIpRole.Replace("-", " ").Trim(), forbiddenIpRole.Replace("-", " ").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    cbIpRole = string.Equals(cbIpRole, "Ball-Playing Defender", StringComparison.OrdinalIgnoreCase)
                        ? "Central Defender" 
                        : "Ball-Playing Defender";
                }

                string cbOopRole = "Centre-Back";
                string cbOopDuty = "Defend";
                // The OOP role here is not compared with forbiddenOopRole, so both centre-backs
                // can end up with the same out-of-possession role.
                if (player.Aggression >= 13 && player.Tackling >= 13)
                {
                    cbOopRole = "Stopping Centre-Back";
                    cbOopDuty = "Defend";
                }
                else if (player.Anticipation >= 13 && player.Pace >= 12)
                {
                    cbOopRole = "Covering Centre-Back";
                    cbOopDuty = "Defend";
                }

                return (cbIpRole, cbIpDuty, cbOopRole, cbOopDuty);

            case "DM":
            case "DMR":
            case "DML":
                // IP/OOP: Highly sensitive to active role slot to prevent role leakage
                string dmIpRole = !string.IsNullOrEmpty(targetRole) ? targetRole : "Defensive Midfielder";
                string dmIpDuty = !string.IsNullOrEmpty(targetDuty) ? targetDuty : "Defend";
                // When a target role is supplied, the attribute chain below is skipped, so the
                // caller's role and duty pass through. An empty targetDuty still falls back to
                // Defend. The forbidden-partner swap that follows can still replace a supplied
                // role.
                if (string.IsNullOrEmpty(targetRole))
                {
                    if (player.Vision >= 13 && player.Passing >= 13)
                    {
                        dmIpRole = "Deep-Lying Playmaker";
                        dmIpDuty = "Support";
                    }
                    else if (player.WorkRate >= 13 && player.Stamina >= 13 && player.Pace >= 12)
                    {
                        dmIpRole = "Segundo Volante";
                        dmIpDuty = "Support";
                    }
                    else if (style == TacticalStyle.TikiTaka || style == TacticalStyle.ControlPossession)
                    {
                        dmIpRole = "Half Back";
                        dmIpDuty = "Defend";
                    }
                    else if (player.Tackling >= 13 && player.Aggression >= 13)
                    {
                        dmIpRole = "Ball-Winning Midfielder";
                        dmIpDuty = "Defend";
                    }
                }

                // On a clash with the partner's IP role, the replacement depends on the current
                // role's text. Playmaker roles become Ball-Winning Midfielder on Defend. The
                // defensive family picks by attributes: Deep-Lying Playmaker if Vision or Passing
                // is at least 11, else Segundo Volante if WorkRate or Stamina is at least 11, else
                // Roaming Playmaker, all on Support. Anything else becomes Segundo Volante on
                // Support.
                if (!string.IsNullOrEmpty(forbiddenIpRole) && 
                    string.Equals(dmIpRole.Replace("-", " ").Trim(), forbiddenIpRole.Replace("-", " ").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    if (dmIpRole.Contains("Ball Winning", StringComparison.OrdinalIgnoreCase) ||
                        dmIpRole.Contains("Defensive Midfielder", StringComparison.OrdinalIgnoreCase) ||
                        dmIpRole.Contains("Anchor", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: the partner already holds Defensive Midfielder, and this player
                        // has Vision 9, Passing 10 and WorkRate 12. The first test fails, the
                        // second passes, and the result is Segundo Volante with duty Support.
                        if (player.Vision >= 11 || player.Passing >= 11) dmIpRole = "Deep-Lying Playmaker";
                        else if (player.WorkRate >= 11 || player.Stamina >= 11) dmIpRole = "Segundo Volante";
                        else dmIpRole = "Roaming Playmaker";
                        dmIpDuty = "Support";
                    }
                    else if (dmIpRole.Contains("Playmaker", StringComparison.OrdinalIgnoreCase))
                    {
                        dmIpRole = "Ball-Winning Midfielder";
                        dmIpDuty = "Defend";
                    }
                    else
                    {
                        dmIpRole = "Segundo Volante";
                        dmIpDuty = "Support";
                    }
                }

                string dmOopRole = "Defensive Midfielder";
                string dmOopDuty = "Defend";
                // The OOP choice reads dmIpRole after any swap, so it has to run after the block
                // above. An IP role containing "Ball-Winning" always yields the screening OOP
                // role, whatever Positioning and Tackling are.
                if (dmIpRole.Contains("Ball-Winning", StringComparison.OrdinalIgnoreCase) ||
                    (player.Positioning >= 13 && player.Tackling >= 13))
                {
                    dmOopRole = "Screening Defensive Midfielder";
                    dmOopDuty = "Defend";
                }
                else if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || player.Positioning >= 14)
                {
                    dmOopRole = "Dropping Defensive Midfielder";
                    dmOopDuty = "Defend";
                }

                // The OOP clash check uses the same normalised comparison as the IP check.
                // Screening flips to Dropping, and any other clashing role becomes Screening.
                if (!string.IsNullOrEmpty(forbiddenOopRole) && 
                    string.Equals(dmOopRole.Replace("-", " ").Trim(), forbiddenOopRole.Replace("-", " ").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    dmOopRole = string.Equals(dmOopRole, "Screening Defensive Midfielder", StringComparison.OrdinalIgnoreCase)
                        ? "Dropping Defensive Midfielder"
                        : "Screening Defensive Midfielder";
                }

                return (dmIpRole, dmIpDuty, dmOopRole, dmOopDuty);

            case "MC":
            case "MCR":
            case "MCL":
                // IP/OOP: Prevent double identical roles for mirror pairings
                string mcIpRole = "Central Midfielder";
                string mcIpDuty = "Support";
                // First match wins. Vision 14, Passing 14, WorkRate 15, Stamina 15 and Tackling 12
                // gives Advanced Playmaker on Attack even though the Box-to-Box test would also
                // pass.
                if (player.Vision >= 14 && player.Passing >= 14)
                {
                    mcIpRole = "Advanced Playmaker";
                    mcIpDuty = "Attack";
                }
                else if (player.WorkRate >= 13 && player.Stamina >= 13 && player.Tackling >= 11)
                {
                    mcIpRole = "Box-to-Box Midfielder";
                    mcIpDuty = "Support";
                }
                else if (player.OffTheBall >= 13 && player.Dribbling >= 12)
                {
                    mcIpRole = "Mezzala";
                    mcIpDuty = "Attack";
                }
                else if (player.Tackling >= 13 && player.WorkRate >= 13)
                {
                    mcIpRole = "Ball-Winning Midfielder";
                    mcIpDuty = "Defend";
                }
                else if (player.Passing >= 12 && player.Vision >= 12)
                {
                    mcIpRole = "Deep-Lying Playmaker";
                    mcIpDuty = "Support";
                }

                // On a clash only the role changes, and the duty from the original pick is kept.
                // For example, if the partner already holds Central Midfielder and this player
                // defaulted to it too, the result is Advanced Playmaker with duty Support.
                if (!string.IsNullOrEmpty(forbiddenIpRole) && 
                    string.Equals(mcIpRole.Replace("-", " ").Trim(), forbiddenIpRole.Replace("-", " ").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    if (mcIpRole.Contains("Ball Winning", StringComparison.OrdinalIgnoreCase) || 
                        mcIpRole.Contains("Central Midfielder", StringComparison.OrdinalIgnoreCase))
                    {
                        mcIpRole = "Advanced Playmaker";
                    }
                    else
                    {
                        mcIpRole = "Box-to-Box Midfielder";
                    }
                }

                string mcOopRole = "Central Midfielder";
                string mcOopDuty = "Support";
                // The OOP role is not checked against forbiddenOopRole, so mirrored central
                // midfielders can share an out-of-possession role.
                if (style == TacticalStyle.Gegenpress || player.WorkRate >= 14)
                {
                    mcOopRole = "Pressing Central Midfielder";
                    mcOopDuty = "Support";
                }
                else if (player.Positioning >= 13 && player.Tackling >= 13)
                {
                    mcOopRole = "Screening Central Midfielder";
                    mcOopDuty = "Defend";
                }

                return (mcIpRole, mcIpDuty, mcOopRole, mcOopDuty);

            case "MR":
            case "ML":
                // IP/OOP
                string wingIpRole = "Winger";
                string wingIpDuty = "Attack";
                // Finishing and OffTheBall are tested before the creative branches. A wide player
                // with Finishing 13, OffTheBall 12, Vision 15 and Passing 15 becomes an Inside
                // Forward, not a Wide Playmaker.
                if (player.Finishing >= 12 && player.OffTheBall >= 12)
                {
                    wingIpRole = "Inside Forward";
                    wingIpDuty = "Attack";
                }
                else if (player.Vision >= 13 && player.Passing >= 13)
                {
                    wingIpRole = "Wide Playmaker";
                    wingIpDuty = "Support";
                }
                else if (player.Dribbling >= 13 && player.Technique >= 13)
                {
                    wingIpRole = "Inverted Winger";
                    wingIpDuty = "Support";
                }

                string wingOopRole = "Wide Midfielder";
                string wingOopDuty = "Support";
                // Tracking needs WorkRate and Stamina both at 13 and takes priority. The Wide
                // Outlet role with an Attack duty is only possible in the two counter-attack
                // styles with Pace of at least 13.
                if (player.WorkRate >= 13 && player.Stamina >= 13)
                {
                    wingOopRole = "Tracking Wide Midfielder";
                    wingOopDuty = "Support";
                }
                else if (player.Pace >= 13 && (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack))
                {
                    wingOopRole = "Wide Outlet Wide Midfielder";
                    wingOopDuty = "Attack";
                }

                return (wingIpRole, wingIpDuty, wingOopRole, wingOopDuty);

            // Wide attacking-midfield slots use the same thresholds and OOP rules as MR/ML, so a
            // player gets the same roles on either line.
            case "AMR":
            case "AML":
                // IP/OOP
                string amWingIpRole = "Winger";
                string amWingIpDuty = "Attack";
                if (player.Finishing >= 12 && player.OffTheBall >= 12)
                {
                    amWingIpRole = "Inside Forward";
                    amWingIpDuty = "Attack";
                }
                else if (player.Vision >= 13 && player.Passing >= 13)
                {
                    amWingIpRole = "Wide Playmaker";
                    amWingIpDuty = "Support";
                }
                else if (player.Dribbling >= 13 && player.Technique >= 13)
                {
                    amWingIpRole = "Inverted Winger";
                    amWingIpDuty = "Support";
                }

                string amWingOopRole = "Wide Midfielder";
                string amWingOopDuty = "Support";
                if (player.WorkRate >= 13 && player.Stamina >= 13)
                {
                    amWingOopRole = "Tracking Wide Midfielder";
                    amWingOopDuty = "Support";
                }
                else if (player.Pace >= 13 && (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack))
                {
                    amWingOopRole = "Wide Outlet Wide Midfielder";
                    amWingOopDuty = "Attack";
                }

                return (amWingIpRole, amWingIpDuty, amWingOopRole, amWingOopDuty);

            case "AMC":
            case "AMCR":
            case "AMCL":
                // IP/OOP
                string ampIpRole = "Attacking Midfielder";
                string ampIpDuty = "Attack";
                // Example: Technique 15, Passing 13, Pace 12 and Flair 14 fails the Advanced
                // Playmaker test (Vision aside) and the Shadow Striker test. Pace 12 then blocks
                // Enganche, so the player falls through to Trequartista.
                if (player.Vision >= 14 && player.Passing >= 14)
                {
                    ampIpRole = "Advanced Playmaker";
                    ampIpDuty = "Attack";
                }
                else if (player.Finishing >= 12 && player.OffTheBall >= 13)
                {
                    ampIpRole = "Shadow Striker";
                    ampIpDuty = "Attack";
                }
                else if (player.Technique >= 14 && player.Passing >= 13 && player.Pace <= 11)
                {
                    ampIpRole = "Enganche";
                    ampIpDuty = "Support";
                }
                else if (player.Flair >= 14 && player.Technique >= 13)
                {
                    ampIpRole = "Trequartista";
                    ampIpDuty = "Attack";
                }

                string ampOopRole = "Central Midfielder";
                string ampOopDuty = "Support";
                // The pressing threshold is WorkRate 13 here, one lower than the 14 used for
                // central midfielders.
                if (style == TacticalStyle.Gegenpress || player.WorkRate >= 13)
                {
                    ampOopRole = "Pressing Central Midfielder";
                    ampOopDuty = "Support";
                }
                else if (player.Positioning >= 12 && player.Tackling >= 11)
                {
                    ampOopRole = "Screening Central Midfielder";
                    ampOopDuty = "Support";
                }

                return (ampIpRole, ampIpDuty, ampOopRole, ampOopDuty);

            case "ST":
            case "STR":
            case "STL":
                // IP/OOP: Strictly passthroughs user's selection unless generating lineup
                string stIpRole = !string.IsNullOrEmpty(targetRole) ? targetRole : "Advanced Forward";
                string stIpDuty = !string.IsNullOrEmpty(targetDuty) ? targetDuty : "Attack";
                // Like the defensive-midfield case, a supplied target role passes through
                // untouched. The final else restates the defaults so that every attribute path
                // assigns a role and duty explicitly.
                if (string.IsNullOrEmpty(targetRole))
                {
                    // Poacher is checked first. Finishing 15, Anticipation 14, Strength 15 and
                    // JumpingReach 15 yields Poacher rather than Target Forward.
                    if (player.Finishing >= 14 && player.Anticipation >= 13)
                    {
                        stIpRole = "Poacher";
                        stIpDuty = "Attack";
                    }
                    else if (player.Strength >= 13 && player.JumpingReach >= 13)
                    {
                        stIpRole = "Target Forward";
                        stIpDuty = "Attack";
                    }
                    else if (player.Vision >= 14 && player.Passing >= 14 && player.Technique >= 13)
                    {
                        stIpRole = "False Nine";
                        stIpDuty = "Support";
                    }
                    else if (player.Passing >= 12 && player.OffTheBall >= 12)
                    {
                        stIpRole = "Deep-Lying Forward";
                        stIpDuty = "Support";
                    }
                    else if (player.WorkRate >= 13 && player.Stamina >= 13)
                    {
                        stIpRole = "Pressing Forward";
                        stIpDuty = "Attack";
                    }
                    else
                    {
                        stIpRole = "Advanced Forward";
                        stIpDuty = "Attack";
                    }
                }

                string stOopRole = "Centre Forward";
                string stOopDuty = "Support";
                // Gegenpress or the WorkRate/Stamina pair outranks the counter-attack outlet role,
                // so a counter-attacking striker with Pace 16 and WorkRate 14, Stamina 14 becomes
                // Tracking Centre Forward.
                if (style == TacticalStyle.Gegenpress || (player.WorkRate >= 13 && player.Stamina >= 13))
                {
                    stOopRole = "Tracking Centre Forward";
                    stOopDuty = "Support";
                }
                else if (player.Pace >= 13 && (style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack))
                {
                    stOopRole = "Central Outlet Centre Forward";
                    stOopDuty = "Attack";
                }

                return (stIpRole, stIpDuty, stOopRole, stOopDuty);

            default:
                // Any slot name not matched above, including an empty one, gets Centre-Back with a
                // Defend duty in both phases.
                return ("Centre-Back", "Defend", "Centre-Back", "Defend");
        }
    }

    /// <summary>
    /// Generates the tactical Best XI lineup.
    /// </summary>
    public List<BestXIPositionSlot> GenerateStartingXI(List<Player> squad, string formation = "4-3-3 DM Wide (Suggested)", TacticalStyle style = TacticalStyle.Gegenpress, TacticalMentality mentality = TacticalMentality.Positive, string planCategory = "PlanA")
    {
        // Each squad member is analysed once up front, and every slot then ranks these same
        // analyses.
        var allAnalysis = squad.Select(p => AnalyzePlayer(p)).ToList();
        var lineup = new List<BestXIPositionSlot>();
        var slots = GetFormationSlots(formation);
        // Players are identified by BasePointer. A player fills at most one slot, and two squad
        // entries with the same BasePointer are treated as one player.
        var assignedPlayers = new HashSet<nint>();
        // Set once any hub slot takes a playmaker or mezzala role, it stays set for every later
        // slot in this lineup.
        bool isPlay8Used = false;

        // Slots are filled greedily in the order GetFormationSlots returns them, so earlier slots
        // get first pick. Ties in fitness keep squad order, because OrderByDescending is a stable
        // sort.
        foreach (var slot in slots)
        {
            // Find best candidate for this slot
            var bestCandidate = allAnalysis
                .Where(a => !assignedPlayers.Contains(a.Player.BasePointer))
                .OrderByDescending(a => CalculateSlotFitness(a, slot, style))
                .FirstOrDefault();

            // bestCandidate is null when every analysed player is already placed, for example a
            // nine-man squad reaching its tenth slot, or an empty squad.
            if (bestCandidate != null)
            {
                // The player is marked as used before the role is resolved, so later slots cannot
                // choose them again.
                assignedPlayers.Add(bestCandidate.Player.BasePointer);

                // Does this slot belong to a midfield hub pairing?
                bool isHubSlot = slot.Item1 == "DM" || slot.Item1 == "DMR" || slot.Item1 == "DML" || 
                                 slot.Item1 == "MCR" || slot.Item1 == "MCL" || slot.Item1 == "MC";

                // Get the partner slot's assigned roles to apply forbidden complementary pairing
                string partnerSlotName = slot.Item1 switch
                {
                    "DML" => "DMR",
                    "DMR" => "DML",
                    "MCL" => "MCR",
                    "MCR" => "MCL",
                    "DCL" => "DCR",
                    "DCR" => "DCL",
                    "STL" => "STR",
                    "STR" => "STL",
                    "AML" => "AMR",
                    "AMR" => "AML",
                    _ => ""
                };

                // A partner is found only if its slot was filled earlier in this loop. The first
                // slot of a mirrored pair therefore resolves without any forbidden roles.
                var partnerSlot = !string.IsNullOrEmpty(partnerSlotName) ? lineup.FirstOrDefault(s => s.SlotName == partnerSlotName) : null;
                string partnerIpRole = partnerSlot?.IpRole ?? "";
                string partnerOopRole = partnerSlot?.OopRole ?? "";

                // Pick the most valuable role for this slot
                var optimalRole = PickOptimalRoleForSlot(bestCandidate, slot.Item1, planCategory, isHubSlot && isPlay8Used, partnerIpRole);
                // PickOptimalRoleForSlot returns the role, the duty and a blueprint fitness. Its
                // fourth argument is true only for a hub slot that follows a hub slot which
                // already took a playmaker or mezzala role.
                string roleTitle = optimalRole.Item1;
                string dutyLabel = optimalRole.Item2;
                double blueprintRoleFitness = optimalRole.Item3;

                // Check if this role is a Play8 role (which activates the Play8 constraint for this hub)
                if (isHubSlot)
                {
                    // This is a substring test, so any title containing "Playmaker" (deep-lying,
                    // advanced, roaming and so on) or "Mezzala" sets the flag.
                    if (roleTitle.Contains("Playmaker", StringComparison.OrdinalIgnoreCase) ||
                        roleTitle.Contains("Mezzala", StringComparison.OrdinalIgnoreCase))
                    {
                        isPlay8Used = true;
                    }
                }

                // Resolve IP and OOP roles based on the picked role, tactical style, and forbidden partner roles
                var (ipRole, ipDuty, oopRole, oopDuty) = ResolveDualRoles(slot.Item1, bestCandidate, style, roleTitle, dutyLabel, partnerIpRole, partnerOopRole);

                // The style fit starts from the analysis itself. For defensive-minded hub roles,
                // meaning any title containing "Ball", "Defensive" or "Anchor", it is then raised
                // to a floor under the four defensive or counter styles.
                double fit = bestCandidate.CalculateStyleFit(style, slot.Item1);
                if (isHubSlot)
                {
                    if (roleTitle.Contains("Ball", StringComparison.OrdinalIgnoreCase) || 
                        roleTitle.Contains("Defensive", StringComparison.OrdinalIgnoreCase) ||
                        roleTitle.Contains("Anchor", StringComparison.OrdinalIgnoreCase))
                    {
                        if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || 
                            style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack)
                        {
                            // Floor example: a fit of 70 becomes 82, while a fit of 90 stays 90.
                            // In other styles, or on non-hub slots, the value is left unchanged.
                            fit = Math.Max(fit, 82.0);
                        }
                    }
                }

                var warnings = bestCandidate.GetStyleWarnings(style);

                // Condition values above 100 are divided by 100, so 9500 becomes 95.0. Values of
                // zero or below become 100, and 1 to 100 pass through unchanged. The clamp then
                // keeps the result between 20 and 100, so 1500 → 15 → 20.
                double condition = bestCandidate.Player.Condition > 100
                    ? bestCandidate.Player.Condition / 100.0
                    : (bestCandidate.Player.Condition > 0 ? bestCandidate.Player.Condition : 100.0);

                // Live condition starts equal to starting condition, and no yellow card is set,
                // for every newly built slot.
                lineup.Add(new BestXIPositionSlot
                {
                    SlotName = slot.Item1,
                    TargetRole = roleTitle,
                    TargetDuty = dutyLabel,
                    IpRole = ipRole,
                    IpDuty = ipDuty,
                    OopRole = oopRole,
                    OopDuty = oopDuty,
                    BlueprintRoleFitness = blueprintRoleFitness,
                    StyleFitness = fit,
                    StyleWarnings = warnings,
                    StartingCondition = Math.Clamp(condition, 20.0, 100.0),
                    LiveCondition = Math.Clamp(condition, 20.0, 100.0),
                    HasYellowCard = false,
                    SelectedPlayer = bestCandidate
                });
            }
            else
            {
                // The slot is kept so the lineup still matches the formation's slot count. Fitness
                // and warning fields keep whatever defaults BestXIPositionSlot gives them.
                lineup.Add(new BestXIPositionSlot
                {
                    SlotName = slot.Item1,
                    TargetRole = "Unassigned",
                    TargetDuty = "-",
                    IpRole = "Unassigned",
                    IpDuty = "-",
                    OopRole = "Unassigned",
                    OopDuty = "-",
                    SelectedPlayer = null
                });
            }
        }

        // The lineup is in formation slot order, with exactly one entry per slot.
        return lineup;
    }

    /// <summary>
    /// Retrieves a detailed tactical squad analysis report.
    /// </summary>
    public TeamTacticalReport EvaluateSquadTacticalReport(List<Player> squad, string formation = "4-3-3 DM Wide (Suggested)", TacticalStyle style = TacticalStyle.Gegenpress, TacticalMentality mentality = TacticalMentality.Positive)
    {
        // The report always builds a fresh PlanA lineup, so its roles can differ from a lineup
        // built for another plan category.
        var lineup = GenerateStartingXI(squad, formation, style, mentality, "PlanA");
        var assignedSlots = lineup.Where(s => s.SelectedPlayer != null).ToList();

        // The score is the mean StyleFitness of filled slots only, so empty slots neither raise
        // nor lower it. For example, fits of 90, 70 and 80 average to 80. With no filled slots the
        // score is 50.
        double overallScore = assignedSlots.Count > 0
            ? assignedSlots.Average(s => s.StyleFitness)
            : 50.0;

        var strengths = new List<string>();
        var warnings = new List<string>();

        var def = GetStyleDefinition(style);

        // Core structure analysis
        if (overallScore >= 80.0)
        {
            // The two thresholds leave a middle band: a score from 65 up to just below 80 adds
            // neither a strength nor the general warning.
            strengths.Add("Elite squad synergy for " + def.Name + ": Players possess the physical and cognitive requirements for this blueprint.");
        }
        else if (overallScore < 65.0)
        {
            // N0 rounds the score for display, so 62.4 appears as "62%". This warning is added
            // before any per-slot warning, so it survives the five-item cap below.
            warnings.Add($"Suboptimal squad profile for {def.Name} ({overallScore:N0}% fit): Consider switching to {def.RecommendedFormation} or an alternative style.");
        }

        // Check specific slots for major warnings
        foreach (var slot in assignedSlots)
        {
            if (slot.SelectedPlayer != null && slot.StyleWarnings.Count > 0)
            {
                foreach (var w in slot.StyleWarnings)
                {
                    // Each per-slot warning is prefixed with the slot and player name, so
                    // identical advice for two players stays as separate entries.
                    warnings.Add($"{slot.SlotName} ({slot.SelectedPlayer.PlayerName}): {w}");
                }
            }
        }

        // Distinct removes only exact duplicate strings. Take keeps the first five in insertion
        // order: the general warning first if present, then slot warnings in lineup order.
        return new TeamTacticalReport
        {
            Style = style,
            Mentality = mentality,
            OverallSynergyScore = overallScore,
            KeyStrengths = strengths,
            SquadWarnings = warnings.Distinct().Take(5).ToList(),
            Lineup = lineup
        };
    }
}
