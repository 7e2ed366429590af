/*
 * Fills the player editor's controls from raw memory for two older data layouts, and sets up the
 * tables and handlers the editor uses. RegisterAttributeMaps pairs each attribute and position
 * text box with a numeric key in three lists: scaled, direct and positions. WireAttributeSync
 * keeps text boxes that share a key equal. LoadDataFromMemoryFM23 takes header fields from _player
 * and reads two byte blocks at negative offsets from the player's base pointer through
 * _engine.Memory. LoadDataFromMemoryFM17 fills only the header fields and placeholders.
 */
using System;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class PlayerEditorView
    {
        /// <summary>
        /// First touch and passing each appear twice in _scaledAttributes, once as an outfield box
        /// and once as a goalkeeper box with the same key (373 and 358). These handlers keep each
        /// pair showing one value, so both boxes never disagree about the same key.
        /// </summary>
        private void WireAttributeSync()
        {
            // One flag is captured by both lambdas of the pair. Setting the partner's Text raises
            // the partner's TextChanged, whose handler would copy the text back and re-enter; the
            // flag turns that nested call into a no-op.
            bool syncingFirstTouch = false;
            Attr_FirstTouch.TextChanged += (s, e) =>
            {
                if (syncingFirstTouch) return;
                // The flag is set before the assignment because the partner's handler runs during
                // the assignment, not after it.
                syncingFirstTouch = true;
                Attr_GKFirstTouch.Text = Attr_FirstTouch.Text;
                syncingFirstTouch = false;
            };
            Attr_GKFirstTouch.TextChanged += (s, e) =>
            {
                if (syncingFirstTouch) return;
                syncingFirstTouch = true;
                Attr_FirstTouch.Text = Attr_GKFirstTouch.Text;
                syncingFirstTouch = false;
            };

            // Passing has its own flag, so a first-touch copy in progress never suppresses a
            // passing update.
            bool syncingPassing = false;
            Attr_Passing.TextChanged += (s, e) =>
            {
                if (syncingPassing) return;
                syncingPassing = true;
                Attr_GKPassing.Text = Attr_Passing.Text;
                syncingPassing = false;
            };
            Attr_GKPassing.TextChanged += (s, e) =>
            {
                if (syncingPassing) return;
                syncingPassing = true;
                Attr_Passing.Text = Attr_GKPassing.Text;
                syncingPassing = false;
            };

            WirePitchPositionSync();
        }

        /// <summary>
        /// Appends to the lists without clearing them first, so a second call would add every pair
        /// again. Two boxes may share a key, as with 373 and 358 below.
        /// </summary>
        private void RegisterAttributeMaps()
        {
            // Technical - scaled
            _scaledAttributes.Add((Attr_Crossing, 351));
            _scaledAttributes.Add((Attr_Dribbling, 352));
            _scaledAttributes.Add((Attr_Finishing, 353));
            // Same key as Attr_GKFirstTouch further down; WireAttributeSync keeps the two boxes
            // equal.
            _scaledAttributes.Add((Attr_FirstTouch, 373));
            _scaledAttributes.Add((Attr_Heading, 354));
            _scaledAttributes.Add((Attr_LongShots, 355));
            _scaledAttributes.Add((Attr_Marking, 356));
            _scaledAttributes.Add((Attr_Passing, 358));
            _scaledAttributes.Add((Attr_Tackling, 360));
            _scaledAttributes.Add((Attr_Technique, 374));

            // Goalkeeping - scaled
            _scaledAttributes.Add((Attr_AerialReach, 363));
            _scaledAttributes.Add((Attr_CommandOfArea, 364));
            _scaledAttributes.Add((Attr_Communication, 365));
            _scaledAttributes.Add((Attr_Eccentricity, 382));
            _scaledAttributes.Add((Attr_GKFirstTouch, 373));
            _scaledAttributes.Add((Attr_Handling, 362));
            _scaledAttributes.Add((Attr_Kicking, 366));
            _scaledAttributes.Add((Attr_OneOnOnes, 370));
            // Same key as Attr_Passing above.
            _scaledAttributes.Add((Attr_GKPassing, 358));
            _scaledAttributes.Add((Attr_Reflexes, 372));
            _scaledAttributes.Add((Attr_RushingOut, 383));
            _scaledAttributes.Add((Attr_Punching, 384));
            _scaledAttributes.Add((Attr_Throwing, 367));

            // Set pieces - scaled
            _scaledAttributes.Add((Attr_Corners, 378));
            _scaledAttributes.Add((Attr_FreeKicks, 386));
            _scaledAttributes.Add((Attr_LongThrows, 381));
            _scaledAttributes.Add((Attr_PenaltyTaking, 359));

            // Mental - scaled
            _scaledAttributes.Add((Attr_Aggression, 396));
            _scaledAttributes.Add((Attr_Anticipation, 368));
            _scaledAttributes.Add((Attr_Bravery, 394));
            _scaledAttributes.Add((Attr_Composure, 403));
            _scaledAttributes.Add((Attr_Concentration, 404));
            _scaledAttributes.Add((Attr_Decisions, 369));
            _scaledAttributes.Add((Attr_Determination, 402));
            _scaledAttributes.Add((Attr_Flair, 377));
            _scaledAttributes.Add((Attr_Leadership, 391));
            _scaledAttributes.Add((Attr_OffTheBall, 357));
            _scaledAttributes.Add((Attr_Positioning, 371));
            _scaledAttributes.Add((Attr_Teamwork, 379));
            _scaledAttributes.Add((Attr_Vision, 361));
            _scaledAttributes.Add((Attr_WorkRate, 380));

            // Physical - scaled
            _scaledAttributes.Add((Attr_Acceleration, 385));
            _scaledAttributes.Add((Attr_Agility, 397));
            _scaledAttributes.Add((Attr_Balance, 393));
            _scaledAttributes.Add((Attr_JumpingReach, 390));
            _scaledAttributes.Add((Attr_NaturalFitness, 401));
            _scaledAttributes.Add((Attr_Pace, 389));
            _scaledAttributes.Add((Attr_Stamina, 388));
            _scaledAttributes.Add((Attr_Strength, 387));

            // Hidden - scaled
            _scaledAttributes.Add((Attr_Consistency, 395));
            _scaledAttributes.Add((Attr_Dirtiness, 392));
            _scaledAttributes.Add((Attr_ImpMatches, 398));
            _scaledAttributes.Add((Attr_InjuryProneness, 399));
            _scaledAttributes.Add((Attr_Versatility, 400));

            // Feet - scaled
            _scaledAttributes.Add((Attr_LeftFoot, 375));
            _scaledAttributes.Add((Attr_RightFoot, 376));

            // Direct values (not scaled)
            _directAttributes.Add((Attr_Adaptability, 760));
            _directAttributes.Add((Attr_Ambition, 761));
            _directAttributes.Add((Attr_Loyalty, 762));
            _directAttributes.Add((Attr_Pressure, 763));
            _directAttributes.Add((Attr_Professionalism, 764));
            _directAttributes.Add((Attr_Sportsmanship, 765));
            _directAttributes.Add((Attr_Temperament, 766));
            _directAttributes.Add((Attr_Controversy, 767));

            // Positions (direct)
            _positions.Add((Pos_GK, 336));
            _positions.Add((Pos_DL, 338));
            _positions.Add((Pos_DC, 339));
            _positions.Add((Pos_DR, 340));
            _positions.Add((Pos_DM, 341));
            _positions.Add((Pos_ML, 342));
            _positions.Add((Pos_MC, 343));
            _positions.Add((Pos_MR, 344));
            _positions.Add((Pos_AML, 345));
            _positions.Add((Pos_AMC, 346));
            _positions.Add((Pos_AMR, 347));
            _positions.Add((Pos_ST, 348));
            _positions.Add((Pos_WBL, 349));
            _positions.Add((Pos_WBR, 350));
        }

        /// <summary>
        /// Clears _traitDefinitions before refilling, so repeated calls rebuild the list instead of
        /// appending. Each default trait's name, category, byte offset and bit index are copied
        /// into a PlayerTraitItem.
        /// </summary>
        private void InitializeTraitDefinitions()
        {
            _traitDefinitions.Clear();
            foreach (var t in PlayerTraitFilterItem.CreateDefaultTraitsList())
            {
                _traitDefinitions.Add(new ComboOption.PlayerTraitItem(t.Name, t.Category, t.ByteOffset, t.BitIndex));
            }
        }

        /// <summary>
        /// The header comes from the already-loaded _player. Fields this layout does not provide
        /// get fixed placeholder text. Positions and attributes are decoded from two raw reads
        /// relative to BasePointer.
        /// </summary>
        private void LoadDataFromMemoryFM23()
        {
            var basePtr = _player.BasePointer;
            var memory = _engine.Memory;

            TxtPlayerName.Text = _player.Name;

            if (TxtPlayerClubName != null)
            {
                TxtPlayerClubName.Text = !string.IsNullOrEmpty(_player.Club) ? _player.Club : "Free Agent";
            }

            // Shown as uppercase hex without padding, e.g. a pointer of 4096 becomes "0x1000".
            TxtBasePointer.Text = $"0x{_player.BasePointer.ToInt64():X}";

            TxtUniqueId.Text = _player.Uid.ToString();
            TxtCA.Text = _player.Ca.ToString();
            TxtPA.Text = _player.Pa.ToString();
            TxtAge.Text = _player.Age.ToString();

            TxtFirstName.Text = _player.FirstName;
            TxtLastName.Text = _player.LastName;
            // Falls back to the full name when no common name is set.
            TxtCommonName.Text = !string.IsNullOrEmpty(_player.CommonName) ? _player.CommonName : _player.Name;
            TxtNationality.Text = !string.IsNullOrEmpty(_player.Nationalities) ? _player.Nationalities : "-";
            TxtSecondaryNationality.Text = "None";
            // The primary nation id is reset to 0 and the secondary to 0xFFFFFFFF, matching the
            // "None" text just set. The summary is refreshed only after both ids are assigned.
            _selectedNationId = 0;
            _selectedSecondaryNationId = 0xFFFFFFFF;
            UpdateNationalitiesSummary();

            // Only an approximate date is set: January 1 of the year 2026 minus age. For example,
            // age 30 gives 1996. An age of 0 or below clears the picker.
            DpBirthDate.SelectedDate = _player.Age > 0 ? new DateTime(2026 - _player.Age, 1, 1) : (DateTime?)null;

            TxtCityOfBirth.Text = "-";
            TxtHeight.Text = "-";
            TxtCaps.Text = "0";
            TxtGoals.Text = "0";

            TxtPersonalAskingPrice.Text = _player.AskingPriceFormatted;

            // These are fixed values, not read from memory.
            TxtLeftFoot.Text = "10";
            TxtRightFoot.Text = "20";

            TxtCondition.Text = "10000";
            TxtSharpness.Text = "10000";
            TxtJadedness.Text = "0";
            TxtMorale.Text = "20";

            // Called only after the condition, sharpness, jadedness and morale boxes hold their
            // new text.
            UpdateReadiness();
            UpdateMoraleBadge();

            // POSITIONS
            var posData = memory.ReadBytes((nint)(basePtr.ToInt64() - 108), 16);
            // A null or short read leaves every position box unchanged. Only the first 13 of the
            // 16 bytes are used, and Pos_ML is not assigned here, so it keeps its earlier text.
            if (posData != null && posData.Length >= 13)
            {
                Pos_GK.Text = posData[0].ToString();
                Pos_DL.Text = posData[1].ToString();
                Pos_DC.Text = posData[2].ToString();
                Pos_DR.Text = posData[3].ToString();
                Pos_WBL.Text = posData[4].ToString();
                Pos_WBR.Text = posData[5].ToString();
                Pos_DM.Text = posData[6].ToString();
                Pos_MC.Text = posData[7].ToString();
                Pos_MR.Text = posData[8].ToString();
                Pos_AML.Text = posData[9].ToString();
                Pos_AMC.Text = posData[10].ToString();
                Pos_AMR.Text = posData[11].ToString();
                Pos_ST.Text = posData[12].ToString();

                // The goalkeeper view is ticked when the GK byte is 15 or more; e.g. 20 ticks it
                // and 14 leaves it unticked.
                ChkShowGK.IsChecked = posData[0] >= 15;
            }

            // Runs whether or not the position read succeeded, so markers may reflect earlier
            // values.
            UpdatePitchMarkers();

            // ATTRIBUTES
            var attrData = memory.ReadBytes((nint)(basePtr.ToInt64() - 93), 54);

            if (attrData != null && attrData.Length >= 54)
            {
                // Ball Skills:
                Attr_Corners.Text        = FormatAbility(attrData[0x00]);
                Attr_Crossing.Text       = FormatAbility(attrData[0x05]);
                Attr_Dribbling.Text      = FormatAbility(attrData[0x01]);
                Attr_Finishing.Text      = FormatAbility(attrData[0x02]);
                // No goalkeeper first-touch byte is read; if WireAttributeSync has run, this
                // assignment also fills Attr_GKFirstTouch through its handler.
                Attr_FirstTouch.Text     = FormatAbility(attrData[0x07]);
                Attr_FreeKicks.Text      = FormatAbility(attrData[0x33]);
                Attr_Heading.Text        = FormatAbility(attrData[0x03]);
                Attr_LongShots.Text      = FormatAbility(attrData[0x04]);
                Attr_LongThrows.Text     = FormatAbility(attrData[0x09]);
                Attr_Marking.Text        = FormatAbility(attrData[0x0B]);
                // Likewise copies into Attr_GKPassing once the sync handlers are wired.
                Attr_Passing.Text        = FormatAbility(attrData[0x08]);
                Attr_PenaltyTaking.Text  = FormatAbility(attrData[0x0D]);
                Attr_Tackling.Text       = FormatAbility(attrData[0x0C]);
                Attr_Technique.Text      = FormatAbility(attrData[0x0A]);

                // Mental (scaled):
                Attr_Aggression.Text     = FormatAbility(attrData[0x12]);
                // Anticipation's and Vision's bytes in this layout are unknown: shown as "-".
                Attr_Anticipation.Text   = "-";
                Attr_Bravery.Text        = FormatAbility(attrData[0x13]);
                Attr_Composure.Text      = FormatAbility(attrData[0x06]);
                Attr_Concentration.Text  = FormatAbility(attrData[0x16]);
                Attr_Decisions.Text      = FormatAbility(attrData[0x17]);
                Attr_Determination.Text  = FormatAbility(attrData[0x18]);
                Attr_Flair.Text          = FormatAbility(attrData[0x1B]);
                Attr_Leadership.Text     = FormatAbility(attrData[0x1C]);
                Attr_OffTheBall.Text     = FormatAbility(attrData[0x11]);
                Attr_Positioning.Text    = FormatAbility(attrData[0x1D]);
                Attr_Teamwork.Text       = FormatAbility(attrData[0x2E]);
                Attr_Vision.Text         = "-";
                Attr_WorkRate.Text       = FormatAbility(attrData[0x2F]);

                // Physical (scaled):
                Attr_Acceleration.Text   = FormatAbility(attrData[0x22]);
                Attr_Agility.Text        = FormatAbility(attrData[0x23]);
                Attr_Balance.Text        = FormatAbility(attrData[0x2A]);
                Attr_JumpingReach.Text   = FormatAbility(attrData[0x34]);
                Attr_NaturalFitness.Text = FormatAbility(attrData[0x24]);
                Attr_Pace.Text           = FormatAbility(attrData[0x26]);
                Attr_Stamina.Text        = FormatAbility(attrData[0x2C]);
                Attr_Strength.Text       = FormatAbility(attrData[0x32]);

                // Goalkeeping (scaled):
                Attr_AerialReach.Text    = FormatAbility(attrData[0x0E]);
                Attr_CommandOfArea.Text  = FormatAbility(attrData[0x0F]);
                Attr_Communication.Text  = FormatAbility(attrData[0x10]);
                Attr_Eccentricity.Text   = FormatAbility(attrData[0x14]);
                Attr_Handling.Text       = FormatAbility(attrData[0x15]);
                Attr_Kicking.Text        = FormatAbility(attrData[0x1E]);
                Attr_OneOnOnes.Text      = FormatAbility(attrData[0x1F]);
                Attr_Reflexes.Text       = FormatAbility(attrData[0x20]);
                Attr_RushingOut.Text     = FormatAbility(attrData[0x21]);
                Attr_Punching.Text       = FormatAbility(attrData[0x28]);
                Attr_Throwing.Text       = FormatAbility(attrData[0x29]);
            }
        }

        /// <summary>
        /// Reads no memory at all. Positions, attributes and the foot boxes keep their previous
        /// contents; the foot boxes are the only extra fields the FM23 loader fills.
        /// </summary>
        private void LoadDataFromMemoryFM17()
        {
            TxtPlayerName.Text = _player.Name;

            if (TxtPlayerClubName != null)
            {
                TxtPlayerClubName.Text = !string.IsNullOrEmpty(_player.Club) ? _player.Club : "Free Agent";
            }

            TxtBasePointer.Text = $"0x{_player.BasePointer.ToInt64():X}";

            TxtUniqueId.Text = _player.Uid.ToString();
            TxtCA.Text = _player.Ca.ToString();
            TxtPA.Text = _player.Pa.ToString();
            TxtAge.Text = _player.Age.ToString();

            TxtFirstName.Text = _player.FirstName;
            TxtLastName.Text = _player.LastName;
            TxtCommonName.Text = !string.IsNullOrEmpty(_player.CommonName) ? _player.CommonName : _player.Name;
            TxtNationality.Text = !string.IsNullOrEmpty(_player.Nationalities) ? _player.Nationalities : "-";
            TxtSecondaryNationality.Text = "None";
            // Same reset as the FM23 loader: secondary id 0xFFFFFFFF alongside the "None" text.
            _selectedNationId = 0;
            _selectedSecondaryNationId = 0xFFFFFFFF;
            UpdateNationalitiesSummary();

            // Same approximate rule as the FM23 loader: January 1 of 2026 minus age, or cleared
            // when age is 0 or below.
            DpBirthDate.SelectedDate = _player.Age > 0 ? new DateTime(2026 - _player.Age, 1, 1) : (DateTime?)null;

            TxtCityOfBirth.Text = "-";
            TxtHeight.Text = "-";
            TxtCaps.Text = "0";
            TxtGoals.Text = "0";
            TxtPersonalAskingPrice.Text = _player.AskingPriceFormatted;

            TxtCondition.Text = "10000";
            TxtSharpness.Text = "10000";
            TxtJadedness.Text = "0";
            TxtMorale.Text = "20";

            // As in the FM23 loader, called after the condition, sharpness, jadedness and morale
            // text is in place.
            UpdateReadiness();
            UpdateMoraleBadge();
        }
    }
}
