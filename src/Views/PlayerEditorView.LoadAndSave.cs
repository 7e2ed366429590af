/*
 * Copies one player's record from the attached game's memory into the editor's controls, and
 * writes the edited values back to the same places. LoadDataFromMemory reads from the player base
 * pointer, from a details block 648 bytes further on, and from the contract record the engine
 * resolves, then hands off to the trait, language and relationship loaders. BtnSave_Click follows
 * the same path, and writes each field only when its control holds a value that parses. Save
 * depends on state that load leaves behind: _selectedNationId, _loadedSecondaryNationality,
 * _playerLanguages, and each trait definition's IsActive and CheckBoxElement. Small helpers keep
 * the readiness, morale and homegrown badges in step with the text boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Views;

public partial class PlayerEditorView : UserControl
{
    /// <summary>Load current player values from game memory.</summary>
    public void LoadDataFromMemory()
    {
            // A zero base pointer means no player is bound, so nothing is read and every control
            // keeps whatever it showed before.
            if (_player.BasePointer == 0)
            {
                return;
            }

            // Older games lay the player out otherwise: their own loaders read them.
            if (_engine.Version == GameVersion.FM23) { LoadDataFromMemoryFM23(); return; }
            // Each version check returns right after its own loader, so none of the offsets below
            // are ever read for those versions.
            if (_engine.Version == GameVersion.FM17) { LoadDataFromMemoryFM17(); return; }

            // Fills the name, club, city, height, caps, goals, feet and asking price properties on
            // _player that the lines below copy into controls, so it has to run before them.
            _engine.HydratePlayerPersonalDetails(_player);

            nint basePtr = _player.BasePointer;
            var mem = _engine.Memory;

            // ── Basic Info ──
            TxtPlayerName.Text = _player.Name;
            if (TxtPlayerClubName != null)
            {
                // A null or empty club name is shown as "Free Agent".
                TxtPlayerClubName.Text = !string.IsNullOrEmpty(_player.Club) ? _player.Club : "Free Agent";
            }

            TxtBasePointer.Text = $"0x{_player.BasePointer:X}";
            // This box is overwritten further down with _player.Uid, so the value the user finally
            // sees comes from the player object and not from base+660.
            TxtUniqueId.Text    = mem.ReadU32(basePtr + 660).ToString();
            TxtCA.Text          = mem.ReadU16(basePtr + 612).ToString();
            TxtPA.Text          = mem.ReadU16(basePtr + 614).ToString();
            ushort birthYear = mem.ReadU16(basePtr + 786);
            // A birth year counts only inside 1960 to 2015. For example, a stored 2000 shows age
            // 26, while 0 or 2020 shows "0", which save then ignores because it writes the age
            // only when it is above zero.
            TxtAge.Text         = (birthYear >= 1960 && birthYear <= 2015) ? (2026 - birthYear).ToString() : "0";
            // Reputations are 16-bit values reinterpreted as signed, so a raw 0xFFFF displays as
            // -1, and save parses them back as signed shorts.
            TxtCurrentRep.Text  = ((short)mem.ReadU16(basePtr + 608)).ToString();
            TxtHomeRep.Text     = ((short)mem.ReadU16(basePtr + 606)).ToString();
            TxtWorldRep.Text    = ((short)mem.ReadU16(basePtr + 610)).ToString();

            byte nonEuFlags = mem.ReadU8(basePtr + 632);
            // Only bit 0x08 of the flag byte at base+632 reaches the UI. Save reads the byte again
            // and changes only that bit.
            ChkNonEuItaly.IsChecked = (nonEuFlags & 0x08) != 0;
            // The dates, nationality list, appearance bytes, traits, languages and relationships
            // are all addressed relative to this details pointer.
            nint detailsPtr = basePtr + 648;
            TxtFirstName.Text   = _player.FirstName;
            TxtLastName.Text    = _player.LastName;
            TxtCommonName.Text  = _player.CommonName;
            TxtUniqueId.Text    = _player.Uid.ToString();

            // Each tuple holds a nation id, its display name and the address of its list entry.
            // Position 0 is treated as the primary nationality and position 1 as the secondary.
            List<(uint NationId, string Name, nint EntryPtr)> nationalities = _engine.ReadAllPersonNationalities(detailsPtr);
            if (nationalities.Count > 0)
            {
                // Save writes the primary nation only when this id is non-zero, so a player with
                // no nationality entries never has one written.
                _selectedNationId = nationalities[0].NationId;
                TxtNationality.Text = $"{nationalities[0].Name}";
            }
            else
            {
                _selectedNationId = 0;
                TxtNationality.Text = "-";
            }

            if (nationalities.Count > 1)
            {
                _selectedSecondaryNationId = nationalities[1].NationId;
                _loadedSecondaryNationality = true;
                TxtSecondaryNationality.Text = $"{nationalities[1].Name}";
            }
            else
            {
                // 0xFFFFFFFF marks "no secondary". Together with _loadedSecondaryNationality it
                // lets save tell "remove the one that was loaded" apart from "there was never
                // one".
                _selectedSecondaryNationId = 0xFFFFFFFF;
                _loadedSecondaryNationality = false;
                TxtSecondaryNationality.Text = "None";
            }

            // Runs after both ids and both text boxes are set, so the summary reflects this
            // player.
            UpdateNationalitiesSummary();

            TxtCityOfBirth.Text = _player.CityOfBirth;
            // The birth date is a 32-bit game date. A null from the converter is what triggers the
            // fallback below.
            uint birthDate = mem.ReadU32(detailsPtr + 136);

            DpBirthDate.SelectedDate = FmDateHelper.ToDateTime(birthDate);

            // Safeguard: if the stored date is not usable, fall back to January 1st of the stored birth year
            if (DpBirthDate.SelectedDate == null && birthYear >= 1960 && birthYear <= 2026)
            {
                // This fallback accepts years up to 2026, while the age check above stops at 2015.
                // A stored 2020 therefore gets a 1 January date even though the age box shows 0.
                var dt = new DateTime(birthYear, 1, 1);
                DpBirthDate.SelectedDate = dt;
            }

            // A height of zero or less shows "-". Save's ushort parse rejects that text, so the
            // stored height stays as it was.
            TxtHeight.Text      = _player.Height <= 0 ? "-" : ((ushort)_player.Height).ToString();
            // Save parses caps and goals as single bytes, so a displayed value above 255 fails to
            // parse and is not written back.
            TxtCaps.Text        = ((ushort)_player.Caps).ToString();
            TxtGoals.Text       = ((ushort)_player.Goals).ToString();
            TxtPersonalAskingPrice.Text = _player.AskingPriceFormatted;
            TxtLeftFoot.Text    = _player.LeftFoot.ToString();
            TxtRightFoot.Text   = _player.RightFoot.ToString();

            // Read joined team and nation dates, preferred number, and body attributes
            uint joinedTeamDate = mem.ReadU32(detailsPtr + 284);
            // The join date and the moved-nation date are adjacent 32-bit game dates at
            // details+284 and details+288. A null from the converter leaves the picker empty, and
            // save skips it.
            DpJoinedTeam.SelectedDate = FmDateHelper.ToDateTime(joinedTeamDate);

            uint movedNationDate = mem.ReadU32(detailsPtr + 288);
            DpMovedNation.SelectedDate = FmDateHelper.ToDateTime(movedNationDate);

            // Preferred shirt number lives in the record referenced by the pointer at details+120.
            ulong pDetailsPtr = mem.ReadU64(detailsPtr + 120);
            // The pointer is trusted only inside the user-mode address range, from 0x10000 to
            // 0x7FFFFFFFFFFF. Outside it the box shows -1, and save skips the write because it
            // makes the same check.
            if (pDetailsPtr >= 0x10000 && pDetailsPtr <= 0x00007FFFFFFFFFFFUL)
            {
                // Read as a signed byte, so a stored 0xFF shows as -1 and is written back as 0xFF.
                sbyte prefNum = (sbyte)mem.ReadU8((nint)pDetailsPtr + 72);  // preferred_number at details+72
                TxtPreferredNumber.Text = prefNum.ToString();
            }
            else
            {
                TxtPreferredNumber.Text = "-1";
            }

            // Each combo gets a boxed byte. Save writes a value back only while SelectedValue is
            // still a byte, so any other value type is never written.
            CboBodyType.SelectedValue  = mem.ReadU8(basePtr + 560);       // BodyType at base+0x230
            CboEthnicity.SelectedValue = mem.ReadU8(detailsPtr + 141);    // Ethnicity (detailsPtr = basePtr+0x288)
            CboHairColour.SelectedValue = mem.ReadU8(detailsPtr + 142);   // HairColour
            CboHairLength.SelectedValue = mem.ReadU8(detailsPtr + 143);   // HairLength
            CboSkinTone.SelectedValue  = mem.ReadU8(detailsPtr + 144);    // SkinTone

            // ── Physical ──
            TxtCondition.Text   = mem.ReadU16(basePtr + 600).ToString();
            // Condition, jadedness and sharpness are adjacent 16-bit fields at base+600, +602 and
            // +604. Only jadedness is signed.
            TxtSharpness.Text   = mem.ReadU16(basePtr + 604).ToString();
            TxtJadedness.Text   = mem.ReadS16(basePtr + 602).ToString();
            byte morale = mem.ReadU8(basePtr + 620);
            TxtMorale.Text      = morale.ToString();
            // Both badge updates parse the text boxes just filled, so they must run after the
            // physical values are set.
            UpdateReadiness();
            UpdateMoraleBadge();

            // ── Contract ──
            nint contractPtr = GetContractPointer(basePtr);
            // This replaces the plain base-pointer text set earlier, so the final label shows both
            // addresses.
            TxtBasePointer.Text = $"Player: 0x{basePtr:X} | Contract: 0x{contractPtr:X}";
            if (contractPtr != nint.Zero)
            {
                uint wage = _engine.Memory.ReadU32(contractPtr + 0x20);
                // A wage of 0xFFFFFFFF or above 50,000,000 displays as 0. Save writes the box as
                // entered, so saving such a player stores 0 at contract+0x20.
                TxtWage.Text = (wage == uint.MaxValue || wage > 50000000) ? "0" : wage.ToString();

                uint lb = _engine.Memory.ReadU32(contractPtr + 0x38);
                // The same masking with a 10,000,000 ceiling. The shown 0 is likewise written back
                // as a plain 0.
                TxtLoyaltyBonus.Text = (lb == uint.MaxValue || lb > 10000000) ? "0" : lb.ToString();

                uint started = _engine.Memory.ReadU32(contractPtr + 0x44);
                DpContractStarted.SelectedDate = FmDateHelper.ToDateTime(started);

                uint expiry = _engine.Memory.ReadU32(contractPtr + 0x48);
                DpContractExpiry.SelectedDate = FmDateHelper.ToDateTime(expiry);

                uint signed = _engine.Memory.ReadU32(contractPtr + 0x4C);
                DpContractSigned.SelectedDate = FmDateHelper.ToDateTime(signed);

                var hap = (sbyte)_engine.Memory.ReadU8(contractPtr + 0x5A);
                // Happiness is a signed byte clamped for display. A raw 0x80 reads as -128 and
                // shows -100, and saving then writes -100 (0x9C).
                TxtHappiness.Text = Math.Clamp((int)hap, -100, 100).ToString();

                byte ptimeRole = _engine.Memory.ReadU8(contractPtr + 0x54);
                CboPlayingTime.SelectedValue = ptimeRole;

                byte futureRole = _engine.Memory.ReadU8(contractPtr + 0xB8);
                CboFuturePlayingTime.SelectedValue = futureRole;

                ushort futureRoleYear = _engine.Memory.ReadU16(contractPtr + 0xBC);
                // Despite the conditional, the year text is simply the stored value, and 0 stays
                // "0".
                TxtFuturePlayingTimeYear.Text = futureRoleYear > 0 ? futureRoleYear.ToString() : "0";

                byte transferOptions = _engine.Memory.ReadU8(contractPtr + 0x5E);
                TxtTransferOfferOptions.Text = transferOptions.ToString();

                uint transferActivityType = _engine.Memory.ReadU32(contractPtr + 0x228);
                // The activity is boxed as a uint here, and save writes it only when SelectedValue
                // is still a uint.
                CboTransferActivity.SelectedValue = transferActivityType;

                uint futureClubId = _engine.Memory.ReadU32(contractPtr + 0x22C);
                // 0xFFFFFFFF is shown as 0. Save's ZeroAsNone turns an entered 0 back into
                // 0xFFFFFFFF, so a round trip preserves "none".
                TxtFutureTransferClubId.Text = futureClubId == 0xFFFFFFFF ? "0" : futureClubId.ToString();

                uint transferStatus = _engine.Memory.ReadU32(contractPtr + 0x224);
                TxtFutureTransferStatus.Text = transferStatus == 0xFFFFFFFF ? "0" : transferStatus.ToString();

                var ptimeHap = (sbyte)_engine.Memory.ReadU8(contractPtr + 92);
                TxtPlayingTimeHappiness.Text = Math.Clamp((int)ptimeHap, -100, 100).ToString();

                byte squadNum = _engine.Memory.ReadU8(contractPtr + 93);
                // Squad numbers outside 1 to 99 show "-". Save's byte parse rejects "-", which
                // leaves the stored byte unchanged.
                TxtSquadNumber.Text = squadNum > 0 && squadNum <= 99 ? squadNum.ToString() : "-";

                uint agentFees = _engine.Memory.ReadU32(contractPtr + 0xAC);
                TxtAgentFees.Text = agentFees == 0xFFFFFFFF ? "0" : agentFees.ToString();

                byte transferFlags = _engine.Memory.ReadU8(contractPtr + 87);
                // Four bits of the byte at contract+87 map to checkboxes: 0x01, 0x08, 0x10 and
                // 0x20. Save preserves every other bit.
                ChkListed.IsChecked = (transferFlags & 0x01) != 0;
                ChkListedByRequest.IsChecked = (transferFlags & 0x08) != 0;
                ChkNotForSale.IsChecked = (transferFlags & 16) != 0;
                ChkSetForRelease.IsChecked = (transferFlags & 32) != 0;

                // Resets every bonus and clause box, then fills them from the player's release
                // field and the contract's bonus array.
                LoadContractBonusesAndClauses(contractPtr);
            }
            else
            {
                // Reset contract fields if no contract found
                TxtWage.Text            = "0";
                // Without a contract, every contract control is reset so values from the
                // previously shown player don't linger. These resets match the defaults the bonus
                // loader uses.
                TxtLoyaltyBonus.Text    = "0";
                DpContractStarted.SelectedDate = null;
                DpContractExpiry.SelectedDate  = null;
                DpContractSigned.SelectedDate   = null;
                TxtHappiness.Text       = "0";
                CboPlayingTime.SelectedValue = (byte)0;
                TxtPlayingTimeHappiness.Text = "0";
                TxtBonusAppearance.Text      = "0";
                TxtBonusGoal.Text            = "0";
                TxtBonusUnusedSub.Text       = "0";
                TxtBonusLandmarkGoal.Text    = "0";
                TxtLandmarkGoalsCount.Text   = "0";
                TxtReleaseClause.Text        = "0";
                TxtClauseRelegation.Text     = "0";
                CboFuturePlayingTime.SelectedValue = (byte)0;
                TxtFuturePlayingTimeYear.Text = "0";
                TxtTransferOfferOptions.Text  = "0";
                CboTransferActivity.SelectedValue = (uint)0;
                TxtFutureTransferClubId.Text = "0";
                TxtFutureTransferStatus.Text = "0";
                TxtBonusAssist.Text = "0";
                TxtSquadNumber.Text = "-";
                TxtAgentFees.Text = "0";
                TxtBonusCleanSheet.Text = "0";
                TxtRelegationWageDrop.Text = "0";
                ChkListed.IsChecked = false;
                ChkListedByRequest.IsChecked = false;
                ChkNotForSale.IsChecked = false;
                ChkSetForRelease.IsChecked = false;
            }

            // Asking price at player record offset 0x234
            uint rawLoyalty = mem.ReadU32(basePtr + 0x234);
            // Values of 0xFFFFFFFF or above 2,000,000,000 show 0. Save maps an entered 0 back to
            // 0xFFFFFFFF through ZeroAsNone.
            TxtAskingPrice.Text = (rawLoyalty == 0xFFFFFFFF || rawLoyalty > 2000000000) ? "0" : rawLoyalty.ToString();

            // ── Historical Games (Habituated Breaks) ──
            byte nationMonths = 0;
            // Both counts start at 0 and can only become 36 when a matching entry is found, so no
            // other month value is ever produced here.
            byte clubMonths = 0;

            // Player.States (Inventory) pointer at offset 0x300
            ulong invPtr = mem.ReadU64(basePtr + 0x300);
            // The lower bound here, 0x10000000000, is stricter than the 0x10000 bound used for the
            // other pointers in this method.
            if (invPtr >= 0x10000000000UL && invPtr <= 0x00007FFFFFFFFFFFUL)
            {
                ulong invStart = mem.ReadU64((nint)invPtr);
                ulong invTail = mem.ReadU64((nint)invPtr + 8);
                // The record at invPtr holds a begin/end pair of 16-byte entries. An empty or
                // reversed range, or one larger than 0x10000 bytes (4096 entries), is skipped and
                // both counts stay 0.
                if (invTail > invStart && (invTail - invStart) <= 0x10000)
                {
                    // For example, begin 0x1000 and end 0x1040 span 64 bytes, which gives 4
                    // entries read in one block.
                    int entryCount = (int)((invTail - invStart) / 16);
                    byte[]? invBytes = mem.ReadBytes((nint)invStart, entryCount * 16);
                    if (invBytes != null)
                    {
                        for (int i = 0; i < entryCount; i++)
                        {
                            int off = i * 16;
                            // Only bytes 10, 11 and 12 of each entry are inspected. The two exact
                            // combinations below are the only ones that set a count.
                            byte stateId = invBytes[off + 10];
                            byte classId = invBytes[off + 11];
                            byte reg = invBytes[off + 12];

                            // Later matches set the same value again, so duplicate entries change
                            // nothing.
                            if (classId == 0x48 && stateId == 0x01 && reg == 0x01)
                            {
                                clubMonths = 36;
                            }
                            else if (classId == 0x46 && stateId == 0x08 && reg == 0x01)
                            {
                                nationMonths = 36;
                            }
                        }
                    }
                }
            }

            TxtNationHGMonths.Text = nationMonths.ToString();
            TxtClubHGMonths.Text = clubMonths.ToString();
            // The badges are driven by the two values just computed, not by parsing the text
            // boxes.
            UpdateHGBadges(nationMonths, clubMonths);

            // ── Technical Attributes ──
            // Scaled attributes are stored as value*5.
            foreach (var (tb, rawOff) in _scaledAttributes)
            {
                // Round trip: a shown 10 saves as 50 and reloads as 10. A raw 47 shows 10, and
                // saving writes 50, so values that are not multiples of 5 get normalised. Any raw
                // value above 100 shows 20.
                byte raw   = mem.ReadU8(basePtr + rawOff);
                // (raw + 4) / 5 rounds up (stored 1 → displays 1).
                int  shown = raw == 0 ? 1 : Math.Clamp((raw + 4) / 5, 1, 20);
                tb.Text = shown.ToString();
            }

            // Directly stored attributes are displayed as-is.
            foreach (var (tb, rawOff) in _directAttributes)
                tb.Text = mem.ReadU8(basePtr + rawOff).ToString();

            // Positions still load from player base.
            foreach (var (tb, rawOff) in _positions)
            {
                // Position ratings are stored and shown unscaled. Save writes them back as bytes.
                byte raw = mem.ReadU8(basePtr + rawOff);
                tb.Text = raw.ToString();
            }
            // The pitch markers are drawn from the position boxes just filled, so this call must
            // follow the loop.
            UpdatePitchMarkers();

            byte peakPos = mem.ReadU8(basePtr + 336);
            // A byte of 15 or more at base+336 ticks the box. That raises ChkShowGK_Changed, which
            // swaps the visible attribute panel.
            ChkShowGK.IsChecked = (peakPos >= 15);

            // ── Traits ──
            LoadPlayerTraitsFromMemory(detailsPtr);

            // ── Languages ──
            LoadSpokenLanguages(detailsPtr);

            // ── Relationships ──
            LoadPlayerRelationshipsFromMemory(detailsPtr);

            // Refresh Freezer status
            UpdateFreezeVisuals(_engine.Freezer.IsFrozen((ulong)_player.BasePointer));
    }

    /// <summary>
    /// Checked shows the goalkeeping panel and hides the technical one. An indeterminate (null)
    /// state counts as unchecked.
    /// </summary>
    private void ChkShowGK_Changed(object sender, RoutedEventArgs e)
    {
            bool isGk = ChkShowGK.IsChecked == true;
            PanelTechnical.Visibility = isGk ? Visibility.Collapsed : Visibility.Visible;
            PanelGoalkeeping.Visibility = isGk ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Load traits from person+192, falling back to the linked details record when that mask is empty.</summary>
    private void LoadPlayerTraitsFromMemory(nint personPtr)
    {
            // The definitions are built on the first load only. After that the same objects are
            // reused, and their IsActive and CheckBoxElement are overwritten for each player
            // below.
            if (_traitDefinitions.Count == 0) InitializeTraitDefinitions();

            // The caller passes the details pointer, so "person+192" here is base+648+192.
            var mem = _engine.Memory;

            // Read 64-bit trait mask from person+192 (first priority)
            byte[]? fromBase = mem.ReadBytes(personPtr + 192, 8);

            // Pointer to the details record at person+112 (its +192 mask is the second priority)
            ulong pDetailsPtr = mem.ReadU64(personPtr + 112);

            // The mask at personPtr+192 is kept unless it is unreadable or all zero. In that case
            // the mask in the linked record is used instead, for example when that record's byte 0
            // is 0x04.
            byte[]? canonicalBytes = fromBase;
            // The linked pointer gets the same user-range check used elsewhere. Outside it, only
            // the first mask is considered.
            if (pDetailsPtr >= 0x10000 && pDetailsPtr <= 0x00007FFFFFFFFFFFUL)
            {
                    byte[]? fromDetails = mem.ReadBytes((nint)pDetailsPtr + 192, 8);
                    if (fromDetails != null)
                    {
                        if (canonicalBytes == null || canonicalBytes.All(b => b == 0))
                        {
                            canonicalBytes = fromDetails;
                        }
                    }
            }

            // Clear existing traits containers
            MovementTraitsContainer.Children.Clear();
            // All five containers are cleared so that loading another player doesn't stack a
            // second set of checkboxes.
            PassingTraitsContainer.Children.Clear();
            ShootingTraitsContainer.Children.Clear();
            DribblingTraitsContainer.Children.Clear();
            DefendingTraitsContainer.Children.Clear();

            foreach (var trait in _traitDefinitions)
            {
                    bool isActive = false;
                    // With no usable mask, or a ByteOffset past its end, the trait simply stays
                    // inactive.
                    if (canonicalBytes != null && canonicalBytes.Length >= 8 && trait.ByteOffset < canonicalBytes.Length)
                    {
                        // For example, ByteOffset 1 and BitIndex 3 are active when byte 1 has bit
                        // 0x08 set.
                        isActive = (canonicalBytes[trait.ByteOffset] & (1 << trait.BitIndex)) != 0;
                    }
                    // IsActive is what save reads. The two handlers below keep it in sync with the
                    // checkbox afterwards.
                    trait.IsActive = isActive;

                    var cb = new CheckBox
                    {
                        Content = trait.Name,
                        IsChecked = isActive,
                        Tag = trait,
                        FontSize = 12,
                        FontWeight = FontWeights.SemiBold,
                        Margin = new Thickness(6, 4, 6, 4),
                        Cursor = System.Windows.Input.Cursors.Hand
                    };
                    cb.SetResourceReference(Control.ForegroundProperty, "TextPrimary");
                    cb.Checked += (s, e) => trait.IsActive = true;
                    cb.Unchecked += (s, e) => trait.IsActive = false;
                    // The filter and the select-all/clear-all buttons find each trait's checkbox
                    // through this reference.
                    trait.CheckBoxElement = cb;

                    // A category not listed falls into the movement container, so every trait
                    // still gets shown.
                    switch (trait.Category)
                    {
                            case "Movement & Positioning":
                                MovementTraitsContainer.Children.Add(cb);
                                break;
                            case "Passing & Technique":
                                PassingTraitsContainer.Children.Add(cb);
                                break;
                            case "Shooting & Finishing":
                                ShootingTraitsContainer.Children.Add(cb);
                                break;
                            case "Dribbling & Skill":
                                DribblingTraitsContainer.Children.Add(cb);
                                break;
                            case "Defending & Mentality":
                                DefendingTraitsContainer.Children.Add(cb);
                                break;
                            default:
                                MovementTraitsContainer.Children.Add(cb);
                                break;
                    }
            }
    }

    private void TxtPlayerTraitsFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
            // Null text is treated as empty, and an empty query makes every trait visible again.
            string query = TxtPlayerTraitsFilter.Text?.Trim() ?? string.Empty;
            foreach (var trait in _traitDefinitions)
            {
                    if (trait.CheckBoxElement == null) continue;
                    if (string.IsNullOrEmpty(query))
                    {
                        trait.CheckBoxElement.Visibility = Visibility.Visible;
                        continue;
                    }
                    // This is a case-insensitive substring match, so "run" matches any trait name
                    // containing "Run".
                    bool match = trait.Name.Contains(query, StringComparison.OrdinalIgnoreCase);
                    trait.CheckBoxElement.Visibility = match ? Visibility.Visible : Visibility.Collapsed;
            }
    }

    private void BtnSelectAllTraits_Click(object sender, RoutedEventArgs e)
    {
            foreach (var trait in _traitDefinitions)
            {
                    // Traits hidden by the filter are left alone, so select-all acts only on what
                    // the user can see. Setting IsChecked also raises Checked, which sets IsActive
                    // again.
                    if (trait.CheckBoxElement == null || trait.CheckBoxElement.Visibility == Visibility.Visible)
                    {
                        trait.IsActive = true;
                        if (trait.CheckBoxElement != null) trait.CheckBoxElement.IsChecked = true;
                    }
            }
    }

    private void BtnClearAllTraits_Click(object sender, RoutedEventArgs e)
    {
            foreach (var trait in _traitDefinitions)
            {
                    // Mirrors select-all: only visible traits, or traits with no checkbox, are
                    // cleared.
                    if (trait.CheckBoxElement == null || trait.CheckBoxElement.Visibility == Visibility.Visible)
                    {
                        trait.IsActive = false;
                        if (trait.CheckBoxElement != null) trait.CheckBoxElement.IsChecked = false;
                    }
            }
    }

    /// <summary>Write checked traits back to person+192 and, when linked, the details record.</summary>
    private void SavePlayerTraitsToMemory(nint personPtr)
    {
            // Called with the details pointer. The result is merged into a single 8-byte mask that
            // is written to both locations.
            var mem = _engine.Memory;

            // Start from details+192 when available, otherwise from person+192
            ulong pDetailsPtr = mem.ReadU64(personPtr + 112);
            // If the first read fails, the merge starts from eight zero bytes.
            byte[] traitBytes = mem.ReadBytes(personPtr + 192, 8) ?? new byte[8];

            // Unlike load, a readable linked mask is used as the starting point here. Its bits
            // that no definition covers are carried over unchanged into both writes.
            if (pDetailsPtr >= 0x10000 && pDetailsPtr <= 0x00007FFFFFFFFFFFUL)
            {
                    byte[]? fromDetails = mem.ReadBytes((nint)pDetailsPtr + 192, 8);
                    if (fromDetails != null)
                    {
                        traitBytes = fromDetails;
                    }
            }

            foreach (var trait in _traitDefinitions)
            {
                    if (trait.IsActive)
                    {
                        // The mask is indexed directly, so each ByteOffset must fall inside its
                        // eight bytes.
                        traitBytes[trait.ByteOffset] |= (byte)(1 << trait.BitIndex);
                    }
                    else
                    {
                        // Clears one bit. For example, BitIndex 3 ANDs the byte with 0xF7.
                        traitBytes[trait.ByteOffset] &= (byte)~(1 << trait.BitIndex);
                    }
            }

            // Write back to both person+192 and (if valid) details+192
            mem.WriteBytes(personPtr + 192, traitBytes);
            // When the linked pointer is valid, the same merged mask goes there too, so both
            // copies agree after save.
            if (pDetailsPtr >= 0x10000 && pDetailsPtr <= 0x00007FFFFFFFFFFFUL)
            {
                mem.WriteBytes((nint)pDetailsPtr + 192, traitBytes);
            }
    }

    // =====================================================================

    private void UpdateReadiness()
    {
            // The readiness label updates only when all three boxes parse. Otherwise it keeps its
            // previous text and colour.
            if (ushort.TryParse(TxtCondition.Text, out ushort cond) &&
                ushort.TryParse(TxtSharpness.Text, out ushort sharp) &&
                short.TryParse(TxtJadedness.Text, out short jad))
            {
                // Condition and sharpness are scaled by 10,000 and jadedness by 5,000. Negative
                // jadedness counts as zero.
                double nCond = cond / 10000.0;
                double nSharp = sharp / 10000.0;
                double nJad = Math.Max(0, jad / 5000.0);

                // Example: condition 9000, sharpness 8000 and jadedness 500 give 0.54 + 0.32 -
                // 0.10 = 0.76, which shows 76.0%.
                double readiness = Math.Clamp(((nCond * 0.6) + (nSharp * 0.4) - nJad) * 100.0, 0, 100);
                TxtReadiness.Text = $"{readiness:F1}%";
                // At 85 or above the text is green, at 70 or above amber, and below that red. The
                // 76.0% example is therefore amber.
                TxtReadiness.Foreground = readiness >= 85.0
                    ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#00B894")! // Competition green
                    : readiness >= 70.0
                        ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FDCB6E")! // Warning amber
                        : (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#D63031")!; // Brand Red
            }
    }

    private void UpdateMoraleBadge()
    {
            // Unparsable morale text leaves both the label and its colour unchanged.
            if (byte.TryParse(TxtMorale.Text, out byte morale))
            {
                // The first band whose bound the value reaches wins. For example, 12 reads "Good"
                // and 2 reads "Very Poor".
                TxtMoraleLabel.Text = morale switch
                {
                    >= 17 => "Superb",
                    >= 14 => "Very Good",
                    >= 11 => "Good",
                    >= 8  => "Fairly Good",
                    >= 5  => "Okay",
                    >= 3  => "Poor",
                    _     => "Very Poor"
                };
                // The colour bands don't follow the label bands: a morale of 8 reads "Fairly Good"
                // but is coloured amber.
                TxtMoraleLabel.Foreground = morale >= 11
                    ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#00B894")! // Green
                    : morale >= 5
                        ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FDCB6E")! // Amber
                        : (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#D63031")!; // Red
            }
    }

    private void UpdateHGBadges(byte natMonths, byte clubMonths)
    {
            // Each badge is updated only if its label exists.
            if (LblHGNationBadge != null)
            {
                // Since the loader passes only 0 or 36, the text is either the qualified message
                // or "0/36m".
                LblHGNationBadge.Text = natMonths >= 36 ? "✓ Qualified (Nation)" : $"✗ Ineligible ({natMonths}/36m)";
                LblHGNationBadge.Foreground = natMonths >= 36
                    ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#00B894")! // Green
                    : (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FDCB6E")!; // Amber
            }
            if (LblHGClubBadge != null)
            {
                LblHGClubBadge.Text = clubMonths >= 36 ? "✓ Qualified (Club)" : $"✗ Ineligible ({clubMonths}/36m)";
                LblHGClubBadge.Foreground = clubMonths >= 36
                    ? (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#00B894")! // Green
                    : (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#FDCB6E")!; // Amber
            }
    }

    private void LoadContractBonusesAndClauses(nint contractPtr)
    {
            // Every box is reset first, so a bonus type missing from the array shows 0 and not the
            // previous player's value.
            var mem = _engine.Memory;

            // Reset defaults first
            TxtBonusAppearance.Text = "0";
            TxtBonusGoal.Text = "0";
            TxtBonusAssist.Text = "0";
            TxtBonusCleanSheet.Text = "0";
            TxtBonusUnusedSub.Text = "0";
            TxtBonusLandmarkGoal.Text = "0";
            TxtLandmarkGoalsCount.Text = "0";
            TxtReleaseClause.Text = "0";
            TxtClauseRelegation.Text = "0";
            TxtRelegationWageDrop.Text = "0";

            nint basePtr = _player.BasePointer;
            // The release clause is first taken from base+0x244. A type-0 entry in the bonus array
            // overrides it further down.
            uint rel = mem.ReadU32(basePtr + 0x244);
            if (rel != uint.MaxValue && rel <= 2000000000)
            {
                TxtReleaseClause.Text = rel.ToString();
            }

            // Read contract bonuses and clauses from the bonuses array (contractPtr+0x68)
            ulong bonusesStart = mem.ReadU64(contractPtr + 104); // bonuses.begin
            ulong bonusesEnd = mem.ReadU64(contractPtr + 104 + 8); // bonuses.end

            // The begin/end pair at contract+104 spans 8-byte entries. The range is used only when
            // begin is at least 0x10000000000, the range is not reversed, and the span is at most
            // 0x2000 bytes (1024 entries).
            if (bonusesStart >= 0x10000000000UL && bonusesEnd >= bonusesStart && (bonusesEnd - bonusesStart) <= 0x2000)
            {
                // Integer division drops any trailing partial entry. For example, a 20-byte span
                // yields 2 entries.
                int count = (int)((bonusesEnd - bonusesStart) / 8);
                byte[]? bonusBytes = mem.ReadBytes((nint)bonusesStart, count * 8);
                if (bonusBytes != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        int off = i * 8;
                        // Each entry holds a 32-bit amount at offset 0, a 16-bit extra at offset
                        // 4, and the 16-bit type at offset 6.
                        uint value = BitConverter.ToUInt32(bonusBytes, off);
                        ushort value16 = BitConverter.ToUInt16(bonusBytes, off + 4);
                        ushort bonusType = BitConverter.ToUInt16(bonusBytes, off + 6);

                        // Unlisted types are ignored. If a type appears twice, the later entry's
                        // value is the one shown.
                        switch (bonusType)
                        {
                                case 32: // Appearance bonus
                                    TxtBonusAppearance.Text = value.ToString();
                                    break;
                                case 33: // Goal bonus
                                    TxtBonusGoal.Text = value.ToString();
                                    break;
                                case 39: // Assist bonus
                                    TxtBonusAssist.Text = value.ToString();
                                    break;
                                case 34: // Clean sheet bonus
                                    TxtBonusCleanSheet.Text = value.ToString();
                                    break;
                                case 38: // Sub not used bonus
                                    TxtBonusUnusedSub.Text = value.ToString();
                                    break;
                                case 10: // Landmark goal bonus
                                    TxtBonusLandmarkGoal.Text = value.ToString();
                                    // A count of 0xFFFF is shown as 10.
                                    TxtLandmarkGoalsCount.Text = value16 != 0xFFFF ? value16.ToString() : "10";
                                    break;
                                case 0: // Release clause
                                    TxtReleaseClause.Text = value.ToString();
                                    break;
                                case 1: // Clause relegation
                                    TxtClauseRelegation.Text = value.ToString();
                                    break;
                                case 5: // Wage drop for relegation
                                    // The relegation wage drop uses the 16-bit field, not the
                                    // 32-bit amount.
                                    TxtRelegationWageDrop.Text = value16.ToString();
                                    break;
                        }
                    }
                }
            }
    }

    private void SaveContractBonusesAndClauses(nint contractPtr)
    {
            var mem = _engine.Memory;

            nint basePtr = _player.BasePointer;
            // Parse user inputs
            _ = uint.TryParse(TxtBonusAppearance.Text.Replace(",", "").Trim(), out uint appBonus);
            _ = uint.TryParse(TxtBonusGoal.Text.Replace(",", "").Trim(), out uint goalBonus);
            _ = uint.TryParse(TxtBonusAssist.Text.Replace(",", "").Trim(), out uint assistBonus);
            _ = uint.TryParse(TxtBonusUnusedSub.Text.Replace(",", "").Trim(), out uint subBonus);
            _ = uint.TryParse(TxtBonusLandmarkGoal.Text.Replace(",", "").Trim(), out uint landmarkBonus);
            _ = ushort.TryParse(TxtLandmarkGoalsCount.Text.Trim(), out ushort landmarkCount);
            _ = uint.TryParse(TxtBonusCleanSheet.Text.Replace(",", "").Trim(), out uint csBonus);
            _ = uint.TryParse(TxtReleaseClause.Text.Replace(",", "").Trim(), out uint releaseClause);
            _ = uint.TryParse(TxtClauseRelegation.Text.Replace(",", "").Trim(), out uint relegationClause);
            _ = uint.TryParse(TxtRelegationWageDrop.Text.Replace(",", "").Trim(), out uint wageDrop);

            // At base+0x244 a 0 becomes 0xFFFFFFFF. The type-0 entry below receives the raw value,
            // so there it is stored as 0.
            mem.WriteU32(basePtr + 0x244, releaseClause == 0 ? uint.MaxValue : releaseClause);

            // Iterate and Update bonuses array in memory (contractPtr+0x68)
            ulong bonusesStart = mem.ReadU64(contractPtr + 104);
            ulong bonusesEnd = mem.ReadU64(contractPtr + 104 + 8);

            // The bounds match the load. Only entries already in the array are updated, so a bonus
            // type the contract lacks is never added.
            if (bonusesStart >= 0x10000000000UL && bonusesEnd >= bonusesStart && (bonusesEnd - bonusesStart) <= 0x2000)
            {
                int count = (int)((bonusesEnd - bonusesStart) / 8);
                for (int i = 0; i < count; i++)
                {
                    // Each entry is read and written in place in game memory. There is no local
                    // copy.
                    nint entryPtr = (nint)(bonusesStart + (ulong)i * 8);
                    ushort bonusType = mem.ReadU16(entryPtr + 6);

                    switch (bonusType)
                    {
                            case 32:
                                mem.WriteU32(entryPtr, appBonus);
                                break;
                            case 33:
                                mem.WriteU32(entryPtr, goalBonus);
                                break;
                            case 39:
                                mem.WriteU32(entryPtr, assistBonus);
                                break;
                            case 34:
                                mem.WriteU32(entryPtr, csBonus);
                                break;
                            case 38:
                                mem.WriteU32(entryPtr, subBonus);
                                break;
                            case 10:
                                mem.WriteU32(entryPtr, landmarkBonus);
                                // A landmark count of 0, or one that failed to parse, keeps the
                                // stored count.
                                if (landmarkCount > 0) mem.WriteU16(entryPtr + 4, landmarkCount);
                                break;
                            case 0:
                                mem.WriteU32(entryPtr, releaseClause);
                                break;
                            case 1:
                                mem.WriteU32(entryPtr, relegationClause);
                                break;
                            case 5:
                                // The drop is truncated to 16 bits. For example, 70000 is stored
                                // as 4464.
                                mem.WriteU16(entryPtr + 4, (ushort)wageDrop);
                                break;
                    }
                }
            }
    }

    /// <summary>The player's contract record, resolved as the club editor resolves it.</summary>
    private nint GetContractPointer(nint basePtr) => _engine.ResolvePlayerContract(basePtr, _player.StructShift);

    /// <summary>
    /// The list is cleared before the attach check, so when detached it stays empty and save writes
    /// no languages.
    /// </summary>
    private void LoadSpokenLanguages(nint detailsPtr)
    {
            _playerLanguages.Clear();
            if (!_engine.IsAttached) return;

            foreach (var lang in _engine.ReadSpokenLanguages(detailsPtr))
            {
                _playerLanguages.Add(lang);
            }
    }

    private void UpdateFreezeVisuals(bool isFrozen)
    {
            // Only the badge's visibility changes here.
            BadgeFrozen.Visibility = isFrozen ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Writes every editable field back to the place LoadDataFromMemory read it from.
    /// </summary>
    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
            // Unlike load, save also requires the engine to be attached.
            if (_player.BasePointer == 0 || !_engine.IsAttached) return;
            // These offsets are the current game's; the older games' loaders read elsewhere.
            if (_engine.Version == GameVersion.FM23 || _engine.Version == GameVersion.FM17)
            {
                // These versions load through their own readers but are never written.
                MessageBox.Show("Saving a player isn't possible for this game version.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            nint basePtr = _player.BasePointer;
            // This matches the details offset the load used, so every details-relative write lands
            // where it was read.
            nint detailsPtr = basePtr + 648;
            // Names, city, caps and goals were read by HydratePlayerPersonalDetails through the
            // shifted block.
            nint shiftedBase = basePtr + _player.StructShift;
            var mem = _engine.Memory;

            // ── Basic Info ──
            if (ushort.TryParse(TxtCA.Text, out ushort ca)) mem.WriteU16(basePtr + 612, ca);
            // Like CA above, any box that fails to parse leaves its field untouched. Reputations
            // are parsed as signed shorts, matching the signed display.
            if (ushort.TryParse(TxtPA.Text, out ushort pa)) mem.WriteU16(basePtr + 614, pa);
            if (short.TryParse(TxtCurrentRep.Text, out short curRep)) mem.WriteS16(basePtr + 608, curRep);
            if (short.TryParse(TxtHomeRep.Text, out short homeRep)) mem.WriteS16(basePtr + 606, homeRep);
            if (short.TryParse(TxtWorldRep.Text, out short worldRep)) mem.WriteS16(basePtr + 610, worldRep);

            // This read-modify-write changes only bit 0x08 and keeps the byte's other seven bits.
            byte nonEuFlags = mem.ReadU8(basePtr + 632);
            if (ChkNonEuItaly.IsChecked == true) nonEuFlags |= 0x08;
            else nonEuFlags &= unchecked((byte)~0x08);
            mem.WriteU8(basePtr + 632, nonEuFlags);

            // The name strings are reached through pointers stored at shiftedBase+728, +736 and
            // +712. The raw pointer value is passed on as read.
            mem.WriteSubObjectString(mem.ReadU64(shiftedBase + 728), TxtFirstName.Text);
            mem.WriteSubObjectString(mem.ReadU64(shiftedBase + 736), TxtLastName.Text);
            mem.WriteSubObjectString(mem.ReadU64(shiftedBase + 712), TxtCommonName.Text);

            // Nationalities and city the same way StaffEditorView.BtnSave_Click writes them.
            if (_selectedNationId > 0)
            {
                // The primary nation is written as an entity pointer at details+104, and only when
                // the lookup returns a user-range address.
                ulong nationEntity = _engine.FindNationEntityPointer((uint)_selectedNationId);
                if (nationEntity >= 0x10000 && nationEntity <= 0x7FFFFFFFFFFF)
                    mem.WriteU64(detailsPtr + 104, nationEntity);
            }
            // The id 0xFFFFFFFF removes the secondary nationality the load found.
            if (_selectedSecondaryNationId > 0 && (_selectedSecondaryNationId != 0xFFFFFFFFUL || _loadedSecondaryNationality))
            {
                if (_engine.SaveSecondaryNationality(detailsPtr, (uint)_selectedSecondaryNationId))
                    _loadedSecondaryNationality = _selectedSecondaryNationId != 0xFFFFFFFFUL;
            }
            // _selectedCityId is not set here. The city pointer goes to shiftedBase+776, and only
            // for a user-range address.
            if (_selectedCityId > 0)
            {
                ulong cityEntity = _engine.FindCityEntityPointer((uint)_selectedCityId);
                if (cityEntity >= 0x10000 && cityEntity <= 0x7FFFFFFFFFFF)
                    mem.WriteU64(shiftedBase + 648 + 128, cityEntity);
            }

            // The birth year (+786) is the high half of the birth date (details +136), so the age
            // box is written after the date; picking a date sets the age box to match.
            if (DpBirthDate.SelectedDate.HasValue) mem.WriteU32(detailsPtr + 136, FmDateHelper.ToFmDate(DpBirthDate.SelectedDate.Value));
            // This runs after the date write, so the age box decides the year. For example, age 26
            // writes 2000. An age of 0 or unparsable text keeps the year from the date.
            if (int.TryParse(TxtAge.Text, out int age) && age > 0) mem.WriteU16(basePtr + 786, (ushort)(2026 - age));
            // Height is written at base+558.
            if (ushort.TryParse(TxtHeight.Text, out ushort height)) mem.WriteU16(basePtr + 558, height);
            // Caps and goals are written as single bytes through the shifted block, at
            // shiftedBase+956 and +958.
            if (byte.TryParse(TxtCaps.Text, out byte caps)) mem.WriteU8(shiftedBase + 648 + 308, caps);
            if (byte.TryParse(TxtGoals.Text, out byte goals)) mem.WriteU8(shiftedBase + 648 + 310, goals);
            if (DpJoinedTeam.SelectedDate.HasValue) mem.WriteU32(detailsPtr + 284, FmDateHelper.ToFmDate(DpJoinedTeam.SelectedDate.Value));
            if (DpMovedNation.SelectedDate.HasValue) mem.WriteU32(detailsPtr + 288, FmDateHelper.ToFmDate(DpMovedNation.SelectedDate.Value));

            // Written only when the linked pointer is valid and the text fits a signed byte. -1 is
            // stored as 0xFF.
            ulong pDetailsPtr = mem.ReadU64(detailsPtr + 120);
            if (pDetailsPtr >= 0x10000 && pDetailsPtr <= 0x00007FFFFFFFFFFFUL && sbyte.TryParse(TxtPreferredNumber.Text, out sbyte prefNum))
            {
                mem.WriteU8((nint)pDetailsPtr + 72, (byte)prefNum);
            }

            // Each appearance byte is written only when its combo still holds a boxed byte.
            if (CboBodyType.SelectedValue is byte bodyType) mem.WriteU8(basePtr + 560, bodyType);
            if (CboEthnicity.SelectedValue is byte ethnicity) mem.WriteU8(detailsPtr + 141, ethnicity);
            if (CboHairColour.SelectedValue is byte hairColour) mem.WriteU8(detailsPtr + 142, hairColour);
            if (CboHairLength.SelectedValue is byte hairLength) mem.WriteU8(detailsPtr + 143, hairLength);
            if (CboSkinTone.SelectedValue is byte skinTone) mem.WriteU8(detailsPtr + 144, skinTone);

            // ── Physical ──
            if (ushort.TryParse(TxtCondition.Text, out ushort cond)) mem.WriteU16(basePtr + 600, cond);
            if (ushort.TryParse(TxtSharpness.Text, out ushort sharp)) mem.WriteU16(basePtr + 604, sharp);
            if (short.TryParse(TxtJadedness.Text, out short jad)) mem.WriteS16(basePtr + 602, jad);
            // Morale parses as a byte, so 0 to 255 is written unchanged and the badge bands are
            // not enforced.
            if (byte.TryParse(TxtMorale.Text, out byte morale)) mem.WriteU8(basePtr + 620, morale);

            // ── Contract ──
            // The load shows 0xFFFFFFFF as 0; like the release clause, an entered 0 goes back as
            // 0xFFFFFFFF.
            static uint ZeroAsNone(uint v) => v == 0 ? uint.MaxValue : v;
            // The contract is resolved again here, not reused from load, so a zero result skips
            // every contract write.
            nint contractPtr = GetContractPointer(basePtr);
            if (contractPtr != nint.Zero)
            {
                // Wage and loyalty bonus are written exactly as entered, with no ZeroAsNone
                // mapping.
                if (uint.TryParse(TxtWage.Text.Replace(",", "").Trim(), out uint wage)) mem.WriteU32(contractPtr + 0x20, wage);
                if (uint.TryParse(TxtLoyaltyBonus.Text.Replace(",", "").Trim(), out uint lb)) mem.WriteU32(contractPtr + 0x38, lb);
                if (DpContractStarted.SelectedDate.HasValue) mem.WriteU32(contractPtr + 0x44, FmDateHelper.ToFmDate(DpContractStarted.SelectedDate.Value));
                if (DpContractExpiry.SelectedDate.HasValue) mem.WriteU32(contractPtr + 0x48, FmDateHelper.ToFmDate(DpContractExpiry.SelectedDate.Value));
                if (DpContractSigned.SelectedDate.HasValue) mem.WriteU32(contractPtr + 0x4C, FmDateHelper.ToFmDate(DpContractSigned.SelectedDate.Value));
                // Happiness must fit -128 to 127, so "150" fails to parse and is skipped. -100 is
                // stored as 0x9C.
                if (sbyte.TryParse(TxtHappiness.Text, out sbyte hap)) mem.WriteU8(contractPtr + 0x5A, (byte)hap);
                if (CboPlayingTime.SelectedValue is byte ptimeRole) mem.WriteU8(contractPtr + 0x54, ptimeRole);
                if (CboFuturePlayingTime.SelectedValue is byte futureRole) mem.WriteU8(contractPtr + 0xB8, futureRole);
                if (ushort.TryParse(TxtFuturePlayingTimeYear.Text, out ushort futureYear)) mem.WriteU16(contractPtr + 0xBC, futureYear);
                if (byte.TryParse(TxtTransferOfferOptions.Text, out byte transferOptions)) mem.WriteU8(contractPtr + 0x5E, transferOptions);
                if (CboTransferActivity.SelectedValue is uint activity) mem.WriteU32(contractPtr + 0x228, activity);
                // ZeroAsNone makes an entered 0 go back as 0xFFFFFFFF, which the loader displays
                // as 0 again.
                if (uint.TryParse(TxtFutureTransferClubId.Text, out uint futureClubId)) mem.WriteU32(contractPtr + 0x22C, ZeroAsNone(futureClubId));
                if (uint.TryParse(TxtFutureTransferStatus.Text, out uint transferStatus)) mem.WriteU32(contractPtr + 0x224, ZeroAsNone(transferStatus));
                if (sbyte.TryParse(TxtPlayingTimeHappiness.Text, out sbyte ptimeHap)) mem.WriteU8(contractPtr + 92, (byte)ptimeHap);
                // "-" from the loader fails to parse, so a squad number outside 1 to 99 is left as
                // it was.
                if (byte.TryParse(TxtSquadNumber.Text, out byte squadNum)) mem.WriteU8(contractPtr + 93, squadNum);
                if (uint.TryParse(TxtAgentFees.Text.Replace(",", "").Trim(), out uint agentFees)) mem.WriteU32(contractPtr + 0xAC, ZeroAsNone(agentFees));

                // Only the four shown bits change; the others are kept.
                byte transferFlags = mem.ReadU8(contractPtr + 87);
                // The AND mask is 0xC6, which clears exactly the four checkbox bits before they
                // are set again.
                transferFlags &= unchecked((byte)~(0x01 | 0x08 | 0x10 | 0x20));
                if (ChkListed.IsChecked == true) transferFlags |= 0x01;
                if (ChkListedByRequest.IsChecked == true) transferFlags |= 0x08;
                if (ChkNotForSale.IsChecked == true) transferFlags |= 0x10;
                if (ChkSetForRelease.IsChecked == true) transferFlags |= 0x20;
                mem.WriteU8(contractPtr + 87, transferFlags);

                // Runs only with a resolved contract. It also writes the release clause at
                // base+0x244.
                SaveContractBonusesAndClauses(contractPtr);
            }

            // The asking price is written outside the contract block, so it is saved even when no
            // contract was found.
            if (uint.TryParse(TxtAskingPrice.Text.Replace(",", "").Trim(), out uint askingPrice)) mem.WriteU32(basePtr + 0x234, ZeroAsNone(askingPrice));

            // ── Attributes and positions ──
            foreach (var (tb, rawOff) in _scaledAttributes)
            {
                // Shown 1-20, stored value*5.
                if (byte.TryParse(tb.Text, out byte shown)) mem.WriteU8(basePtr + rawOff, (byte)(Math.Clamp((int)shown, 1, 20) * 5));
            }
            // Direct attributes and positions are written back byte for byte, with no scaling or
            // clamping.
            foreach (var (tb, rawOff) in _directAttributes)
            {
                if (byte.TryParse(tb.Text, out byte v)) mem.WriteU8(basePtr + rawOff, v);
            }
            foreach (var (tb, rawOff) in _positions)
            {
                if (byte.TryParse(tb.Text, out byte v)) mem.WriteU8(basePtr + rawOff, v);
            }

            // Merges the checked traits into the details mask and its linked copy.
            SavePlayerTraitsToMemory(detailsPtr);

            // Each language is written to the entry address captured when the languages were
            // loaded.
            foreach (var lang in _playerLanguages)
            {
                _engine.SaveSpokenLanguage(lang.EntryAddress, lang.Proficiency);
            }

            SavePlayerRelationshipsToMemory(detailsPtr);

            // No write result is inspected here, so unsaved-change tracking is cleared and the
            // success message shows whenever this point is reached.
            ClearUnsavedChanges();
            MessageBox.Show("Player changes saved successfully to game memory!", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
