/*
 * Drives the orbit camera of the 3D stadium preview and edits the eight stand specs that the
 * procedural builder renders. Mouse drag, wheel, preset buttons and the auto-spin timer change
 * yaw, pitch and distance, and then call UpdateCamera3D. A short click instead hit-tests the
 * viewport and maps the hit model to a stand index through _modelToStandIndex. In _stand3DSpecs,
 * even indices are treated as main stands and odd ones as corners. Builder handlers change those
 * specs and finish with SelectBuilderStand3D, which refreshes the buttons and combos under the
 * _isRenderingGenerator guard and re-renders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace FM26Studio.Views
{
    public partial class StadiumEditorView : UserControl
    {
        /// <summary>
        /// Finishes a drag. If the pointer ended less than 6 pixels from _mouseDownPos3D, the
        /// gesture counts as a click and selects the stand under it. Longer movement was an orbit
        /// and selects nothing.
        /// </summary>
        private void Viewport3D_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging3D) return;
            _isDragging3D = false;
            BrdViewport3DHost?.ReleaseMouseCapture();
            if (BrdViewport3DHost != null && StadiumViewport3D != null)
            {
                var mouseUpPos = e.GetPosition(BrdViewport3DHost);
                // Euclidean distance in host coordinates. For example, down at (100,100) and up at
                // (103,104) gives 5, which is under 6, so it is treated as a click.
                double dist = Math.Sqrt(Math.Pow(mouseUpPos.X - _mouseDownPos3D.X, 2) + Math.Pow(mouseUpPos.Y - _mouseDownPos3D.Y, 2));
                if (dist < 6)
                {
                    var clickPos = e.GetPosition(StadiumViewport3D);
                    int clickedStand = -1;

                    // Walks the hits in order and stops at the first model found in
                    // _modelToStandIndex. Models missing from the map return Continue, so a stand
                    // behind them can still be found.
                    VisualTreeHelper.HitTest(StadiumViewport3D, null, result =>
                    {
                        if (result is RayMeshGeometry3DHitTestResult meshHit && meshHit.ModelHit != null)
                        {
                            if (_modelToStandIndex.TryGetValue(meshHit.ModelHit, out int standIdx))
                            {
                                clickedStand = standIdx;
                                return HitTestResultBehavior.Stop;
                            }
                        }
                        return HitTestResultBehavior.Continue;
                    }, new PointHitTestParameters(clickPos));

                    // -1 means no mapped model was hit. Only indices 0 to 7 reach the selection.
                    if (clickedStand >= 0 && clickedStand < 8) SelectBuilderStand3D(clickedStand);
                }
            }
        }

        /// <summary>
        /// Orbits by the delta from the previous move event rather than from the press point. That
        /// is why _lastMousePos3D is overwritten on every move.
        /// </summary>
        private void Viewport3D_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging3D || BrdViewport3DHost == null) return;
            var currentPos = e.GetPosition(BrdViewport3DHost);
            double dx = currentPos.X - _lastMousePos3D.X;
            double dy = currentPos.Y - _lastMousePos3D.Y;
            _lastMousePos3D = currentPos;
            // Yaw changes by 0.45 degrees per pixel, opposite to the horizontal motion. The % only
            // bounds the magnitude, so yaw can go negative: yaw 2 with dx 10 gives -2.5.
            _camYawDeg = (_camYawDeg - dx * 0.45) % 360.0;
            // Pitch changes by 0.32 degrees per pixel and stays within 8 to 86 degrees.
            _camPitchDeg = Math.Clamp(_camPitchDeg + dy * 0.32, 8.0, 86.0);
            UpdateCamera3D();
        }

        private void Viewport3D_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard 120-unit wheel notch forward moves 8.4 units closer, for example 205 down
            // to 196.6. The result stays within 60 to 340.
            _camDistance = Math.Clamp(_camDistance - e.Delta * 0.07, 60.0, 340.0);
            UpdateCamera3D();
        }

        /// <summary>
        /// Each preset unchecks auto-spin first, then sets a fixed yaw, pitch and distance. Reset
        /// uses the same three values as Aerial.
        /// </summary>
        private void BtnCamAerial_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;
            _camYawDeg = 32.0; _camPitchDeg = 34.0; _camDistance = 205.0; UpdateCamera3D();
        }
        private void BtnCamExterior_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;
            _camYawDeg = 28.0; _camPitchDeg = 12.5; _camDistance = 172.0; UpdateCamera3D();
        }
        private void BtnCamTop_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;
            _camYawDeg = 0.0; _camPitchDeg = 84.0; _camDistance = 230.0; UpdateCamera3D();
        }
        private void BtnCamPitch_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;
            _camYawDeg = 48.0; _camPitchDeg = 14.0; _camDistance = 92.0; UpdateCamera3D();
        }
        private void BtnCamReset_Click(object sender, RoutedEventArgs e)
        {
            if (BtnCamAutoSpin?.IsChecked == true) BtnCamAutoSpin.IsChecked = false;
            _camYawDeg = 32.0; _camPitchDeg = 34.0; _camDistance = 205.0; UpdateCamera3D();
        }

        /// <summary>
        /// The timer is created once and reused across toggles, so the tick handler is attached
        /// only once. Unchecking stops the timer but keeps it.
        /// </summary>
        private void BtnCamAutoSpin_Changed(object sender, RoutedEventArgs e)
        {
            bool isSpinning = BtnCamAutoSpin?.IsChecked == true;
            if (isSpinning)
            {
                if (_autoSpinTimer == null)
                {
                    _autoSpinTimer = new System.Windows.Threading.DispatcherTimer();
                    _autoSpinTimer.Interval = TimeSpan.FromMilliseconds(30);
                    _autoSpinTimer.Tick += (s, ev) =>
                    {
                        // At 0.55 degrees per 30 ms tick, the view turns about 18 degrees per
                        // second.
                        _camYawDeg = (_camYawDeg + 0.55) % 360.0;
                        UpdateCamera3D();
                    };
                }
                _autoSpinTimer.Start();
            }
            else
            {
                _autoSpinTimer?.Stop();
            }
        }

        /// <summary>
        /// Clamps the index, restyles all eight buttons, and loads the selected spec into the
        /// per-stand combos. Stands whose ActualTiers is 0 get the dimmed empty colours unless they
        /// are selected.
        /// </summary>
        private void SelectBuilderStand3D(int standIdx)
        {
            EnsureStand3DSpecsInitialized();
            _selectedBuilderStandIdx = Math.Clamp(standIdx, 0, 7);
            var btns = new[] { BtnGenSelStand0, BtnGenSelStand1, BtnGenSelStand2, BtnGenSelStand3, BtnGenSelStand4, BtnGenSelStand5, BtnGenSelStand6, BtnGenSelStand7 };
            for (int i = 0; i < 8; i++)
            {
                var b = btns[i];
                if (b == null) continue;
                bool isSel = i == _selectedBuilderStandIdx;
                bool isEmpty = _stand3DSpecs[i].ActualTiers == 0;
                b.Background = new SolidColorBrush(isSel ? Color.FromRgb(29,78,216) : (isEmpty ? Color.FromRgb(9,13,22) : Color.FromRgb(15,23,42)));
                b.BorderBrush = new SolidColorBrush(isSel ? Color.FromRgb(56,189,248) : Color.FromRgb(51,65,85));
                b.Foreground = new SolidColorBrush(isSel ? Colors.White : (isEmpty ? Color.FromRgb(100,116,139) : Color.FromRgb(203,213,225)));
            }
            if (TxtGenSelectedStandLabel != null) TxtGenSelectedStandLabel.Text = Stand3DDisplayNames[_selectedBuilderStandIdx];
            // Saves and restores the flag instead of clearing it. Handlers that return early on
            // this flag therefore ignore the combo changes made here and do not write half-updated
            // values back into the spec.
            bool prev = _isRenderingGenerator; _isRenderingGenerator = true;
            try
            {
                var spec = _stand3DSpecs[_selectedBuilderStandIdx];
                if (CbGenStandTiers != null) SelectComboItemByTag(CbGenStandTiers, spec.TiersTag);
                if (CbGenStandShape != null) SelectComboItemByTag(CbGenStandShape, spec.ShapeTag);
                if (CbGenStandRoof != null) SelectComboItemByTag(CbGenStandRoof, spec.RoofTag);
            }
            finally { _isRenderingGenerator = prev; }
            // Runs on every selection, so every builder edit that ends here also redraws the
            // stadium.
            RenderProceduralStadium();
        }

        private void BtnGenSelectStand_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the stand index as text. Tags that are not numeric are
            // ignored.
            if (sender is Button btn && btn.Tag is string tagText && int.TryParse(tagText, out int idx)) SelectBuilderStand3D(idx);
        }

        /// <summary>
        /// Copies all three combo tags into the selected spec, then reselects the stand to restyle
        /// the buttons and re-render.
        /// </summary>
        private void PerStandControl_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_isRenderingGenerator) return;
            EnsureStand3DSpecsInitialized();
            var spec = _stand3DSpecs[_selectedBuilderStandIdx];
            if (CbGenStandTiers?.SelectedItem is ComboBoxItem tierItem && tierItem.Tag is string tTag) spec.TiersTag = tTag;
            if (CbGenStandShape?.SelectedItem is ComboBoxItem shapeItem && shapeItem.Tag is string sTag) spec.ShapeTag = sTag;
            if (CbGenStandRoof?.SelectedItem is ComboBoxItem roofItem && roofItem.Tag is string rTag) spec.RoofTag = rTag;
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }

        /// <summary>
        /// Copies the selected stand's tiers, shape and roof to main stands 0, 2, 4 and 6. If a
        /// corner is selected, it keeps its own values.
        /// </summary>
        private void BtnCopyStandToMains_Click(object sender, RoutedEventArgs e)
        {
            EnsureStand3DSpecsInitialized();
            var selected = _stand3DSpecs[_selectedBuilderStandIdx];
            foreach (int idx in new[] { 0, 2, 4, 6 })
            {
                _stand3DSpecs[idx].TiersTag = selected.TiersTag;
                _stand3DSpecs[idx].ShapeTag = selected.ShapeTag;
                _stand3DSpecs[idx].RoofTag = selected.RoofTag;
            }
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }

        private void CbGenRoof_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isRenderingGenerator || CbGenRoof == null) return;
            EnsureStand3DSpecsInitialized();
            var selItem = CbGenRoof.SelectedItem as ComboBoxItem;
            // A missing selection or tag falls back to "FullCanopy".
            string roofMode = selItem?.Tag as string ?? "FullCanopy";
            // "Custom" keeps each stand's current roof. Any tag not matched below, such as "Dome",
            // sets every stand to Covered.
            if (roofMode != "Custom")
            {
                for (int i = 0; i < 8; i++)
                {
                    bool isMain = (i % 2 == 0);
                    if (roofMode == "NoRoof") _stand3DSpecs[i].RoofTag = "Open";
                    else if (roofMode == "MainOnly") _stand3DSpecs[i].RoofTag = isMain ? "Covered" : "Open";
                    else if (roofMode == "FullCanopy") _stand3DSpecs[i].RoofTag = "Covered";
                    else _stand3DSpecs[i].RoofTag = "Covered";
                }
            }
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }

        private void CbGenCorners_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isRenderingGenerator || CbGenCorners == null) return;
            EnsureStand3DSpecsInitialized();
            var selItem = CbGenCorners.SelectedItem as ComboBoxItem;
            // A missing selection falls back to "Curved".
            string cornerMode = selItem?.Tag as string ?? "Curved";
            // Corner tiers follow stand 0, with a floor of 1 so an empty stand 0 still yields one
            // tier. With 3 main tiers, "Towers" gives "2" and other non-Open modes give "3". With
            // 1 tier, "Towers" also gives "1".
            int mainTierCount = Math.Max(1, _stand3DSpecs[0].ActualTiers);
            string targetCornerTiers = cornerMode switch
            {
                "Open" => "0",
                "Towers" => Math.Max(1, mainTierCount - 1).ToString(),
                _ => mainTierCount.ToString()
            };
            string targetCornerShape = _stand3DSpecs[0].ShapeTag;
            foreach (int idx in new[] { 1, 3, 5, 7 })
            {
                _stand3DSpecs[idx].TiersTag = targetCornerTiers;
                _stand3DSpecs[idx].ShapeTag = targetCornerShape;
                // Open corners keep their existing roof. Only their tier count is set to zero.
                if (cornerMode != "Open") _stand3DSpecs[idx].RoofTag = _stand3DSpecs[0].RoofTag;
            }
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }

        /// <summary>
        /// Derives builder settings from the live stand list: capacity, corners, era, roof mode and
        /// per-stand specs. It does nothing unless at least eight stands and the capacity slider
        /// exist.
        /// </summary>
        private void Sync3DBuilderFromCurrentStands()
        {
            if (_standsList == null || _standsList.Count < 8 || SliderGenCapacity == null) return;
            EnsureStand3DSpecsInitialized();
            _isRenderingGenerator = true;
            try
            {
                uint standsTotalCap = 0;
                if (TxtTotalCapacity != null)
                {
                    // Strips both comma and period separators, so "45,000" and "45.000" both parse
                    // as 45000. A failed parse leaves 0, which falls through to summing the stand
                    // capacities.
                    string rawText = TxtTotalCapacity.Text.Replace(",", "").Replace(".", "").Trim();
                    uint.TryParse(rawText, out standsTotalCap);
                }
                if (standsTotalCap == 0) foreach (var s in _standsList) standsTotalCap += s.Capacity;
                // Totals below 2000 are replaced by 15000. The slider is clamped to 120000, but
                // the text shows the unclamped total, so 130000 appears as "130,000" while the
                // slider sits at 120000.
                if (standsTotalCap < 2000) standsTotalCap = 15000;
                SliderGenCapacity.Value = Math.Clamp(standsTotalCap, 2000, 120000);
                if (TxtGenCapacityValue != null) TxtGenCapacityValue.Text = standsTotalCap.ToString("N0");

                // && binds tighter than ||, so a corner counts only if it is both in use and has
                // capacity.
                bool hasCorners = _standsList[1].IsInUse && _standsList[1].Capacity > 0 ||
                                  _standsList[3].IsInUse && _standsList[3].Capacity > 0 ||
                                  _standsList[5].IsInUse && _standsList[5].Capacity > 0 ||
                                  _standsList[7].IsInUse && _standsList[7].Capacity > 0;
                if (CbGenCorners != null) SelectComboItemByTag(CbGenCorners, hasCorners ? "Curved" : "Open");

                // A stand counts as active if it is in use or has any capacity. The average age,
                // the covered count and the arch check use only active stands.
                double avgAge = 0; bool hasHistoricalArches = false; int activeCount = 0; int coveredCount = 0;
                foreach (var s in _standsList)
                {
                    if (s.IsInUse || s.Capacity > 0)
                    {
                        avgAge += s.Age; activeCount++;
                        if (s.HasRoof) coveredCount++;
                        if (s.HasRoofSupport) hasHistoricalArches = true;
                    }
                }
                if (activeCount > 0) avgAge /= activeCount;
                if (CbGenEra != null)
                {
                    // Any roof support forces "Pre1990". Otherwise the average age decides: 35 or
                    // more gives Pre1990, 15 to 35 gives 1990_2010, and an average of 20 lands in
                    // 1990_2010.
                    string eraTag = hasHistoricalArches || avgAge >= 35 ? "Pre1990" : (avgAge >= 15 ? "1990_2010" : "2010_Present");
                    SelectComboItemByTag(CbGenEra, eraTag);
                }

                for (int i = 0; i < 8; i++)
                {
                    var s = _standsList[i];
                    // Tiers by capacity: under 4500 gives 1, under 12000 gives 2, under 22000
                    // gives 3, otherwise 4. So 8000 gives 2 and 22000 gives 4. Unused or
                    // zero-capacity stands get 0.
                    int tiersCount = !s.IsInUse || s.Capacity == 0 ? 0 : (s.Capacity < 4500 ? 1 : (s.Capacity < 12000 ? 2 : (s.Capacity < 22000 ? 3 : 4)));
                    _stand3DSpecs[i].TiersTag = tiersCount.ToString();
                    _stand3DSpecs[i].ShapeTag = hasCorners ? "Curved" : "Squared";
                    _stand3DSpecs[i].RoofTag = !s.HasRoof ? "Open" : (s.HasRoofSupport ? "Pillars" : "Covered");
                }
                if (CbGenRoof != null)
                {
                    // A checked retractable roof wins. Otherwise no covered active stands gives
                    // NoRoof, some gives Custom, and all gives FullCanopy.
                    string roofConfig = ChkRetractableRoof?.IsChecked == true ? "Dome" : (coveredCount == 0 ? "NoRoof" : (coveredCount < activeCount ? "Custom" : "FullCanopy"));
                    SelectComboItemByTag(CbGenRoof, roofConfig);
                }
            }
            finally { _isRenderingGenerator = false; }
            // Runs after the flag is cleared, so the selected stand's combos and the render pick
            // up the new specs.
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }

        private void BtnSyncFromLiveStands_Click(object sender, RoutedEventArgs e) => Sync3DBuilderFromCurrentStands();

        /// <summary>
        /// Truncates the slider value for display and redraws the stadium on every change.
        /// </summary>
        private void SliderGenCapacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TxtGenCapacityValue == null) return;
            TxtGenCapacityValue.Text = ((int)SliderGenCapacity.Value).ToString("N0");
            RenderProceduralStadium();
        }

        private void TxtGenCapacityValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SliderGenCapacity == null) return;
            string raw = TxtGenCapacityValue.Text.Replace(",", "").Replace(".", "").Trim();
            // Accepts 2000 to 150000, then clamps to the slider's own bounds. The equality check
            // stops the slider from being reassigned when the text was just written by the slider
            // handler.
            if (int.TryParse(raw, out int cap) && cap >= 2000 && cap <= 150000)
            {
                if ((int)SliderGenCapacity.Value != cap) SliderGenCapacity.Value = Math.Clamp(cap, (int)SliderGenCapacity.Minimum, (int)SliderGenCapacity.Maximum);
            }
        }

        /// <summary>
        /// Sets main stands (even indices) and corners (odd) from the paired arguments. It neither
        /// refreshes the controls nor renders, so the caller has to follow up, for example with
        /// SelectBuilderStand3D.
        /// </summary>
        private void ApplyUniformStandSpecs(string mainTiers, string cornerTiers, string mainShape, string cornerShape, string mainRoof, string cornerRoof)
        {
            EnsureStand3DSpecsInitialized();
            for (int i = 0; i < 8; i++)
            {
                bool isMain = i % 2 == 0;
                _stand3DSpecs[i].TiersTag = isMain ? mainTiers : cornerTiers;
                _stand3DSpecs[i].ShapeTag = isMain ? mainShape : cornerShape;
                _stand3DSpecs[i].RoofTag = isMain ? mainRoof : cornerRoof;
            }
        }
    }
}
