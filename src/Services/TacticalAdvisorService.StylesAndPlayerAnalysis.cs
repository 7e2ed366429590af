/*
 * Builds a fixed catalogue of ten tactical styles and a per-player tactical analysis from bytes
 * read out of the attached game process. InitializeStyleDefinitions fills the shared
 * _styleDefinitions map with one entry per TacticalStyle. Each entry carries a default mentality,
 * a formation label, six key attribute names, and separate in-possession and out-of-possession
 * directive lists. GetStyleDefinition and GetAllStyleDefinitions only read that map. AnalyzePlayer
 * reads a single 80-byte block of the player's record when the engine is attached and falls back
 * to per-offset reads otherwise. It keeps positional ratings as raw bytes, rescales match
 * attributes to 1–20, then passes the result to EvaluateAllRoles and GenerateTacticalDirectives in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// TacticalAdvisorService: tactical consultant.
    /// Analyzes in-game positional ratings and attributes
    /// to generate team instructions and player roles.
    /// </summary>
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Populates _styleDefinitions with ten definitions, one keyed by each style it sets, and
        /// the two lookup methods below read this map. Every definition lists exactly six
        /// KeyAttributes, written as display strings with spaces (for example "Work Rate", "Jumping
        /// Reach"), not as the PlayerTacticalAnalysis property names. Directive lists vary in
        /// length from two entries (for example Fluid Counter-Attack) to six (Gegenpress in
        /// possession). Each directive pairs a Category label with the chosen setting, an emoji
        /// icon, a hex badge colour string and a one-line Reason. Because each entry is assigned by
        /// key, repeating a style here would replace its earlier definition rather than add a
        /// second one.
        /// </summary>
        private void InitializeStyleDefinitions()
        {
            // 1. Gegenpress
            _styleDefinitions[TacticalStyle.Gegenpress] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.Gegenpress,
                Name = "Gegenpress",
                Description = "High-octane suffocating press winning possession immediately in opponent third and launching swift attacks.",
                Icon = "⚡",
                DefaultMentality = TacticalMentality.Positive,
                RecommendedFormation = "4-3-3 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Work Rate", "Stamina", "Aggression", "Acceleration", "Anticipation", "Bravery" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Buildup", Directive = "Play Out Of Defence", Icon = "🛡️", BadgeColor = "#10B981", Reason = "Circulate from backline until pressing channel opens." },
                    new() { Category = "Passing Directness", Directive = "Shorter Passing", Icon = "📐", BadgeColor = "#3B82F6", Reason = "Keep close passing distances to counter-press immediately on turnover." },
                    new() { Category = "Tempo", Directive = "Extremely High Tempo", Icon = "⚡", BadgeColor = "#EF4444", Reason = "Overwhelm transitioning opponent defense before they can organize." },
                    new() { Category = "Width", Directive = "Fairly Narrow", Icon = "↔️", BadgeColor = "#8B5CF6", Reason = "Pack midfield half-spaces for immediate counter-press clusters." },
                    new() { Category = "Final Third", Directive = "Work Ball Into Box", Icon = "🎯", BadgeColor = "#10B981", Reason = "High-percentage chances inside the 18-yard box." },
                    new() { Category = "Transition", Directive = "Counter & Counter-Press", Icon = "🔥", BadgeColor = "#EF4444", Reason = "Trigger instant press upon turnover; launch swift counter upon winning ball." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "High Press", Directive = "Much Higher Line of Engagement", Icon = "🏹", BadgeColor = "#EF4444", Reason = "Lock opponent centre-backs and goalkeeper inside their 18-yard box." },
                    new() { Category = "Defensive Line", Directive = "Much Higher Defensive Line", Icon = "🧱", BadgeColor = "#F59E0B", Reason = "Compress pitch space to under 35 meters." },
                    new() { Category = "Trigger Press", Directive = "Much More Often (Maximum)", Icon = "🚨", BadgeColor = "#EF4444", Reason = "Swarm carrier the split-second opponent touches the ball." },
                    new() { Category = "Tackling", Directive = "Get Stuck In", Icon = "💥", BadgeColor = "#DC2626", Reason = "Aggressive physical challenges to disrupt opponent composure." },
                    new() { Category = "Offside Trap", Directive = "Step Up (Trap Active)", Icon = "🚩", BadgeColor = "#6366F1", Reason = "Catch counter-attacking strikers offside." },
                    new() { Category = "Pressing Trap", Directive = "Trap Inside", Icon = "🪤", BadgeColor = "#3B82F6", Reason = "Force opponent wide passes into congested central corridors." }
                }
            };

            // 2. Tiki-Taka
            _styleDefinitions[TacticalStyle.TikiTaka] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.TikiTaka,
                Name = "Tiki-Taka",
                Description = "Extreme possession dominance through constant triangular passing, exquisite technique, and high press.",
                Icon = "✦",
                DefaultMentality = TacticalMentality.Positive,
                RecommendedFormation = "4-3-3 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Passing", "First Touch", "Technique", "Decisions", "Composure", "Vision" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Buildup", Directive = "Play Out Of Defence", Icon = "🛡️", BadgeColor = "#10B981", Reason = "Patient methodical buildup beginning from goalkeeper." },
                    new() { Category = "Passing Directness", Directive = "Much Shorter Passing", Icon = "📐", BadgeColor = "#10B981", Reason = "Short fluid triangles minimizing interception probability." },
                    new() { Category = "Tempo", Directive = "Lower / Standard Tempo", Icon = "⏳", BadgeColor = "#3B82F6", Reason = "Tire opponent defenders by forcing lateral shifting." },
                    new() { Category = "Width", Directive = "Narrow", Icon = "↔️", BadgeColor = "#8B5CF6", Reason = "Short connection distances between playmakers." },
                    new() { Category = "Final Third", Directive = "Work Ball Into Box", Icon = "🎯", BadgeColor = "#10B981", Reason = "Wait for carved openings; no speculative low-percentage shots." },
                    new() { Category = "Creative Freedom", Directive = "Be More Expressive", Icon = "✨", BadgeColor = "#EC4899", Reason = "Allow elite creators license to break lines." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "High Press", Directive = "Higher Line of Engagement", Icon = "🏹", BadgeColor = "#F59E0B", Reason = "Suffocate opponent buildup." },
                    new() { Category = "Defensive Line", Directive = "Higher Defensive Line", Icon = "🧱", BadgeColor = "#F59E0B", Reason = "Support midfield possession." },
                    new() { Category = "Trigger Press", Directive = "More Often", Icon = "🚨", BadgeColor = "#3B82F6", Reason = "Sustain defensive pressure without breaking structural shape." },
                    new() { Category = "Tackling", Directive = "Stay On Feet", Icon = "🧘", BadgeColor = "#10B981", Reason = "Avoid reckless lunges and maintain defensive containment." },
                    new() { Category = "Pressing Trap", Directive = "Trap Outside", Icon = "🪤", BadgeColor = "#3B82F6", Reason = "Steer opponent into touchline traps." }
                }
            };

            // 3. Vertical Tiki-Taka
            _styleDefinitions[TacticalStyle.VerticalTikiTaka] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.VerticalTikiTaka,
                Name = "Vertical Tiki-Taka",
                Description = "Fast-paced possession system piercing through opponent defensive lines with quick vertical incisive balls.",
                Icon = "⚡",
                DefaultMentality = TacticalMentality.Positive,
                RecommendedFormation = "4-2-3-1 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Decisions", "Passing", "Acceleration", "Vision", "Technique", "Off The Ball" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Passing Directness", Directive = "Shorter Passing (Vertical)", Icon = "📐", BadgeColor = "#10B981", Reason = "Sharp forward-breaking passes into pocket half-spaces." },
                    new() { Category = "Tempo", Directive = "Higher Tempo", Icon = "⚡", BadgeColor = "#EF4444", Reason = "Quick release before opponent defense can close passing lanes." },
                    new() { Category = "Buildup", Directive = "Pass Into Space & Run At Defence", Icon = "🚀", BadgeColor = "#8B5CF6", Reason = "Exploit space behind opponent fullbacks and midfielders." },
                    new() { Category = "Transition", Directive = "Counter & Counter-Press", Icon = "🔥", BadgeColor = "#EF4444", Reason = "Rapid transitional blitz." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Line of Engagement", Directive = "Higher Line of Engagement", Icon = "🏹", BadgeColor = "#F59E0B", Reason = "Disrupt opponent deep pivots." },
                    new() { Category = "Defensive Line", Directive = "Higher Defensive Line", Icon = "🧱", BadgeColor = "#F59E0B", Reason = "High-line offside compression." },
                    new() { Category = "Trigger Press", Directive = "More Often", Icon = "🚨", BadgeColor = "#EF4444", Reason = "Harass ball carrier upon first touch." }
                }
            };

            // 4. Control Possession
            _styleDefinitions[TacticalStyle.ControlPossession] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.ControlPossession,
                Name = "Control Possession",
                Description = "Patient, disciplined territorial domination pinning the opponent into their own half.",
                Icon = "🛡️",
                DefaultMentality = TacticalMentality.Positive,
                RecommendedFormation = "4-3-3 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Teamwork", "Positioning", "Passing", "Decisions", "Composure", "Technique" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Passing Directness", Directive = "Shorter Passing", Icon = "📐", BadgeColor = "#3B82F6", Reason = "Controlled circulation." },
                    new() { Category = "Tempo", Directive = "Lower Tempo", Icon = "⏳", BadgeColor = "#10B981", Reason = "Patience until clear defensive breakdown occurs." },
                    new() { Category = "Transition", Directive = "Hold Shape & Counter-Press", Icon = "⚓", BadgeColor = "#3B82F6", Reason = "Refuse risky breaks that leave backline exposed." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Line of Engagement", Directive = "Standard (Mid Block)", Icon = "🛡️", BadgeColor = "#3B82F6", Reason = "Firm midfield blockade." },
                    new() { Category = "Defensive Line", Directive = "Higher Defensive Line", Icon = "🧱", BadgeColor = "#F59E0B", Reason = "Compress vertical lines." },
                    new() { Category = "Tackling", Directive = "Stay On Feet", Icon = "🧘", BadgeColor = "#10B981", Reason = "Disciplined containment." }
                }
            };

            // 5. Wing Play
            _styleDefinitions[TacticalStyle.WingPlay] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.WingPlay,
                Name = "Wing Play",
                Description = "Rapid wide ball progression delivering pinpoint crosses to physical strikers and attacking midfielders.",
                Icon = "🏃",
                DefaultMentality = TacticalMentality.Balanced,
                RecommendedFormation = "4-2-4 DM Wide",
                KeyAttributes = new List<string> { "Crossing", "Pace", "Acceleration", "Jumping Reach", "Heading", "Stamina" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Width", Directive = "Extremely Wide", Icon = "↔️", BadgeColor = "#10B981", Reason = "Stretch opponent back four horizontally." },
                    new() { Category = "Buildup", Directive = "Focus Play Down Flanks", Icon = "⚡", BadgeColor = "#3B82F6", Reason = "Create 2v1 wing overloads with overlapping fullbacks." },
                    new() { Category = "Final Third", Directive = "Hit Early Whipped Crosses", Icon = "📐", BadgeColor = "#8B5CF6", Reason = "Deliver before center-backs settle their markings." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Defensive Line", Directive = "Standard Defensive Line", Icon = "🧱", BadgeColor = "#3B82F6", Reason = "Balanced spacing." },
                    new() { Category = "Pressing Trap", Directive = "Trap Outside", Icon = "🪤", BadgeColor = "#3B82F6", Reason = "Use touchline as an extra defender." }
                }
            };

            // 6. Route One
            _styleDefinitions[TacticalStyle.RouteOne] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.RouteOne,
                Name = "Route One",
                Description = "Ultra-direct long ball deliveries bypassing midfield directly to powerful target men.",
                Icon = "🚀",
                DefaultMentality = TacticalMentality.Balanced,
                RecommendedFormation = "5-2-1-2 DM WB",
                KeyAttributes = new List<string> { "Jumping Reach", "Strength", "Pace", "Heading", "Work Rate", "Passing" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Passing Directness", Directive = "Much More Direct Passing", Icon = "🎯", BadgeColor = "#EF4444", Reason = "Launch instant aerial balls over opponent midfield." },
                    new() { Category = "Tempo", Directive = "Higher Tempo", Icon = "⚡", BadgeColor = "#F59E0B", Reason = "No midfield deliberation." },
                    new() { Category = "Final Third", Directive = "Float Crosses & Shoot On Sight", Icon = "💥", BadgeColor = "#DC2626", Reason = "Capitalize on second balls and knockdowns." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Defensive Line", Directive = "Standard / Lower Line", Icon = "🧱", BadgeColor = "#3B82F6", Reason = "Solid physical wall." },
                    new() { Category = "Tackling", Directive = "Get Stuck In", Icon = "💥", BadgeColor = "#EF4444", Reason = "Aggressive second ball battles." }
                }
            };

            // 7. Fluid Counter-Attack
            _styleDefinitions[TacticalStyle.FluidCounterAttack] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.FluidCounterAttack,
                Name = "Fluid Counter-Attack",
                Description = "Draw opponent forward, then launch explosive synchronized transitional breaks.",
                Icon = "🐆",
                DefaultMentality = TacticalMentality.Cautious,
                RecommendedFormation = "3-4-3 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Anticipation", "Acceleration", "Pace", "Decisions", "Passing", "Work Rate" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Buildup", Directive = "Pass Into Space & Run At Defence", Icon = "🚀", BadgeColor = "#10B981", Reason = "Feed speedsters galloping into vacant half-spaces." },
                    new() { Category = "Transition", Directive = "Regroup on Loss & Counter on Turn", Icon = "⚡", BadgeColor = "#8B5CF6", Reason = "Rapid spring-loaded breaks." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Line of Engagement", Directive = "Standard / Lower Block", Icon = "🏹", BadgeColor = "#3B82F6", Reason = "Lure opponent into over-committing numbers forward." },
                    new() { Category = "Defensive Line", Directive = "Lower Defensive Line", Icon = "🧱", BadgeColor = "#3B82F6", Reason = "Deny space behind our backline." }
                }
            };

            // 8. Direct Counter-Attack
            _styleDefinitions[TacticalStyle.DirectCounterAttack] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.DirectCounterAttack,
                Name = "Direct Counter-Attack",
                Description = "Deep low block, direct long balls over the top to lightning attackers.",
                Icon = "🏹",
                DefaultMentality = TacticalMentality.Defensive,
                RecommendedFormation = "4-2-3-1 DM Wide (Suggested)",
                KeyAttributes = new List<string> { "Pace", "Acceleration", "Finishing", "Strength", "Passing", "Anticipation" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Passing Directness", Directive = "Direct Passing", Icon = "🎯", BadgeColor = "#EF4444", Reason = "Fast direct release." },
                    new() { Category = "Tempo", Directive = "Extremely High Tempo", Icon = "⚡", BadgeColor = "#DC2626", Reason = "Blitz before opponent tracking defenders can recover." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Defensive Line", Directive = "Much Lower Defensive Line", Icon = "🧱", BadgeColor = "#EF4444", Reason = "Protect penalty box." },
                    new() { Category = "Trigger Press", Directive = "Less Often", Icon = "🧘", BadgeColor = "#10B981", Reason = "Maintain compact shape." }
                }
            };

            // 9. Catenaccio
            _styleDefinitions[TacticalStyle.Catenaccio] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.Catenaccio,
                Name = "Catenaccio",
                Description = "The legendary Italian defensive art form: impregnable low block, tactical discipline, and surgical counters.",
                Icon = "🔒",
                DefaultMentality = TacticalMentality.Defensive,
                RecommendedFormation = "5-1-2-2 DM WB",
                KeyAttributes = new List<string> { "Positioning", "Marking", "Tackling", "Bravery", "Concentration", "Decisions" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Tempo", Directive = "Much Lower Tempo", Icon = "⏳", BadgeColor = "#3B82F6", Reason = "Slow game down completely." },
                    new() { Category = "Time Wasting", Directive = "Waste Time Often", Icon = "⏱️", BadgeColor = "#F59E0B", Reason = "Kill opponent momentum." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Defensive Line", Directive = "Much Lower Line (Deep Low Block)", Icon = "🧱", BadgeColor = "#DC2626", Reason = "Zero space behind defensive wall." },
                    new() { Category = "Pressing Trap", Directive = "Trap Inside", Icon = "🪤", BadgeColor = "#3B82F6", Reason = "Funnel into central destroyer pivot." }
                }
            };

            // 10. Park The Bus
            _styleDefinitions[TacticalStyle.ParkTheBus] = new TacticalStyleDefinition
            {
                Style = TacticalStyle.ParkTheBus,
                Name = "Park the Bus",
                Description = "Total defensive fortification: all 11 players behind the ball defending the penalty area at all costs.",
                Icon = "🚌",
                DefaultMentality = TacticalMentality.VeryDefensive,
                RecommendedFormation = "5-1-2-2 DM WB",
                KeyAttributes = new List<string> { "Positioning", "Strength", "Jumping Reach", "Heading", "Concentration", "Bravery" },
                InPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Buildup", Directive = "Clear Ball Long / Safety First", Icon = "🛡️", BadgeColor = "#DC2626", Reason = "Zero risk inside defensive third." },
                    new() { Category = "Time Wasting", Directive = "Waste Time Constantly", Icon = "⏱️", BadgeColor = "#EF4444", Reason = "Run the clock down." }
                },
                OutOfPossessionDirectives = new List<TacticalInstructionDirective>
                {
                    new() { Category = "Line of Engagement", Directive = "Much Lower Line of Engagement", Icon = "🏹", BadgeColor = "#DC2626", Reason = "Whole squad behind the ball." },
                    new() { Category = "Defensive Line", Directive = "Much Lower Line (Inside 18-yard)", Icon = "🧱", BadgeColor = "#DC2626", Reason = "Wall off goalkeeper." },
                    new() { Category = "Trigger Press", Directive = "Much Less Often", Icon = "⚓", BadgeColor = "#10B981", Reason = "Never break defensive formation." }
                }
            };
        }

        /// <summary>
        /// Looks up the definition for a style and never returns null for a style that has no
        /// entry; that case falls back to the Gegenpress definition.
        /// </summary>
        public TacticalStyleDefinition GetStyleDefinition(TacticalStyle style)
        {
            // For example, a TacticalStyle value with no entry in the map still yields the
            // Gegenpress definition. The fallback indexes the map directly, so it depends on the
            // Gegenpress entry having been stored by InitializeStyleDefinitions; if it is absent,
            // this line fails instead of returning a default.
            return _styleDefinitions.TryGetValue(style, out var definition) ? definition : _styleDefinitions[TacticalStyle.Gegenpress];
        }

        /// <summary>
        /// ToList builds a new list on every call, so callers can sort or filter the result without
        /// changing the stored map. Its length equals the number of styles that
        /// InitializeStyleDefinitions registered.
        /// </summary>
        public List<TacticalStyleDefinition> GetAllStyleDefinitions() => _styleDefinitions.Values.ToList();

        /// <summary>
        /// Reads a player's positional ratings and attributes from game memory
        /// and builds a tactical analysis with suitable roles and directives.
        /// </summary>
        public PlayerTacticalAnalysis AnalyzePlayer(Player player)
        {
            // The engine singleton may be null or not attached; both cases are checked before the
            // batch read, and either one leaves the method on the slower per-offset path.
            var engine = GameEngineService.Instance;

            // Batch read raw player attributes buffer directly from player.BasePointer
            byte[]? rawBuf = null;
            // Returns one raw byte for an absolute record offset. The lambda captures rawBuf as a
            // variable, not its current value, so calls made after the batch read below see the
            // filled buffer even though this function is declared before that read happens.
            byte GetRaw(int offset)
            {
                // rawBuf stays null when the pointer is zero, the engine is missing, or it is not
                // attached. In those cases every request skips the buffer and goes to the player's
                // own reader.
                if (rawBuf != null)
                {
                    // The buffer begins at record offset 336, so an absolute offset becomes a
                    // buffer index by subtracting 336. For example, offset 348 maps to index 12
                    // and offset 404 maps to index 68.
                    int idx = offset - 336;
                    // Offsets below 336, or past the end of the returned array (for example when a
                    // read returns fewer than 80 bytes), fail this range check and fall through to
                    // the individual read instead of throwing.
                    if (idx >= 0 && idx < rawBuf.Length) return rawBuf[idx];
                }
                // Fallback path that reads a single byte per call through Player.ReadRawAttribute.
                // This is used for every attribute when no batch buffer exists, and only for
                // out-of-range offsets otherwise.
                return player.ReadRawAttribute(offset);
            }

            // Converts a raw attribute byte to the 1–20 display scale.
            byte GetScaled(int offset)
            {
                // GetScaled shares GetRaw, so scaled attributes use the batch buffer or the
                // single-byte fallback exactly as positional ratings do.
                byte raw = GetRaw(offset);
                // A raw value of zero is mapped to the minimum display value of 1. The formula
                // below would give the same result for zero, since 4 / 5 is 0 and the clamp raises
                // it to 1, but this return skips that arithmetic.
                if (raw == 0) return 1;
                // Adding 4 before integer division by 5 rounds raw / 5 upward. For example, raw 1
                // gives 5 / 5 = 1, raw 50 gives 54 / 5 = 10, raw 96 gives 100 / 5 = 20, and raw
                // 100 gives 104 / 5 = 20. Any raw value of 97 or more would exceed 20 and is
                // clamped, so raw 255 gives 259 / 5 = 51, which becomes 20.
                return (byte)Math.Clamp((raw + 4) / 5, 1, 20);
            }

            // Takes the batch path only when all three conditions hold: a non-zero record pointer,
            // an engine instance, and an attached process. Otherwise rawBuf stays null and every
            // attribute is fetched one byte at a time.
            if (player.BasePointer != IntPtr.Zero && engine != null && engine.IsAttached)
            {
                // Reads 80 bytes at once, covering absolute offsets 336 through 415. That span
                // contains every offset requested in the initializer below, from 336 up to 404.
                // StructShift is added to the base address here, so the buffer index arithmetic in
                // GetRaw stays relative to offset 336 regardless of the shift.
                rawBuf = engine.Memory.ReadBytes(player.BasePointer + 336 + player.StructShift, 80);
            }

            // This initializer is where GetRaw and GetScaled actually run, after the batch read
            // above. Reordering the read to follow this block would send every field through the
            // per-byte fallback. Positional ratings are stored as unscaled 0–255 bytes, while
            // match attributes are converted to the 1–20 display scale, so the two groups are on
            // different ranges.
            var analysis = new PlayerTacticalAnalysis
            {
                Player = player,

                // 1. Positional ratings (raw bytes)
                RatingGK = GetRaw(336),
                RatingDL = GetRaw(338),
                RatingDC = GetRaw(339),
                RatingDR = GetRaw(340),
                RatingDM = GetRaw(341),
                RatingML = GetRaw(342),
                RatingMC = GetRaw(343),
                RatingMR = GetRaw(344),
                RatingAML = GetRaw(345),
                RatingAMC = GetRaw(346),
                RatingAMR = GetRaw(347),
                RatingST = GetRaw(348),

                // 2. Match attributes on the 1–20 display scale
                Reflexes = GetScaled(372),
                Handling = GetScaled(362),
                OneOnOnes = GetScaled(370),
                Kicking = GetScaled(366),
                Pace = GetScaled(389),
                Acceleration = GetScaled(385),
                Stamina = GetScaled(388),
                Strength = GetScaled(387),
                WorkRate = GetScaled(380),
                Decisions = GetScaled(369),
                Positioning = GetScaled(371),
                OffTheBall = GetScaled(357),
                Anticipation = GetScaled(368),
                Passing = GetScaled(358),
                Vision = GetScaled(361),
                Technique = GetScaled(374),
                Dribbling = GetScaled(352),
                Finishing = GetScaled(353),
                Tackling = GetScaled(360),
                Marking = GetScaled(356),
                Heading = GetScaled(354),
                Crossing = GetScaled(351),
                Aggression = GetScaled(396),
                Composure = GetScaled(403),
                Consistency = GetScaled(395),
                Dirtiness = GetScaled(392),
                JumpingReach = GetScaled(390),
                Agility = GetScaled(397),
                Bravery = GetScaled(394),
                FirstTouch = GetScaled(373),
                Teamwork = GetScaled(379),
                Concentration = GetScaled(404),
                Determination = GetScaled(402),
                Balance = GetScaled(393),
                LongShots = GetScaled(355),
                Flair = GetScaled(377)
            };

            // 3. Rank suitable tactical positional roles
            analysis.TopRoles = EvaluateAllRoles(analysis);

            // 4. Generate context-aware tactical directives
            analysis.Directives = GenerateTacticalDirectives(analysis);

            // TopRoles is assigned before GenerateTacticalDirectives is called, so the analysis
            // object passed to it already carries the ranked roles along with every rating and
            // attribute read above.
            return analysis;
        }
    }
}
