/*
 * Turns a position category and a TacticalStyle into a fixed PositionStyleBlueprint holding a role
 * name, a duty, two text blurbs, trait labels and key attribute names. The single method first
 * passes the category through ResolvePositionCategory. It then tests the result against the
 * literal codes GK, DC, DR_DL, DM, MC, AMR_AML and AMC, and inside the matching block switches on
 * the style. Every switch arm, default included, builds and returns a new blueprint, so no call
 * falls from one block into another. A category matching none of the codes ends in the ST table.
 * Apart from that resolve call, only the two arguments are read.
 */
using System;
using System.Linq;

namespace FM26Studio.Services
{
    /// <summary>
    /// Advisory mapping of tactical styles to player roles/duties.
    /// </summary>
    public partial class TacticalAdvisorService
    {
        /// <summary>
        /// Returns a newly built blueprint on every path and caches nothing, so a caller may change
        /// the returned object without affecting other calls. The PositionCategory in the result is
        /// the literal code of the block that matched, not the caller's text. Style is always the
        /// argument passed in, even where several styles share one arm. Example: for a category
        /// that resolves to "DC" and style WingPlay, no DC arm names WingPlay, so the default
        /// Centre-Back blueprint comes back with PositionCategory "DC" and Style WingPlay.
        /// </summary>
        public PositionStyleBlueprint GetPositionStyleBlueprint(string posCat, TacticalStyle style)
        {
            // Reassigning the parameter means every comparison below sees only the resolved value.
            // The checks use string ==, an exact, case-sensitive ordinal match, so a resolved
            // value that differs from a code only by case or spacing matches no block. A null
            // result also compares unequal to each code without throwing. Either way the call ends
            // in the ST table.
            posCat = ResolvePositionCategory(posCat);

            // The category blocks test distinct literals, so at most one can match and their order
            // does not change the result. They stay independent only because each inner switch
            // returns on every path, including its default arm.
            if (posCat == "GK")
            {
                // Each of the ten styles named in this file has its own arm for GK, so the default
                // arm below is reached only by a TacticalStyle value that none of these labels
                // name.
                switch (style)
                {
                    // Key attribute lists vary in length: this arm lists eight names, the GK
                    // default lists four and most other arms six. Code reading KeyAttributeNames
                    // must not assume a fixed count.
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Sweeper Keeper", Duty = "Support",
                            Description = "Rushes outside the box to intercept through balls behind the high line and distributes swiftly under intense pressure.",
                            TacticalDemandHint = "High defensive line leaves 40m of empty space behind your CBs. The GK must rush out and kill counter-attacks.",
                            Traits = ["▲ Sweeps Behind Line", "⚡ Rushes Out Early", "✦ Quick Distribution"],
                            KeyAttributeNames = ["Reflexes", "Acceleration", "Pace", "Anticipation", "Decisions", "One-on-Ones", "Passing", "Composure"]
                        };
                    // TikiTaka and VerticalTikiTaka get separate arms that share the Ball-Playing
                    // Goalkeeper role and Support duty but differ in text, traits and attributes.
                    // RoleName and Duty alone therefore cannot tell which of the two styles
                    // produced a GK blueprint.
                    case TacticalStyle.TikiTaka:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Ball-Playing Goalkeeper", Duty = "Support",
                            Description = "Acts as an outfield passing pivot in buildup, resisting opposition press without panicking.",
                            TacticalDemandHint = "Acts as the 11th outfield passer in buildup. Must beat high press without panicking.",
                            Traits = ["✦ Playmaker from Deep", "● Calm Under Press", "📐 Short Buildup"],
                            KeyAttributeNames = ["Passing", "First Touch", "Composure", "Vision", "Decisions", "Kicking", "Reflexes"]
                        };
                    // Each trait string in this file holds a symbol glyph, a space and a label
                    // together, and nothing here separates the glyph. Anything matching on the
                    // label alone must allow for that prefix.
                    case TacticalStyle.VerticalTikiTaka:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Ball-Playing Goalkeeper", Duty = "Support",
                            Description = "Distributes through vertical central channels to ignite immediate rapid attacking waves.",
                            TacticalDemandHint = "Distributes rapidly through central vertical corridors to ignite aggressive forward transitions.",
                            Traits = ["⚡ Direct Vertical Buildup", "▲ Sweeps High", "✦ Quick Outlet"],
                            KeyAttributeNames = ["Passing", "Decisions", "Composure", "Acceleration", "Reflexes", "Anticipation"]
                        };
                    // ControlPossession, WingPlay, DirectCounterAttack and the default all return
                    // RoleName Goalkeeper with Duty Defend for GK. Only the texts, traits and
                    // attribute lists tell these four results apart.
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Goalkeeper", Duty = "Defend",
                            Description = "Coordinates patient recycling with center-backs, retaining ball custody.",
                            TacticalDemandHint = "Patient circulation hub. Retains possession and coordinates safe recycling with the backline.",
                            Traits = ["● Safe Recycling", "📐 Retains Possession", "🛡\uFE0F High Line Support"],
                            KeyAttributeNames = ["Passing", "Composure", "Decisions", "Positioning", "Reflexes", "First Touch"]
                        };
                    case TacticalStyle.WingPlay:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Goalkeeper", Duty = "Defend",
                            Description = "Catches aerial crosses and immediately launches long throws or volleys wide to the wingers.",
                            TacticalDemandHint = "Catches aerial crosses and immediately launches long throws or volleys wide to the wingers.",
                            Traits = ["📐 Wide Wing Distribution", "🛡\uFE0F Commands 6-Yard", "⚡ Fast Counter Throws"],
                            KeyAttributeNames = ["Handling", "Kicking", "Decisions", "Reflexes", "Positioning", "Anticipation"]
                        };
                    // RouteOne is the only style that gives the No-Nonsense Goalkeeper role for
                    // GK; its attribute list has five names.
                    case TacticalStyle.RouteOne:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "No-Nonsense Goalkeeper", Duty = "Defend",
                            Description = "Must kick 60+ meters directly onto the Target Man's head to initiate aerial duels.",
                            TacticalDemandHint = "Must kick 60+ meters directly onto the Target Man's head to initiate aerial duels.",
                            Traits = ["🚀 60m+ Long Kicking", "🛡\uFE0F Aerial Dominance", "● Low Risk"],
                            KeyAttributeNames = ["Kicking", "Handling", "Jumping Reach", "Positioning", "Reflexes"]
                        };
                    // FluidCounterAttack reuses the Sweeper Keeper role and Support duty that
                    // Gegenpress returns, while DirectCounterAttack in the next arm returns the
                    // plain Goalkeeper role with Defend duty. The two counter styles are not
                    // grouped for GK.
                    case TacticalStyle.FluidCounterAttack:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Sweeper Keeper", Duty = "Support",
                            Description = "Cleans up through balls and launches instant transition passes into open space.",
                            TacticalDemandHint = "Collects through balls outside the box and hits rapid transition passes into open space.",
                            Traits = ["⚡ Instant Transition", "▲ Sweeps Channels", "✦ Counter Vision"],
                            KeyAttributeNames = ["Anticipation", "Pace", "Decisions", "Passing", "Reflexes", "Kicking"]
                        };
                    case TacticalStyle.DirectCounterAttack:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Goalkeeper", Duty = "Defend",
                            Description = "Solid shot stopper who launches immediate direct clearances into channels for sprinting forwards.",
                            TacticalDemandHint = "Solid shot stopper who launches immediate direct clearances into channels for sprinting forwards.",
                            Traits = ["🚀 Channel Clearances", "🛡\uFE0F Solid Shot Stopper", "⚡ Early Release"],
                            KeyAttributeNames = ["Kicking", "Anticipation", "Acceleration", "Decisions", "Reflexes"]
                        };
                    // Catenaccio and ParkTheBus are separate arms for GK although both yield
                    // Line-Holding Keeper with Defend duty. In the DC, DR_DL and DM blocks the
                    // same two styles share a single arm instead.
                    case TacticalStyle.Catenaccio:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Line-Holding Keeper", Duty = "Defend",
                            Description = "Stays glued to the goal line behind an impregnable defensive wall. Never rushes out.",
                            TacticalDemandHint = "Stays glued to the goal line behind an impregnable defensive wall. Never rushes out.",
                            Traits = ["● Glued to Goal Line", "🧱 Low Block Wall", "🛡\uFE0F Supreme Shot-Stopping"],
                            KeyAttributeNames = ["Reflexes", "Handling", "Positioning", "Concentration", "One-on-Ones"]
                        };
                    case TacticalStyle.ParkTheBus:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Line-Holding Keeper", Duty = "Defend",
                            Description = "Zero risk inside the box. Commands the 6-yard area, catches aerial high balls, and clears safely.",
                            TacticalDemandHint = "Zero risk inside the box. Commands the 6-yard area, catches aerial high balls, and clears safely.",
                            Traits = ["● Zero Risk", "🛡\uFE0F Box Dominance", "🧱 Deep Anchor"],
                            KeyAttributeNames = ["Reflexes", "Handling", "Positioning", "Jumping Reach", "Concentration"]
                        };
                    // Reached by any TacticalStyle value without a label above, such as an integer
                    // cast to the enum that matches no named member. This arm returns two traits
                    // where each named GK arm returns three.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "GK", Style = style,
                            RoleName = "Goalkeeper", Duty = "Defend",
                            Description = "Standard goalkeeper stopping shots and clearing lines safely.",
                            TacticalDemandHint = "Solid fundamental goalkeeping.",
                            Traits = ["● Holds Goal Line", "🛡\uFE0F Safety First"],
                            KeyAttributeNames = ["Reflexes", "Handling", "Positioning", "Decisions"]
                        };
                }
            }

            if (posCat == "DC")
            {
                // Stacked case labels share one arm, yet Style is set from the argument. TikiTaka,
                // VerticalTikiTaka and ControlPossession therefore produce DC blueprints with the
                // same values in every other field, and the same holds for the RouteOne,
                // Catenaccio and ParkTheBus group.
                switch (style)
                {
                    // Only Gegenpress gives the DC role Ball-Playing Centre-Back; every other DC
                    // result uses a different role name.
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DC", Style = style,
                            RoleName = "Ball-Playing Centre-Back", Duty = "Defend",
                            Description = "Recovers behind high line with acceleration; delivers penetrating passes under opposition press.",
                            TacticalDemandHint = "High line leaves 40m space behind: requires recovery pace, aggressive tackling, and progressive passing.",
                            Traits = ["▲ Steps into DM", "⚡ High Line Recovery", "✦ Breaks First Line"],
                            KeyAttributeNames = ["Pace", "Acceleration", "Tackling", "Anticipation", "Passing", "Decisions"]
                        };
                    // Example: VerticalTikiTaka matches the second label here and returns Advanced
                    // Centre-Back with Support duty and Style VerticalTikiTaka. This is the only
                    // DC arm whose duty is Support.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.VerticalTikiTaka:
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DC", Style = style,
                            RoleName = "Advanced Centre-Back", Duty = "Support",
                            Description = "Architect of deep buildup who steps out of defense with vision, composure, and technique.",
                            TacticalDemandHint = "Architect of deep buildup: steps into midfield to create numerical overloads.",
                            Traits = ["✦ Playmaker from Deep", "● Resists Press", "📐 Moves Up to DM"],
                            KeyAttributeNames = ["Passing", "First Touch", "Technique", "Composure", "Decisions", "Vision"]
                        };
                    // RouteOne is grouped here with the two deep-block styles for DC. For GK it
                    // has its own arm, and for AMR_AML it is grouped with the counter-attack
                    // styles.
                    case TacticalStyle.RouteOne:
                    case TacticalStyle.Catenaccio:
                    case TacticalStyle.ParkTheBus:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DC", Style = style,
                            RoleName = "No-Nonsense Centre-Back", Duty = "Defend",
                            Description = "Dominates aerial battles, clears dangerous balls with zero risk, and walls off the 18-yard box.",
                            TacticalDemandHint = "Uncompromising low-block defending: wins aerial duels, clears danger, leaves no space.",
                            Traits = ["● Safety First", "🧱 Low Block Anchor", "💥 Powerful Header"],
                            KeyAttributeNames = ["Heading", "Jumping Reach", "Strength", "Tackling", "Marking", "Positioning"]
                        };
                    // For DC this arm takes WingPlay, FluidCounterAttack, DirectCounterAttack and
                    // any unnamed TacticalStyle value, all returning the same values apart from
                    // Style.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DC", Style = style,
                            RoleName = "Centre-Back", Duty = "Defend",
                            Description = "Disciplined center-back who covers flank channels and wins 1v1 challenges.",
                            TacticalDemandHint = "Maintains defensive shape, marks runners, and covers space vacated by advancing fullbacks.",
                            Traits = ["🛡\uFE0F Flank Cover", "● Positional Discipline", "💥 Clean Tackling"],
                            KeyAttributeNames = ["Positioning", "Tackling", "Anticipation", "Heading", "Pace", "Decisions"]
                        };
                }
            }

            // Blueprints from this block carry the code DR_DL itself. Whatever input text resolved
            // to this code gets the same blueprint for a given style.
            if (posCat == "DR_DL")
            {
                // The default for DR_DL covers VerticalTikiTaka, RouteOne, FluidCounterAttack and
                // DirectCounterAttack along with any unnamed value. Unlike in the DC block,
                // VerticalTikiTaka is not grouped with TikiTaka here.
                switch (style)
                {
                    // Only TikiTaka and ControlPossession share this arm for DR_DL. The same
                    // pairing is used in the DM, MC, AMR_AML and ST blocks.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DR_DL", Style = style,
                            RoleName = "Inside Wing-Back", Duty = "Support",
                            Description = "Tucks into central midfield during buildup to create 3v2 or 4v3 possession overloads.",
                            TacticalDemandHint = "Inverts centrally in buildup: requires playmaking vision, short passing, and high tactical teamwork.",
                            Traits = ["▲ Moves Inside to DM", "📐 Creates Triangles", "● Half-Space Anchor"],
                            KeyAttributeNames = ["Passing", "Decisions", "Work Rate", "Teamwork", "First Touch", "Off The Ball"]
                        };
                    // Gegenpress and WingPlay both return Wing-Back with Attack duty for DR_DL,
                    // but in separate arms with different texts, traits and attributes. A lookup
                    // keyed only on RoleName and Duty would merge the two.
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DR_DL", Style = style,
                            RoleName = "Wing-Back", Duty = "Attack",
                            Description = "Endless engine providing flank width, aggressive overlapping runs, and instant counter-pressing.",
                            TacticalDemandHint = "Provides complete flank width and leads the wide counter-press with explosive stamina.",
                            Traits = ["🚀 Gets Further Forward", "⚡ Stays Wide", "🏃 High Overlaps"],
                            KeyAttributeNames = ["Stamina", "Work Rate", "Acceleration", "Pace", "Crossing", "Tackling"]
                        };
                    case TacticalStyle.WingPlay:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DR_DL", Style = style,
                            RoleName = "Wing-Back", Duty = "Attack",
                            Description = "Primary flank crosser who overlaps rapidly and delivers early crosses into the danger zone.",
                            TacticalDemandHint = "Primary crossing provider: must outpace opponents down the flank and deliver dangerous deliveries.",
                            Traits = ["📐 Pinpoint Crosser", "⚡ Flank Sprinter", "🎯 Deep Deliveries"],
                            KeyAttributeNames = ["Crossing", "Pace", "Acceleration", "Stamina", "Dribbling", "Decisions"]
                        };
                    // Inside Full-Back is the only DR_DL result whose duty is Defend; the other
                    // arms give Support or Attack.
                    case TacticalStyle.Catenaccio:
                    case TacticalStyle.ParkTheBus:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DR_DL", Style = style,
                            RoleName = "Inside Full-Back", Duty = "Defend",
                            Description = "Stays back at all times to lock down the flanks and tuck in beside central defenders.",
                            TacticalDemandHint = "Strictly stays back: locks down opposing wingers and tucks in to form a rigid low-block wall.",
                            Traits = ["● Holds Position", "🛡\uFE0F Moves Inside to CB", "🧱 Shuts Down Flank"],
                            KeyAttributeNames = ["Positioning", "Marking", "Tackling", "Concentration", "Strength", "Decisions"]
                        };
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DR_DL", Style = style,
                            RoleName = "Full-Back", Duty = "Support",
                            Description = "Balances flank support with solid defensive tracking.",
                            TacticalDemandHint = "Balanced flank presence: provides safe wide passing options and defends counter-attacks.",
                            Traits = ["↔\uFE0F Stays Wide", "🛡\uFE0F Holds Position", "● Safe Overlaps"],
                            KeyAttributeNames = ["Work Rate", "Pace", "Tackling", "Crossing", "Positioning", "Decisions"]
                        };
                }
            }

            // For DM, WingPlay, RouteOne, FluidCounterAttack and DirectCounterAttack have no label
            // and take the default Defensive Midfielder arm.
            if (posCat == "DM")
            {
                switch (style)
                {
                    // The role names are advisory text only. A Box-To-Box Midfielder role returned
                    // here still carries PositionCategory DM.
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DM", Style = style,
                            RoleName = "Box-To-Box Midfielder", Duty = "Support",
                            Description = "Pressing engine who hounded opposition creators and drives through lines in transition.",
                            TacticalDemandHint = "Pressing midfield engine: hounds opponent creators, wins duels, and pushes into attacking zones.",
                            Traits = ["⚡ Moves Up to AMC", "💥 Tenacious Winner", "▲ Goal Threat"],
                            KeyAttributeNames = ["Work Rate", "Tackling", "Stamina", "Aggression", "Acceleration", "Decisions"]
                        };
                    // TikiTaka and ControlPossession give Deep-Lying Playmaker for DM, while
                    // VerticalTikiTaka gets its own Box-To-Box Playmaker arm. All three carry
                    // Support duty.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DM", Style = style,
                            RoleName = "Deep-Lying Playmaker", Duty = "Support",
                            Description = "Tactical pivot orchestrating possession, dictating match tempo, and switching plays effortlessly.",
                            TacticalDemandHint = "Tactical metronome: dictates tempo, switches play, and operates as deep passing anchor.",
                            Traits = ["✦ Tactical Metronome", "● Holds Position", "📐 Expressive"],
                            KeyAttributeNames = ["Passing", "Vision", "Composure", "Decisions", "First Touch", "Technique"]
                        };
                    case TacticalStyle.VerticalTikiTaka:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DM", Style = style,
                            RoleName = "Box-To-Box Playmaker", Duty = "Support",
                            Description = "Surges from deep into attacking zones, delivering vertical combinations and creative breakthroughs.",
                            TacticalDemandHint = "Dynamic deep playmaker: surges forward to penetrate lines and create chances.",
                            Traits = ["🚀 Moves Up to AMC", "⚡ Creative Threat", "✦ Rapid Linkup"],
                            KeyAttributeNames = ["Passing", "Decisions", "Acceleration", "Off The Ball", "Stamina", "Vision"]
                        };
                    // Catenaccio and ParkTheBus share this arm, so both yield the Half Back
                    // blueprint with Defend duty and differ only in Style.
                    case TacticalStyle.Catenaccio:
                    case TacticalStyle.ParkTheBus:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DM", Style = style,
                            RoleName = "Half Back", Duty = "Defend",
                            Description = "Drops between center-backs to form a three-man wall and cleans up opposition crosses.",
                            TacticalDemandHint = "Defensive screen: drops into the backline and blocks shooting lanes.",
                            Traits = ["⚓ Moves Back to CB", "● Positional Shield", "🧱 Careful"],
                            KeyAttributeNames = ["Positioning", "Tackling", "Marking", "Concentration", "Decisions", "Strength"]
                        };
                    // Besides unnamed values, this arm serves four named styles for DM. It is the
                    // common result for wide, direct and counter play in this block.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "DM", Style = style,
                            RoleName = "Defensive Midfielder", Duty = "Defend",
                            Description = "Anchors midfield, wins second balls, and makes safe simple passes to playmakers.",
                            TacticalDemandHint = "Anchors the midfield and distributes simply to attacking transitions.",
                            Traits = ["🛡\uFE0F Holds Position", "● Careful", "💥 Duels Winner"],
                            KeyAttributeNames = ["Tackling", "Positioning", "Decisions", "Passing", "Work Rate", "Strength"]
                        };
                }
            }

            // For MC, RouteOne, FluidCounterAttack, DirectCounterAttack, Catenaccio and ParkTheBus
            // all fall to the default. The deep-block, direct and counter styles therefore resolve
            // to the same Central Midfielder values, differing only in Style.
            if (posCat == "MC")
            {
                switch (style)
                {
                    // Channel Midfielder is the only MC result with Attack duty; every other MC
                    // arm returns Support.
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "MC", Style = style,
                            RoleName = "Channel Midfielder", Duty = "Attack",
                            Description = "Dynamic runner who leads the midfield press, attacks open channels, and creates goal threats.",
                            TacticalDemandHint = "Relentless channel runner: leads counter-pressing and penetrates into half-spaces.",
                            Traits = ["🚀 Runs Into Channels", "⚡ Creative Threat", "🌪\uFE0F High Work Rate"],
                            KeyAttributeNames = ["Work Rate", "Stamina", "Acceleration", "Tackling", "Off The Ball", "Decisions"]
                        };
                    // Advanced Playmaker has Support duty here, while the AMC block uses the same
                    // role name with Attack duty for TikiTaka and VerticalTikiTaka. RoleName must
                    // be read together with PositionCategory and Duty to identify a blueprint.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "MC", Style = style,
                            RoleName = "Advanced Playmaker", Duty = "Support",
                            Description = "Triangle maestro who unpicks defensive blocks with exquisite short passing and vision.",
                            TacticalDemandHint = "Triangular connector: unpicks defensive blocks with vision, one-touch passing, and flair.",
                            Traits = ["✦ Finds Space Between Lines", "📐 Expressive", "● Retains Possession"],
                            KeyAttributeNames = ["Passing", "Vision", "Technique", "First Touch", "Decisions", "Composure"]
                        };
                    // VerticalTikiTaka is kept apart from TikiTaka for MC, as it is for DM and ST,
                    // so it gets its own role and attribute list.
                    case TacticalStyle.VerticalTikiTaka:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "MC", Style = style,
                            RoleName = "Midfield Playmaker", Duty = "Support",
                            Description = "Pushes play forward with expressiveness, unlocking defensive lines through quick combinations.",
                            TacticalDemandHint = "Expressive playmaker: breaks defensive lines with direct incisive passing.",
                            Traits = ["🌪\uFE0F Expressive", "⚡ Creative Threat", "✦ Cuts Defense Open"],
                            KeyAttributeNames = ["Decisions", "Passing", "Acceleration", "Vision", "Technique", "Composure"]
                        };
                    // WingPlay has its own MC arm, unlike the DC, DM and AMC blocks, where
                    // WingPlay goes to the default.
                    case TacticalStyle.WingPlay:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "MC", Style = style,
                            RoleName = "Wide Central Midfielder", Duty = "Support",
                            Description = "Shifts laterally across the pitch to provide flank overloads and crossing support.",
                            TacticalDemandHint = "Lateral shuttle: covers wide areas behind attacking fullbacks and provides width.",
                            Traits = ["↔\uFE0F Drifts Wide", "🛡\uFE0F Protects Fullback", "● Simple Distribution"],
                            KeyAttributeNames = ["Stamina", "Work Rate", "Positioning", "Passing", "Crossing", "Tackling"]
                        };
                    // Central Midfielder with Support duty is shared by five named styles and any
                    // unnamed value, as listed above the MC test.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "MC", Style = style,
                            RoleName = "Central Midfielder", Duty = "Support",
                            Description = "Disciplined midfield pivot maintaining team shape and linking defense to attack.",
                            TacticalDemandHint = "Maintains team shape, wins second balls, and transitions cleanly.",
                            Traits = ["● Positional Discipline", "🛡\uFE0F Midfield Anchor", "📐 Reliable Linkup"],
                            KeyAttributeNames = ["Positioning", "Passing", "Work Rate", "Decisions", "Tackling", "Composure"]
                        };
                }
            }

            // For AMR_AML only VerticalTikiTaka, Catenaccio, ParkTheBus and unnamed values reach
            // the default Inside Winger arm.
            if (posCat == "AMR_AML")
            {
                switch (style)
                {
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMR_AML", Style = style,
                            RoleName = "Inside Forward", Duty = "Attack",
                            Description = "Presses fullbacks aggressively and cuts inside onto their stronger foot to shoot and create.",
                            TacticalDemandHint = "High-pressing wide attacker: suffocates opposition buildup and cuts inside to score.",
                            Traits = ["✂\uFE0F Moves Inside", "⚡ Goal Threat", "🚀 Explosive Sprint"],
                            KeyAttributeNames = ["Pace", "Acceleration", "Work Rate", "Finishing", "Off The Ball", "Dribbling"]
                        };
                    // The Moves Inside label appears here and in the default arm below with the
                    // same glyph, and in the Gegenpress arm with a different glyph. Trait text is
                    // not unique to one style or one arm.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.ControlPossession:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMR_AML", Style = style,
                            RoleName = "Playmaking Winger", Duty = "Support",
                            Description = "Drifts inside between opposition lines to weave intricate triangles and pick out runners.",
                            TacticalDemandHint = "Technical wide creator: cuts inside to combine with midfielders and unpick packed boxes.",
                            Traits = ["✦ Moves Inside", "📐 Expressive", "✦ Intricate Combinations"],
                            KeyAttributeNames = ["Technique", "Passing", "Vision", "Agility", "Dribbling", "First Touch"]
                        };
                    // Winger with Attack duty is returned only for WingPlay in this block.
                    case TacticalStyle.WingPlay:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMR_AML", Style = style,
                            RoleName = "Winger", Duty = "Attack",
                            Description = "Hugs the touchline, beats fullbacks on raw pace, and whips high-quality crosses into the box.",
                            TacticalDemandHint = "Pure flank flyer: stretches the pitch, isolates fullbacks 1v1, and whips crosses into the box.",
                            Traits = ["🏃 Stays Wide", "⚡ Creative Threat", "📐 Pinpoint Crosser"],
                            KeyAttributeNames = ["Crossing", "Pace", "Acceleration", "Dribbling", "Agility", "Technique"]
                        };
                    // RouteOne and both counter-attack styles share this arm for AMR_AML. All
                    // three give Wide Forward blueprints that differ only in Style.
                    case TacticalStyle.RouteOne:
                    case TacticalStyle.FluidCounterAttack:
                    case TacticalStyle.DirectCounterAttack:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMR_AML", Style = style,
                            RoleName = "Wide Forward", Duty = "Attack",
                            Description = "Breaks past the defensive line into channels chasing flick-ons and attacking open spaces.",
                            TacticalDemandHint = "Direct sprint outlet: runs onto knockdowns and channels passes for rapid counter-attacks.",
                            Traits = ["⚡ Stays Wide", "🚀 Goal Threat", "🎯 Lethal Break"],
                            KeyAttributeNames = ["Pace", "Acceleration", "Off The Ball", "Finishing", "Anticipation", "Decisions"]
                        };
                    // Inside Winger with Support duty; for AMR_AML this is the only Support result
                    // besides the TikiTaka and ControlPossession arm.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMR_AML", Style = style,
                            RoleName = "Inside Winger", Duty = "Support",
                            Description = "Cuts inside into half-spaces to offer dynamic linkup and creative threats.",
                            TacticalDemandHint = "Wide creative threat: cuts inside to create overloads.",
                            Traits = ["✦ Moves Inside", "● Creative Threat", "🧱 Linkup Play"],
                            KeyAttributeNames = ["Work Rate", "Teamwork", "Dribbling", "Technique", "Passing", "Acceleration"]
                        };
                }
            }

            // AMC has the fewest named arms, so six of the ten styles named in this file take its
            // default. ControlPossession is not paired with TikiTaka here, unlike in most other
            // blocks.
            if (posCat == "AMC")
            {
                switch (style)
                {
                    case TacticalStyle.Gegenpress:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMC", Style = style,
                            RoleName = "Second Striker", Duty = "Attack",
                            Description = "Spearheads the second-line press and moves up alongside the striker to score.",
                            TacticalDemandHint = "Second-wave threat: leads attacking counter-press and exploits gaps in the box.",
                            Traits = ["⚡ Moves Up to ST", "🎯 Goal Threat", "🏃 High Work Rate"],
                            KeyAttributeNames = ["Off The Ball", "Finishing", "Acceleration", "Work Rate", "Anticipation", "Composure"]
                        };
                    // Here VerticalTikiTaka joins TikiTaka. Every AMC arm, default included,
                    // returns Attack duty.
                    case TacticalStyle.TikiTaka:
                    case TacticalStyle.VerticalTikiTaka:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMC", Style = style,
                            RoleName = "Advanced Playmaker", Duty = "Attack",
                            Description = "Creative engine operating in the hole, threading passes through the eye of a needle.",
                            TacticalDemandHint = "Central playmaker: finds space between lines to create high-probability chances.",
                            Traits = ["✦ Finds Space Between Lines", "✦ Expressive", "● Master Creator"],
                            KeyAttributeNames = ["Vision", "Passing", "Decisions", "First Touch", "Technique", "Flair"]
                        };
                    // FluidCounterAttack has its own AMC arm, whereas DirectCounterAttack goes to
                    // the default; the two counter styles are split here as they are for GK.
                    case TacticalStyle.FluidCounterAttack:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMC", Style = style,
                            RoleName = "Free Role", Duty = "Attack",
                            Description = "Given total creative license to roam, exploit weaknesses, and ignite counter-attacks.",
                            TacticalDemandHint = "Expressive maestro: roams freely to disrupt opposition defensive structure.",
                            Traits = ["✨ Expressive", "⚡ Creative Threat", "✦ Roaming License"],
                            KeyAttributeNames = ["Flair", "Technique", "Vision", "Decisions", "Dribbling", "Passing"]
                        };
                    // Attacking Midfielder covers ControlPossession, WingPlay, RouteOne,
                    // DirectCounterAttack, Catenaccio, ParkTheBus and any unnamed value for AMC.
                    default:
                        return new PositionStyleBlueprint
                        {
                            PositionCategory = "AMC", Style = style,
                            RoleName = "Attacking Midfielder", Duty = "Attack",
                            Description = "Finds space between the lines to threaten goal and combine with strikers.",
                            TacticalDemandHint = "Finds space between lines and acts as primary goal threat from midfield.",
                            Traits = ["✦ Finds Space Between Lines", "🎯 Goal Threat", "● Sharp Combinations"],
                            KeyAttributeNames = ["Off The Ball", "Finishing", "Passing", "Decisions", "Technique", "Vision"]
                        };
                }
            }

            // Default: ST
            switch (style)
            {
                // This table is reached for ST input and for any resolved category that no block
                // above matched, including null, and the returned PositionCategory is ST in each
                // case. The Gegenpress arm lists seven key attributes, one more than the other ST
                // arms.
                case TacticalStyle.Gegenpress:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Channel Forward", Duty = "Attack",
                        Description = "First defender on the pitch: runs into channels, pulls defenders wide, and finishes ruthlessly.",
                        TacticalDemandHint = "The primary pressing trigger: hurls into channels to force defensive collapse and score.",
                        Traits = ["⚡ Runs Into Channels", "🚨 Goal Threat", "🎯 Relentless Press"],
                        KeyAttributeNames = ["Work Rate", "Stamina", "Aggression", "Acceleration", "Pace", "Decisions", "Finishing"]
                    };
                // False Nine and the default Deep-Lying Forward are the only ST results with
                // Support duty; all other ST arms return Attack.
                case TacticalStyle.TikiTaka:
                case TacticalStyle.ControlPossession:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "False Nine", Duty = "Support",
                        Description = "Drops into midfield to drag center-backs out of position, creating channels for rushing wingers.",
                        TacticalDemandHint = "Tactical decoy: moves back to AMC to draw defenders out, releasing runners in behind.",
                        Traits = ["⬇\uFE0F Moves Back to AMC", "🪤 Links Play", "✦ Creates Overload"],
                        KeyAttributeNames = ["First Touch", "Passing", "Vision", "Decisions", "Technique", "Off The Ball"]
                    };
                // VerticalTikiTaka gets its own Centre Forward arm for ST instead of sharing the
                // False Nine arm with TikiTaka.
                case TacticalStyle.VerticalTikiTaka:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Centre Forward", Duty = "Attack",
                        Description = "Plays on the shoulder of the last defender, chasing vertical through balls and stretching defense.",
                        TacticalDemandHint = "Vertical spearhead: plays on the defensive shoulder and penetrates on direct passes.",
                        Traits = ["⚡ Goal Threat", "🚀 Stretches Pitch", "🎯 Deadly 1v1"],
                        KeyAttributeNames = ["Acceleration", "Pace", "Finishing", "Off The Ball", "Decisions", "Composure"]
                    };
                // RouteOne and WingPlay both return Target Forward with Attack duty, in separate
                // arms with their own texts, traits and attributes. Role name and duty therefore
                // do not identify the style.
                case TacticalStyle.RouteOne:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Target Forward", Duty = "Attack",
                        Description = "Aerial titan who dominates 60-meter kicks, holds possession, and brings teammates into play.",
                        TacticalDemandHint = "Aerial focal point: wins direct aerial duels, holds the ball up, and flicks to oncoming runners.",
                        Traits = ["🧱 Plays on Last Line", "🚀 Links Play", "💥 Powerful Header"],
                        KeyAttributeNames = ["Jumping Reach", "Strength", "Heading", "Bravery", "Balance", "First Touch"]
                    };
                case TacticalStyle.WingPlay:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Target Forward", Duty = "Attack",
                        Description = "Attacks crosses from both wings and dominates aerially inside the 6-yard box.",
                        TacticalDemandHint = "Penalty box predator: attacks crosses from both wings and dominates inside the 6-yard box.",
                        Traits = ["🎯 Plays on Last Line", "💥 Links Play", "🧱 Aerial Duel Winner"],
                        KeyAttributeNames = ["Heading", "Jumping Reach", "Finishing", "Anticipation", "Off The Ball", "Strength"]
                    };
                // FluidCounterAttack and DirectCounterAttack share this arm for ST, as they do for
                // AMR_AML. Both yield the same Poacher values apart from Style.
                case TacticalStyle.FluidCounterAttack:
                case TacticalStyle.DirectCounterAttack:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Poacher", Duty = "Attack",
                        Description = "Speed predator who lurks on the offside shoulder and pounces clinically on transitions.",
                        TacticalDemandHint = "Counter-attack assassin: uses pure speed to break through on fast transitions and finish 1v1.",
                        Traits = ["⚡ Plays on Last Line", "🚀 Goal Threat", "🎯 1v1 Clinical"],
                        KeyAttributeNames = ["Pace", "Acceleration", "Finishing", "Anticipation", "Off The Ball", "Composure"]
                    };
                // Reached by Catenaccio, ParkTheBus and any unnamed TacticalStyle value. This
                // holds both for a resolved ST category and for any category that fell through the
                // blocks above.
                default:
                    return new PositionStyleBlueprint
                    {
                        PositionCategory = "ST", Style = style,
                        RoleName = "Deep-Lying Forward", Duty = "Support",
                        Description = "Drops into space to link play between midfield and attack, buying time for the defense.",
                        TacticalDemandHint = "Linking forward: drops off into space, connects midfield to attacking channels.",
                        Traits = ["🧱 Drops Off Into Space", "🛡\uFE0F Links Play", "● Relieves Pressure"],
                        KeyAttributeNames = ["Strength", "Balance", "First Touch", "Work Rate", "Passing", "Decisions"]
                    };
            }
        }
    }
}
