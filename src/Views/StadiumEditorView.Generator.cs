/*
 * Drives the procedural stadium generator in the stadium editor. Choosing a preset fills the
 * generator controls and the eight per-stand specs in `_stand3DSpecs`. Later control changes and
 * seat colour clicks redraw the stadium through `RenderProceduralStadium`. That method reads the
 * controls, builds the 3D model, and splits the clamped total capacity across the eight stands by
 * tier-weighted proportions for the summary labels. The `_isRenderingGenerator` flag is shared
 * between the preset handler and `GenControl_Changed`, so that control changes made while a preset
 * is applied do not each trigger their own update. The pitch texture is drawn once and kept in a
 * static cache.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Microsoft.Win32;

namespace FM26Studio.Views;

public partial class StadiumEditorView : UserControl
{
    private void CbGenPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The handler can run while these combo boxes are still unassigned, so it returns early if
        // any of them is null. The other controls below are null-checked one by one instead.
        if (CbGenPreset == null || CbGenCorners == null || CbGenRoof == null) return;

        // Only a selected `ComboBoxItem` whose `Tag` is a string counts as a preset; any other
        // selection does nothing.
        if (CbGenPreset.SelectedItem is ComboBoxItem presetItem &&
            presetItem.Tag is string presetTag)
        {
            // Stand specs must exist before the cases below index into `_stand3DSpecs` or call
            // `ApplyUniformStandSpecs`.
            EnsureStand3DSpecsInitialized();
            // While this flag is true, any `GenControl_Changed` call raised by the control updates
            // below returns at once. The finally block clears it even if a step throws, so later
            // user edits still render.
            _isRenderingGenerator = true;
            try
            {
                // An unknown tag matches no case and changes nothing, but `SelectBuilderStand3D`
                // is still called after the flag is cleared.
                switch (presetTag)
                {
                    case "ModernBowl":
                        // Modern two-tier curved bowl (55,000)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 55000;
                        // `SelectComboItemByTag` leaves the selection as it was if no item has
                        // this tag.
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "ArchitecturalRibbing");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PTFEMembrane");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "2010_Present");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("2", "2", "Curved", "Curved", "Covered", "Covered");
                        break;

                    case "MetropolisSpire":
                        // Squared layout with corner towers (75,800)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 75800;
                        SelectComboItemByTag(CbGenCorners, "Towers");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "SpiralTowers");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "Polycarbonate");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("3", "2", "Squared", "Squared", "Covered", "Covered");
                        // Single-stand overrides come after `ApplyUniformStandSpecs`, so the
                        // uniform values are set first and only this entry differs.
                        _stand3DSpecs![6].TiersTag = "2"; // End 2
                        break;

                    case "ApexDiamond":
                        // Modern three-tier curved bowl (75,000)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 75000;
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "DiamondCushions");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PTFEMembrane");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "2010_Present");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("3", "3", "Curved", "Curved", "Covered", "Covered");
                        break;

                    case "GrandColosseum":
                        // Large open bowl with a covered main stand (99,350)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 99350;
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "Custom");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "ConcreteBalconies");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PTFEMembrane");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("3", "3", "Curved", "Curved", "Open", "Open");
                        // Only index 0 gets a covered roof; every other stand keeps the open roof
                        // set by the uniform call above.
                        _stand3DSpecs![0].RoofTag = "Covered"; // Main Stand 0
                        break;

                    case "Cartagonova":
                        // Squared layout with a taller main stand (74,310)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 74310;
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "HeritageBrick");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "MetalTruss");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("2", "2", "Squared", "Squared", "Covered", "Covered");
                        _stand3DSpecs![0].TiersTag = "3"; // Stand 0
                        // Two overrides give this preset three distinct tier values: index 0 gets
                        // "3", index 6 gets "1", and the rest keep "2".
                        _stand3DSpecs![6].TiersTag = "1"; // End 2
                        break;

                    case "FortressKop":
                        // Open corners with a massive kop end (61,276)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 61276;
                        SelectComboItemByTag(CbGenCorners, "Open");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "HeritageBrick");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "MetalTruss");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        // This is the only preset that checks the massive-end box, and it pairs
                        // with the "10" tier tag on index 6 below. `GenControl_Changed` also
                        // writes that same value when the box is checked by hand.
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = true;

                        ApplyUniformStandSpecs("3", "0", "Squared", "Squared", "Covered", "Open");
                        _stand3DSpecs![4].TiersTag = "2"; // Stand 4
                        // "10" is the same tier tag that `GenControl_Changed` writes to index 6
                        // when the massive-end box is checked.
                        _stand3DSpecs![6].TiersTag = "10"; // End 2 Kop
                        break;

                    case "TitanWrap":
                        // Four-tier domed bowl (83,186)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 83186;
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "Dome");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "MetallicRibbon");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PanoramaGlass");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "2010_Present");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("4", "4", "Curved", "Curved", "Covered", "Covered");
                        break;

                    case "ClassicEnglish":
                        // Classic English ground with moderate capacity (32,000)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 32000;
                        SelectComboItemByTag(CbGenCorners, "Open");
                        SelectComboItemByTag(CbGenRoof, "FullCanopy");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "HeritageBrick");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "MetalTruss");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "Pre1990");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("2", "0", "Squared", "Squared", "Pillars", "Open");
                        break;

                    case "AmericanTech":
                        // American/NFL style modern tech bowl (70,000)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 70000;
                        SelectComboItemByTag(CbGenCorners, "Towers");
                        SelectComboItemByTag(CbGenRoof, "Dome");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "GlassPromenade");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PanoramaGlass");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "2010_Present");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("3", "2", "Curved", "Curved", "Covered", "Covered");
                        break;

                    case "AsymmetricThree":
                        // Asymmetric three-stand bowl with open back (28,500)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 28500;
                        SelectComboItemByTag(CbGenCorners, "Open");
                        SelectComboItemByTag(CbGenRoof, "Custom");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "ConcreteBalconies");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "Polycarbonate");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("2", "0", "Squared", "Curved", "Covered", "Open");
                        _stand3DSpecs![0].TiersTag = "3"; // Main stand
                        // Setting index 6 to "0" leaves that end without tiers, while index 0 is
                        // raised to "3".
                        _stand3DSpecs![6].TiersTag = "0"; // Back end open
                        break;

                    case "CommunityGround":
                        // Small community club ground (9,500)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 9500;
                        SelectComboItemByTag(CbGenCorners, "Open");
                        SelectComboItemByTag(CbGenRoof, "MainOnly");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "HeritageBrick");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "Polycarbonate");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "1990_2010");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("1", "0", "Squared", "Curved", "Open", "Open");
                        _stand3DSpecs![0].RoofTag = "Covered"; // Main stand
                        // Indices 0 and 4 are both covered here; all other stands stay open.
                        _stand3DSpecs![4].RoofTag = "Covered"; // Other main side
                        break;

                    case "MegaColosseum":
                        // Massive stadium with high capacity (95,000)
                        if (SliderGenCapacity != null) SliderGenCapacity.Value = 95000;
                        SelectComboItemByTag(CbGenCorners, "Curved");
                        SelectComboItemByTag(CbGenRoof, "Dome");
                        if (CbGenExterior != null) SelectComboItemByTag(CbGenExterior, "GlassPromenade");
                        if (CbGenRoofMaterial != null) SelectComboItemByTag(CbGenRoofMaterial, "PanoramaGlass");
                        if (CbGenEra != null) SelectComboItemByTag(CbGenEra, "2010_Present");
                        if (ChkGenMassiveEnd != null) ChkGenMassiveEnd.IsChecked = false;

                        ApplyUniformStandSpecs("4", "4", "Curved", "Curved", "Covered", "Covered");
                        break;
                }
            }
            finally
            {
                _isRenderingGenerator = false;
            }

            // Called only after the flag is cleared and all specs are set, so it runs once against
            // the finished preset state.
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }
    }

    /// <summary>
    /// Selects the first item whose `Tag` equals the given string and stops. If nothing matches,
    /// the current selection stays. The foreach casts every item to `ComboBoxItem`, so a combo box
    /// holding other item types would throw `InvalidCastException`. Setting `SelectedItem` raises
    /// that combo box's `SelectionChanged`.
    /// </summary>
    private void SelectComboItemByTag(ComboBox cb, string tag)
    {
        foreach (ComboBoxItem item in cb.Items)
        {
            if (item.Tag as string == tag)
            {
                cb.SelectedItem = item;
                break;
            }
        }
    }

    private void GenControl_Changed(object sender, RoutedEventArgs e)
    {
        // Skips work while a preset is being applied, since the preset handler does its own update
        // once at the end.
        if (_isRenderingGenerator) return;
        EnsureStand3DSpecsInitialized();
        if (sender == ChkGenMassiveEnd && ChkGenMassiveEnd != null)
        {
            // Checking the box sets the tier tag of index 6 to "10". Unchecking it copies the tier
            // tag of index 2, so both ends match again.
            _stand3DSpecs![6].TiersTag = ChkGenMassiveEnd.IsChecked == true ? "10" : _stand3DSpecs![2].TiersTag;
            // The massive-end path calls `SelectBuilderStand3D`, not `RenderProceduralStadium`;
            // every other generator control goes to the else branch.
            SelectBuilderStand3D(_selectedBuilderStandIdx);
        }
        else
        {
            RenderProceduralStadium();
        }
    }

    private void BtnSeatColorPrimary_Click(object sender, RoutedEventArgs e)
    {
        Color[] presetColors = {
            Color.FromRgb(0x1D, 0x4E, 0xD8), // Blue 700
            Color.FromRgb(0xDC, 0x26, 0x26), // Red 600
            Color.FromRgb(0x16, 0xA3, 0x4A), // Green 600
            Color.FromRgb(0xCA, 0x8A, 0x04), // Yellow 600
            Color.FromRgb(0x47, 0x55, 0x69), // Slate 600
            Color.FromRgb(0x7C, 0x3A, 0xED), // Purple 600
            Color.FromRgb(0x02, 0x84, 0xC7)  // Sky 600
        };
        // `Array.IndexOf` returns -1 when the current colour is not in the list, so (-1 + 1) % 7
        // picks the first preset. From the last entry (index 6), 7 % 7 wraps back to index 0.
        int idx = Array.IndexOf(presetColors, _genPrimaryColor);
        int nextIdx = (idx + 1) % presetColors.Length;
        _genPrimaryColor = presetColors[nextIdx];
        // A fresh brush is assigned so the button shows the colour just chosen.
        BtnSeatColorPrimary.Background = new SolidColorBrush(_genPrimaryColor);
        RenderProceduralStadium();
    }

    private void BtnSeatColorSecondary_Click(object sender, RoutedEventArgs e)
    {
        Color[] presetColors = {
            Color.FromRgb(0xDC, 0x26, 0x26), // Red 600
            Color.FromRgb(0xF8, 0xFA, 0xFC), // White Slate 50
            Color.FromRgb(0xFA, 0xCC, 0x15), // Yellow 400
            Color.FromRgb(0x38, 0xBD, 0xF8), // Sky 400
            Color.FromRgb(0x1E, 0x29, 0x3B)  // Dark Slate navy
        };
        // Same cycling rule as the primary button over five colours: an unknown colour starts at
        // index 0, and index 4 wraps to 0.
        int idx = Array.IndexOf(presetColors, _genSecondaryColor);
        int nextIdx = (idx + 1) % presetColors.Length;
        _genSecondaryColor = presetColors[nextIdx];
        BtnSeatColorSecondary.Background = new SolidColorBrush(_genSecondaryColor);
        RenderProceduralStadium();
    }

    /// <summary>
    /// Maps a total capacity to a bracket string by checking thresholds in ascending order. For
    /// example, 9,999 gives "0_5k", 45,000 gives "40_50k", and anything from 50,000 up, including
    /// the 120,000 clamp limit, gives "50_75k".
    /// </summary>
    private static string GetFm26PrefabCapBracket(uint totalCap)
    {
        if (totalCap < 10000) return "0_5k";
        if (totalCap < 20000) return "10_20k";
        if (totalCap < 30000) return "20_30k";
        if (totalCap < 40000) return "30_40k";
        if (totalCap < 50000) return "40_50k";
        return "50_75k";
    }

    private (
        uint Main1, uint NearKop, uint FarKop,
        uint Main2, uint OppositeMain,
        uint Corner1, uint Corner2, uint Corner3
    ) Compute8StandCapacities(uint totalCap, string cornerMode, bool massiveEnd)
    {
        // Reads tier counts from `_stand3DSpecs`, so the specs must exist before the loop below
        // indexes entries 0 to 7.
        EnsureStand3DSpecsInitialized();
        
        // Proportional weights per stand:
        // Stand 0 (Main 1): 1.4
        // Stand 1 (Near Kop): 0.35
        // Stand 2 (Far Kop/End 1): 0.92
        // Stand 3 (Corner 1): 0.35
        // Stand 4 (Main 2): 1.4
        // Stand 5 (Corner 2): 0.35
        // Stand 6 (End 2/Kop): 0.92
        // Stand 7 (Corner 3): 0.35
        
        double[] weights = new double[8] { 1.4, 0.35, 0.92, 0.35, 1.4, 0.35, 0.92, 0.35 };
        
        // Calculate scaling multipliers based on our custom tier/structure definitions
        double[] multipliers = new double[8];
        double sumWeights = 0;
        
        for (int i = 0; i < 8; i++)
        {
            // The tuple positions returned at the end follow stand index order 0 to 7, matching
            // this loop.
            var s = _stand3DSpecs![i];
            int tiers = s.ActualTiers;
            // A stand with zero or negative tiers gets no share and is skipped by the allocation
            // loop below.
            if (tiers <= 0) 
            {
                multipliers[i] = 0d;
                continue;
            }
            
            bool isKopWall = s.IsKopWall;
            
            // Kop walls use a fixed multiplier, other stands scale with tier count
            double mult = 0.55 + tiers * 0.48;
            if (isKopWall)
            {
                mult = 2.45;
            }
            
            multipliers[i] = weights[i] * mult;
            sumWeights += multipliers[i];
        }
        
        // If no stand has tiers, a quarter of the total goes to tuple positions 0, 2, 4 and 6 and
        // the odd positions get 0. Integer division drops the remainder, so 25,001 yields 6,250
        // each, totalling 25,000.
        if (sumWeights <= 0.00001d)
        {
            uint evenShare = totalCap / 4;
            return (evenShare, 0u, evenShare, 0u, evenShare, 0u, evenShare, 0u);
        }
        
        uint[] caps = new uint[8];
        uint assignedSum = 0;
        int largestIdx = 0;
        
        for (int i = 0; i < 8; i++)
        {
            if (multipliers[i] > 0)
            {
                // Each active stand gets total × its multiplier ÷ the multiplier sum. `Math.Round`
                // uses banker's rounding by default. With every stand at 2 non-kop tiers, the
                // multiplier cancels and 55,000 splits by weight alone (sum 6.04): 12,748 for each
                // 1.4 stand, 8,377 for each 0.92 stand, and 3,187 for each 0.35 stand, which
                // totals 54,998.
                caps[i] = (uint)Math.Round(totalCap * (multipliers[i] / sumWeights));
                assignedSum += caps[i];
                // Despite its name, `largestIdx` ends as the highest index with a non-zero
                // multiplier, not the stand with the biggest share.
                largestIdx = i;
            }
        }
        
        // Adjust remainder into the last active stand
        if (assignedSum != totalCap)
        {
            // Rounding drift is corrected on that last active stand. In the 55,000 example, the
            // diff of +2 raises index 7 from 3,187 to 3,189. The difference is computed in long so
            // a negative diff does not wrap around as uint.
            long diff = (long)totalCap - assignedSum;
            // `Math.Max` stops a negative correction from pushing the stand below zero before the
            // cast back to uint.
            caps[largestIdx] = (uint)Math.Max(0L, caps[largestIdx] + diff);
        }
        
        return (caps[0], caps[1], caps[2], caps[3], caps[4], caps[5], caps[6], caps[7]);
    }

    private void RenderProceduralStadium()
    {
        EnsureStand3DSpecsInitialized();
        // Same clamp and fallbacks as BtnApplyGeneratedStadium_Click and the package export.
        uint totalCap = (uint)Math.Clamp(SliderGenCapacity?.Value ?? 25000, 2000, 120000);
        // Each combo box falls back to a fixed tag when the control is null or has no tagged
        // selection, so rendering never receives a null string.
        string era = (CbGenEra?.SelectedItem as ComboBoxItem)?.Tag as string ?? "2010_Present";
        string roof = (CbGenRoof?.SelectedItem as ComboBoxItem)?.Tag as string ?? "FullCanopy";
        string corners = (CbGenCorners?.SelectedItem as ComboBoxItem)?.Tag as string ?? "Curved";
        string exterior = (CbGenExterior?.SelectedItem as ComboBoxItem)?.Tag as string ?? "GlassPromenade";
        string roofMaterial = (CbGenRoofMaterial?.SelectedItem as ComboBoxItem)?.Tag as string ?? "PTFEMembrane";
        bool massiveEnd = ChkGenMassiveEnd?.IsChecked == true;

        // The deepest stand's tier count is passed as the overall tier figure, alongside the
        // per-stand specs.
        BuildHighDetail3DStadium(totalCap, _stand3DSpecs.Max(s => s.ActualTiers), era, corners, roof, exterior, roofMaterial);

        UpdateCapacityTierDisplay(totalCap);
        // Joins the capacity bracket and the era tag, e.g. 55,000 in "2010_Present" gives
        // "50_75k_2010_Present".
        if (TxtGenPrefabCode != null) TxtGenPrefabCode.Text = $"{GetFm26PrefabCapBracket(totalCap)}_{era}";
        // The split and the compass names follow the summary BtnApplyGeneratedStadium_Click shows.
        var (p1, p2, p3, p4, p5, p6, p7, p8) = Compute8StandCapacities(totalCap, corners, massiveEnd);
        // North shows stand 0, East stand 4, South stand 6 and West stand 2. Corners sums stands
        // 1, 3, 5 and 7. In the 55,000 example, North is 12,748 and Corners is 3,187 × 3 + 3,189 =
        // 12,750.
        if (TxtGenStatNorth != null) TxtGenStatNorth.Text = $"North: {p1:N0}";
        if (TxtGenStatEast != null) TxtGenStatEast.Text = $"East: {p5:N0}";
        if (TxtGenStatSouth != null) TxtGenStatSouth.Text = $"South: {p7:N0}";
        if (TxtGenStatWest != null) TxtGenStatWest.Text = $"West: {p3:N0}";
        if (TxtGenStatCorners != null) TxtGenStatCorners.Text = $"Corners: {p2 + p4 + p6 + p8:N0}";
    }

    private static Material CreateHighResPitchMaterial()
    {
        // The material is built once and kept in a static field, so every later call returns the
        // same instance without redrawing.
        if (_cachedPitchMaterial != null) return _cachedPitchMaterial;

        // The texture is 1024 × 680 pixels. The pitch is inset 52 pixels left and right and 44 top
        // and bottom, giving a 920 × 592 playing area.
        int w = 1024;
        int h = 680;
        var visual = new DrawingVisual();
        using (DrawingContext dc = visual.RenderOpen())
        {
            // Solid base grass green
            var baseGreen = new SolidColorBrush(Color.FromRgb(0x14, 0x53, 0x2D));
            dc.DrawRectangle(baseGreen, null, new Rect(0, 0, w, h));

            // Vertical mow stripes (18 pitch mow stripes)
            double pitchW = w - 104;
            double pitchH = h - 88;
            double mowCount = 18.0;
            // 920 ÷ 18 gives stripes about 51.1 pixels wide, alternating two greens starting at x
            // = 52.
            double stripeW = pitchW / mowCount;

            var lightGreen = new SolidColorBrush(Color.FromRgb(0x15, 0x80, 0x3D));
            var deepGreen = new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A));

            for (int i = 0; i < mowCount; i++)
            {
                // Each stripe is drawn 0.5 pixels wider than its step, so fractional edges overlap
                // instead of leaving hairline gaps.
                dc.DrawRectangle(i % 2 == 0 ? lightGreen : deepGreen, null, new Rect(52 + i * stripeW, 44, stripeW + 0.5, pitchH));
            }

            // Horizontal band highlights for physical directional depth
            var highlightGreen = new SolidColorBrush(Color.FromArgb(18, 255, 255, 255));
            int hBands = 10;
            double bandH = pitchH / hBands;
            // The pitch height is cut into ten bands of 59.2 pixels. Only even-numbered bands (0,
            // 2, 4, 6, 8) get the faint white overlay, so five bands are drawn.
            for (int j = 0; j < hBands; j += 2)
            {
                dc.DrawRectangle(highlightGreen, null, new Rect(52, 44 + j * bandH, pitchW, bandH));
            }

            // Crisp white pitch markings
            var linePen = new Pen(new SolidColorBrush(Color.FromArgb(235, 248, 250, 252)), 3.2);
            var markBrush = new SolidColorBrush(Color.FromArgb(235, 248, 250, 252));

            // Base Pitch Outline boundary
            dc.DrawRectangle(null, linePen, new Rect(52, 44, pitchW, pitchH));
            // Halfway Line (vertical center)
            dc.DrawLine(linePen, new Point(w * 0.5, 44), new Point(w * 0.5, 44 + pitchH));
            // Center Circle
            dc.DrawEllipse(null, linePen, new Point(w * 0.5, h * 0.5), pitchW * 0.088, pitchW * 0.088);
            // Center Spot
            dc.DrawEllipse(markBrush, null, new Point(w * 0.5, h * 0.5), 4.5, 4.5);

            // Left Large Box (18-yard box)
            double largeBoxW = pitchW * 0.158;
            double largeBoxH = pitchH * 0.58;
            double smallBoxW = pitchW * 0.052;
            double smallBoxH = pitchH * 0.27;

            // Boxes are centred on h rather than pitchH. The pitch has equal 44-pixel insets top
            // and bottom, so both give the same centre line.
            dc.DrawRectangle(null, linePen, new Rect(52, (h - largeBoxH) * 0.5, largeBoxW, largeBoxH));
            dc.DrawRectangle(null, linePen, new Rect(52, (h - smallBoxH) * 0.5, smallBoxW, smallBoxH));
            // The penalty spot sits 10.5% of the pitch width in from the goal line, about 97
            // pixels.
            dc.DrawEllipse(markBrush, null, new Point(52 + pitchW * 0.105, h * 0.5), 4.0, 4.0);

            // Right Large Box
            dc.DrawRectangle(null, linePen, new Rect(52 + pitchW - largeBoxW, (h - largeBoxH) * 0.5, largeBoxW, largeBoxH));
            dc.DrawRectangle(null, linePen, new Rect(52 + pitchW - smallBoxW, (h - smallBoxH) * 0.5, smallBoxW, smallBoxH));
            dc.DrawEllipse(markBrush, null, new Point(52 + pitchW - pitchW * 0.105, h * 0.5), 4.0, 4.0);

            // Corner arcs
            double arcR = 14;
            // Each arc runs clockwise with radius 14 from a point on one touchline to a point on
            // the other, bulging into the pitch at that corner. Each geometry is frozen before
            // drawing.
            void DrawCornerArc(Point start, Point end)
            {
                var pg = new StreamGeometry();
                using (StreamGeometryContext ctx = pg.Open())
                {
                    ctx.BeginFigure(start, false, false);
                    ctx.ArcTo(end, new Size(arcR, arcR), 0, false, SweepDirection.Clockwise, true, true);
                }
                pg.Freeze();
                dc.DrawGeometry(null, linePen, pg);
            }
            // Corners are drawn top-left, top-right, bottom-right, bottom-left. Each call is given
            // its start and end points so that the clockwise sweep curves inward.
            DrawCornerArc(new Point(52 + arcR, 44), new Point(52, 44 + arcR));
            DrawCornerArc(new Point(52 + pitchW, 44 + arcR), new Point(52 + pitchW - arcR, 44));
            DrawCornerArc(new Point(52 + pitchW - arcR, 44 + pitchH), new Point(52 + pitchW, 44 + pitchH - arcR));
            DrawCornerArc(new Point(52, 44 + pitchH - arcR), new Point(52 + arcR, 44 + pitchH));
        }

        // At 96 DPI one device-independent unit is one pixel, so the drawing coordinates map
        // directly onto the bitmap.
        var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(visual);
        // Freezing makes the bitmap unmodifiable, which lets the cached material that wraps it be
        // shared by every later caller.
        rtb.Freeze();

        _cachedPitchMaterial = CreateTextureMaterial(rtb, 0.28, 0.0);
        return _cachedPitchMaterial;
    }
}
