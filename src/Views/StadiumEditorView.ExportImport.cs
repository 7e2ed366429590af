/*
 * Saves and restores the stadium generator's settings as an indented JSON package. Export reads
 * the generator controls, the two seat colours and the per-stand 3D specs into an
 * FmStadiumPackageDto and writes it to a file the user picks. Import reads such a file and pushes
 * its values back into the same controls and fields. Both handlers call
 * EnsureStand3DSpecsInitialized before _stand3DSpecs is read or written. Any exception in either
 * path is reported in a message box instead of propagating.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FM26Studio.Views
{
    public partial class StadiumEditorView : UserControl
    {
        private void BtnExportStadium_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EnsureStand3DSpecsInitialized();
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Export 3D Stadium Architecture File",
                    Filter = "FM Stadium Package (*.fmstadium)|*.fmstadium|JSON File (*.json)|*.json",
                    FileName = ((_stadium?.Name ?? "Stadium").Replace(" ", "_")) + "_3D.fmstadium"
                };

                if (dlg.ShowDialog() == true)
                {
                    // Each tag falls back to a fixed default when its combo is null, has nothing
                    // selected, or the selected item's Tag is not a string. The slider's double is
                    // cast to uint, which drops any fraction.
                    var pkg = new FmStadiumPackageDto
                    {
                        StadiumName = _stadium?.Name ?? "Custom Stadium",
                        ClubName = _stadium?.ClubName ?? "",
                        Capacity = (uint)SliderGenCapacity.Value,
                        PresetTag = (CbGenPreset?.SelectedItem as ComboBoxItem)?.Tag as string ?? "ModernBowl",
                        ExteriorTag = (CbGenExterior?.SelectedItem as ComboBoxItem)?.Tag as string ?? "GlassPromenade",
                        RoofMaterialTag = (CbGenRoofMaterial?.SelectedItem as ComboBoxItem)?.Tag as string ?? "PTFEMembrane",
                        EraTag = (CbGenEra?.SelectedItem as ComboBoxItem)?.Tag as string ?? "2010_Present",
                        CornersTag = (CbGenCorners?.SelectedItem as ComboBoxItem)?.Tag as string ?? "Curved",
                        RoofTag = (CbGenRoof?.SelectedItem as ComboBoxItem)?.Tag as string ?? "FullCanopy",
                        IsMassiveEnd = ChkGenMassiveEnd?.IsChecked ?? false,
                        SeatColorPrimary = $"#{_genPrimaryColor.R:X2}{_genPrimaryColor.G:X2}{_genPrimaryColor.B:X2}",
                        SeatColorSecondary = $"#{_genSecondaryColor.R:X2}{_genSecondaryColor.G:X2}{_genSecondaryColor.B:X2}",
                        StandSpecs = [.. _stand3DSpecs],
                        ExportDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss UTC")
                    };

                    string json = JsonSerializer.Serialize(pkg, new JsonSerializerOptions { WriteIndented = true });
                    // WriteAllText replaces any existing file at the chosen path.
                    File.WriteAllText(dlg.FileName, json);

                    MessageBox.Show($"3D Stadium architecture exported to:\n{dlg.FileName}", "Export Successful",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Export error: {ex.Message}", "Export Stadium", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnImportStadium_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EnsureStand3DSpecsInitialized();
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Import 3D Stadium Architecture File",
                    Filter = "FM Stadium Package (*.fmstadium;*.json)|*.fmstadium;*.json"
                };

                if (dlg.ShowDialog() == true)
                {
                    string json = File.ReadAllText(dlg.FileName);
                    // A file holding the JSON literal null yields null and ends the import
                    // silently; malformed JSON throws and reaches the outer catch.
                    var pkg = JsonSerializer.Deserialize<FmStadiumPackageDto>(json);
                    if (pkg == null) return;

                    // The flag stays true for every control change below and is reset in the
                    // finally block even if one of them throws.
                    _isRenderingGenerator = true;
                    try
                    {
                        // Capacities under 2000, including a missing value that deserializes to 0,
                        // leave the slider untouched. Larger values are clamped for the slider,
                        // while the text shows the file's value unclamped: 150000 sets the slider
                        // to 120000 and the text to "150,000" in the current culture's grouping.
                        if (pkg.Capacity >= 2000 && SliderGenCapacity != null)
                        {
                            SliderGenCapacity.Value = Math.Clamp(pkg.Capacity, 2000u, 120000u);
                            if (TxtGenCapacityValue != null)
                                TxtGenCapacityValue.Text = pkg.Capacity.ToString("N0");
                        }

                        // A missing or empty tag keeps the combo's current selection.
                        if (!string.IsNullOrEmpty(pkg.PresetTag) && CbGenPreset != null)
                            SelectComboItemByTag(CbGenPreset, pkg.PresetTag);
                        if (!string.IsNullOrEmpty(pkg.ExteriorTag) && CbGenExterior != null)
                            SelectComboItemByTag(CbGenExterior, pkg.ExteriorTag);
                        if (!string.IsNullOrEmpty(pkg.RoofMaterialTag) && CbGenRoofMaterial != null)
                            SelectComboItemByTag(CbGenRoofMaterial, pkg.RoofMaterialTag);
                        if (!string.IsNullOrEmpty(pkg.EraTag) && CbGenEra != null)
                            SelectComboItemByTag(CbGenEra, pkg.EraTag);
                        if (!string.IsNullOrEmpty(pkg.CornersTag) && CbGenCorners != null)
                            SelectComboItemByTag(CbGenCorners, pkg.CornersTag);
                        if (!string.IsNullOrEmpty(pkg.RoofTag) && CbGenRoof != null)
                            SelectComboItemByTag(CbGenRoof, pkg.RoofTag);

                        if (ChkGenMassiveEnd != null)
                            ChkGenMassiveEnd.IsChecked = pkg.IsMassiveEnd;

                        // Specs are applied only when the file has exactly eight entries; any
                        // other count keeps all current specs. The copy writes indices 0 to 7 into
                        // the existing collection, so it must already hold eight slots.
                        if (pkg.StandSpecs != null && pkg.StandSpecs.Count == 8)
                        {
                            for (int i = 0; i < 8; i++)
                            {
                                _stand3DSpecs[i] = pkg.StandSpecs[i];
                            }
                        }

                        if (!string.IsNullOrEmpty(pkg.SeatColorPrimary))
                        {
                            // An unparseable colour string throws here and is swallowed, keeping
                            // the previous colour and button background.
                            try
                            {
                                _genPrimaryColor = (Color)ColorConverter.ConvertFromString(pkg.SeatColorPrimary);
                                if (BtnSeatColorPrimary != null)
                                    BtnSeatColorPrimary.Background = new SolidColorBrush(_genPrimaryColor);
                            }
                            catch
                            {
                            }
                        }
                        if (!string.IsNullOrEmpty(pkg.SeatColorSecondary))
                        {
                            try
                            {
                                _genSecondaryColor = (Color)ColorConverter.ConvertFromString(pkg.SeatColorSecondary);
                                if (BtnSeatColorSecondary != null)
                                    BtnSeatColorSecondary.Background = new SolidColorBrush(_genSecondaryColor);
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        _isRenderingGenerator = false;
                    }

                    // Runs once, after the flag is cleared, for the stand index that was selected
                    // before the import.
                    SelectBuilderStand3D(_selectedBuilderStandIdx);
                }
            }
            catch (Exception ex)
            {
                // Values applied before a failure stay applied, since nothing is rolled back.
                MessageBox.Show("Import error: " + ex.Message, "Import Stadium", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
