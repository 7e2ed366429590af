/*
 * Handles the stand views of the stadium editor and writes edited values back into live memory
 * through _engine.Memory. Clicks on a stand polygon, pill or card commit the open editor through
 * SaveCurrentEditorToStand, then select the stand from _standsList by the element's Tag index and
 * show StandEditorPopup. Hover handlers recolor pill and card borders, and mostly leave the
 * selected stand's styling alone. UpdateStands3DPhotoDisplay picks a stadium photo by total
 * capacity, moves the eight pills and hit polygons to suit that photo's layout, and refreshes the
 * cards. Saving writes the stadium fields, then the supporter fields, then every stand, each at a
 * fixed offset.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class StadiumEditorView : UserControl
    {
        private void BtnPopupClose_Click(object sender, RoutedEventArgs e)
        {
            if (StandEditorPopup != null)
                StandEditorPopup.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each polygon's Tag holds its stand index as a string. A Tag that isn't an integer string
        /// makes the click do nothing.
        /// </summary>
        private void PolygonStand_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Shapes.Polygon poly && poly.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                // Runs before the index check, so the open editor's values are stored on the
                // previously selected stand before SelectStand switches to the new one. It runs
                // even when the index is out of range.
                SaveCurrentEditorToStand();
                if (idx >= 0 && idx < _standsList.Count)
                {
                    SelectStand(_standsList[idx]);
                    if (StandEditorPopup != null)
                        StandEditorPopup.Visibility = Visibility.Visible;
                }
            }
        }

        private void PolygonStand_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Shapes.Polygon poly && poly.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                // Polygons and pills share indices 0 to 7, so hovering polygon n lights pill n.
                // The array is rebuilt on each event, and null entries are skipped.
                var btns = new[] { BrdStandPill0, BrdStandPill1, BrdStandPill2, BrdStandPill3, BrdStandPill4, BrdStandPill5, BrdStandPill6, BrdStandPill7 };
                if (idx >= 0 && idx < btns.Length && btns[idx] != null)
                {
                    btns[idx].BorderBrush = PolyHoverStroke;
                }
            }
        }

        private void PolygonStand_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Shapes.Polygon poly && poly.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                // The selected stand keeps its selected border; only the other pills are reset.
                if (_selectedStand == null || _selectedStand.StandIndex != idx)
                {
                    var btns = new[] { BrdStandPill0, BrdStandPill1, BrdStandPill2, BrdStandPill3, BrdStandPill4, BrdStandPill5, BrdStandPill6, BrdStandPill7 };
                    if (idx >= 0 && idx < btns.Length && btns[idx] != null)
                    {
                        // Odd indices are the corner stands and get the corner idle border; even
                        // indices are main stands. For example, leaving polygon 3 restores
                        // PolyBorderCornerIdle on pill 3.
                        bool isCorner = (idx == 1 || idx == 3 || idx == 5 || idx == 7);
                        btns[idx].BorderBrush = isCorner ? PolyBorderCornerIdle : PolyBorderMainIdle;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same commit-then-select sequence as the polygon click, driven by the pill's own
        /// Tag.
        /// </summary>
        private void StandPill_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement el && el.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                SaveCurrentEditorToStand();
                if (idx >= 0 && idx < _standsList.Count)
                {
                    SelectStand(_standsList[idx]);
                    if (StandEditorPopup != null)
                        StandEditorPopup.Visibility = Visibility.Visible;
                }
            }
        }

        private void StandPill_MouseEnter(object sender, MouseEventArgs e)
        {
            // Needs no Tag, so any Border takes the hover stroke, including the selected stand's
            // pill.
            if (sender is Border b)
            {
                b.BorderBrush = PolyHoverStroke;
            }
        }

        private void StandPill_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border b && b.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                if (_selectedStand == null || _selectedStand.StandIndex != idx)
                {
                    bool isCorner = (idx == 1 || idx == 3 || idx == 5 || idx == 7);
                    b.BorderBrush = isCorner ? PolyBorderCornerIdle : PolyBorderMainIdle;
                }
            }
        }

        /// <summary>
        /// Shows the total with the current culture's group separators, e.g. 42000 as "42,000" in
        /// an English culture, along with the bracket text computed for that total.
        /// </summary>
        private void UpdateCapacityTierDisplay(uint totalCapacity)
        {
            if (TxtGenBadgeCapacity != null) TxtGenBadgeCapacity.Text = totalCapacity.ToString("N0");
            if (TxtGenBadgeTierTitle != null) TxtGenBadgeTierTitle.Text = GetFm26PrefabCapBracket(totalCapacity);
        }

        // ── Interactive Stand Cards Row Handlers ──

        private void StandCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Card clicks follow the same sequence as pill and polygon clicks, so all three entry
            // points open the same popup for the same index.
            if (sender is FrameworkElement el && el.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                SaveCurrentEditorToStand();
                if (idx >= 0 && idx < _standsList.Count)
                {
                    SelectStand(_standsList[idx]);
                    if (StandEditorPopup != null)
                        StandEditorPopup.Visibility = Visibility.Visible;
                }
            }
        }

        private void StandCard_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border b && b.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                // Hover leaves the selected card alone. Other cards get a hover border, with odd
                // (corner) indices taking PolyBorderCornerIdle instead of PolyHoverStroke.
                if (_selectedStand == null || _selectedStand.StandIndex != idx)
                {
                    bool isCorner = (idx == 1 || idx == 3 || idx == 5 || idx == 7);
                    b.BorderBrush = isCorner ? PolyBorderCornerIdle : PolyHoverStroke;
                }
            }
        }

        private void StandCard_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border b && b.Tag is string tagStr && int.TryParse(tagStr, out int idx))
            {
                // Restores both border and background; the selected card keeps the styles set by
                // UpdateStandCards.
                if (_selectedStand == null || _selectedStand.StandIndex != idx)
                {
                    b.BorderBrush = CardIdleBorder;
                    b.Background = CardIdleBg;
                }
            }
        }

        private void UpdateStandCards()
        {
            // All four element arrays are indexed directly by i up to 7, so a list with fewer than
            // eight stands leaves every card unchanged.
            if (_standsList == null || _standsList.Count < 8) return;

            var cards = new[] { CardStand0, CardStand1, CardStand2, CardStand3, CardStand4, CardStand5, CardStand6, CardStand7 };
            var seatsTbs = new[] { TxtCardSeats0, TxtCardSeats1, TxtCardSeats2, TxtCardSeats3, TxtCardSeats4, TxtCardSeats5, TxtCardSeats6, TxtCardSeats7 };
            var roofTbs = new[] { TxtCardRoof0, TxtCardRoof1, TxtCardRoof2, TxtCardRoof3, TxtCardRoof4, TxtCardRoof5, TxtCardRoof6, TxtCardRoof7 };
            var tunnelTbs = new[] { TxtCardTunnel0, TxtCardTunnel1, TxtCardTunnel2, TxtCardTunnel3, TxtCardTunnel4, TxtCardTunnel5, TxtCardTunnel6, TxtCardTunnel7 };

            for (int i = 0; i < 8; i++)
            {
                var stand = _standsList[i];
                if (stand == null) continue;

                // Update Seats display
                if (seatsTbs[i] != null)
                {
                    // A stand shows its seat count only when it is in use and has capacity. An
                    // in-use stand of 4500 shows "Seats: 4,500" (separator from the current
                    // culture), an unused corner shows "Seats: Open", and an unused main stand
                    // shows "Seats: 0".
                    if (stand.IsInUse && stand.Capacity > 0)
                        seatsTbs[i].Text = $"Seats: {stand.Capacity:N0}";
                    else if (stand.IsCorner)
                        seatsTbs[i].Text = "Seats: Open";
                    else
                        seatsTbs[i].Text = "Seats: 0";
                }

                // Update Roof display (Yes/No)
                if (roofTbs[i] != null)
                {
                    roofTbs[i].Text = stand.HasRoof ? "Roof: Yes" : "Roof: No";
                    roofTbs[i].Foreground = stand.HasRoof ? FeatureYesBrush : FeatureNoBrush;
                }

                // Update Tunnel display (Yes/No)
                if (tunnelTbs[i] != null)
                {
                    tunnelTbs[i].Text = stand.HasTunnel ? "Tunnel: Yes" : "Tunnel: No";
                    tunnelTbs[i].Foreground = stand.HasTunnel ? FeatureYesBrush : FeatureNoBrush;
                }

                // Update Card active highlight styles
                if (cards[i] != null)
                {
                    // Selection is matched by StandIndex rather than list position. The selected
                    // card gets a 1.5 border against the 1.0 of idle cards.
                    bool isSelected = (_selectedStand != null && _selectedStand.StandIndex == i);
                    cards[i].BorderBrush = isSelected ? CardSelectedBorder : CardIdleBorder;
                    cards[i].Background = isSelected ? CardSelectedBg : CardIdleBg;
                    cards[i].BorderThickness = isSelected ? new Thickness(1.5) : new Thickness(1.0);
                }
            }
        }

        /// <summary>
        /// Layout is chosen from the file name alone, case-insensitively. "Ground_NOC.png" gives
        /// true, names containing 5000noc or 7500noc give false even though they also contain noc,
        /// and null or empty names give false.
        /// </summary>
        private static bool IsDiagonalLayout(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return false;
            string lower = System.IO.Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
            if (lower.Contains("5000noc") || lower.Contains("7500noc"))
                return false;
            if (lower.Contains("noc"))
                return true;
            return false;
        }

        /// <summary>
        /// Positions each pill with Canvas.SetLeft/SetTop and reshapes each hit polygon. Entry i of
        /// every array belongs to stand i, matching the Tag indices the click handlers parse.
        /// </summary>
        private void ApplyStandPositionsForImage(string? fileName)
        {
            bool isDiagonal = IsDiagonalLayout(fileName);
            var btns = new[] { BrdStandPill0, BrdStandPill1, BrdStandPill2, BrdStandPill3, BrdStandPill4, BrdStandPill5, BrdStandPill6, BrdStandPill7 };
            var polyList = new[] { PolyStand0, PolyStand1, PolyStand2, PolyStand3, PolyStand4, PolyStand5, PolyStand6, PolyStand7 };

            double[] shiftedLeft, shiftedTop;
            string[] pts;

            if (isDiagonal)
            {
                // Diagonal layout - pill coordinates and stand shapes
                shiftedLeft = new double[] { 300, 490, 635, 840, 688, 445, 215, 85 };
                shiftedTop = new double[] { 68, 50, 60, 165, 246, 465, 270, 170 };
                // Each string is four space-separated x,y vertices, the form PointCollection.Parse
                // reads, and pts[i] is the outline for stand i.
                pts = new[]
                {
                    "160,40 440,40 380,240 140,240",
                    "430,30 550,30 520,150 430,150",
                    "520,40 800,40 820,240 580,240",
                    "780,140 895,140 895,260 780,260",
                    "570,230 830,230 800,450 530,450",
                    "410,430 550,430 520,520 410,520",
                    "130,250 390,250 430,460 160,460",
                    "60,140 180,140 180,260 60,260"
                };
            }
            else
            {
                // Standard Orthogonal Layout - coordinates
                shiftedLeft = new double[] { 435, 620, 190, 635, 690, 245, 435, 260 };
                shiftedTop = new double[] { 140, 165, 250, 340, 250, 340, 380, 165 };
                pts = new[]
                {
                    "330,115 630,115 620,205 340,205",
                    "620,125 740,150 680,215 610,195",
                    "170,180 320,180 340,310 190,320",
                    "670,265 760,310 700,390 610,330",
                    "640,180 790,180 770,320 620,310",
                    "200,310 290,265 350,330 260,390",
                    "290,280 670,280 720,430 240,430",
                    "220,150 340,125 350,195 280,215"
                };
            }

            for (int i = 0; i < 8; i++)
            {
                if (btns[i] != null)
                {
                    Canvas.SetLeft(btns[i], shiftedLeft[i]);
                    Canvas.SetTop(btns[i], shiftedTop[i]);
                }
                if (polyList[i] != null)
                {
                    // Parse builds a new point collection each time, so switching photos fully
                    // replaces the previous shape.
                    polyList[i].Points = System.Windows.Media.PointCollection.Parse(pts[i]);
                }
            }
        }

        /// <summary>
        /// Polygons are reset to a transparent fill with no stroke, so they act only as click and
        /// hover areas while selection shows on the pills. An index outside 0 to 7 leaves every
        /// pill in its idle style.
        /// </summary>
        private void HighlightSelectedStandButton(int standIndex)
        {
            var polyList = new[] { PolyStand0, PolyStand1, PolyStand2, PolyStand3, PolyStand4, PolyStand5, PolyStand6, PolyStand7 };
            for (int i = 0; i < polyList.Length; i++)
            {
                if (polyList[i] != null)
                {
                    polyList[i].Stroke = System.Windows.Media.Brushes.Transparent;
                    polyList[i].StrokeThickness = 0;
                    polyList[i].Fill = PolyTransparentIdle;
                }
            }

            var btns = new[] { BrdStandPill0, BrdStandPill1, BrdStandPill2, BrdStandPill3, BrdStandPill4, BrdStandPill5, BrdStandPill6, BrdStandPill7 };
            for (int i = 0; i < btns.Length; i++)
            {
                if (btns[i] != null)
                {
                    if (i == standIndex)
                    {
                        btns[i].BorderBrush = PolySelectedStroke;
                        // New brushes are created on each call. The selected pill's fill is
                        // slightly more opaque than the idle fill (alpha 0xEE against 0xDD).
                        btns[i].Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xEE, 0x1E, 0x1B, 0x4B));
                    }
                    else
                    {
                        bool isCorner = (i == 1 || i == 3 || i == 5 || i == 7);
                        btns[i].BorderBrush = isCorner ? PolyBorderCornerIdle : PolyBorderMainIdle;
                        btns[i].Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xDD, 0x0F, 0x17, 0x2A));
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the badges, then the photo and layout, then the cards. The layout follows the
        /// matched image's file name even when its bitmap fails to load.
        /// </summary>
        private void UpdateStands3DPhotoDisplay()
        {
            if (ImgStandsStadiumPhoto == null) return;

            uint totalCap = 0;
            if (TxtStandsTotalCapacity != null)
            {
                // Commas and dots are stripped, so "52,000" and "52.000" both parse as 52000. Text
                // that doesn't parse leaves totalCap at 0.
                uint.TryParse(TxtStandsTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out totalCap);
            }
            // The stands-tab field is tried first, then the general capacity field, then the
            // stadium's stored total.
            if (totalCap == 0 && TxtTotalCapacity != null)
            {
                uint.TryParse(TxtTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim(), out totalCap);
            }
            // 25000 applies only when there is no stadium; a stadium whose TotalCapacity is 0
            // keeps 0.
            if (totalCap == 0) totalCap = (uint)(_stadium?.TotalCapacity ?? 25000);

            bool hasSeatedCorners = StadiumImageService.DetectHasSeatedCorners(_standsList);

            var capBadgeTbs = new[] { TxtStandBadge0, TxtStandBadge1, TxtStandBadge2, TxtStandBadge3, TxtStandBadge4, TxtStandBadge5, TxtStandBadge6, TxtStandBadge7 };
            // Bounded by both lengths, so a short list leaves the remaining badges untouched.
            for (int i = 0; i < capBadgeTbs.Length && i < _standsList.Count; i++)
            {
                if (capBadgeTbs[i] != null)
                {
                    uint cap = _standsList[i].Capacity;
                    bool inUse = _standsList[i].IsInUse;
                    // Corners with no seats read "Open" and main stands read "0", the same wording
                    // the cards use.
                    if (_standsList[i].IsCorner)
                    {
                        capBadgeTbs[i].Text = inUse && cap > 0 ? $"{cap:N0}" : "Open";
                    }
                    else
                    {
                        capBadgeTbs[i].Text = inUse && cap > 0 ? $"{cap:N0}" : "0";
                    }
                }
            }

            // The match is chosen from the total capacity, the seated-corner flag and the club and
            // stadium names.
            var match = StadiumImageService.GetBestMatch(totalCap, hasSeatedCorners, _stadium?.ClubName, _stadium?.Name);
            if (match != null)
            {
                var bmp = StadiumImageService.LoadBitmap(match.FullPath);
                // A failed load keeps whatever photo was shown before.
                if (bmp != null)
                {
                    ImgStandsStadiumPhoto.Source = bmp;
                }
                ApplyStandPositionsForImage(match.FileName);
            }
            else
            {
                // With no match the orthogonal layout is applied, because IsDiagonalLayout returns
                // false for null.
                ApplyStandPositionsForImage(null);
            }

            UpdateStandCards();
        }

        /// <summary>
        /// The bulk actions change only the objects in _standsList. Nothing reaches memory until
        /// BtnSaveStandData runs during a stadium save.
        /// </summary>
        private void BtnMakeAllSeated_Click(object sender, RoutedEventArgs e)
        {
            // Commits the open editor first so its pending edits are kept. The loop then overrides
            // only IsSeated and IsInUse on every stand.
            SaveCurrentEditorToStand();
            foreach (var stand in _standsList)
            {
                stand.IsSeated = true;
                stand.IsInUse = true;
            }
            // SelectStand is run again on the current stand after the loop, so whatever it reads
            // sees the updated values.
            if (_selectedStand != null) SelectStand(_selectedStand);
            MessageBox.Show("All stands set to Seated and In Use.", "Stadium Stands", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnAddRoofsToAll_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentEditorToStand();
            foreach (var stand in _standsList)
            {
                stand.HasRoof = true;
                stand.HasRoofSupport = true;
            }
            if (_selectedStand != null) SelectStand(_selectedStand);
            MessageBox.Show("Roofs and Roof Supports added to all stands.", "Stadium Stands", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnMaximizeStandCondition_Click(object sender, RoutedEventArgs e)
        {
            // Every stand gets Condition 100 and Age 1, and both closure flags are cleared.
            SaveCurrentEditorToStand();
            foreach (var stand in _standsList)
            {
                stand.Condition = 100;
                stand.Age = 1;
                stand.IsTemporarilyClosed = false;
                stand.IsUnderConstruction = false;
            }
            if (_selectedStand != null) SelectStand(_selectedStand);
            MessageBox.Show("Condition maximized (100) and Age renewed for all stands.", "Stadium Stands", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Each stand record sits at standsBase plus the stand's own Offset. Four fields are
        /// written at +0, +4, +6 and +7; byte +5 is left as it is.
        /// </summary>
        private void BtnSaveStandData(ulong stadiumPtr)
        {
            // Commits the editor so the stand being edited is written with its current values.
            SaveCurrentEditorToStand();
            ulong standsBase = GetStandsBaseAddress(stadiumPtr);
            // A zero base means the stands could not be located, so no stand is written.
            if (standsBase == 0) return;

            var mem = _engine.Memory;
            foreach (var stand in _standsList)
            {
                // Offset is added as a signed long; a base of 0x1000 and an Offset of 0x20 give a
                // record at 0x1020.
                nint standAddress = (nint)((long)standsBase + stand.Offset);
                mem.WriteU32(standAddress + 0, stand.Capacity);           // +0  Capacity
                mem.WriteU8(standAddress + 4, stand.Age);                 // +4  Age
                mem.WriteU8(standAddress + 6, stand.Condition);           // +6  Condition
                mem.WriteU8(standAddress + 7, stand.BuildFlagsByte());    // +7  Flags
            }
        }

        private void BtnSaveStadium_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written without a loaded stadium that has a nonzero address.
            if (_stadium == null || _stadium.Address == IntPtr.Zero) return;
            nint stadiumAddrObj = _stadium.Address;
            ulong stadiumPtr = (ulong)stadiumAddrObj.ToInt64();
            // The five capacity fields are consecutive 32-bit values at 0x7C through 0x8C of the
            // stadium record.
            WriteU32FromText(TxtTotalCapacity.Text, 0x7C, _engine.Memory, stadiumPtr);
            WriteU32FromText(TxtSeatingCapacity.Text, 0x80, _engine.Memory, stadiumPtr);
            WriteU32FromText(TxtUsedCapacity.Text, 0x84, _engine.Memory, stadiumPtr);
            WriteU32FromText(TxtAllSeaterCapacity.Text, 0x88, _engine.Memory, stadiumPtr);
            WriteU32FromText(TxtExpansionCapacity.Text, 0x8C, _engine.Memory, stadiumPtr);

            // Pitch sizes are stored as tenths in a 16-bit field, e.g. 105 is written as 1050. The
            // cast truncates any finer fraction. The text is parsed in the current culture, the one
            // LoadStadiumData formats it with.
            if (double.TryParse(TxtPitchLength.Text.Trim(), out double pitchLen))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0x98), (ushort)(pitchLen * 10));
            if (double.TryParse(TxtPitchWidth.Text.Trim(), out double pitchWid))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0x9A), (ushort)(pitchWid * 10));
            if (double.TryParse(TxtMinPitchLength.Text.Trim(), out double minLen))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0xA0), (ushort)(minLen * 10));
            if (double.TryParse(TxtMinPitchWidth.Text.Trim(), out double minWid))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0xA2), (ushort)(minWid * 10));
            if (double.TryParse(TxtMaxPitchLength.Text.Trim(), out double maxLen))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0xA4), (ushort)(maxLen * 10));
            if (double.TryParse(TxtMaxPitchWidth.Text.Trim(), out double maxWid))
                _engine.Memory.WriteU16((nint)(stadiumPtr + 0xA6), (ushort)(maxWid * 10));

            // Each TryParse guard leaves its memory field unchanged when the text doesn't parse.
            // Pitch condition must fit a byte, 0 to 255.
            if (byte.TryParse(TxtPitchCondition.Text.Trim(), out byte condVal))
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xA8), condVal);
            // Combo values come from each item's Tag, which must be a boxed byte; an item with any
            // other Tag type writes nothing.
            if (CbPitchState.SelectedItem is ComboBoxItem stateItem && stateItem.Tag is byte stateVal)
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xAA), stateVal);
            // Blank recovery text skips the write and leaves the stored byte as it is.
            if (TxtPitchRecovery.Text.Trim() != "" && byte.TryParse(TxtPitchRecovery.Text.Trim(), out byte recVal))
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xAE), recVal);

            if (CbPitchDeterioration.SelectedItem is ComboBoxItem detItem && detItem.Tag is byte detVal)
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xAC), detVal);
            if (CbPitchType.SelectedItem is ComboBoxItem typeItem && typeItem.Tag is byte typeVal)
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xAD), typeVal);

            // The flag byte is read first and only the checkbox bits are changed, so other bits
            // survive. From 0x41 with Extinct unchecked, training ground checked and digital ads
            // unchecked: clearing bit 0 gives 0x40, setting bit 2 gives 0x44, and clearing bit 6
            // gives 0x04.
            byte bitmask1 = _engine.Memory.ReadU8((nint)(stadiumPtr + 0xAB));
            if (ChkExtinct.IsChecked == true) bitmask1 |= (1 << 0);
            else bitmask1 &= unchecked((byte)~(1 << 0));

            if (ChkIsTrainingGround.IsChecked == true) bitmask1 |= (1 << 2);
            else bitmask1 &= unchecked((byte)~(1 << 2));

            if (ChkDigitalAdHoarding.IsChecked == true) bitmask1 |= (1 << 6);
            else bitmask1 &= unchecked((byte)~(1 << 6));
            _engine.Memory.WriteU8((nint)(stadiumPtr + 0xAB), bitmask1);

            // The second flag byte gets the same read-modify-write on bits 0, 1 and 6. A null
            // IsChecked counts as unchecked and clears its bit.
            byte bitmask2 = _engine.Memory.ReadU8((nint)(stadiumPtr + 0xB6));
            if (ChkIsCovered.IsChecked == true) bitmask2 |= (1 << 0);
            else bitmask2 &= unchecked((byte)~(1 << 0));

            if (ChkUndersoilHeating.IsChecked == true) bitmask2 |= (1 << 1);
            else bitmask2 &= unchecked((byte)~(1 << 1));

            if (ChkRetractableRoof.IsChecked == true) bitmask2 |= (1 << 6);
            else bitmask2 &= unchecked((byte)~(1 << 6));
            _engine.Memory.WriteU8((nint)(stadiumPtr + 0xB6), bitmask2);

            if (CbStadiumEnvironment.SelectedItem is ComboBoxItem envItem && envItem.Tag is byte envVal)
                _engine.Memory.WriteU8((nint)(stadiumPtr + 0xB0), envVal);

            // Supporter data is reached through a pointer read from the club record at +0x100.
            if (_stadium.ClubBasePointer != IntPtr.Zero)
            {
                ulong supporterPtr = _engine.Memory.ReadU64(_stadium.ClubBasePointer + 0x100);
                // The pointer is used only when it lies above 0x10000 and no higher than
                // 0x7FFFFFFFFFFF. Otherwise all supporter fields are skipped and the save goes on
                // to the stands.
                if (supporterPtr > 0x10000 && supporterPtr <= 0x7FFFFFFFFFFF)
                {
                    nint sptr = (nint)supporterPtr;
                    // Followers, stature and trendiness are addressed from sptr, while the bytes
                    // below are relative to supporterBase, which equals sptr + 0xF0. So the
                    // hardcore share at 0x0E lands at sptr + 0xFE.
                    nint supporterBase = sptr + 0xF0;

                    if (uint.TryParse(TxtSocialFollowers.Text.Replace(",", "").Trim(), out uint followers))
                        _engine.Memory.WriteU32(sptr + 0xF0, followers);

                    if (ushort.TryParse(TxtSocialStature.Text.Replace(",", "").Trim(), out ushort stature))
                        _engine.Memory.WriteU16(sptr + 0xF4, stature);

                    if (ushort.TryParse(TxtSocialTrendiness.Text.Replace(",", "").Trim(), out ushort trendiness))
                        _engine.Memory.WriteU16(sptr + 0xF6, trendiness);

                    // The six distribution shares are consecutive bytes at supporterBase + 0x0E to
                    // 0x13, each passed bounds 0 and 100.
                    WriteClampedByte(TxtDistHardcore, 0x0E, 0, 100, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtDistCore, 0x0F, 0, 100, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtDistFamily, 0x10, 0, 100, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtDistFairWeather, 0x11, 0, 100, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtDistCorporate, 0x12, 0, 100, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtDistCasual, 0x13, 0, 100, _engine.Memory, supporterBase);

                    // The six supporter attributes follow at 0x1C to 0x21, each passed bounds 1
                    // and 20.
                    WriteClampedByte(TxtSuppLoyalty, 0x1C, 1, 20, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtSuppPassion, 0x1D, 1, 20, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtSuppPatience, 0x1E, 1, 20, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtSuppAffluence, 0x1F, 1, 20, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtSuppTemperament, 0x20, 1, 20, _engine.Memory, supporterBase);
                    WriteClampedByte(TxtSuppExpectations, 0x21, 1, 20, _engine.Memory, supporterBase);
                }
            }

            // Stand records are written last, after the stadium and supporter fields. The message
            // appears even when some inputs were skipped because they failed to parse.
            BtnSaveStandData(stadiumPtr);
            MessageBox.Show("All stadium, supporter, and stand changes saved successfully to live memory!", "Stadium Editor", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Calls LoadStadiumData without saving first, so unsaved form edits are not written.
        /// </summary>
        private void BtnReload_Click(object sender, RoutedEventArgs e) => LoadStadiumData();

        private void BtnGoToClub_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the stadium has no club pointer.
            if (_stadium.ClubBasePointer != IntPtr.Zero)
            {
                if (Application.Current.MainWindow is MainWindow mw)
                {
                    // The Club passed on carries only the base pointer and name taken from the
                    // stadium.
                    var tempClub = new Club { BasePointer = _stadium.ClubBasePointer, Name = _stadium.ClubName };
                    mw.OpenClubTab(tempClub);
                }
            }
        }

        /// <summary>
        /// Creates eight specs on first use, or whenever the array length isn't eight, replacing
        /// any existing entries. Each starts with tiers "2", shape "Curved" and roof "Covered".
        /// </summary>
        private void EnsureStand3DSpecsInitialized()
        {
            if (_stand3DSpecs != null && _stand3DSpecs.Length == 8) return;
            _stand3DSpecs = new Stand3DBuilderSpec[8];
            for (int i = 0; i < 8; i++)
            {
                _stand3DSpecs[i] = new Stand3DBuilderSpec
                {
                    TiersTag = "2",
                    ShapeTag = "Curved",
                    RoofTag = "Covered"
                };
            }
        }

        /// <summary>
        /// Places the camera on a sphere of radius _camDistance around the point (0, 7, 0). Yaw
        /// turns it around the vertical axis, and pitch is clamped to 8 to 86 degrees, keeping the
        /// camera above the target's level and short of straight overhead.
        /// </summary>
        private void UpdateCamera3D()
        {
            if (StadiumCamera3D == null) return;

            double yawRad = _camYawDeg * Math.PI / 180.0;
            double pitchRad = Math.Clamp(_camPitchDeg, 8.0, 86.0) * Math.PI / 180.0;

            double y = _camDistance * Math.Sin(pitchRad);
            double horizDist = _camDistance * Math.Cos(pitchRad);
            double x = horizDist * Math.Sin(yawRad);
            // With distance 100, pitch 30 and yaw 90: y = 50, horizontal distance = 86.6, x = 86.6
            // and z = 0, so the camera sits on the +X side.
            double z = horizDist * Math.Cos(yawRad);

            var camPos = new System.Windows.Media.Media3D.Point3D(x, y, z);
            var target = new System.Windows.Media.Media3D.Point3D(0, 7, 0);

            StadiumCamera3D.Position = camPos;
            // The look direction is the vector from the camera to the target, keeping the view
            // centered on it as yaw and pitch change.
            StadiumCamera3D.LookDirection = target - camPos;
            StadiumCamera3D.UpDirection = new System.Windows.Media.Media3D.Vector3D(0, 1, 0);
        }

        private void Viewport3D_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (BrdViewport3DHost == null) return;
            // A drag switches auto-spin off, then records the press point as both the start and
            // the last position.
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;

            _isDragging3D = true;
            _mouseDownPos3D = e.GetPosition(BrdViewport3DHost);
            _lastMousePos3D = _mouseDownPos3D;

            // Capturing keeps mouse events routed to the host while the button is held, even when
            // the pointer leaves it.
            BrdViewport3DHost.CaptureMouse();
        }
    }
}
