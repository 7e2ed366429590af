/*
 * Scores and picks tactical roles for players. Slot strings such as "DMC" or "AMR" are sorted into
 * position groups and role lists by substring checks. PickOptimalRoleForSlot filters a player's
 * ranked TopRoles against those lists, then applies forbidden-role, playmaker and plan-specific
 * rules to choose a role and duty. The fitness methods reuse a TopRoles score when the role is
 * there and otherwise derive one from weighted attributes. Formation strings map onto fixed
 * out-of-possession shapes. Because slot and role checks match substrings, branch order decides
 * which group a string lands in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FM26Studio.Services
{
    /// <summary>
    /// Scores players against tactical roles, duties and styles from their attributes,
    /// mapping 1–20 attribute values onto a 20–99 scale, and resolves pitch slots and formations.
    /// </summary>
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Backing field for the shared instance, created on the first read of Instance. The public
        /// constructor still allows separate instances, each with its own style table.
        /// </summary>
        private static TacticalAdvisorService _instance = null!;
        public static TacticalAdvisorService Instance => _instance ??= new TacticalAdvisorService();

        /// <summary>
        /// Per-style definitions keyed by TacticalStyle, filled once when an instance is
        /// constructed.
        /// </summary>
        private readonly Dictionary<TacticalStyle, TacticalStyleDefinition> _styleDefinitions = new();

        public TacticalAdvisorService()
        {
            // Populates _styleDefinitions so the table is ready before any instance method runs.
            InitializeStyleDefinitions();
        }

        // =====================================================================
        // PITCH ROLE & POSITION RESOLVER HELPERS
        // =====================================================================

        public static string ResolvePositionCategory(string slotOrPos)
        {
            // Null, empty or blank input falls into the midfield group instead of throwing.
            if (string.IsNullOrWhiteSpace(slotOrPos)) return "MC";
            var u = slotOrPos.ToUpperInvariant().Trim();
            if (u.Contains("GK")) return "GK";
            if (u.Contains("DC") || u.Contains("CB") || u.Contains("SW") || u.Contains("DCR") || u.Contains("DCL")) return "DC";
            if (u.Contains("DR") || u.Contains("DL") || u.Contains("WB") || u.Contains("WBR") || u.Contains("WBL")) return "DR_DL";
            // Checked after the defender groups but before AMC and MC, so "DMC" (which also
            // contains "MC") resolves to DM.
            if (u.Contains("DM") || u.Contains("DMC")) return "DM";
            // AMC is tested before the MC line below because "AMC" contains "MC"; reversing them
            // would send every attacking-midfield slot to MC.
            if (u.Contains("AMC") || u.Contains("CAM")) return "AMC";
            if (u.Contains("AMR") || u.Contains("AML") || u.Contains("MR") || u.Contains("ML") || u.Contains("RW") || u.Contains("LW")) return "AMR_AML";
            // Only reached when no earlier group matched, so a slot like "AMC" or "DMC" never gets
            // here.
            if (u.Contains("MC") || u.Contains("CM")) return "MC";
            if (u.Contains("ST") || u.Contains("CF") || u.Contains("FC") || u.Contains("SC")) return "ST";
            // Anything unrecognised, for example "XYZ", is treated as central midfield.
            return "MC";
        }

        /// <summary>
        /// Maps a slot string to the role names PickOptimalRoleForSlot accepts, using the same
        /// ordered substring tests as ResolvePositionCategory. A null slot is treated as empty and
        /// falls through to the default list.
        /// </summary>
        public static List<string> GetValidRolesForSlot(string slotName)
        {
            string u = (slotName ?? string.Empty).ToUpperInvariant().Trim();
            if (u.Contains("GK"))
            {
                return new List<string> { "Sweeper Keeper", "Goalkeeper" };
            }
            else if (u.Contains("DC") || u.Contains("CB") || u.Contains("DCR") || u.Contains("DCL") || u.Contains("SW"))
            {
                return new List<string> { "Ball-Playing Defender", "Central Defender", "No-Nonsense Centre-Back", "Wide Centre-Back", "Libero" };
            }
            else if (u.Contains("DR") || u.Contains("DL") || u.Contains("WB") || u.Contains("WBR") || u.Contains("WBL"))
            {
                return new List<string> { "Wing-Back", "Full-Back", "Inverted Wing-Back", "Inverted Full-Back", "Complete Wing-Back" };
            }
            else if (u.Contains("DM") || u.Contains("DMR") || u.Contains("DML"))
            {
                return new List<string> { "Deep-Lying Playmaker", "Ball-Winning Midfielder", "Defensive Midfielder", "Segundo Volante", "Anchor", "Half Back", "Roaming Playmaker" };
            }
            else if (!u.Contains("AMC") && (u.Contains("MC") || u.Contains("MCR") || u.Contains("MCL")))
            {
                // The explicit !Contains("AMC") guard keeps attacking-midfield slots out of this
                // branch even though they contain "MC".
                return new List<string> { "Box-to-Box Midfielder", "Mezzala", "Advanced Playmaker", "Central Midfielder", "Deep-Lying Playmaker", "Ball-Winning Midfielder", "Carrilero" };
            }
            else if (u.Contains("AMC") || u.Contains("AMCR") || u.Contains("AMCL"))
            {
                return new List<string> { "Shadow Striker", "Attacking Midfielder", "Advanced Playmaker", "Enganche", "Trequartista" };
            }
            else if (u.Contains("AMR") || u.Contains("AML") || u.Contains("MR") || u.Contains("ML") || u.Contains("RW") || u.Contains("LW"))
            {
                return new List<string> { "Inside Forward", "Inverted Winger", "Winger", "Wide Playmaker", "Wide Target Forward", "Raumdeuter" };
            }
            else if (u.Contains("ST") || u.Contains("STR") || u.Contains("STL") || u.Contains("CF") || u.Contains("FC"))
            {
                return new List<string> { "Advanced Forward", "Poacher", "Pressing Forward", "Target Forward", "Deep-Lying Forward", "False Nine", "Complete Forward" };
            }
            // Fallback role list for slots that match no group.
            return new List<string> { "Central Midfielder", "Box-to-Box Midfielder" };
        }

        /// <summary>
        /// Chooses a role for a slot from the player's already scored TopRoles. The returned score
        /// is always the stored score of the chosen role, never recalculated. Only the duty can be
        /// overridden, and only in Plan B and Plan C.
        /// </summary>
        public static (string Name, string Duty, double Score) PickOptimalRoleForSlot(PlayerTacticalAnalysis player, string slotName, string planCategory = "PlanA", bool preventPlaymaker = false, string forbiddenRole = "")
        {
            if (player == null || player.TopRoles == null || player.TopRoles.Count == 0)
            {
                // With no player or no scored roles there is nothing to rank, so a fixed neutral
                // placeholder of 75 is returned.
                return ("Standard Role", "Support", 75.0);
            }

            List<string> validRoles = GetValidRolesForSlot(slotName);
            // Role names are compared with hyphens replaced by spaces and case ignored, so
            // "Box-To-Box Midfielder" in TopRoles matches "Box-to-Box Midfielder" in the slot
            // list.
            var validMatches = player.TopRoles.Where(r => validRoles.Any(vr => string.Equals(vr.Replace("-", " "), r.RoleName.Replace("-", " "), StringComparison.OrdinalIgnoreCase))).ToList();

            // Drop the forbidden role as long as other matches remain
            if (!string.IsNullOrEmpty(forbiddenRole))
            {
                string cleanForbidden = forbiddenRole.Replace("-", " ").Trim();
                var notForbiddenMatches = validMatches.Where(r => !string.Equals(r.RoleName.Replace("-", " ").Trim(), cleanForbidden, StringComparison.OrdinalIgnoreCase)).ToList();
                // The forbidden role is removed only if at least one other candidate survives. If
                // it was the sole match, it stays selectable.
                if (notForbiddenMatches.Count > 0)
                {
                    validMatches = notForbiddenMatches;
                }
            }

            // Enforce Playmaker prevention for defensive distributors
            if (preventPlaymaker)
            {
                // Drops any role whose name contains "Playmaker" or "Mezzala" (case-insensitive).
                // As with the forbidden role, the filter is applied only if something remains.
                var filteredPlaymakers = validMatches.Where(r => !r.RoleName.Contains("Playmaker", StringComparison.OrdinalIgnoreCase) && !r.RoleName.Contains("Mezzala", StringComparison.OrdinalIgnoreCase)).ToList();
                if (filteredPlaymakers.Count > 0)
                {
                    validMatches = filteredPlaymakers;
                }
            }

            if (validMatches.Count == 0)
            {
                // No slot-valid role was scored for this player, so the overall best role (or the
                // first TopRoles entry) is returned, ignoring the slot and the plan.
                var best = player.BestRole ?? player.TopRoles.First();
                return (best.RoleName, best.Duty, best.Score);
            }

            // FM TACTICAL PURPOSE ROLES SELECTION:
            // Plan B: Goals when Trailing. Pick extreme attacking roles/duty (Attack, Support)
            if (planCategory == "PlanB")
            {
                // Name checks here are case-sensitive and run on the raw role name, hyphens
                // included, while Duty must equal "Attack" exactly.
                var attackingGlobal = validMatches.Where(r =>
                    r.Duty == "Attack" ||
                    r.RoleName.Contains("Advanced") ||
                    r.RoleName.Contains("Inside") ||
                    r.RoleName.Contains("Mezzala") ||
                    r.RoleName.Contains("Wing Back") ||
                    r.RoleName.Contains("Shadow") ||
                    r.RoleName.Contains("Poacher") ||
                    r.RoleName.Contains("Sweeper")
                ).ToList();

                // OrderByDescending is a stable sort, so roles with equal scores keep their
                // TopRoles order and the earlier one wins.
                var bestP = (attackingGlobal.Count > 0 ? attackingGlobal : validMatches).OrderByDescending(r => r.Score).First();
                // GK and DM slots get Support, every other slot gets Attack, whatever duty the
                // chosen role was scored with. This uses a case-sensitive check on the raw slot
                // name.
                string dutyP = (slotName.Contains("GK") || slotName.Contains("DM")) ? "Support" : "Attack";
                return (bestP.RoleName, dutyP, bestP.Score);
            }
            // Plan C: Protect Lead. Pick defensive roles/duty (Defend, Support)
            else if (planCategory == "PlanC")
            {
                var defendingGlobal = validMatches.Where(r =>
                    r.Duty == "Defend" ||
                    r.RoleName.Contains("Central") ||
                    r.RoleName.Contains("Full Back") ||
                    r.RoleName.Contains("Ball Winning") ||
                    r.RoleName.Contains("Poacher") ||
                    r.RoleName.Contains("Target") ||
                    r.RoleName.Contains("Anchor") ||
                    r.RoleName.Contains("Goalkeeper")
                ).ToList();

                // Takes the highest-scored defensive candidate, or the highest-scored valid role
                // if no candidate qualifies.
                PlayerRoleScore bestC0 = (defendingGlobal.Count > 0 ? defendingGlobal : validMatches).OrderByDescending(r => r.Score).First();
                string dutyC;
                // StartsWith is tested first, so a striker slot keeps an Attack duty even when
                // protecting a lead.
                if (slotName.StartsWith("ST"))
                {
                    dutyC = "Attack";
                }
                else if (slotName.Contains("GK") || slotName.Contains("DC") || slotName.Contains("DR") || slotName.Contains("DL") || slotName.Contains("DM"))
                {
                    // Example: "DMC" contains "DM" and gets Defend, while "AMR" matches none of
                    // these and gets Support.
                    dutyC = "Defend";
                }
                else
                {
                    dutyC = "Support";
                }
                return (bestC0.RoleName, dutyC, bestC0.Score);
            }

            // Plan A: Balanced matrix fit
            var bestRole = validMatches.OrderByDescending(r => r.Score).First();
            // Plan A, and any unrecognised plan name, keeps the duty the role was scored with.
            return (bestRole.RoleName, bestRole.Duty, bestRole.Score);
        }

        // =====================================================================
        // ROLE & DUTY FIT DISPATCHERS
        // =====================================================================

        public List<string> GetAvailableIpRolesForSlot(string slotName)
        {
            // In-possession role names per slot, matched in the same order as
            // GetValidRolesForSlot. AMC is again excluded from the MC branch because "AMC"
            // contains "MC".
            var u = (slotName ?? "").ToUpperInvariant().Trim();
            if (u.Contains("GK")) return new List<string> { "Goalkeeper", "Ball-Playing Goalkeeper", "No-Nonsense Goalkeeper" };
            if (u.Contains("DC") || u.Contains("CB") || u.Contains("DCR") || u.Contains("DCL") || u.Contains("SW")) return new List<string> { "Centre-Back", "Advanced Centre-Back", "Ball-Playing Centre-Back", "No-Nonsense Centre-Back" };
            if (u.Contains("DR") || u.Contains("DL") || u.Contains("WB") || u.Contains("WBR") || u.Contains("WBL")) return new List<string> { "Full-Back", "Wing-Back", "Inside Wing-Back", "Inside Full-Back", "Playmaking Wing-Back" };
            if (u.Contains("DM") || u.Contains("DMR") || u.Contains("DML")) return new List<string> { "Defensive Midfielder", "Deep-Lying Playmaker", "Box-To-Box Midfielder", "Half Back", "Box-To-Box Playmaker" };
            if (!u.Contains("AMC") && (u.Contains("MC") || u.Contains("MCR") || u.Contains("MCL"))) return new List<string> { "Central Midfielder", "Attacking Midfielder", "Advanced Playmaker", "Wide Central Midfielder", "Channel Midfielder", "Midfield Playmaker" };
            if (u.Contains("AMC") || u.Contains("AMCR") || u.Contains("AMCL")) return new List<string> { "Attacking Midfielder", "Advanced Playmaker", "Free Role", "Second Striker", "Channel Midfielder" };
            if (u.Contains("AMR") || u.Contains("AML") || u.Contains("MR") || u.Contains("ML") || u.Contains("RW") || u.Contains("LW")) return new List<string> { "Winger", "Inside Forward", "Playmaking Winger", "Wide Forward", "Inside Winger" };
            if (u.Contains("ST") || u.Contains("STR") || u.Contains("STL") || u.Contains("CF") || u.Contains("FC")) return new List<string> { "Deep-Lying Forward", "Centre Forward", "Target Forward", "Poacher", "Channel Forward", "False Nine" };
            return new List<string> { "Central Midfielder", "Advanced Playmaker" };
        }

        public List<string> GetAvailableOopRolesForSlot(string slotName)
        {
            // Out-of-possession counterpart. Attacking-midfield slots receive central-midfield
            // defensive roles rather than a list of their own.
            var u = (slotName ?? "").ToUpperInvariant().Trim();
            if (u.Contains("GK")) return new List<string> { "Goalkeeper", "Sweeper Keeper", "Line-Holding Keeper" };
            if (u.Contains("DC") || u.Contains("CB") || u.Contains("DCR") || u.Contains("DCL") || u.Contains("SW")) return new List<string> { "Centre-Back", "Stopping Centre-Back", "Covering Centre-Back" };
            if (u.Contains("DR") || u.Contains("DL") || u.Contains("WB") || u.Contains("WBR") || u.Contains("WBL")) return new List<string> { "Full-Back", "Pressing Full-Back", "Holding Full-Back" };
            if (u.Contains("DM") || u.Contains("DMR") || u.Contains("DML")) return new List<string> { "Defensive Midfielder", "Dropping Defensive Midfielder", "Screening Defensive Midfielder" };
            if (!u.Contains("AMC") && (u.Contains("MC") || u.Contains("MCR") || u.Contains("MCL"))) return new List<string> { "Central Midfielder", "Pressing Central Midfielder", "Screening Central Midfielder", "Wide Covering Central Midfielder" };
            if (u.Contains("AMC") || u.Contains("AMCR") || u.Contains("AMCL")) return new List<string> { "Central Midfielder", "Pressing Central Midfielder", "Screening Central Midfielder" };
            if (u.Contains("AMR") || u.Contains("AML") || u.Contains("MR") || u.Contains("ML") || u.Contains("RW") || u.Contains("LW")) return new List<string> { "Wide Midfielder", "Tracking Wide Midfielder", "Wide Outlet Wide Midfielder" };
            if (u.Contains("ST") || u.Contains("STR") || u.Contains("STL") || u.Contains("CF") || u.Contains("FC")) return new List<string> { "Centre Forward", "Tracking Centre Forward", "Central Outlet Centre Forward" };
            return new List<string> { "Central Midfielder" };
        }

        /// <summary>
        /// Returns the player's stored score when the role appears in TopRoles (hyphen- and
        /// case-insensitive). Otherwise it estimates fitness from weighted attributes. The duty
        /// argument does not affect the result.
        /// </summary>
        public double CalculateCustomRoleFitness(PlayerTacticalAnalysis player, string roleName, string duty = "")
        {
            if (player == null) return 75.0;

            string cleanRole = roleName.Replace("-", " ").Trim();
            var matchingRole = player.TopRoles?.FirstOrDefault(r => string.Equals(r.RoleName.Replace("-", " ").Trim(), cleanRole, StringComparison.OrdinalIgnoreCase));
            if (matchingRole != null) return matchingRole.Score;

            // Each formula below divides a weight total by a fixed divisor, giving five times the
            // weighted mean of the attributes. Example: with every weighted attribute at 14, the
            // Ball Winning weights total 12, so 14 × 12 / 2.4 = 70.
            double baseScore = 12.0;
            // Branch order matters: "Box To Box Playmaker" contains "Playmaker" and takes the
            // playmaker formula before the Box test is reached.
            if (cleanRole.Contains("Ball Winning"))
                baseScore = (player.Tackling * 2.5 + player.WorkRate * 2.5 + player.Aggression * 2.0 + player.Positioning * 2.0 + player.Stamina * 1.5 + player.Decisions * 1.5) / 2.4;
            else if (cleanRole.Contains("Defensive Midfielder") || cleanRole.Contains("Anchor"))
                baseScore = (player.Positioning * 2.5 + player.Tackling * 2.5 + player.Decisions * 2.0 + player.Anticipation * 2.0 + player.Passing * 1.5 + player.Strength * 1.5) / 2.4;
            else if (cleanRole.Contains("Deep Lying Playmaker") || cleanRole.Contains("Playmaker"))
                baseScore = (player.Passing * 2.5 + player.Vision * 2.5 + player.Technique * 2.0 + player.Composure * 2.0 + player.Decisions * 1.5 + player.FirstTouch * 1.5) / 2.4;
            else if (cleanRole.Contains("Box") && cleanRole.Contains("Box"))
                baseScore = (player.Stamina * 2.5 + player.WorkRate * 2.5 + player.Passing * 2.0 + player.Tackling * 2.0 + player.Pace * 1.5 + player.Decisions * 1.5) / 2.4;
            else if (cleanRole.Contains("Centre Back") || cleanRole.Contains("Defender"))
                baseScore = (player.Tackling * 2.5 + player.Heading * 2.5 + player.Strength * 2.5 + player.Positioning * 2.5 + player.JumpingReach * 2.0) / 2.4;
            else if (cleanRole.Contains("Full Back") || cleanRole.Contains("Wing Back"))
                baseScore = (player.Tackling * 2.5 + player.Positioning * 2.5 + player.WorkRate * 2.0 + player.Pace * 2.0 + player.Crossing * 1.5 + player.Stamina * 1.5) / 2.4;
            else if (cleanRole.Contains("Forward") || cleanRole.Contains("Poacher") || cleanRole.Contains("Nine"))
                baseScore = (player.Finishing * 2.5 + player.OffTheBall * 2.5 + player.Pace * 2.0 + player.Composure * 2.0 + player.Acceleration * 1.5 + player.Decisions * 1.5) / 2.4;
            else
                baseScore = ((player.Passing * 2.0) + (player.Decisions * 2.0) + (player.WorkRate * 2.0) + (player.Tackling * 2.0) + (player.Positioning * 2.0)) / 2.0;

            // Attributes at 20 would give 100 and attributes at 1 would give 5, so the clamp caps
            // results at 99 and lifts weak profiles to 25.
            return Math.Clamp(baseScore, 25.0, 99.0);
        }

        /// <summary>
        /// Starts from the player's own style fit for the slot, then applies a role-based bonus or
        /// penalty for three groups of styles. Other styles get no adjustment.
        /// </summary>
        public double CalculateCustomStyleFit(PlayerTacticalAnalysis player, string roleName, string duty = "", TacticalStyle style = TacticalStyle.ControlPossession, string slotName = "")
        {
            if (player == null) return 75.0;

            double baseFit = player.CalculateStyleFit(style, slotName);
            string cleanRole = roleName.Replace("-", " ").Trim();

            if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus || style == TacticalStyle.FluidCounterAttack || style == TacticalStyle.DirectCounterAttack)
            {
                // Defensive roles, or any role with a Defend duty, gain 18 up to 95. Example: a
                // base of 80 becomes 95, not 98. A base above 95 is pulled down to 95.
                if (cleanRole.Contains("Ball Winning") || cleanRole.Contains("Defensive Midfielder") || cleanRole.Contains("Anchor") || cleanRole.Contains("Stopping") || cleanRole.Contains("No Nonsense") || duty == "Defend")
                    baseFit = Math.Min(95.0, baseFit + 18.0);
                else if (cleanRole.Contains("Playmaker") && (slotName.Contains("DM") || slotName.Contains("MC")))
                    baseFit = Math.Max(55.0, baseFit - 5.0);
            }
            else if (style == TacticalStyle.TikiTaka || style == TacticalStyle.VerticalTikiTaka || style == TacticalStyle.ControlPossession)
            {
                // Possession styles reward passing-oriented role names with 12 points, capped at
                // 96.
                if (cleanRole.Contains("Playmaker") || cleanRole.Contains("Ball Playing") || cleanRole.Contains("Inverted") || cleanRole.Contains("Mezzala"))
                    baseFit = Math.Min(96.0, baseFit + 12.0);
            }
            else if (style == TacticalStyle.Gegenpress)
            {
                // "Box" matches Box-To-Box roles after hyphen replacement.
                if (cleanRole.Contains("Pressing") || cleanRole.Contains("Ball Winning") || cleanRole.Contains("Box"))
                    baseFit = Math.Min(95.0, baseFit + 12.0);
            }

            // Final bound of 20–99, independent of the per-style caps above.
            return Math.Clamp(baseFit, 20.0, 99.0);
        }

        /// <summary>
        /// Maps an in-possession formation string to a defensive shape by the first matching
        /// substring. A null input becomes empty and receives the default.
        /// </summary>
        public static string ResolveCanonicalOopFormation(string formation)
        {
            string f = formation?.Trim() ?? "";

            // Asymmetric Virtual Positions for defensive safety
            if (f.Contains("4-2-3-1")) return "4-1-4-1 DM";
            if (f.Contains("4-3-3")) return "4-1-4-1 DM";
            if (f.Contains("5-2-1-2")) return "5-2-1-2 DM WB";

            // Exact 11-man canonical variants
            if (f.Contains("4-4-2")) return "4-4-2 Flat";
            if (f.Contains("3-2-4-1")) return "5-4-1";
            if (f.Contains("4-3-2-1")) return "4-5-1";
            if (f.Contains("4-2-4")) return "4-4-2 Flat";
            if (f.Contains("4-2-2-2")) return "4-4-2 Flat";
            if (f.Contains("3-4-3")) return "5-4-1";
            if (f.Contains("5-1-2-2")) return "5-3-2 WB";

            // Fallback for any other formation
            return "4-1-4-1 DM";
        }

        /// <summary>
        /// Unlike the custom fitness methods, this comparison ignores case but not hyphens, so "Box
        /// To Box Midfielder" will not match "Box-To-Box Midfielder" and falls back to the best
        /// role's score, or 75.
        /// </summary>
        public double CalculateRoleSuitability(PlayerTacticalAnalysis player, string roleName)
        {
            var match = player.TopRoles.FirstOrDefault(r => string.Equals(r.RoleName, roleName, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match.Score;
            }
            return player.BestRole?.Score ?? 75.0;
        }

        /// <summary>
        /// Averages the named key attributes and rescales linearly from 1–20 onto 20–99. With no
        /// key attributes, it uses the best role's score or 75.
        /// </summary>
        public double CalculateBlueprintSuitability(PlayerTacticalAnalysis player, PositionStyleBlueprint blueprint)
        {
            if (blueprint.KeyAttributeNames == null || blueprint.KeyAttributeNames.Count == 0)
                return player.BestRole?.Score ?? 75.0;

            double sum = 0;
            foreach (var attrName in blueprint.KeyAttributeNames)
            {
                // A name listed twice is summed twice, which doubles its weight in the average.
                sum += player.GetAttributeValue(attrName);
            }

            double avg = sum / blueprint.KeyAttributeNames.Count;
            // Example: an average of 14 gives 20 + 13/19 × 79 ≈ 74.1. An average of 1 maps to 20
            // but is clamped to 25, so averages below about 2.2 all score 25.
            return Math.Clamp(20.0 + ((avg - 1.0) / 19.0 * 79.0), 25.0, 99.0);
        }
    }
}
