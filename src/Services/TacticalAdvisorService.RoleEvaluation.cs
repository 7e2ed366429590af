/*
 * Scores one analysed player against a fixed catalogue of tactical roles and returns those role
 * scores best-first. EvaluateAllRoles reads the twelve position ratings from the
 * PlayerTacticalAnalysis and opens each role group whose gating ratings reach 10. For every role
 * in an open group, it computes a weighted attribute average, clamps it to 10–99 and adds a
 * PlayerRoleScore that carries the score, fixed display text and the attributes to show. Groups
 * are checked independently, so one player can collect roles from several of them. If no group
 * opens, one generic entry is added, so the returned list is never empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// In every formula below, the weights add up to exactly five times the divisor, so each
        /// raw score is 5 times a weighted mean of its attributes. For example, a player with every
        /// weighted attribute at 12 scores 60 in any role. The result depends only on the fields of
        /// a and on Math, and each call builds and returns a fresh list.
        /// </summary>
        private List<PlayerRoleScore> EvaluateAllRoles(PlayerTacticalAnalysis a)
        {
            // Holds one entry per role from every open group. The list is sorted only at the end,
            // so the order of the Add calls matters only when scores tie.
            var scores = new List<PlayerRoleScore>();

            // These twelve ratings are copied into locals only to drive the group gates. None of
            // them enters any score formula; the scores come entirely from the attribute fields of
            // a.
            byte gkR = a.RatingGK;
            byte defL = a.RatingDL;
            byte defC = a.RatingDC;
            byte defR = a.RatingDR;
            byte midD = a.RatingDM;
            byte midL = a.RatingML;
            byte midC = a.RatingMC;
            byte midR = a.RatingMR;
            byte attL = a.RatingAML;
            byte attC = a.RatingAMC;
            byte attR = a.RatingAMR;
            byte fwdC = a.RatingST;

            // 1. GOALKEEPERS
            if (gkR >= 10)
            {
                // Only four goalkeeping attributes get locals; the rest are read from a directly.
                // Kicking carries weight only in the Sweeper Keeper formula, yet it is shown only
                // in the Goalkeeper attribute list.
                byte refl = a.Reflexes;
                byte hand = a.Handling;
                byte one = a.OneOnOnes;
                byte kick = a.Kicking;

                // The weights total 10.5, and 10.5 / 2.1 = 5. Example: Reflexes 15, Handling 14,
                // One-on-Ones 12, Decisions 13, Positioning 12 gives 45 + 35 + 24 + 19.5 + 18 =
                // 141.5, and 141.5 / 2.1 ≈ 67.38. Concentration and Kicking appear in the display
                // list below but carry no weight here.
                double gkTrad = (refl * 3.0 + hand * 2.5 + one * 2.0 + a.Decisions * 1.5 + a.Positioning * 1.5) / 2.1;
                // Math.Clamp is used with a double value here, so 10 and 99 act as a floor and
                // ceiling on a fractional score that is never rounded. Every role in the catalogue
                // except the fallback uses these same bounds.
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Goalkeeper", PositionCategory = "GK", Duty = "Defend",
                    Score = Math.Clamp(gkTrad, 10, 99),
                    KeyAttributesSummary = "Reflexes, Handling, Positioning, One-on-Ones",
                    TacticalTraits = new List<string> { "● Holds Goal Line", "🛡️ Safety First", "🧱 Low Block Anchor" },
                    RoleDescription = "Focuses strictly on fundamental goalkeeping: stopping shots, commanding the 6-yard box, and clearing safely.",
                    TacticalStyleRationale = "Optimal for low blocks (Catenaccio, Park the Bus) where defenders protect the box.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Reflexes", Value = refl },
                        new RoleAttributeItem { Name = "Handling", Value = hand },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "One-on-Ones", Value = one },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Concentration", Value = a.Concentration },
                        new RoleAttributeItem { Name = "Kicking", Value = kick }
                    }
                });

                // The weights total 10, so the divisor is 2.0. Example: Reflexes 14, Pace 10,
                // Kicking 12, Passing 11, Decisions 13 gives 35 + 20 + 24 + 16.5 + 26 = 121.5, and
                // 121.5 / 2 = 60.75. Acceleration, Anticipation, Composure and One-on-Ones are
                // displayed but unweighted, and the summary text names Acceleration too.
                double gkSweeper = (refl * 2.5 + a.Pace * 2.0 + kick * 2.0 + a.Passing * 1.5 + a.Decisions * 2.0) / 2.0;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Sweeper Keeper", PositionCategory = "GK", Duty = "Support",
                    Score = Math.Clamp(gkSweeper, 10, 99),
                    KeyAttributesSummary = "Reflexes, Pace, Decisions, Passing, Acceleration",
                    TacticalTraits = new List<string> { "▲ Sweeps Behind Line", "✦ Expressive", "✦ Modern Playmaker" },
                    RoleDescription = "Acts as the 11th outfield player, sweeping up balls behind a high defensive line and initiating rapid counter-attacks.",
                    TacticalStyleRationale = "Essential for high-line systems (Gegenpress, Tiki-Taka) to nullify balls over the top.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Reflexes", Value = refl },
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Anticipation", Value = a.Anticipation },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "One-on-Ones", Value = one }
                    }
                });
            }

            // 2. CENTRAL DEFENDERS
            if (defC >= 10)
            {
                // The weights total 13.5, so the divisor is 2.7. Example: Tackling 15, Marking 14,
                // Positioning 13, Heading 16, Strength 15, Jumping Reach 14 gives 37.5 + 35 + 32.5
                // + 32 + 30 + 28 = 195, and 195 / 2.7 ≈ 72.22. Decisions and Anticipation are
                // displayed but carry no weight.
                double defTrad = (a.Tackling * 2.5 + a.Marking * 2.5 + a.Positioning * 2.5 + a.Heading * 2.0 + a.Strength * 2.0 + a.JumpingReach * 2.0) / 2.7;
                // Across the whole method, PositionCategory only ever takes GK, DEF, MID, WNG or
                // FWD. Duty only ever takes Defend, Support or Attack. Code grouping or filtering
                // these entries by string can rely on that fixed set.
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Central Defender", PositionCategory = "DEF", Duty = "Defend",
                    Score = Math.Clamp(defTrad, 10, 99),
                    KeyAttributesSummary = "Tackling, Marking, Positioning, Heading",
                    TacticalTraits = new List<string> { "● Holds Position", "🛡️ Disciplined", "🧱 Clean Ball-Winner" },
                    RoleDescription = "Maintains the defensive line, stops opposing attackers, and clears danger safely.",
                    TacticalStyleRationale = "Reliable defensive anchor across all tactical formations.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Marking", Value = a.Marking },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Heading", Value = a.Heading },
                        new RoleAttributeItem { Name = "Strength", Value = a.Strength },
                        new RoleAttributeItem { Name = "Jumping Reach", Value = a.JumpingReach },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Anticipation", Value = a.Anticipation }
                    }
                });

                // The weights total 10.5, so the divisor is 2.1. Example: Passing 14, Vision 12,
                // Composure 13, Tackling 15, Positioning 14 gives 35 + 24 + 26 + 30 + 28 = 143,
                // and 143 / 2.1 ≈ 68.10. Marking, Heading and Strength are displayed, but this
                // formula never weights them.
                double defBall = (a.Passing * 2.5 + a.Vision * 2.0 + a.Composure * 2.0 + a.Tackling * 2.0 + a.Positioning * 2.0) / 2.1;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Ball Playing Defender", PositionCategory = "DEF", Duty = "Defend",
                    Score = Math.Clamp(defBall, 10, 99),
                    KeyAttributesSummary = "Passing, Vision, Composure, Tackling",
                    TacticalTraits = new List<string> { "✦ Expressive", "● Holds Position", "✦ Line-Breaking Passes" },
                    RoleDescription = "Stops opposing attackers while possessing the technical quality to launch pinpoint passes into midfield or over the top.",
                    TacticalStyleRationale = "Crucial for beating first-line pressure and initiating swift transitions in possession.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Marking", Value = a.Marking },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Heading", Value = a.Heading },
                        new RoleAttributeItem { Name = "Strength", Value = a.Strength }
                    }
                });

                // The weights total 10, so the divisor is 2.0. Example: Tackling 18, Heading 17,
                // Strength 16, Marking 15 gives 54 + 42.5 + 40 + 30 = 166.5, and 166.5 / 2 =
                // 83.25. If all four attributes were 20, the raw 100 would be clamped to 99.
                // Bravery and Jumping Reach are shown only.
                double defNoNon = (a.Tackling * 3.0 + a.Heading * 2.5 + a.Strength * 2.5 + a.Marking * 2.0) / 2.0;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "No-Nonsense Centre Back", PositionCategory = "DEF", Duty = "Defend",
                    Score = Math.Clamp(defNoNon, 10, 99),
                    KeyAttributesSummary = "Tackling, Strength, Heading",
                    TacticalTraits = new List<string> { "● Holds Position", "🛡️ Safety First", "⚡ Zero Risk" },
                    RoleDescription = "Pure defender whose sole priority is to win the ball and clear danger into touch without complicating play.",
                    TacticalStyleRationale = "Eliminates catastrophic turnovers in high-risk defensive areas.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Heading", Value = a.Heading },
                        new RoleAttributeItem { Name = "Strength", Value = a.Strength },
                        new RoleAttributeItem { Name = "Marking", Value = a.Marking },
                        new RoleAttributeItem { Name = "Bravery", Value = a.Bravery },
                        new RoleAttributeItem { Name = "Jumping Reach", Value = a.JumpingReach }
                    }
                });

                // The weights total 11, so the divisor is 2.2. Example: Passing 13, Decisions 14,
                // Tackling 12, Positioning 12, Work Rate 15 gives 32.5 + 35 + 24 + 24 + 30 =
                // 145.5, and 145.5 / 2.2 ≈ 66.14. Marking and Composure are displayed but
                // unweighted. These are the same weights the Central Midfielder formula uses.
                double defAdv = (a.Passing * 2.5 + a.Decisions * 2.5 + a.Tackling * 2.0 + a.Positioning * 2.0 + a.WorkRate * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Advanced Centre-Back", PositionCategory = "DEF", Duty = "Support",
                    Score = Math.Clamp(defAdv, 10, 99),
                    KeyAttributesSummary = "Passing, Decisions, Tackling, Work Rate",
                    TacticalTraits = new List<string> { "▲ Moves up to DM", "✦ Expressive", "✦ Buildup Overload" },
                    RoleDescription = "Steps out of defense in possession into the defensive midfield line, creating an instant central numerical overload.",
                    TacticalStyleRationale = "FM26 signature role for dominating central possession and suffocating opposition counters.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Marking", Value = a.Marking },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure }
                    }
                });
            }

            // 3. FULLBACKS & WING-BACKS
            if (defR >= 10 || defL >= 10)
            {
                // This group opens when either flank rating reaches 10. The roles carry no side,
                // so a player rated on both flanks still gets each role once. The weights total
                // 11, so the divisor is 2.2. Example: Tackling 12, Positioning 11, Pace 15,
                // Stamina 14, Work Rate 13 gives 30 + 27.5 + 30 + 28 + 26 = 141.5, and 141.5 / 2.2
                // ≈ 64.32. Crossing is shown only.
                double fbTrad = (a.Tackling * 2.5 + a.Positioning * 2.5 + a.Pace * 2.0 + a.Stamina * 2.0 + a.WorkRate * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Full Back", PositionCategory = "DEF", Duty = "Support",
                    Score = Math.Clamp(fbTrad, 10, 99),
                    KeyAttributesSummary = "Tackling, Positioning, Pace, Work Rate",
                    TacticalTraits = new List<string> { "● Flank Balance", "🛡️ Disciplined", "🏃 Overlap Support" },
                    RoleDescription = "Supplements defense with measured overlapping runs, balancing safety with flank crossing.",
                    TacticalStyleRationale = "Solid flank stability without over-committing to attack.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Crossing", Value = a.Crossing }
                    }
                });

                // The weights total 11, so the divisor is 2.2. Example: Crossing 14, Pace 16,
                // Stamina 15, Work Rate 14, Dribbling 12 gives 35 + 40 + 37.5 + 28 + 18 = 158.5,
                // and 158.5 / 2.2 ≈ 72.05. Acceleration appears in the list but is not part of the
                // score.
                double wbAttacking = (a.Crossing * 2.5 + a.Pace * 2.5 + a.Stamina * 2.5 + a.WorkRate * 2.0 + a.Dribbling * 1.5) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Wing Back", PositionCategory = "DEF", Duty = "Attack",
                    Score = Math.Clamp(wbAttacking, 10, 99),
                    KeyAttributesSummary = "Crossing, Pace, Stamina, Work Rate",
                    TacticalTraits = new List<string> { "🚀 High Wing Overlaps", "⚡ Lightning Pace", "✦ Expressive" },
                    RoleDescription = "Runs the entire length of the flank, providing crossing width in possession and tracking back out of possession.",
                    TacticalStyleRationale = "Essential for wing-play and high-tempo attacking systems.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Crossing", Value = a.Crossing },
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling }
                    }
                });

                // The weights total 10.5, so the divisor is 2.1. Example: Passing 14, Decisions
                // 13, Positioning 12, Work Rate 14, Tackling 12 gives 35 + 32.5 + 24 + 28 + 18 =
                // 137.5, and 137.5 / 2.1 ≈ 65.48. Teamwork is listed for display but carries no
                // weight.
                double wbInverted = (a.Passing * 2.5 + a.Decisions * 2.5 + a.Positioning * 2.0 + a.WorkRate * 2.0 + a.Tackling * 1.5) / 2.1;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Inverted Wing Back", PositionCategory = "DEF", Duty = "Support",
                    Score = Math.Clamp(wbInverted, 10, 99),
                    KeyAttributesSummary = "Passing, Decisions, Work Rate, Positioning",
                    TacticalTraits = new List<string> { "▲ Tucks Inside to DM", "✦ Half-Space Buildup", "✦ Expressive" },
                    RoleDescription = "Drifts infield into central midfield during possession, creating overloads while covering counter-attacks.",
                    TacticalStyleRationale = "Key role in modern possession and inverted buildup tactics.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Teamwork", Value = a.Teamwork }
                    }
                });
            }

            // 4. CENTRAL & DEFENSIVE MIDFIELDERS
            if (midD >= 10)
            {
                // This group is gated on the defensive-midfield rating alone. The weights total
                // 12.5, so the divisor is 2.5. Example: Passing 16, Vision 15, Decisions 14,
                // Composure 13, Technique 14 gives 48 + 45 + 35 + 26 + 28 = 182, and 182 / 2.5 =
                // 72.8. The Advanced Playmaker uses identical weights, so a player in both groups
                // gets equal scores for the two roles.
                double midPlaymaker = (a.Passing * 3.0 + a.Vision * 3.0 + a.Decisions * 2.5 + a.Composure * 2.0 + a.Technique * 2.0) / 2.5;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Deep Lying Playmaker", PositionCategory = "MID", Duty = "Defend",
                    Score = Math.Clamp(midPlaymaker, 10, 99),
                    KeyAttributesSummary = "Passing, Vision, Decisions, Composure",
                    TacticalTraits = new List<string> { "✦ Orchestrator", "● Anchors Midfield", "✦ High Vision" },
                    RoleDescription = "Dictates team tempo from deep, spreading pinpoint passes while shielding the backline.",
                    TacticalStyleRationale = "The deep quarterback for patient possession and quick transition diagonals.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "Technique", Value = a.Technique },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning }
                    }
                });

                // The weights total 12, so the divisor is 2.4. Example: Tackling 15, Work Rate 16,
                // Aggression 14, Stamina 15, Pace 11 gives 45 + 48 + 28 + 37.5 + 16.5 = 175, and
                // 175 / 2.4 ≈ 72.92. Bravery and Anticipation are displayed, while Pace is
                // weighted but not displayed.
                double midBallWin = (a.Tackling * 3.0 + a.WorkRate * 3.0 + a.Aggression * 2.0 + a.Stamina * 2.5 + a.Pace * 1.5) / 2.4;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Ball Winning Midfielder", PositionCategory = "MID", Duty = "Defend",
                    Score = Math.Clamp(midBallWin, 10, 99),
                    KeyAttributesSummary = "Tackling, Work Rate, Stamina, Aggression",
                    TacticalTraits = new List<string> { "🧱 Tenacious Ball-Winner", "⚡ High Aggression", "🏃 Relentless Closing" },
                    RoleDescription = "Hunts down opposition creators, disrupting attacking moves and laying off to creative teammates.",
                    TacticalStyleRationale = "Vital midfield destroyer for breaking up opponent counter-attacks.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Aggression", Value = a.Aggression },
                        new RoleAttributeItem { Name = "Bravery", Value = a.Bravery },
                        new RoleAttributeItem { Name = "Anticipation", Value = a.Anticipation }
                    }
                });

                // The weights total 11, so the divisor is 2.2. The displayed list matches the five
                // weighted attributes exactly. Example: Positioning 14, Tackling 13, Passing 12,
                // Decisions 13, Anticipation 15 gives 35 + 32.5 + 24 + 26 + 30 = 147.5, and 147.5
                // / 2.2 ≈ 67.05.
                double midDef = (a.Positioning * 2.5 + a.Tackling * 2.5 + a.Passing * 2.0 + a.Decisions * 2.0 + a.Anticipation * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Defensive Midfielder", PositionCategory = "MID", Duty = "Support",
                    Score = Math.Clamp(midDef, 10, 99),
                    KeyAttributesSummary = "Positioning, Tackling, Passing, Decisions",
                    TacticalTraits = new List<string> { "🛡️ Positional Anchor", "● Holds Position", "🧱 Clean Shield" },
                    RoleDescription = "Holds position between midfield and defense, snuffing out danger and recycling possession safely.",
                    TacticalStyleRationale = "Reliable disciplined screen in front of the centre-backs.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning },
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Anticipation", Value = a.Anticipation }
                    }
                });

                // The six weights total 13, so the divisor is 2.6. Example: Pace 13, Off The Ball
                // 14, Stamina 15, Work Rate 15, Finishing 11, Tackling 12 gives 26 + 35 + 37.5 +
                // 37.5 + 16.5 + 24 = 176.5, and 176.5 / 2.6 ≈ 67.88.
                double dmSecond = (a.Pace * 2.0 + a.OffTheBall * 2.5 + a.Stamina * 2.5 + a.WorkRate * 2.5 + a.Finishing * 1.5 + a.Tackling * 2.0) / 2.6;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Segundo Volante", PositionCategory = "MID", Duty = "Attack",
                    Score = Math.Clamp(dmSecond, 10, 99),
                    KeyAttributesSummary = "Pace, Off The Ball, Work Rate, Tackling",
                    TacticalTraits = new List<string> { "🚀 Ghost Runs from Deep", "⚡ Dynamic Burst", "✦ Goal Threat" },
                    RoleDescription = "A hybrid holding midfielder who makes explosive forward runs from deep into the box to score.",
                    TacticalStyleRationale = "Lethal unexpected attacking overload in double-pivot systems.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Finishing", Value = a.Finishing }
                    }
                });
            }

            // 5. ATTACKING & CENTRAL MIDFIELDERS
            if (midC >= 10 || midL >= 10 || midR >= 10)
            {
                // This group opens on a central, left or right midfield rating. A wide midfield
                // rating of 10 or more also opens the winger group below, so such a player gets
                // roles from both. The weights total 14, so the divisor is 2.8. Example: Work Rate
                // 16, Stamina 15, Passing 13, Tackling 12, Off The Ball 12, Decisions 13 gives 48
                // + 45 + 26 + 24 + 24 + 26 = 193, and 193 / 2.8 ≈ 68.93.
                double midBtB = (a.WorkRate * 3.0 + a.Stamina * 3.0 + a.Passing * 2.0 + a.Tackling * 2.0 + a.OffTheBall * 2.0 + a.Decisions * 2.0) / 2.8;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Box-to-Box Midfielder", PositionCategory = "MID", Duty = "Support",
                    Score = Math.Clamp(midBtB, 10, 99),
                    KeyAttributesSummary = "Work Rate, Stamina, Decisions, Passing",
                    TacticalTraits = new List<string> { "🏃 Box-to-Box Engine", "⚡ Non-Stop Stamina", "✦ Two-Way Dynamo" },
                    RoleDescription = "The tireless engine connecting defense and attack, contributing to both stopping counters and arriving late in the box.",
                    TacticalStyleRationale = "The quintessential all-action midfielder for energetic high-intensity systems.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions }
                    }
                });

                // The weights total 11.5, so the divisor is 2.3. Example: Dribbling 15, Passing
                // 14, Off The Ball 14, Decisions 12, Acceleration 13 gives 37.5 + 35 + 35 + 24 +
                // 26 = 157.5, and 157.5 / 2.3 ≈ 68.48. Technique is displayed but unweighted.
                double midMezzala = (a.Dribbling * 2.5 + a.Passing * 2.5 + a.OffTheBall * 2.5 + a.Decisions * 2.0 + a.Acceleration * 2.0) / 2.3;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Mezzala", PositionCategory = "MID", Duty = "Attack",
                    Score = Math.Clamp(midMezzala, 10, 99),
                    KeyAttributesSummary = "Dribbling, Passing, Off The Ball, Acceleration",
                    TacticalTraits = new List<string> { "🌪️ Drifts to Flank", "✦ Creative Half-Space Overload", "✦ Expressive" },
                    RoleDescription = "Operates in the half-spaces between central midfield and wing, overloading wide areas and delivering cutbacks.",
                    TacticalStyleRationale = "Essential playmaker for creating diagonal triangles with wingers and fullbacks.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Technique", Value = a.Technique }
                    }
                });

                // This uses the same weights and divisor as the Deep Lying Playmaker. If both
                // entries exist they tie, and the stable sort at the end keeps the earlier-added
                // Deep Lying Playmaker first. Example: Passing 10, Vision 10, Decisions 8,
                // Composure 8, Technique 9 gives 30 + 30 + 20 + 16 + 18 = 114, and 114 / 2.5 =
                // 45.6. First Touch is shown only.
                double midAdvPlaymaker = (a.Passing * 3.0 + a.Vision * 3.0 + a.Decisions * 2.5 + a.Composure * 2.0 + a.Technique * 2.0) / 2.5;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Advanced Playmaker", PositionCategory = "MID", Duty = "Support",
                    Score = Math.Clamp(midAdvPlaymaker, 10, 99),
                    KeyAttributesSummary = "Vision, Passing, Decisions, Technique",
                    TacticalTraits = new List<string> { "✦ Primary Creator", "✦ Killer Balls", "🎯 High Vision" },
                    RoleDescription = "The creative heartbeat who aims to drift between midfield and attack to unlock deep defenses with killer passes.",
                    TacticalStyleRationale = "Mastermind for breaking compact low-blocks with incisive passes.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Technique", Value = a.Technique },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "First Touch", Value = a.FirstTouch }
                    }
                });

                // The weights match the Advanced Centre-Back formula, so a player reaching both
                // groups scores the two roles equally. The weights total 11, so the divisor is
                // 2.2. Example: Passing 12, Decisions 12, Positioning 11, Tackling 13, Work Rate
                // 14 gives 30 + 30 + 22 + 26 + 28 = 136, and 136 / 2.2 ≈ 61.82.
                double midCentral = (a.Passing * 2.5 + a.Decisions * 2.5 + a.Positioning * 2.0 + a.Tackling * 2.0 + a.WorkRate * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Central Midfielder", PositionCategory = "MID", Duty = "Support",
                    Score = Math.Clamp(midCentral, 10, 99),
                    KeyAttributesSummary = "Passing, Decisions, Tackling, Work Rate",
                    TacticalTraits = new List<string> { "● Balanced Midfield", "🛡️ Tactical Discipline", "✦ Recycles Play" },
                    RoleDescription = "A disciplined, adaptable central presence who reliably supports both attacking buildup and defensive transitions.",
                    TacticalStyleRationale = "The balanced glue that holds fluid tactical setups together.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Tackling", Value = a.Tackling },
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Positioning", Value = a.Positioning }
                    }
                });
            }

            // 6. WINGERS
            if (attL >= 10 || attR >= 10 || midL >= 10 || midR >= 10)
            {
                // This group opens on either attacking-wide or either wide-midfield rating. The
                // weights total 12.5, so the divisor is 2.5. Example: Pace 16, Acceleration 17,
                // Crossing 13, Dribbling 14, Agility 15 gives 48 + 51 + 32.5 + 35 + 22.5 = 189,
                // and 189 / 2.5 = 75.6. The displayed list matches the weighted attributes.
                double wingTrad = (a.Pace * 3.0 + a.Acceleration * 3.0 + a.Crossing * 2.5 + a.Dribbling * 2.5 + a.Agility * 1.5) / 2.5;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Winger", PositionCategory = "WNG", Duty = "Attack",
                    Score = Math.Clamp(wingTrad, 10, 99),
                    KeyAttributesSummary = "Pace, Acceleration, Crossing, Dribbling",
                    TacticalTraits = new List<string> { "⚡ Byline Hugger", "📐 High-Volume Crosser", "🏃 Pure Pace" },
                    RoleDescription = "Beats opponents on the outside with raw pace and delivers pinpoint crosses into the penalty area.",
                    TacticalStyleRationale = "Primary width provider in Wing Play and fast transitional counter-attacks.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Crossing", Value = a.Crossing },
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling },
                        new RoleAttributeItem { Name = "Agility", Value = a.Agility }
                    }
                });

                // The weights total 12, so the divisor is 2.4. Example: Pace 15, Finishing 14,
                // Dribbling 15, Off The Ball 13, Composure 12 gives 37.5 + 35 + 37.5 + 32.5 + 24 =
                // 166.5, and 166.5 / 2.4 ≈ 69.38. Acceleration appears in the list but does not
                // affect the score.
                double wingInside = (a.Pace * 2.5 + a.Finishing * 2.5 + a.Dribbling * 2.5 + a.OffTheBall * 2.5 + a.Composure * 2.0) / 2.4;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Inside Forward", PositionCategory = "WNG", Duty = "Attack",
                    Score = Math.Clamp(wingInside, 10, 99),
                    KeyAttributesSummary = "Pace, Finishing, Dribbling, Off The Ball",
                    TacticalTraits = new List<string> { "🎯 Cuts Inside to Shoot", "🏃 Channel Runner", "✦ Goalscorer" },
                    RoleDescription = "Cuts inside onto stronger foot from wide, attacking the center and unleashing shots on goal.",
                    TacticalStyleRationale = "Deadly goalscoring outlet that overloads the opposing penalty box.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Finishing", Value = a.Finishing },
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration }
                    }
                });

                // The weights total 11, so the divisor is 2.2. Example: Passing 14, Technique 15,
                // Vision 13, Crossing 12, Dribbling 14 gives 35 + 37.5 + 26 + 24 + 28 = 150.5, and
                // 150.5 / 2.2 ≈ 68.41. Decisions is displayed but carries no weight.
                double wingInverted = (a.Passing * 2.5 + a.Technique * 2.5 + a.Vision * 2.0 + a.Crossing * 2.0 + a.Dribbling * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Inverted Winger", PositionCategory = "WNG", Duty = "Support",
                    Score = Math.Clamp(wingInverted, 10, 99),
                    KeyAttributesSummary = "Passing, Technique, Vision, Crossing",
                    TacticalTraits = new List<string> { "✦ Cuts Inside to Pass", "✦ Playmaker from Wide", "📐 Diagonal Crosses" },
                    RoleDescription = "Cuts inside into half-spaces to link play, deliver inswinging crosses, or thread through-balls.",
                    TacticalStyleRationale = "Generates passing triangles and half-space overloads for overlapping fullbacks.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Technique", Value = a.Technique },
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Crossing", Value = a.Crossing },
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions }
                    }
                });
            }

            // 7. STRIKERS
            if (fwdC >= 10 || attC >= 10)
            {
                // This group opens on the striker rating or the attacking-central rating. The
                // weights total 12.5, so the divisor is 2.5. Example: Pace 15, Acceleration 16,
                // Finishing 15, Off The Ball 14, Composure 13 gives 37.5 + 40 + 45 + 35 + 26 =
                // 183.5, and 183.5 / 2.5 = 73.4. Dribbling and Decisions are shown only.
                double fwdAdv = (a.Pace * 2.5 + a.Acceleration * 2.5 + a.Finishing * 3.0 + a.OffTheBall * 2.5 + a.Composure * 2.0) / 2.5;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Advanced Forward", PositionCategory = "FWD", Duty = "Attack",
                    Score = Math.Clamp(fwdAdv, 10, 99),
                    KeyAttributesSummary = "Finishing, Pace, Acceleration, Off The Ball",
                    TacticalTraits = new List<string> { "🎯 Leads the Line", "🏃 Runs in Behind", "✦ Goal Machine" },
                    RoleDescription = "Primary focal point of attacking moves, breaking through offside traps and clinically converting chances.",
                    TacticalStyleRationale = "Deadly on counter-attacks and vertical through-balls into space.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Finishing", Value = a.Finishing },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "Dribbling", Value = a.Dribbling },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions }
                    }
                });

                // The weights total 12.5, so the divisor is 2.5. Example: Work Rate 17, Stamina
                // 16, Aggression 15, Pace 13, Finishing 11 gives 51 + 48 + 37.5 + 26 + 22 = 184.5,
                // and 184.5 / 2.5 = 73.8. Nine attributes are displayed, but Acceleration, Off The
                // Ball, Decisions and Bravery do not enter the score.
                double fwdPress = (a.WorkRate * 3.0 + a.Stamina * 3.0 + a.Aggression * 2.5 + a.Pace * 2.0 + a.Finishing * 2.0) / 2.5;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Pressing Forward", PositionCategory = "FWD", Duty = "Attack",
                    Score = Math.Clamp(fwdPress, 10, 99),
                    KeyAttributesSummary = "Work Rate, Stamina, Aggression, Pace",
                    TacticalTraits = new List<string> { "⚡ Relentless Pressing", "🏃 Closes Down CBs", "✦ High Work Rate" },
                    RoleDescription = "The defensive spearhead of high-pressing systems, relentlessly harassing opponents to force high-value turnovers.",
                    TacticalStyleRationale = "The ultimate striker for Gegenpress tactics, dictating the entire team's defensive intensity.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Work Rate", Value = a.WorkRate },
                        new RoleAttributeItem { Name = "Stamina", Value = a.Stamina },
                        new RoleAttributeItem { Name = "Aggression", Value = a.Aggression },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration },
                        new RoleAttributeItem { Name = "Pace", Value = a.Pace },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Finishing", Value = a.Finishing },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Bravery", Value = a.Bravery }
                    }
                });

                // Finishing carries 3.5, the largest single weight in this method. The weights
                // total 11, so the divisor is 2.2. Example: Finishing 16, Anticipation 15, Off The
                // Ball 14, Composure 13 gives 56 + 45 + 35 + 26 = 162, and 162 / 2.2 ≈ 73.64.
                // Acceleration is displayed only.
                double fwdPoacher = (a.Finishing * 3.5 + a.Anticipation * 3.0 + a.OffTheBall * 2.5 + a.Composure * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Poacher", PositionCategory = "FWD", Duty = "Attack",
                    Score = Math.Clamp(fwdPoacher, 10, 99),
                    KeyAttributesSummary = "Finishing, Anticipation, Off The Ball, Composure",
                    TacticalTraits = new List<string> { "🎯 6-Yard Box Predator", "● Pure Finisher", "⚡ Instant Reactions" },
                    RoleDescription = "Focuses purely on finishing inside the box, reading loose balls and rebounds with deadly anticipation.",
                    TacticalStyleRationale = "Maximum penalty box conversion when supplied by high-crossing wingers.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Finishing", Value = a.Finishing },
                        new RoleAttributeItem { Name = "Anticipation", Value = a.Anticipation },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure },
                        new RoleAttributeItem { Name = "Acceleration", Value = a.Acceleration }
                    }
                });

                // The weights total 11, so the divisor is 2.2. Example: Strength 17, Heading 16,
                // Jumping Reach 15, Bravery 14 gives 51 + 48 + 45 + 28 = 172, and 172 / 2.2 ≈
                // 78.18. At the other end, all four at 1 gives 11 / 2.2 = 5, which the clamp
                // raises to 10. Balance and First Touch are shown only.
                double fwdTarget = (a.Strength * 3.0 + a.Heading * 3.0 + a.JumpingReach * 3.0 + a.Bravery * 2.0) / 2.2;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Target Forward", PositionCategory = "FWD", Duty = "Support",
                    Score = Math.Clamp(fwdTarget, 10, 99),
                    KeyAttributesSummary = "Strength, Heading, Jumping Reach, Bravery",
                    TacticalTraits = new List<string> { "🧱 Aerial Dominator", "● Holds Up Play", "💪 Physical Anchor" },
                    RoleDescription = "Uses immense strength and aerial power to win long balls, shield possession, and bring teammates into play.",
                    TacticalStyleRationale = "The cornerstone of Route One and direct tactical systems.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Strength", Value = a.Strength },
                        new RoleAttributeItem { Name = "Jumping Reach", Value = a.JumpingReach },
                        new RoleAttributeItem { Name = "Heading", Value = a.Heading },
                        new RoleAttributeItem { Name = "Bravery", Value = a.Bravery },
                        new RoleAttributeItem { Name = "Balance", Value = a.Balance },
                        new RoleAttributeItem { Name = "First Touch", Value = a.FirstTouch }
                    }
                });

                // The six weights total 12, so the divisor is 2.4. Example: Passing 13, First
                // Touch 14, Off The Ball 12, Decisions 13, Vision 12, Composure 13 gives 32.5 + 35
                // + 24 + 26 + 18 + 19.5 = 155, and 155 / 2.4 ≈ 64.58.
                double fwdDeep = (a.Passing * 2.5 + a.FirstTouch * 2.5 + a.OffTheBall * 2.0 + a.Decisions * 2.0 + a.Vision * 1.5 + a.Composure * 1.5) / 2.4;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Deep-Lying Forward", PositionCategory = "FWD", Duty = "Support",
                    Score = Math.Clamp(fwdDeep, 10, 99),
                    KeyAttributesSummary = "Passing, First Touch, Decisions, Vision",
                    TacticalTraits = new List<string> { "⬇️ Drops Deep", "🪤 Links Play", "🎯 Playmaking Striker" },
                    RoleDescription = "Drops into the gap between midfield and defense to link play, hold possession, and release runners.",
                    TacticalStyleRationale = "Connects midfield to attack and pulls central defenders out of position.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "First Touch", Value = a.FirstTouch },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Composure", Value = a.Composure }
                    }
                });

                // This role shares five attributes with the Deep-Lying Forward, but it weights
                // Technique in place of Composure and gives Vision the top weight. The weights
                // total 12, so the divisor is 2.4. Example: Vision 15, Passing 14, Technique 14,
                // First Touch 13, Decisions 12, Off The Ball 11 gives 37.5 + 35 + 28 + 26 + 18 +
                // 16.5 = 161, and 161 / 2.4 ≈ 67.08.
                double fwdFalse9 = (a.Vision * 2.5 + a.Passing * 2.5 + a.Technique * 2.0 + a.FirstTouch * 2.0 + a.Decisions * 1.5 + a.OffTheBall * 1.5) / 2.4;
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "False Nine", PositionCategory = "FWD", Duty = "Support",
                    Score = Math.Clamp(fwdFalse9, 10, 99),
                    KeyAttributesSummary = "Vision, Passing, Technique, First Touch",
                    TacticalTraits = new List<string> { "⬇️ Operates in AMC Hole", "🪤 Creates Space", "✦ Tactical Decoy" },
                    RoleDescription = "Unconventional striker who drops deep into midfield, dragging center-backs out and creating channels for inside wingers.",
                    TacticalStyleRationale = "Crucial for possession and tiki-taka overloads when wingers or midfielders are primary goalscorers.",
                    KeyAttributesList = new List<RoleAttributeItem>
                    {
                        new RoleAttributeItem { Name = "Vision", Value = a.Vision },
                        new RoleAttributeItem { Name = "Passing", Value = a.Passing },
                        new RoleAttributeItem { Name = "Technique", Value = a.Technique },
                        new RoleAttributeItem { Name = "First Touch", Value = a.FirstTouch },
                        new RoleAttributeItem { Name = "Decisions", Value = a.Decisions },
                        new RoleAttributeItem { Name = "Off The Ball", Value = a.OffTheBall }
                    }
                });
            }

            // Fallback
            if (scores.Count == 0)
            {
                // This runs only when no group opened, that is, when all twelve position ratings
                // are below 10. Summing four attributes and multiplying by 1.25 again gives 5
                // times their mean. Example: Pace 10, Passing 12, Tackling 8, Decisions 10 gives
                // 40, and 40 × 1.25 = 50. This entry alone uses the narrower 20–80 clamp.
                double genericScore = (a.Pace + a.Passing + a.Tackling + a.Decisions) * 1.25;
                // Only the name, category, duty, score and summary are set here. Traits,
                // descriptions and the attribute list keep whatever defaults PlayerRoleScore gives
                // them, so code reading this entry sees those defaults.
                scores.Add(new PlayerRoleScore
                {
                    RoleName = "Utility Player", PositionCategory = "MID", Duty = "Support",
                    Score = Math.Clamp(genericScore, 20, 80),
                    KeyAttributesSummary = "General Attributes"
                });
            }

            // OrderByDescending is a stable sort, so tied scores keep the order they were added
            // in, which follows the group order above. For example, two roles both clamped to 99
            // stay in insertion order. The result is a new list, and scores itself is left
            // unsorted.
            return scores.OrderByDescending(r => r.Score).ToList();
        }
    }
}
