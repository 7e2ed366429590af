/*
 * Holds one player's attribute snapshot and position ratings, and turns them into style-fit
 * percentages and plain-text warnings for a chosen TacticalStyle. CalculateStyleFit first decides
 * whether to use the goalkeeper formulas, then classifies the slot string to pick a role group,
 * takes a weighted average of attributes and scales it to a percentage. GetAttributeValue maps
 * free-form attribute names onto the same fields. TopRoles and Directives are settable lists, and
 * BestRole and the advice properties read their first matching entries, so list order decides what
 * is shown. Player must be assigned before any pass-through property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public class PlayerTacticalAnalysis
    {
        /// <summary>
        /// Initialised with null!, so PlayerName, Club, Ca, Pa and PositionString throw until a
        /// Player is assigned; IsGoalkeeper alone reads it through a null-conditional and tolerates
        /// null.
        /// </summary>
        public Player Player { get; set; } = null!;

        // Derived properties for XAML bindings
        public string PlayerName => Player.Name;
        public string Club => Player.Club;
        public ushort Ca => Player.Ca;
        public ushort Pa => Player.Pa;
        /// <summary>
        /// Calls ResolvePositionsString on every read of the property; the result is not cached.
        /// </summary>
        public string PositionString => Player.ResolvePositionsString();

        // ── Physical 5 ──
        public byte Pace { get; set; }
        /// <summary>
        /// Every attribute byte starts at 0 until set. The fit formulas read these fields directly,
        /// so an unset value counts as a real 0 and pulls the score down. Only GetAttributeValue
        /// swaps in a fallback, and only for jumping reach.
        /// </summary>
        public byte Acceleration { get; set; }
        public byte Stamina { get; set; }
        public byte Strength { get; set; }
        public byte WorkRate { get; set; }

        // ── Mental 6 ──
        public byte Decisions { get; set; }
        public byte Positioning { get; set; }
        public byte OffTheBall { get; set; }
        public byte Anticipation { get; set; }
        public byte Passing { get; set; }
        public byte Vision { get; set; }

        // ── Technical 7 ──
        public byte Technique { get; set; }
        public byte Dribbling { get; set; }
        public byte Finishing { get; set; }
        public byte Tackling { get; set; }
        public byte Marking { get; set; }
        public byte Heading { get; set; }
        public byte Crossing { get; set; }

        // ── Behaviours & Hidden 4 ──
        public byte Aggression { get; set; }
        public byte Composure { get; set; }
        public byte Consistency { get; set; }
        public byte Dirtiness { get; set; }

        // ── Additional Physical/Mental/Technical ──
        public byte JumpingReach { get; set; }
        public byte Agility { get; set; }
        public byte Bravery { get; set; }
        public byte FirstTouch { get; set; }
        public byte Teamwork { get; set; }
        public byte Concentration { get; set; }
        public byte Determination { get; set; }
        public byte Balance { get; set; }
        public byte LongShots { get; set; }
        public byte Flair { get; set; }

        // ── Position Tendency Ratings ──
        public byte RatingGK { get; set; }
        /// <summary>
        /// Of these ratings, only RatingGK (in IsGoalkeeper) and RatingST (in the Tiki-Taka passing
        /// warning) are read by this class.
        /// </summary>
        public byte RatingDL { get; set; }
        public byte RatingDC { get; set; }
        public byte RatingDR { get; set; }
        public byte RatingDM { get; set; }
        public byte RatingML { get; set; }
        public byte RatingMC { get; set; }
        public byte RatingMR { get; set; }
        public byte RatingAML { get; set; }
        public byte RatingAMC { get; set; }
        public byte RatingAMR { get; set; }
        public byte RatingST { get; set; }

        // ── Goalkeeping Attributes ──
        public byte Reflexes { get; set; }
        /// <summary>
        /// Read only by the goalkeeper formulas, the goalkeeper warnings and the commandofarea
        /// derivation.
        /// </summary>
        public byte Handling { get; set; }
        public byte OneOnOnes { get; set; }
        public byte Kicking { get; set; }

        /// <summary>
        /// Gets the raw 1-20 attribute value corresponding to a duty role key attribute name.
        /// </summary>
        public byte GetAttributeValue(string attrName)
        {
            // The name is lowercased and stripped of spaces, hyphens and underscores, so "Off the
            // Ball", "off-the-ball" and "OFF_THE_BALL" all match "offtheball". A null name throws.
            // An unrecognised name returns 10 rather than failing. Jumping reach returns 12 when
            // the stored value is 0. Commandofarea uses integer division and then clamps: Handling
            // 14 and Decisions 11 give 25/2 = 12, while both at 0 give 0, which is clamped up to
            // 1.
            return attrName.ToLowerInvariant().Replace(" ", "").Replace("-", "").Replace("_", "") switch
            {
                // Outfield
                "pace" => Pace,
                "acceleration" => Acceleration,
                "stamina" => Stamina,
                "strength" => Strength,
                "workrate" => WorkRate,
                "decisions" => Decisions,
                "positioning" => Positioning,
                "offtheball" => OffTheBall,
                "anticipation" => Anticipation,
                "passing" => Passing,
                "vision" => Vision,
                "technique" => Technique,
                "dribbling" => Dribbling,
                "finishing" => Finishing,
                "tackling" => Tackling,
                "marking" => Marking,
                "heading" => Heading,
                "crossing" => Crossing,
                "aggression" => Aggression,
                "composure" => Composure,
                "consistency" => Consistency,
                "dirtiness" => Dirtiness,
                "jumpingreach" or "jumping" or "aerialreach" => JumpingReach > 0 ? JumpingReach : (byte)12, // Safeguard for Unknown/null
                "agility" => Agility,
                "bravery" => Bravery,
                "firsttouch" => FirstTouch,
                "teamwork" => Teamwork,
                "concentration" => Concentration,
                "determination" => Determination,
                "balance" => Balance,
                "longshots" => LongShots,
                "flair" => Flair,

                // Goalkeeping
                "reflexes" => Reflexes,
                "handling" => Handling,
                "oneonones" or "1v1" => OneOnOnes,
                "kicking" => Kicking,

                // Derived roles/aliases safely
                "commandofarea" => (byte)Math.Clamp((Handling + Decisions) / 2, 1, 20),

                _ => 10 // Default safe baseline
            };
        }

        /// <summary>
        /// Creates a role attribute item with the given name and value.
        /// </summary>
        public RoleAttributeItem CreateAttributeItem(string name, byte value)
        {
            // Uses no instance state; it only packages the name and value.
            return new RoleAttributeItem
            {
                Name = name,
                Value = value
            };
        }

        // ── Analysis & Directives ──
        public List<PlayerRoleScore> TopRoles { get; set; } = new();
        /// <summary>
        /// The advice properties below take the first directive whose Category matches exactly,
        /// with case-sensitive equality. Earlier entries therefore win over later ones in the same
        /// category.
        /// </summary>
        public List<TacticalInstructionDirective> Directives { get; set; } = new();

        /// <summary>
        /// Returns whatever entry is first in TopRoles, or null when the list is empty; it does no
        /// ranking itself.
        /// </summary>
        public PlayerRoleScore? BestRole => TopRoles.FirstOrDefault();

        /// <summary>
        /// Resolves primary deep-running/movement preset for displayed badge.
        /// </summary>
        public string PrimaryDeepRunAdvice => Directives.FirstOrDefault(d => d.Category == "Forward Runs")?.Directive ?? "Standard Runs";
        /// <summary>
        /// Uses the same first-match lookup on "Forward Runs" as PrimaryDeepRunAdvice, so the
        /// colour and the text always come from the same directive. When no entry matches, this
        /// falls back to a fixed hex colour string.
        /// </summary>
        public string PrimaryDeepRunColor => Directives.FirstOrDefault(d => d.Category == "Forward Runs")?.BadgeColor ?? "#94A3B8";
        public string PrimaryHoldAdvice => Directives.FirstOrDefault(d => d.Category == "Positioning")?.Directive ?? "Stick to Position";

        /// <summary>
        /// Requires Position to equal "GK" exactly, so a position string that merely contains GK
        /// does not count. RatingGK of 15 or more also qualifies. With a null Player only the
        /// rating test can make this true.
        /// </summary>
        public bool IsGoalkeeper => Player?.Position == "GK" || this.RatingGK >= 15;

        // ── Active Tactical Style Context & Weighted Fit Calculations ──
        public double CalculateStyleFit(TacticalStyle style, string slotName = "")
        {
            // The keeper formulas apply either when the player is a keeper or when the slot name
            // contains "GK", using an ordinal, case-sensitive match. An outfielder placed in a GK
            // slot is therefore scored as a keeper. A null slotName yields null from ?., which is
            // not == true, so it falls through.
            if (IsGoalkeeper || (slotName?.Contains("GK") == true))
            {
                // Goalkeeper specific style mapping
                double gkWeighted = style switch
                {
                    TacticalStyle.Gegenpress => (Reflexes * 1.5 + Acceleration * 1.5 + Pace * 1.4 + Anticipation * 1.5 + Decisions * 1.4 + OneOnOnes * 1.3 + Passing * 1.3 + Composure * 1.2) / 11.1,
                    TacticalStyle.TikiTaka => (Passing * 1.6 + FirstTouch * 1.5 + Composure * 1.5 + Decisions * 1.5 + Vision * 1.3 + Reflexes * 1.3) / 8.7,
                    TacticalStyle.VerticalTikiTaka => (Passing * 1.5 + Decisions * 1.5 + Composure * 1.4 + Acceleration * 1.4 + Reflexes * 1.4 + Anticipation * 1.3) / 8.5,
                    TacticalStyle.ControlPossession => (Passing * 1.5 + Composure * 1.5 + Decisions * 1.5 + Positioning * 1.4 + Reflexes * 1.4 + FirstTouch * 1.3) / 8.6,
                    TacticalStyle.WingPlay => (Handling * 1.6 + Kicking * 1.5 + Decisions * 1.4 + Reflexes * 1.4 + Positioning * 1.3 + Anticipation * 1.3) / 8.5,
                    TacticalStyle.RouteOne => (Kicking * 1.8 + Handling * 1.5 + JumpingReach * 1.5 + Positioning * 1.4 + Reflexes * 1.4) / 7.6,
                    TacticalStyle.FluidCounterAttack => (Anticipation * 1.5 + Pace * 1.4 + Decisions * 1.4 + Passing * 1.3 + Reflexes * 1.4 + Kicking * 1.3) / 8.3,
                    TacticalStyle.DirectCounterAttack => (Kicking * 1.6 + Anticipation * 1.5 + Acceleration * 1.4 + Decisions * 1.4 + Reflexes * 1.4) / 7.3,
                    TacticalStyle.Catenaccio => (Reflexes * 1.8 + Handling * 1.6 + Positioning * 1.6 + Concentration * 1.5 + OneOnOnes * 1.4) / 7.9,
                    TacticalStyle.ParkTheBus => (Reflexes * 1.8 + Handling * 1.6 + Positioning * 1.6 + JumpingReach * 1.5 + Concentration * 1.5) / 8.0,
                    _ => (Reflexes + Handling + Positioning + Decisions) / 4.0
                };
                // Each divisor in the switch above equals the sum of its weights, so gkWeighted
                // stays on the attribute scale and dividing by 20 turns it into a percentage. For
                // example, Park the Bus with all five attributes at 15 gives 15, which becomes 75.
                // Keepers are floored at 25; outfield groups are floored at 15.
                return Math.Clamp((gkWeighted / 20.0) * 100.0, 25, 99);
            }

            // Upper-casing makes the outfield slot tests case-insensitive, unlike the "GK" check
            // above.
            string slotUpper = (slotName ?? string.Empty).ToUpperInvariant();
            // A Player.Position of exactly "ST" marks the player as a forward whatever the slot
            // is.
            bool isForward = slotUpper.Contains("ST") || slotUpper.Contains("CF") || slotUpper.Contains("FC") || (!string.IsNullOrEmpty(Player?.Position) && Player.Position == "ST");
            // These are substring tests, so a slot can set several flags. The if/else chain below
            // resolves this in fixed order: forward, then winger, then central defender, then
            // wing-back. For example, a slot containing both ST and MR is scored as a forward.
            bool isWinger = slotUpper.Contains("AMR") || slotUpper.Contains("AML") ||
                                            slotUpper.Contains("MR") || slotUpper.Contains("ML") ||
                                            slotUpper.Contains("RW") || slotUpper.Contains("LW");
            bool isCentralDef = slotUpper.Contains("DC") || slotUpper.Contains("CB") || slotUpper.Contains("DCR") || slotUpper.Contains("DCL");
            bool isWingBack = slotUpper.Contains("DR") || slotUpper.Contains("DL") || slotUpper.Contains("WB") ||
                                              slotUpper.Contains("WBR") || slotUpper.Contains("WBL");

            // Slots that set no flag, such as "DM", "MC" or "AMC", or an empty slot for a non-ST
            // player, reach the final else and use the midfield formulas.
            if (isForward)
            {
                // As in the keeper block, each divisor here and in every group below equals the
                // sum of its weights. Styles joined with "or" share one formula.
                double w = style switch
                {
                    TacticalStyle.Gegenpress => (WorkRate * 1.5 + Pace * 1.5 + Acceleration * 1.4 + Finishing * 1.4 + Stamina * 1.3 + Anticipation * 1.3) / 8.4,
                    TacticalStyle.TikiTaka or TacticalStyle.ControlPossession => (OffTheBall * 1.6 + FirstTouch * 1.5 + Finishing * 1.5 + Composure * 1.4 + Technique * 1.3 + Decisions * 1.2) / 8.5,
                    TacticalStyle.VerticalTikiTaka => (Acceleration * 1.6 + Pace * 1.5 + OffTheBall * 1.5 + Finishing * 1.5 + Decisions * 1.3 + Composure * 1.2) / 8.6,
                    TacticalStyle.WingPlay => (Heading * 1.6 + JumpingReach * 1.6 + Finishing * 1.5 + Strength * 1.4 + Anticipation * 1.3 + OffTheBall * 1.2) / 8.6,
                    TacticalStyle.RouteOne => (JumpingReach * 1.7 + Strength * 1.6 + Heading * 1.5 + Bravery * 1.3 + Balance * 1.3 + FirstTouch * 1.2) / 8.6,
                    TacticalStyle.FluidCounterAttack or TacticalStyle.DirectCounterAttack => (Pace * 1.6 + Acceleration * 1.6 + Finishing * 1.5 + Anticipation * 1.4 + OffTheBall * 1.4 + Composure * 1.2) / 8.7,
                    TacticalStyle.Catenaccio or TacticalStyle.ParkTheBus => (Anticipation * 1.6 + Pace * 1.5 + Finishing * 1.5 + WorkRate * 1.4 + OffTheBall * 1.3) / 7.3,
                    _ => (Finishing * 1.5 + Pace * 1.4 + OffTheBall * 1.4 + Composure * 1.3) / 5.6
                };
                // Worked example for Gegenpress: WorkRate 14, Pace 16, Acceleration 16, Finishing
                // 12, Stamina 10 and Anticipation 12 give a weighted sum of 112.8. Dividing by 8.4
                // gives about 13.43, which scales to about 67.1. The upper clamp of 99 keeps a
                // player with all 20s from reading 100.
                return Math.Clamp((w / 20.0) * 100.0, 15, 99);
            }
            else if (isWinger)
            {
                // Wingers have dedicated formulas only for Wing Play, the possession pair, the
                // counter-attack pair and Gegenpress. Every other style uses the four-attribute
                // default.
                double w = style switch
                {
                    TacticalStyle.WingPlay => (Crossing * 1.7 + Pace * 1.6 + Acceleration * 1.5 + Dribbling * 1.4 + Stamina * 1.3) / 7.5,
                    TacticalStyle.TikiTaka or TacticalStyle.ControlPossession => (Dribbling * 1.5 + Technique * 1.5 + Passing * 1.4 + FirstTouch * 1.4 + Decisions * 1.3 + OffTheBall * 1.3) / 8.4,
                    TacticalStyle.FluidCounterAttack or TacticalStyle.DirectCounterAttack => (Pace * 1.7 + Acceleration * 1.6 + Finishing * 1.4 + WorkRate * 1.3 + Crossing * 1.3) / 7.3,
                    TacticalStyle.Gegenpress => (WorkRate * 1.6 + Stamina * 1.5 + Acceleration * 1.4 + Pace * 1.4 + Anticipation * 1.3) / 7.2,
                    _ => (Crossing * 1.5 + Pace * 1.5 + Acceleration * 1.4 + Dribbling * 1.4) / 5.8
                };
                return Math.Clamp((w / 20.0) * 100.0, 15, 99);
            }
            else if (isCentralDef)
            {
                // Central defenders share one formula across both counter-attacks, Catenaccio and
                // Park the Bus. Wing Play, Route One and Vertical Tiki-Taka use the default.
                double w = style switch
                {
                    TacticalStyle.TikiTaka or TacticalStyle.ControlPossession => (Passing * 1.5 + Composure * 1.5 + Positioning * 1.5 + Tackling * 1.4 + FirstTouch * 1.2 + Decisions * 1.3) / 8.4,
                    TacticalStyle.Gegenpress => (Pace * 1.5 + Acceleration * 1.5 + Anticipation * 1.4 + Tackling * 1.4 + Positioning * 1.3 + WorkRate * 1.3) / 8.4,
                    TacticalStyle.FluidCounterAttack or TacticalStyle.DirectCounterAttack or TacticalStyle.Catenaccio or TacticalStyle.ParkTheBus => (Positioning * 1.7 + Marking * 1.6 + Tackling * 1.5 + Heading * 1.4 + Concentration * 1.3 + Strength * 1.3) / 8.8,
                    _ => (Positioning * 1.6 + Marking * 1.5 + Tackling * 1.5 + Heading * 1.4) / 6.0
                };
                return Math.Clamp((w / 20.0) * 100.0, 15, 99);
            }
            else if (isWingBack)
            {
                // Gegenpress, Route One and Vertical Tiki-Taka are not listed here, so wing-backs
                // in those styles fall to the default formula.
                double w = style switch
                {
                    TacticalStyle.WingPlay => (Crossing * 1.6 + Pace * 1.5 + Acceleration * 1.5 + Stamina * 1.4 + WorkRate * 1.3 + Positioning * 1.2) / 8.5,
                    TacticalStyle.TikiTaka or TacticalStyle.ControlPossession => (Passing * 1.5 + Decisions * 1.4 + FirstTouch * 1.4 + Positioning * 1.4 + Stamina * 1.3 + WorkRate * 1.3) / 8.3,
                    TacticalStyle.FluidCounterAttack or TacticalStyle.DirectCounterAttack or TacticalStyle.Catenaccio or TacticalStyle.ParkTheBus => (Positioning * 1.6 + Tackling * 1.5 + Marking * 1.4 + Pace * 1.4 + WorkRate * 1.3 + Stamina * 1.3) / 8.5,
                    _ => (Positioning * 1.5 + Tackling * 1.4 + Pace * 1.4 + Stamina * 1.3) / 5.6
                };
                return Math.Clamp((w / 20.0) * 100.0, 15, 99);
            }
            else
            {
                // Only the midfield group has a separate formula for every named style. The
                // default branch averages four attributes without weights.
                double w = style switch
                {
                    TacticalStyle.Gegenpress => (WorkRate * 1.5 + Stamina * 1.5 + Aggression * 1.3 + Acceleration * 1.3 + Anticipation * 1.2 + Bravery * 1.2) / 8.0,
                    TacticalStyle.TikiTaka => (Passing * 1.5 + FirstTouch * 1.5 + Technique * 1.4 + Decisions * 1.4 + Composure * 1.3 + Vision * 1.3) / 8.4,
                    TacticalStyle.VerticalTikiTaka => (Decisions * 1.5 + Passing * 1.5 + Acceleration * 1.4 + Vision * 1.4 + Technique * 1.3 + OffTheBall * 1.3) / 8.4,
                    TacticalStyle.ControlPossession => (Teamwork * 1.5 + Positioning * 1.5 + Passing * 1.4 + Decisions * 1.4 + Composure * 1.3 + Technique * 1.3) / 8.4,
                    TacticalStyle.WingPlay => (Passing * 1.5 + Vision * 1.4 + WorkRate * 1.4 + Stamina * 1.4 + Decisions * 1.3) / 7.0,
                    TacticalStyle.RouteOne => (Strength * 1.5 + Passing * 1.4 + WorkRate * 1.4 + JumpingReach * 1.3 + Decisions * 1.3) / 6.9,
                    TacticalStyle.FluidCounterAttack => (Anticipation * 1.5 + Acceleration * 1.5 + Pace * 1.5 + Decisions * 1.4 + Passing * 1.3 + WorkRate * 1.3) / 8.5,
                    TacticalStyle.DirectCounterAttack => (Pace * 1.6 + Acceleration * 1.5 + Passing * 1.4 + WorkRate * 1.4 + Anticipation * 1.3) / 7.2,
                    TacticalStyle.Catenaccio => (Positioning * 1.6 + Marking * 1.5 + Tackling * 1.4 + Bravery * 1.4 + Concentration * 1.4 + Decisions * 1.3) / 8.6,
                    TacticalStyle.ParkTheBus => (Positioning * 1.6 + Strength * 1.5 + Tackling * 1.5 + Concentration * 1.4 + Bravery * 1.4) / 7.4,
                    _ => (Passing + Decisions + WorkRate + Stamina) / 4.0
                };
                return Math.Clamp((w / 20.0) * 100.0, 15, 99);
            }
        }

        /// <summary>
        /// Generates clear, plain-language written warnings if the player's attributes do not meet the requirements of the selected team style.
        /// </summary>
        public List<string> GetStyleWarnings(TacticalStyle style)
        {
            // The list stays empty when no threshold is breached, and callers receive an empty
            // list rather than null.
            var warnings = new List<string>();

            // Keeper status here comes only from IsGoalkeeper, with no slot name involved, so an
            // outfielder placed in a GK slot still gets outfield warnings.
            if (IsGoalkeeper)
            {
                if (style is TacticalStyle.Gegenpress or TacticalStyle.TikiTaka or TacticalStyle.VerticalTikiTaka)
                {
                    // Both values must be below 10 for the warning to appear: Pace 8 with
                    // Acceleration 12 produces nothing. The message shows only Pace.
                    if (Acceleration < 10 && Pace < 10)
                        warnings.Add($"Low Sweeper Pace ({Pace}): High defensive line may be vulnerable to balls over the top.");
                    // This also needs both values below 9, and the message shows only Passing.
                    if (Passing < 9 && Composure < 9)
                        warnings.Add($"Low Composure/Passing ({Passing}): Risk of turnovers when playing out against opposition press.");
                }
                else if (style == TacticalStyle.RouteOne)
                {
                    if (Kicking < 11)
                        warnings.Add($"Low Kicking ({Kicking}): Inconsistent long deliveries to the Target Forward.");
                }
                else if (style == TacticalStyle.Catenaccio || style == TacticalStyle.ParkTheBus)
                {
                    if (Reflexes < 11)
                        warnings.Add($"Low Reflexes ({Reflexes}): May struggle with close-range shots in deep low block.");
                }
                return warnings;
            }

            // The switch has no default branch. Control Possession and both counter-attack styles
            // therefore never produce outfield warnings.
            switch (style)
            {
                case TacticalStyle.Gegenpress:
                    if (Stamina < 12) warnings.Add($"Low Stamina ({Stamina}): Fatigue will collapse late in the match.");
                    if (WorkRate < 12) warnings.Add($"Low Work Rate ({WorkRate}): Inconsistent pressing intensity.");
                    break;
                case TacticalStyle.TikiTaka:
                    // A RatingST of 15 or more suppresses the passing warning, while the decisions
                    // check below still applies.
                    if (Passing < 12 && RatingST < 15) warnings.Add($"Low Passing ({Passing}): Turnover risk in deep buildup.");
                    if (Decisions < 12) warnings.Add($"Low Decisions ({Decisions}): Vulnerable to opponent pressing traps.");
                    break;
                case TacticalStyle.VerticalTikiTaka:
                    if (Decisions < 12) warnings.Add($"Low Decisions ({Decisions}): Bad transitional passing choices.");
                    if (Acceleration < 11) warnings.Add($"Low Acceleration ({Acceleration}): Lacks vertical burst.");
                    break;
                case TacticalStyle.WingPlay:
                    if (Crossing < 11) warnings.Add($"Modest Crossing ({Crossing}): Flank service will lack precision.");
                    break;
                case TacticalStyle.RouteOne:
                    // Either value below 11 triggers the warning; unlike the others, the message
                    // carries no number.
                    if (JumpingReach < 11 || Strength < 11) warnings.Add("Low Aerial/Strength: Struggles to win long ball flick-ons.");
                    break;
                case TacticalStyle.Catenaccio:
                // Catenaccio falls through into this case, so both low-block styles share the
                // single positioning check.
                case TacticalStyle.ParkTheBus:
                    if (Positioning < 12) warnings.Add($"Low Positioning ({Positioning}): Leaves dangerous gaps in the low block.");
                    break;
            }

            return warnings;
        }
    }
}
