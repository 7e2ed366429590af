/*
 * Fills the stadium editor from a stadium snapshot and then, when an address is known, from values
 * read through _engine.Memory at fixed offsets from that address. It models the eight stands,
 * loads them from one 64-byte block, and edits them through two mirrored control sets: an
 * inspector on the stands tab and a popup. Each capacity figure has two mirrored text boxes, and
 * each pair is kept equal. Two flags, _isSyncingCapacity and _isPopulatingPopup, stop programmatic
 * text and check changes from re-entering the change handlers. SelectStand must run before edits,
 * because it captures the stand's original capacity and the stadium capacity baselines that every
 * later capacity delta is measured against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;
using FM26Studio.Core;

namespace FM26Studio.Views;

public partial class StadiumEditorView : UserControl
{
    /// <summary>
    /// Reads extended configuration fields (layout, social) mapped to stadium byte offsets.
    /// </summary>
    public void LoadStadiumData()
    {
        // Nothing is shown or read until a stadium has been assigned, so every control keeps its
        // previous content.
        if (_stadium == null) return;

        // Populate dropdowns if empty
        InitializePitchDropdowns();

        // 1. Populate GUI fields from the PlayerDataManager snapshot
        TxtStadiumHeaderName.Text = _stadium.Name;
        // The snapshot values are written first so the boxes still show something when the memory
        // reads below are skipped or return zero.
        BtnGoToClub.Content = _stadium.ClubName;

        // Populate static values from snapshot as fallback
        TxtStadiumName.Text = _stadium.Name;
        TxtTotalCapacity.Text = _stadium.TotalCapacity.ToString("N0");
        TxtSeatingCapacity.Text = _stadium.SeatingCapacity.ToString("N0");
        SyncStadiumStatBoxes();

        // 2. Fetch and display extended configuration metrics directly from process memory
        if (_stadium.Address != IntPtr.Zero)
        {
            // All later reads use absolute addresses formed by adding a fixed byte offset to the
            // stadium's address.
            var memory = _engine.Memory;
            ulong stadiumPtr = (ulong)_stadium.Address.ToInt64();

            // -- Capacity Metrics --
            uint capTotal = memory.ReadU32((nint)(stadiumPtr + 124));
            // The five capacity reads are consecutive 32-bit values at offsets 124 through 140.
            uint capSeating = memory.ReadU32((nint)(stadiumPtr + 128));
            uint capUsed = memory.ReadU32((nint)(stadiumPtr + 132));
            uint capAllSeater = memory.ReadU32((nint)(stadiumPtr + 136));
            uint capExpansion = memory.ReadU32((nint)(stadiumPtr + 140));

            // A zero read leaves the box's existing text, so the snapshot figure written above
            // survives for total and seating.
            if (capTotal > 0) TxtTotalCapacity.Text = capTotal.ToString("N0");
            if (capSeating > 0) TxtSeatingCapacity.Text = capSeating.ToString("N0");
            if (capUsed > 0) TxtUsedCapacity.Text = capUsed.ToString("N0");
            if (capAllSeater > 0) TxtAllSeaterCapacity.Text = capAllSeater.ToString("N0");
            if (capExpansion > 0) TxtExpansionCapacity.Text = capExpansion.ToString("N0");
            SyncStadiumStatBoxes();
            // The tier display takes the memory total when it is non-zero and otherwise the
            // snapshot total.
            UpdateCapacityTierDisplay((uint)(capTotal > 0 ? (int)capTotal : _stadium.TotalCapacity));

            // -- Pitch Dimensions & Condition --
            ushort length = memory.ReadU16((nint)(stadiumPtr + 152));
            // The six dimension reads are 16-bit values, and the values displayed from them are
            // read as tenths of a metre.
            ushort width = memory.ReadU16((nint)(stadiumPtr + 154));
            ushort minLength = memory.ReadU16((nint)(stadiumPtr + 160));
            ushort minWidth = memory.ReadU16((nint)(stadiumPtr + 162));
            ushort maxLength = memory.ReadU16((nint)(stadiumPtr + 164));
            ushort maxWidth = memory.ReadU16((nint)(stadiumPtr + 166));

            // A stored 1050 shows as "105" and 1055 as "105.5"; a zero shows the fixed default
            // text instead.
            TxtPitchLength.Text = length > 0 ? (length / 10.0).ToString("0.#") : "105";
            TxtPitchWidth.Text = width > 0 ? (width / 10.0).ToString("0.#") : "68";

            TxtMinPitchLength.Text = minLength > 0 ? (minLength / 10.0).ToString("0.#") : "90";
            TxtMinPitchWidth.Text = minWidth > 0 ? (minWidth / 10.0).ToString("0.#") : "50";
            TxtMaxPitchLength.Text = maxLength > 0 ? (maxLength / 10.0).ToString("0.#") : "118";
            TxtMaxPitchWidth.Text = maxWidth > 0 ? (maxWidth / 10.0).ToString("0.#") : "72";

            // These are single bytes, two of them (pitch type and deterioration) used only to pick
            // combo box items below.
            byte pitchCondition = memory.ReadU8((nint)(stadiumPtr + 168));
            byte stadiumState = memory.ReadU8((nint)(stadiumPtr + 170));
            byte pitchDeterioration = memory.ReadU8((nint)(stadiumPtr + 172));
            byte pitchType = memory.ReadU8((nint)(stadiumPtr + 173));
            byte recoveryModifier = memory.ReadU8((nint)(stadiumPtr + 174));

            // Condition and recovery are shown as raw byte values without scaling.
            TxtPitchCondition.Text = pitchCondition.ToString();
            TxtPitchRecovery.Text = recoveryModifier.ToString();

            // Two flag bytes drive six check boxes, each tested against one bit mask (0x01, 0x04
            // or 0x40).
            byte flags171 = memory.ReadU8((nint)(stadiumPtr + 171));
            byte flags182 = memory.ReadU8((nint)(stadiumPtr + 182));

            ChkExtinct.IsChecked = (flags171 & 0x01) != 0;
            ChkIsTrainingGround.IsChecked = (flags171 & 0x04) != 0;
            ChkDigitalAdHoarding.IsChecked = (flags171 & 0x40) != 0;

            ChkIsCovered.IsChecked = (flags182 & 0x01) != 0;
            ChkUndersoilHeating.IsChecked = (flags182 & 0x02) != 0;
            ChkRetractableRoof.IsChecked = (flags182 & 0x40) != 0;

            // -- ComboBoxes: Pitch Type --
            foreach (ComboBoxItem item in CbPitchType.Items)
            {
                // Only items whose Tag holds a byte are compared, and the first exact match is
                // selected; with no match the previous selection stays.
                if (item.Tag is byte b && b == pitchType)
                {
                    CbPitchType.SelectedItem = item;
                    break;
                }
            }

            // -- ComboBoxes: Pitch State --
            foreach (ComboBoxItem item in CbPitchState.Items)
            {
                // The first item in list order wins, either by exact tag match or by the band
                // rule: tag 3 covers states 2 to 5, 8 covers 6 to 10, 13 covers 11 to 15, and 16
                // covers 16 upward. For example, state 7 selects the item tagged 8 unless an item
                // tagged 7 comes earlier.
                if (item.Tag is byte b && 
                    (stadiumState == b || 
                    (b == 3 && stadiumState >= 2 && stadiumState <= 5) || 
                    (b == 8 && stadiumState >= 6 && stadiumState <= 10) || 
                    (b == 13 && stadiumState >= 11 && stadiumState <= 15) || 
                    (b == 16 && stadiumState >= 16)))
                {
                    CbPitchState.SelectedItem = item;
                    break;
                }
            }

            // -- ComboBoxes: Pitch Deterioration --
            foreach (ComboBoxItem item in CbPitchDeterioration.Items)
            {
                // Same exact-tag lookup as the pitch type; no match leaves the previous selection.
                if (item.Tag is byte b && b == pitchDeterioration)
                {
                    CbPitchDeterioration.SelectedItem = item;
                    break;
                }
            }

            // -- ComboBoxes: Stadium Environment --
            byte envByte = memory.ReadU8((nint)(stadiumPtr + 176));
            // The selection is cleared first, so an unmatched byte falls back to the first item
            // rather than keeping an earlier stadium's choice.
            CbStadiumEnvironment.SelectedItem = null;
            foreach (ComboBoxItem item in CbStadiumEnvironment.Items)
            {
                if (item.Tag is byte b && b == envByte)
                {
                    CbStadiumEnvironment.SelectedItem = item;
                    break;
                }
            }
            // The fallback applies only when the list has items; an empty list leaves the combo
            // with no selection.
            if (CbStadiumEnvironment.SelectedItem == null && CbStadiumEnvironment.Items.Count > 0)
            {
                CbStadiumEnvironment.SelectedIndex = 0;
            }


            // -- Supporter Personality & Social Presence --
            if (_stadium.ClubBasePointer != IntPtr.Zero)
            {
                // The pointer stored at club base plus 0x100 is used only when it lies inside the
                // accepted range; otherwise every social and supporter box keeps its old text.
                ulong subPtr = memory.ReadU64(_stadium.ClubBasePointer + 0x100);
                // Values at or below 0x10000 or above 0x7FFFFFFFFFFF are not followed.
                if (subPtr > 0x10000 && subPtr <= 0x7FFFFFFFFFFF)
                {
                    nint clubSubPtr = (nint)subPtr;
                    uint followers = memory.ReadU32(clubSubPtr + 0xF0);
                    ushort stature = memory.ReadU16(clubSubPtr + 0xF4);
                    ushort trendiness = memory.ReadU16(clubSubPtr + 0xF6);

                    TxtSocialFollowers.Text = followers.ToString("N0");
                    TxtSocialStature.Text = stature.ToString("N0");
                    TxtSocialTrendiness.Text = trendiness.ToString("N0");

                    // Offsets below are relative to the followers field: bytes +14 to +19 fill the
                    // six distribution boxes and bytes +28 to +33 the six supporter trait boxes.
                    nint dist = clubSubPtr + 0xF0;
                    TxtDistHardcore.Text = memory.ReadU8(dist + 14).ToString();
                    TxtDistCore.Text = memory.ReadU8(dist + 15).ToString();
                    TxtDistFamily.Text = memory.ReadU8(dist + 16).ToString();
                    TxtDistFairWeather.Text = memory.ReadU8(dist + 17).ToString();
                    TxtDistCorporate.Text = memory.ReadU8(dist + 18).ToString();
                    TxtDistCasual.Text = memory.ReadU8(dist + 19).ToString();

                    // Each trait is displayed as an unscaled byte.
                    TxtSuppLoyalty.Text = memory.ReadU8(dist + 28).ToString();
                    TxtSuppPassion.Text = memory.ReadU8(dist + 29).ToString();
                    TxtSuppPatience.Text = memory.ReadU8(dist + 30).ToString();
                    TxtSuppAffluence.Text = memory.ReadU8(dist + 31).ToString();
                    TxtSuppTemperament.Text = memory.ReadU8(dist + 32).ToString();
                    TxtSuppExpectations.Text = memory.ReadU8(dist + 33).ToString();
                }
            }

            // 3. Live Stands Load
            LoadAllStands(stadiumPtr);
            
            // Re-sync text labels after stand load capacity overrides
            SyncStadiumStatBoxes();
            // Runs after LoadAllStands so both the 3D display and the builder see the freshly
            // loaded stand values.
            UpdateStands3DPhotoDisplay();
            Sync3DBuilderFromCurrentStands();
        }
    }

    /// <summary>
    /// Shows exactly the panel whose navigation radio button is checked and collapses the other
    /// three.
    /// </summary>
    private void NavRadioButton_Checked(object sender, RoutedEventArgs e)
    {
        // Only execute if controls are already initialized
        if (OverviewPanel == null || StandsPanel == null || LayoutPanel == null || GeneratorPanel == null)
            return;

        // Comparing to true treats an unset (null) IsChecked the same as unchecked.
        bool showGenerator = RbNavGenerator.IsChecked == true;

        OverviewPanel.Visibility = RbNavOverview.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        StandsPanel.Visibility = RbNavStands.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        LayoutPanel.Visibility = RbNavLayout.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        GeneratorPanel.Visibility = showGenerator ? Visibility.Visible : Visibility.Collapsed;

        // Every navigation change restores the right sidebar to 220 wide and visible, whichever
        // panel is shown.
        if (ColRightSidebar != null) ColRightSidebar.Width = new GridLength(220);
        if (BrdRightSidebar != null) BrdRightSidebar.Visibility = Visibility.Visible;

        // The 3D display is refreshed only when switching to the stands panel.
        if (RbNavStands.IsChecked == true)
        {
            UpdateStands3DPhotoDisplay();
        }
    }

    /// <summary>
    /// Exposes the live stand list read-only; it is the same list LoadAllStands fills.
    /// </summary>
    public IReadOnlyList<StadiumStand> StandsList => _standsList;

    /// <summary>
    /// Copies the three overview capacity texts into their stands-tab mirrors under
    /// _isSyncingCapacity, so the mirrors' TextChanged handlers return at once instead of writing
    /// back or resetting baselines.
    /// </summary>
    private void SyncStadiumStatBoxes()
    {
        // A call made while another sync is already in progress does nothing.
        if (_isSyncingCapacity) return;
        _isSyncingCapacity = true;
        try
        {
            // Each pair is copied only when both of its controls exist.
            if (TxtStandsTotalCapacity != null && TxtTotalCapacity != null) TxtStandsTotalCapacity.Text = TxtTotalCapacity.Text;
            if (TxtStandsSeatingCapacity != null && TxtSeatingCapacity != null) TxtStandsSeatingCapacity.Text = TxtSeatingCapacity.Text;
            if (TxtStandsExpansionCapacity != null && TxtExpansionCapacity != null) TxtStandsExpansionCapacity.Text = TxtExpansionCapacity.Text;
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Mirrors the stands-tab total into the overview box and makes the parsed number the new
    /// stadium capacity baseline for stand deltas.
    /// </summary>
    private void TxtStandsTotalCapacity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isSyncingCapacity || TxtStandsTotalCapacity == null || TxtTotalCapacity == null) return;
        _isSyncingCapacity = true;
        try
        {
            // Both separators are stripped, so "12,500" and "12.500" each parse as 12500; text
            // that still fails to parse changes nothing but the 3D refresh.
            string txt = TxtStandsTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim();
            if (uint.TryParse(txt, out uint val))
            {
                TxtTotalCapacity.Text = val.ToString("N0");
                // Typing here re-bases later stand capacity deltas on this figure.
                _stadiumCapacityBaseline = val;
            }
            UpdateStands3DPhotoDisplay();
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Same mirroring for seating, which also resets the seating baseline but does not refresh the
    /// 3D display.
    /// </summary>
    private void TxtStandsSeatingCapacity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isSyncingCapacity || TxtStandsSeatingCapacity == null || TxtSeatingCapacity == null) return;
        _isSyncingCapacity = true;
        try
        {
            string txt = TxtStandsSeatingCapacity.Text.Replace(",", "").Replace(".", "").Trim();
            if (uint.TryParse(txt, out uint val))
            {
                TxtSeatingCapacity.Text = val.ToString("N0");
                _seatingCapacityBaseline = val;
            }
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Mirrors expansion capacity only; expansion has no baseline and triggers no refresh.
    /// </summary>
    private void TxtStandsExpansionCapacity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isSyncingCapacity || TxtStandsExpansionCapacity == null || TxtExpansionCapacity == null) return;
        _isSyncingCapacity = true;
        try
        {
            string txt = TxtStandsExpansionCapacity.Text.Replace(",", "").Replace(".", "").Trim();
            if (uint.TryParse(txt, out uint val))
            {
                TxtExpansionCapacity.Text = val.ToString("N0");
            }
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Reverse direction of the stands-tab total handler: overview text is mirrored into the stands
    /// tab and becomes the stadium capacity baseline.
    /// </summary>
    private void TxtTotalCapacity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isSyncingCapacity || TxtTotalCapacity == null || TxtStandsTotalCapacity == null) return;
        _isSyncingCapacity = true;
        try
        {
            // A failed parse leaves the mirror and baseline unchanged but still refreshes the 3D
            // display.
            string txt = TxtTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim();
            if (uint.TryParse(txt, out uint val))
            {
                TxtStandsTotalCapacity.Text = val.ToString("N0");
                _stadiumCapacityBaseline = val;
            }
            UpdateStands3DPhotoDisplay();
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Reverse direction for seating, updating the stands-tab mirror and the seating baseline.
    /// </summary>
    private void TxtSeatingCapacity_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isSyncingCapacity || TxtSeatingCapacity == null || TxtStandsSeatingCapacity == null) return;
        _isSyncingCapacity = true;
        try
        {
            string txt = TxtSeatingCapacity.Text.Replace(",", "").Replace(".", "").Trim();
            if (uint.TryParse(txt, out uint val))
            {
                TxtStandsSeatingCapacity.Text = val.ToString("N0");
                _seatingCapacityBaseline = val;
            }
        }
        finally
        {
            _isSyncingCapacity = false;
        }
    }

    /// <summary>
    /// Builds the eight fixed stand records once; their Offset values step by 8 through the 64-byte
    /// block LoadAllStands reads.
    /// </summary>
    private void InitializeStandsStructure()
    {
        // Runs only on an empty list, so repeated loads keep the same stand objects and any
        // selection that refers to them.
        if (_standsList.Count > 0) return;

        // Even indices are straight stands and odd indices corners, alternating around the ground.
        _standsList.Add(new StadiumStand { StandIndex = 0, Name = "Top Stand", CardinalLabel = "North Stand", Offset = 0, IsCorner = false });
        _standsList.Add(new StadiumStand { StandIndex = 1, Name = "Top Right Stand", CardinalLabel = "North-East Corner", Offset = 8, IsCorner = true });
        _standsList.Add(new StadiumStand { StandIndex = 2, Name = "Right Stand", CardinalLabel = "West Stand", Offset = 16, IsCorner = false });
        _standsList.Add(new StadiumStand { StandIndex = 3, Name = "Bottom Right Stand", CardinalLabel = "South-East Corner", Offset = 24, IsCorner = true });
        _standsList.Add(new StadiumStand { StandIndex = 4, Name = "Bottom Stand", CardinalLabel = "East Stand", Offset = 32, IsCorner = false });
        _standsList.Add(new StadiumStand { StandIndex = 5, Name = "Bottom Left Stand", CardinalLabel = "South-West Corner", Offset = 40, IsCorner = true });
        _standsList.Add(new StadiumStand { StandIndex = 6, Name = "Left Stand", CardinalLabel = "South Stand", Offset = 48, IsCorner = false });
        _standsList.Add(new StadiumStand { StandIndex = 7, Name = "Top Left Stand", CardinalLabel = "North-West Corner", Offset = 56, IsCorner = true });
    }

    /// <summary>
    /// Returns the address of the stands block, trying a direct pointer first and a nested one
    /// second, or 0 when neither lies in the accepted range.
    /// </summary>
    private ulong GetStandsBaseAddress(ulong stadiumPtr)
    {
        var memory = _engine.Memory;

        // First attempt: the pointer stored 32 bytes into the stadium record.
        ulong sub = memory.ReadU64((nint)(stadiumPtr + 32));
        if (sub >= 0x10000 && sub <= 0x7FFFFFFFFFFF)
        {
            return sub;
        }

        // Fallback: follow the nested pointer
        ulong meta = memory.ReadU64((nint)stadiumPtr);
        // Second attempt: follow the pointer at the record's start, then read the pointer 32 bytes
        // into what it points to.
        if (meta >= 0x10000 && meta <= 0x7FFFFFFFFFFF)
        {
            ulong nested = memory.ReadU64((nint)(meta + 32));
            if (nested >= 0x10000 && nested <= 0x7FFFFFFFFFFF)
            {
                return nested;
            }
        }

        // Zero tells LoadAllStands to skip the memory read.
        return 0;
    }

    /// <summary>
    /// Ensures the stand records exist, loads them from memory when possible, and re-selects a
    /// stand so the editors show the current values.
    /// </summary>
    private void LoadAllStands(ulong stadiumPtr)
    {
        InitializeStandsStructure();
        // A zero base, a null result or a read shorter than 64 bytes leaves every stand with its
        // previous values.
        ulong basePtr = GetStandsBaseAddress(stadiumPtr);
        var memory = _engine.Memory;

        if (basePtr != 0)
        {
            // One 64-byte read covers all eight stands.
            var blob = memory.ReadBytes((nint)basePtr, 64);
            if (blob != null && blob.Length >= 64)
            {
                foreach (var stand in _standsList)
                {
                    // Each stand receives the whole block together with its own offset.
                    stand.LoadFromBytes(blob, stand.Offset);
                }
            }
        }

        // The first stand is selected on first load; later loads re-select the current stand so
        // its editors pick up the reloaded data.
        if (_selectedStand == null && _standsList.Count > 0)
        {
            SelectStand(_standsList[0]);
        }
        else if (_selectedStand != null)
        {
            SelectStand(_selectedStand);
        }
    }

    /// <summary>
    /// Makes the stand current, captures the baselines that capacity deltas are measured against,
    /// and fills the inspector and popup from the stand.
    /// </summary>
    private void SelectStand(StadiumStand? stand)
    {
        _selectedStand = stand;
        if (stand == null) return;

        // The stand's capacity at selection is the reference point for deltas in
        // SavePopupToCurrentStand.
        _editingStandOriginalCapacity = stand.Capacity;
        
        if (TxtTotalCapacity != null)
        {
            // A failed parse sets the baseline to 0, because TryParse writes the default to its
            // out argument.
            uint.TryParse(TxtTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out _stadiumCapacityBaseline);
        }
        if (TxtSeatingCapacity != null)
        {
            uint.TryParse(TxtSeatingCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out _seatingCapacityBaseline);
        }

        // The title combines both labels in upper case, for example "TOP STAND (NORTH STAND)".
        TxtCurrentStandTitle.Text = stand.Name.ToUpperInvariant() + " (" + stand.CardinalLabel.ToUpperInvariant() + ")";
        // Filled under the popup's guard, so the inspector's change handlers don't save the popup,
        // which still holds the previous stand, into this one.
        _isPopulatingPopup = true;
        // These writes happen while _isPopulatingPopup is set, so the inspector handlers return
        // without saving.
        TxtStandCapacity.Text = stand.Capacity.ToString("N0");
        TxtStandAge.Text = stand.Age.ToString();
        TxtStandCondition.Text = stand.Condition.ToString();

        ChkStandInUse.IsChecked = stand.IsInUse;
        ChkStandSeated.IsChecked = stand.IsSeated;
        ChkStandHasTunnel.IsChecked = stand.HasTunnel;
        ChkStandHasRoof.IsChecked = stand.HasRoof;
        ChkStandHasRoofSupport.IsChecked = stand.HasRoofSupport;
        ChkStandTempClosed.IsChecked = stand.IsTemporarilyClosed;
        ChkStandUnderConstruction.IsChecked = stand.IsUnderConstruction;
        _isPopulatingPopup = false;

        // The matching stand button is highlighted by index.
        HighlightSelectedStandButton(stand.StandIndex);

        // Refresh the stand cards and the popup editor
        UpdateStandCards();
        // The popup is refreshed last, after the inspector controls and stand cards.
        PopulatePopupForStand(stand);
    }

    /// <summary>
    /// Saves only when a stand is selected, through the popup path.
    /// </summary>
    private void SaveCurrentEditorToStand()
    {
        if (_selectedStand == null) return;
        SavePopupToCurrentStand();
    }

    /// <summary>
    /// Copies every stand value into the popup under _isPopulatingPopup, so the popup's own change
    /// handlers do not save while it is being filled.
    /// </summary>
    private void PopulatePopupForStand(StadiumStand? stand)
    {
        // Does nothing when no stand is given or the popup element does not exist.
        if (stand == null || StandEditorPopup == null) return;
        // The try/finally clears the guard even if a control assignment throws.
        _isPopulatingPopup = true;
        try
        {
            TxtPopupStandTitle.Text = "🏟\uFE0F " + stand.Name.ToUpperInvariant();
            // The subtitle reads "Corner Structure" for odd-index stands and "Main Stand"
            // otherwise.
            TxtPopupStandSubtitle.Text = stand.CardinalLabel + " · " + (stand.IsCorner ? "Corner Structure" : "Main Stand");

            TxtPopupCapacity.Text = stand.Capacity.ToString("N0");
            TxtPopupAge.Text = stand.Age.ToString();
            TxtPopupCondition.Text = stand.Condition.ToString();

            ChkPopupInUse.IsChecked = stand.IsInUse;
            ChkPopupSeated.IsChecked = stand.IsSeated;
            ChkPopupHasRoof.IsChecked = stand.HasRoof;
            ChkPopupRoofSupport.IsChecked = stand.HasRoofSupport;
            ChkPopupTunnel.IsChecked = stand.HasTunnel;
            ChkPopupTempClosed.IsChecked = stand.IsTemporarilyClosed;
            ChkPopupUnderConstruction.IsChecked = stand.IsUnderConstruction;
        }
        finally
        {
            _isPopulatingPopup = false;
        }
    }

    /// <summary>
    /// Reads the popup controls into the selected stand, shifts the stadium totals by the stand's
    /// capacity change, and echoes the result to the inspector.
    /// </summary>
    private void SavePopupToCurrentStand()
    {
        // Returns during any popup or inspector fill, so a half-filled popup is never saved into
        // the stand.
        if (_selectedStand == null || _isPopulatingPopup) return;

        // Failed parses yield 0: empty capacity text counts as zero, and age or condition text
        // above 255 or non-numeric also becomes 0.
        _ = uint.TryParse(TxtPopupCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out uint newCapacity);
        _ = byte.TryParse(TxtPopupAge.Text.Trim(), out byte newAge);
        _ = byte.TryParse(TxtPopupCondition.Text.Trim(), out byte newCondition);

        // Any non-zero capacity forces in-use and seated on, whatever their boxes say.
        bool isInUse = ChkPopupInUse.IsChecked == true || newCapacity > 0;
        bool isSeated = ChkPopupSeated.IsChecked == true || newCapacity > 0;
        bool hasRoof = ChkPopupHasRoof.IsChecked == true;
        bool hasRoofSupport = ChkPopupRoofSupport.IsChecked == true;
        bool hasTunnel = ChkPopupTunnel.IsChecked == true;
        bool isTempClosed = ChkPopupTempClosed.IsChecked == true;
        bool isUnderConstruction = ChkPopupUnderConstruction.IsChecked == true;

        // Compute capacity deltas to shift top-level capacity trackers
        long delta = (long)newCapacity - (long)_editingStandOriginalCapacity;
        // The delta is measured from the capture at selection. With a baseline of 40,000, an
        // original stand of 5,000 and new text of 6,500, the delta is 1,500, giving 41,500;
        // results below zero are clamped to 0. Seating shifts by the same delta.
        long totalUpdated = Math.Max(0, (long)_stadiumCapacityBaseline + delta);
        long seatingUpdated = Math.Max(0, (long)_seatingCapacityBaseline + delta);

        // The guard stops the capacity TextChanged handlers from overwriting the baselines. Each
        // keystroke therefore recomputes from the same baseline: typing 6, 65 and then 650 gives
        // 40,000 plus each delta, not a running sum.
        _isSyncingCapacity = true;
        try
        {
            if (TxtTotalCapacity != null) TxtTotalCapacity.Text = totalUpdated.ToString("N0");
            if (TxtStandsTotalCapacity != null) TxtStandsTotalCapacity.Text = totalUpdated.ToString("N0");

            if (TxtSeatingCapacity != null) TxtSeatingCapacity.Text = seatingUpdated.ToString("N0");
            if (TxtStandsSeatingCapacity != null) TxtStandsSeatingCapacity.Text = seatingUpdated.ToString("N0");
        }
        finally
        {
            _isSyncingCapacity = false;
        }

        // The stand object is updated only after the totals are written.
        _selectedStand.Capacity = newCapacity;
        _selectedStand.Age = newAge;
        _selectedStand.Condition = newCondition;
        _selectedStand.IsInUse = isInUse;
        _selectedStand.IsSeated = isSeated;
        _selectedStand.HasRoof = hasRoof;
        _selectedStand.HasRoofSupport = hasRoofSupport;
        _selectedStand.HasTunnel = hasTunnel;
        _selectedStand.IsTemporarilyClosed = isTempClosed;
        _selectedStand.IsUnderConstruction = isUnderConstruction;

        // Sync changes back to the inspector controls
        _isPopulatingPopup = true;
        // Written under _isPopulatingPopup so the inspector handlers fired by these writes return
        // instead of saving again.
        try
        {
            ChkPopupInUse.IsChecked = isInUse;
            ChkPopupSeated.IsChecked = isSeated;

            // The inspector box the user is typing in keeps its text, so its caret stays put.
            if (TxtStandCapacity != null && !TxtStandCapacity.IsKeyboardFocusWithin) TxtStandCapacity.Text = newCapacity.ToString("N0");
            // Age and condition are overwritten even while being typed, so a value that parsed to
            // 0 replaces the typed text.
            if (TxtStandAge != null) TxtStandAge.Text = newAge.ToString();
            if (TxtStandCondition != null) TxtStandCondition.Text = newCondition.ToString();
            if (ChkStandInUse != null) ChkStandInUse.IsChecked = isInUse;
            if (ChkStandSeated != null) ChkStandSeated.IsChecked = isSeated;
            if (ChkStandHasTunnel != null) ChkStandHasTunnel.IsChecked = hasTunnel;
            if (ChkStandHasRoof != null) ChkStandHasRoof.IsChecked = hasRoof;
            if (ChkStandHasRoofSupport != null) ChkStandHasRoofSupport.IsChecked = hasRoofSupport;
            if (ChkStandTempClosed != null) ChkStandTempClosed.IsChecked = isTempClosed;
            if (ChkStandUnderConstruction != null) ChkStandUnderConstruction.IsChecked = isUnderConstruction;
        }
        finally
        {
            _isPopulatingPopup = false;
        }

        // The 3D display is refreshed after every save.
        UpdateStands3DPhotoDisplay();
    }

    /// <summary>
    /// Saves on every keystroke in a popup text box.
    /// </summary>
    private void PopupField_Changed(object sender, TextChangedEventArgs e)
    {
        if (_isPopulatingPopup) return;
        SavePopupToCurrentStand();
    }

    /// <summary>
    /// Saves on every popup check box toggle.
    /// </summary>
    private void PopupCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_isPopulatingPopup) return;
        SavePopupToCurrentStand();
    }

    /// <summary>
    /// Commits the edit by making the current state the new reference point.
    /// </summary>
    private void BtnPopupApply_Click(object sender, RoutedEventArgs e)
    {
        // Runs before the re-capture, so the re-captured totals include this final save.
        SavePopupToCurrentStand();
        if (_selectedStand != null)
        {
            // Later deltas are measured from this applied capacity and these totals instead of the
            // values at selection.
            _editingStandOriginalCapacity = _selectedStand.Capacity;
            if (TxtTotalCapacity != null)
            {
                uint.TryParse(TxtTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out _stadiumCapacityBaseline);
            }
            if (TxtSeatingCapacity != null)
            {
                uint.TryParse(TxtSeatingCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out _seatingCapacityBaseline);
            }
        }
    }

    // Inspector controls sync from left tab to popup panel
    private void StandInspectorCapacity_Changed(object sender, TextChangedEventArgs e)
    {
        // Mirrors the inspector capacity into the popup and saves, because SavePopupToCurrentStand
        // reads only the popup controls.
        if (_isPopulatingPopup || _selectedStand == null) return;
        // When either box is missing, the save uses the popup's existing text.
        if (TxtPopupCapacity != null && TxtStandCapacity != null)
        {
            TxtPopupCapacity.Text = TxtStandCapacity.Text;
        }
        // Setting the popup text fires PopupField_Changed, which also saves; both saves compute
        // from the same baselines.
        SavePopupToCurrentStand();
    }

    /// <summary>
    /// Copies age and condition together, whichever of the two inspector boxes changed.
    /// </summary>
    private void StandInspectorField_Changed(object sender, TextChangedEventArgs e)
    {
        if (_isPopulatingPopup || _selectedStand == null) return;
        if (TxtPopupAge != null && TxtStandAge != null) TxtPopupAge.Text = TxtStandAge.Text;
        if (TxtPopupCondition != null && TxtStandCondition != null) TxtPopupCondition.Text = TxtStandCondition.Text;
        SavePopupToCurrentStand();
    }

    /// <summary>
    /// Copies all seven inspector check boxes into the popup, then saves from the popup.
    /// </summary>
    private void StandInspectorCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_isPopulatingPopup || _selectedStand == null) return;
        // Each popup check box takes the inspector value, and a missing pair is skipped.
        if (ChkPopupInUse != null && ChkStandInUse != null) ChkPopupInUse.IsChecked = ChkStandInUse.IsChecked;
        if (ChkPopupSeated != null && ChkStandSeated != null) ChkPopupSeated.IsChecked = ChkStandSeated.IsChecked;
        if (ChkPopupTunnel != null && ChkStandHasTunnel != null) ChkPopupTunnel.IsChecked = ChkStandHasTunnel.IsChecked;
        if (ChkPopupHasRoof != null && ChkStandHasRoof != null) ChkPopupHasRoof.IsChecked = ChkStandHasRoof.IsChecked;
        if (ChkPopupRoofSupport != null && ChkStandHasRoofSupport != null) ChkPopupRoofSupport.IsChecked = ChkStandHasRoofSupport.IsChecked;
        if (ChkPopupTempClosed != null && ChkStandTempClosed != null) ChkPopupTempClosed.IsChecked = ChkStandTempClosed.IsChecked;
        if (ChkPopupUnderConstruction != null && ChkStandUnderConstruction != null) ChkPopupUnderConstruction.IsChecked = ChkStandUnderConstruction.IsChecked;
        SavePopupToCurrentStand();
    }
}
