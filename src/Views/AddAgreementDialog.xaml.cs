/*
 * Runs a WPF dialog that creates a new NationAgreement or edits one passed in, describing how a
 * nation, region or treaty is treated for foreign-player rules. The constructor fills the controls
 * from the existing agreement or from the default arguments. It then syncs the three type panels
 * (agreement preset, nation, region) and, for new items only, the classification text.
 * Selection-change handlers keep those panels and the classification in step while the user edits.
 * Save validates input for the chosen entity type and writes the values into the existing object
 * or a new one. It then exposes that object through ResultAgreement and closes with DialogResult
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;

namespace FM26Studio.Views
{
    public partial class AddAgreementDialog : Window
    {
        /// <summary>
        /// Nation list handed to the search picker; a null argument is replaced by an empty list.
        /// </summary>
        private readonly List<NamedEntity> _allNations;
        /// <summary>
        /// Non-null means edit mode: Save writes into this same instance instead of creating a new
        /// one.
        /// </summary>
        private readonly NationAgreement? _existing;
        /// <summary>
        /// Uid of the chosen nation, set from the existing agreement or the picker; Save writes it
        /// only when the entity type index is 1 and stores 0 otherwise.
        /// </summary>
        private uint _selectedNationUid;

        /// <summary>
        /// In edit mode this is the existing reference from construction on; in add mode it stays a
        /// blank NationAgreement until Save replaces it, so callers should read it only after
        /// DialogResult is true.
        /// </summary>
        public NationAgreement ResultAgreement { get; private set; }

        public AddAgreementDialog(List<NamedEntity> allNations, NationAgreement? existing = null, string defaultCategory = "Treated as EU", string defaultType = "Agreement")
        {
            // Must run first; every control used below is created here, and the helpers' null
            // checks let them run while named controls may still be missing.
            InitializeComponent();
            _allNations = allNations ?? new List<NamedEntity>();
            _existing = existing;

            if (_existing != null)
            {
                // Category and item type are mapped to fixed indexes: any category other than
                // "Treated as Non-Foreign" becomes index 0, and any item type other than "Nation"
                // or "Region" is shown as an agreement.
                TxtDialogTitle.Text = "Edit Foreign Rule: " + _existing.Name;
                this.Title = "Edit Agreement / Foreign Rule";

                // Match existing values
                if (_existing.Category == "Treated as Non-Foreign") CmbCategory.SelectedIndex = 1;
                else CmbCategory.SelectedIndex = 0;

                if (_existing.ItemType == "Nation")
                {
                    CmbEntityType.SelectedIndex = 1;
                    TxtNationName.Text = _existing.Name;
                    _selectedNationUid = _existing.NationUid;
                }
                else if (_existing.ItemType == "Region")
                {
                    CmbEntityType.SelectedIndex = 2;
                    // If no region item matches the stored name, the region combo keeps its
                    // current selection.
                    SelectRegionByName(_existing.Name);
                }
                else
                {
                    CmbEntityType.SelectedIndex = 0;
                    // Unknown agreement names fall back to the Custom preset with the stored name
                    // copied into the custom text box.
                    SelectAgreementByName(_existing.Name);
                }

                // Copied after the index changes so the stored classification replaces any text
                // the selection changes may have produced.
                TxtClassification.Text = _existing.AgreementType;
                TxtStartDate.Text = _existing.StartDate;
                TxtEndDate.Text = _existing.EndDate;
                ResultAgreement = _existing;
            }
            else
            {
                // Only "Nation" gets its own title; a "Region" default still shows the treaty
                // title.
                TxtDialogTitle.Text = defaultType == "Nation" ? "Add Treated Nation" : "Add Treaty / Agreement";
                this.Title = defaultType == "Nation" ? "Add Treated Nation" : "Add Treaty / Agreement";

                if (defaultCategory == "Treated as Non-Foreign") CmbCategory.SelectedIndex = 1;
                else CmbCategory.SelectedIndex = 0;

                if (defaultType == "Nation") CmbEntityType.SelectedIndex = 1;
                else if (defaultType == "Region") CmbEntityType.SelectedIndex = 2;
                else CmbEntityType.SelectedIndex = 0;

                ResultAgreement = new NationAgreement();
            }

            UpdateTypePanels();
            // The default classification is applied only to new items, so an edited agreement
            // keeps its stored classification text.
            if (_existing == null)
            {
                UpdateDefaultClassification();
            }
        }

        /// <summary>
        /// The first item whose text equals the name (ignoring case), or contains it without being
        /// a Custom item, is selected. An empty name is contained in every string, so it selects
        /// the first non-Custom item.
        /// </summary>
        private void SelectAgreementByName(string agreementName)
        {
            bool found = false;
            foreach (ComboBoxItem item in CmbAgreementPreset.Items)
            {
                string val = item.Content?.ToString() ?? "";
                if (val.Equals(agreementName, StringComparison.OrdinalIgnoreCase) || 
                   (val.Contains(agreementName, StringComparison.OrdinalIgnoreCase) && !val.Contains("Custom", StringComparison.OrdinalIgnoreCase)))
                {
                    CmbAgreementPreset.SelectedItem = item;
                    found = true;
                    break;
                }
            }
            // No preset matched, so the first item whose text contains "Custom" is selected and
            // the custom name panel is shown with the stored name.
            if (!found)
            {
                // Select the custom option
                foreach (ComboBoxItem item in CmbAgreementPreset.Items)
                {
                    if (item.Content?.ToString()?.Contains("Custom", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        CmbAgreementPreset.SelectedItem = item;
                        break;
                    }
                }
                if (PanelCustomAgreement != null)
                {
                    PanelCustomAgreement.Visibility = Visibility.Visible;
                    TxtCustomAgreementName.Text = agreementName;
                }
            }
        }

        /// <summary>
        /// Only an exact, case-insensitive match selects a region; otherwise nothing changes.
        /// </summary>
        private void SelectRegionByName(string regionName)
        {
            foreach (ComboBoxItem item in CmbRegion.Items)
            {
                if (string.Equals(item.Content?.ToString(), regionName, StringComparison.OrdinalIgnoreCase))
                {
                    CmbRegion.SelectedItem = item;
                    break;
                }
            }
        }

        private void CmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDefaultClassification();
        }

        /// <summary>
        /// A type change affects both which panel is visible and which classification applies, so
        /// both are refreshed.
        /// </summary>
        private void CmbEntityType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTypePanels();
            UpdateDefaultClassification();
        }

        /// <summary>
        /// Index 0 shows the agreement panel, 1 the nation panel and 2 the region panel. The custom
        /// name panel appears only under index 0 when the selected preset's text contains "Custom".
        /// </summary>
        private void UpdateTypePanels()
        {
            // Returns early while any of the three panels is still null.
            if (PanelAgreement == null || PanelNation == null || PanelRegion == null) return;

            // A missing type combo is treated as index 0, the agreement type.
            int idx = CmbEntityType?.SelectedIndex ?? 0;
            PanelAgreement.Visibility = idx == 0 ? Visibility.Visible : Visibility.Collapsed;
            PanelNation.Visibility = idx == 1 ? Visibility.Visible : Visibility.Collapsed;
            PanelRegion.Visibility = idx == 2 ? Visibility.Visible : Visibility.Collapsed;

            if (idx != 0 && PanelCustomAgreement != null)
            {
                PanelCustomAgreement.Visibility = Visibility.Collapsed;
            }
            else if (idx == 0 && PanelCustomAgreement != null)
            {
                bool isCustom = (CmbAgreementPreset?.SelectedItem as ComboBoxItem)?.Content?.ToString()?.Contains("Custom") == true;
                PanelCustomAgreement.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Overwrites the classification text from the category, entity type and preset, discarding
        /// any manual edit to that box.
        /// </summary>
        private void UpdateDefaultClassification()
        {
            if (TxtClassification == null) return;

            // Without a category selection, the EU wording is assumed.
            string cat = (CmbCategory?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Treated as EU";
            int idx = CmbEntityType?.SelectedIndex ?? 0;

            if (idx == 1) // Nation
            {
                TxtClassification.Text = cat == "Treated as EU" ? "EU Treated Nation Accord" : "Non-Foreign Nation Status";
                return;
            }
            if (idx == 2) // Region
            {
                TxtClassification.Text = "Regional Free Movement Accord";
                return;
            }

            // Treaty / Agreement based on selected preset
            string preset = (CmbAgreementPreset?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
            if (preset.Contains("Custom", StringComparison.OrdinalIgnoreCase))
            {
                // For a Custom preset the typed name is tested instead, so a custom name
                // containing "Mercosur" gets the Mercosur classification. Typing in that box does
                // not call this method by itself.
                preset = TxtCustomAgreementName?.Text ?? "";
            }

            // Keywords are tested in this order and the first hit wins; a preset containing both
            // "EEA" and "Overseas" gets the EEA/EFTA text. With no keyword, the wording depends
            // only on the category.
            if (preset.Contains("Cotonou", StringComparison.OrdinalIgnoreCase)) TxtClassification.Text = "Cotonou Agreement (ACP Nations)";
            else if (preset.Contains("EFTA", StringComparison.OrdinalIgnoreCase) || preset.Contains("EEA", StringComparison.OrdinalIgnoreCase)) TxtClassification.Text = "European Economic Area / EFTA";
            else if (preset.Contains("Mercosur", StringComparison.OrdinalIgnoreCase)) TxtClassification.Text = "Mercosur Trade & Movement Bloc";
            else if (preset.Contains("Overseas", StringComparison.OrdinalIgnoreCase)) TxtClassification.Text = "Overseas Territories Free Movement";
            else if (cat == "Treated as EU") TxtClassification.Text = "EU Freedom of Movement";
            else TxtClassification.Text = "Non-Foreign Status";
        }

        private void CmbAgreementPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PanelCustomAgreement != null)
            {
                bool isCustom = (CmbAgreementPreset?.SelectedItem as ComboBoxItem)?.Content?.ToString()?.Contains("Custom") == true;
                PanelCustomAgreement.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
            }
            UpdateDefaultClassification();
        }

        private void CmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Region classification is fixed text, so this only re-applies it.
            UpdateDefaultClassification();
        }

        private void BtnBrowseNation_Click(object sender, RoutedEventArgs e)
        {
            // The picker is modal and owned by this window; if it is cancelled or nothing is
            // picked, the previous nation name and uid stay.
            var dlg = new SearchPickerDialog("Select Treated Nation", _allNations)
            {
                Owner = this
            };
            if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
            {
                TxtNationName.Text = dlg.SelectedItem.Name;
                _selectedNationUid = (uint)dlg.SelectedItem.Id;
                UpdateDefaultClassification();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Each validation failure shows a warning and returns with the dialog still open, leaving
        /// ResultAgreement unchanged.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string cat = (CmbCategory.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Treated as EU";
            int tIdx = CmbEntityType.SelectedIndex;

            string itemType = "Agreement";
            string name = string.Empty;
            uint nationUid = 0;

            if (tIdx == 1) // Nation
            {
                itemType = "Nation";
                name = TxtNationName.Text.Trim();
                nationUid = _selectedNationUid;
                // The placeholder text "Select a country..." counts as no nation picked.
                if (string.IsNullOrEmpty(name) || name == "Select a country...")
                {
                    MessageBox.Show("Please pick a nation first.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else if (tIdx == 2) // Region
            {
                itemType = "Region";
                // Falls back to the combo's typed text only when there is no selected item or its
                // content is null.
                name = (CmbRegion.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? CmbRegion.Text.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    MessageBox.Show("Please select a region.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else // Agreement / Treaty
            {
                itemType = "Agreement";
                string preset = (CmbAgreementPreset.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                if (preset.Contains("Custom", StringComparison.OrdinalIgnoreCase))
                {
                    name = TxtCustomAgreementName.Text.Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        MessageBox.Show("Please enter a name for your custom treaty.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    // The preset label itself becomes the stored name; with no preset selected the
                    // name stays empty.
                    name = preset;
                }
            }

            // Edit mode changes the caller's object directly, so anything holding that reference
            // sees the new values.
            if (_existing != null)
            {
                _existing.Category = cat;
                _existing.ItemType = itemType;
                _existing.Name = name;
                _existing.NationUid = nationUid;
                _existing.AgreementType = TxtClassification.Text.Trim();
                // Blank dates are stored as "-" for the start and "Indefinite" for the end, and
                // IsActive is set true on every save, even if it was false before.
                _existing.StartDate = !string.IsNullOrWhiteSpace(TxtStartDate.Text) ? TxtStartDate.Text.Trim() : "-";
                _existing.EndDate = !string.IsNullOrWhiteSpace(TxtEndDate.Text) ? TxtEndDate.Text.Trim() : "Indefinite";
                _existing.IsActive = true;
                ResultAgreement = _existing;
            }
            else
            {
                var n = new NationAgreement
                {
                    Category = cat,
                    ItemType = itemType,
                    Name = name,
                    NationUid = nationUid,
                    AgreementType = TxtClassification.Text.Trim(),
                    StartDate = !string.IsNullOrWhiteSpace(TxtStartDate.Text) ? TxtStartDate.Text.Trim() : "-",
                    EndDate = !string.IsNullOrWhiteSpace(TxtEndDate.Text) ? TxtEndDate.Text.Trim() : "Indefinite",
                    IsActive = true
                };
                ResultAgreement = n;
            }

            // The caller learns of a successful save from DialogResult true and then reads
            // ResultAgreement.
            DialogResult = true;
            Close();
        }
    }
}
