/*
 * Provides the editor panel for one player held in an attached game process: the constructor fills
 * the fixed dropdowns, binds the language and relationship lists, wires attribute syncing and
 * maps, loads the player from memory and then hands the same engine and player to the comparison
 * view. The nationality and city pickers share lists that are built on first use and then reused.
 * The selected IDs are kept in fields, separate from the text boxes that show the names. A counter
 * of confirmed but unsaved changes drives a badge, and only RegisterUnsavedChange and
 * ClearUnsavedChanges change it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class PlayerEditorView : UserControl
    {
        private readonly GameEngineService _engine;
        private readonly Player _player;
        /// <summary>
        /// Each entry pairs an attribute text box with an offset. There are separate lists for
        /// scaled attributes, direct attributes and positions.
        /// </summary>
        private readonly List<(TextBox txt, int offset)> _scaledAttributes = new();
        private readonly List<(TextBox txt, int offset)> _directAttributes = new();
        private readonly List<(TextBox txt, int offset)> _positions = new();
        private ulong _selectedNationId = 0;
        /// <summary>
        /// 0xFFFFFFFF marks "no secondary nationality". The remove button sets it back to this
        /// value, and UpdateNationalitiesSummary treats it, and zero, as none.
        /// </summary>
        private ulong _selectedSecondaryNationId = 0xFFFFFFFFUL;
        // Whether the load found a secondary nationality, so Save knows there is one to remove.
        private bool _loadedSecondaryNationality;
        /// <summary>
        /// Set by the city picker. BtnEditCity_Click matches it against the unique, row and random
        /// IDs of the cached cities.
        /// </summary>
        private ulong _selectedCityId = 0;

        // Cached reference lists for popup pickers — built once, reused across opens
        private List<NamedEntity>? _cachedNations;
        /// <summary>
        /// Filled on the first city search, from the main window's city list or from a direct
        /// memory scan. After that it is reused until it is empty.
        /// </summary>
        private List<NamedEntity>? _cachedCities;
        private readonly RelationshipManager _relationshipManager;

        /// <summary>
        /// Counts calls to RegisterUnsavedChange since the last clear. UpdateUnsavedBadge reads it
        /// to choose the badge text and visibility.
        /// </summary>
        private int _unsavedChangesCount;

        private readonly List<ComboOption.PlayerTraitItem> _traitDefinitions = new();
        private readonly ObservableCollection<SpokenLanguageItem> _playerLanguages = new();
        private readonly ObservableCollection<PlayerRelationshipItem> _playerRelationships = new();

        public PlayerEditorView(GameEngineService engine, Player player)
        {
            // Must run before anything else, because every line below touches named XAML controls.
            InitializeComponent();
            _engine = engine;
            _player = player;
            _relationshipManager = new RelationshipManager(_engine);

            InitializeAppearanceDropdowns();
            CboPlayingTime.ItemsSource = PlayingTimeOption.GetOptions();
            CboFuturePlayingTime.ItemsSource = PlayingTimeOption.GetOptions();
            CboTransferActivity.ItemsSource = TransferActivityOption.GetOptions();

            ListPlayerLanguages.ItemsSource = _playerLanguages;

            // Null-checked so the constructor still completes if the relationships grid is absent
            // from the loaded layout.
            if (GridRelationships != null)
            {
                GridRelationships.ItemsSource = _playerRelationships;
            }
            
            // Subscribed before LoadDataFromMemory, so if the load sets a birth date, this handler
            // also runs for that value.
            DpBirthDate.SelectedDateChanged += DpBirthDate_SelectedDateChanged;

            // Attribute syncing and the offset maps are set up before the load, so they already
            // exist when the load fills the text boxes.
            WireAttributeSync();
            RegisterAttributeMaps();

            LoadDataFromMemory();

            // Initialize in-view comparison mode with shared engine reference
            if (ComparisonView != null)
            {
                // Called last, so the comparison view gets the engine and player only after this
                // view has loaded its own data.
                ComparisonView.InitializeEngine(_engine, _player);
            }
        }

        #region Appearance Dropdowns

        private void InitializeAppearanceDropdowns()
        {
            // Body Types
            CboBodyType.ItemsSource = new List<ComboOption>
            {
                new ComboOption("Ectomorph (Slim)", 1),
                new ComboOption("Mesomorph (Athletic)", 2),
                new ComboOption("Endomorph (Stocky)", 3)
            };

            // Hair Color
            CboHairColour.ItemsSource = new List<ComboOption>
            {
                new ComboOption("Black", 1),
                new ComboOption("Dark Brown", 2),
                new ComboOption("Light Brown", 3),
                new ComboOption("Blonde", 4),
                new ComboOption("Auburn / Red", 5),
                new ComboOption("Grey / White", 6),
                new ComboOption("Bald / None", 7)
            };

            // Hair Length
            CboHairLength.ItemsSource = new List<ComboOption>
            {
                new ComboOption("Bald", 0),
                new ComboOption("Short", 1),
                new ComboOption("Medium", 2),
                new ComboOption("Long", 3)
            };

            // Skin Tone (1 to 20)
            var skinTones = new List<ComboOption>();
            // Counts 1 through 20 inclusive, giving 20 entries whose value equals the label
            // number. A byte counter is enough because the loop stops at 21.
            for (byte i = 1; i <= 20; i++)
            {
                skinTones.Add(new ComboOption($"Skin Tone {i}", i));
            }
            CboSkinTone.ItemsSource = skinTones;

            // Ethnicity
            CboEthnicity.ItemsSource = new List<ComboOption>
            {
                new ComboOption("Northern European", 0),
                new ComboOption("Mediterranean", 1),
                new ComboOption("African / Caribbean", 2),
                new ComboOption("East Asian", 3),
                new ComboOption("South Asian", 4),
                new ComboOption("Middle Eastern", 5),
                new ComboOption("South American", 6)
            };
        }

        private void EnsureCachedNations()
        {
            // The list is rebuilt when it is null or empty. If the nation database has no entries,
            // every call repeats the (empty) build.
            if (_cachedNations == null || _cachedNations.Count == 0)
            {
                _cachedNations = new List<NamedEntity>();
                foreach (var kvp in NationDatabase.Nations)
                    _cachedNations.Add(new NamedEntity(kvp.Key, kvp.Value));
                // Sorts by display name, ordinal and case-insensitive, so the picker lists nations
                // alphabetically whatever order the dictionary gives.
                _cachedNations.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            }
        }

        private void BtnSearchNationality_Click(object sender, RoutedEventArgs e)
        {
            EnsureCachedNations();

            var dlg = new SearchPickerDialog("Replace Primary Nationality", _cachedNations) { Owner = Window.GetWindow(this) };
            // ShowDialog returns a nullable bool. A cancel, or a close with nothing selected,
            // leaves the name, the ID and the summary unchanged.
            if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
            {
                TxtNationality.Text = dlg.SelectedItem.Name;
                _selectedNationId = dlg.SelectedItem.Id;
                UpdateNationalitiesSummary();
            }
        }

        private void BtnSearchSecondaryNationality_Click(object sender, RoutedEventArgs e)
        {
            EnsureCachedNations();

            var dlg = new SearchPickerDialog("Add / Change Secondary Nationality", _cachedNations) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
            {
                TxtSecondaryNationality.Text = dlg.SelectedItem.Name;
                _selectedSecondaryNationId = dlg.SelectedItem.Id;
                UpdateNationalitiesSummary();
            }
        }

        private void BtnRemoveSecondaryNationality_Click(object sender, RoutedEventArgs e)
        {
            // Resets to the "none" marker, so the summary check below falls through to the
            // single-nationality text.
            _selectedSecondaryNationId = 0xFFFFFFFFUL;
            TxtSecondaryNationality.Text = "None";
            UpdateNationalitiesSummary();
        }

        private void UpdateNationalitiesSummary()
        {
            string primary = string.IsNullOrWhiteSpace(TxtNationality.Text) ? "-" : TxtNationality.Text;
            // A secondary nationality counts only when all four tests pass: the ID is neither the
            // marker nor zero, and the text is neither blank nor "None". For example, after a
            // removal the ID is 0xFFFFFFFF, so the summary reads "X (Single)" for primary X.
            bool hasSecondary = _selectedSecondaryNationId != 0xFFFFFFFFUL && _selectedSecondaryNationId > 0 && 
                                !string.IsNullOrWhiteSpace(TxtSecondaryNationality.Text) && 
                                TxtSecondaryNationality.Text != "None";

            if (hasSecondary)
            {
                TxtAllNationalitiesSummary.Text = $"{primary}, {TxtSecondaryNationality.Text}";
            }
            else
            {
                TxtAllNationalitiesSummary.Text = $"{primary} (Single)";
            }

            // When the primary text is blank, the "-" placeholder is passed in. Both flag borders
            // collapse whenever the lookup returns null, so no empty frame is shown.
            var primaryFlag = FlagService.GetFlag(primary, _selectedNationId);
            if (ImgNationalityFlag != null)
            {
                ImgNationalityFlag.Source = primaryFlag;
                if (BorderNationalityFlag != null)
                {
                    BorderNationalityFlag.Visibility = primaryFlag == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            if (ImgPlayerHeaderFlag != null)
            {
                ImgPlayerHeaderFlag.Source = primaryFlag;
                if (BorderPlayerHeaderFlag != null)
                {
                    BorderPlayerHeaderFlag.Visibility = primaryFlag == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            if (ImgSecondaryNationalityFlag != null)
            {
                // The secondary flag is looked up only when a secondary nationality counts.
                // Otherwise it is set to null, which clears the image and collapses its border.
                var secondaryFlag = hasSecondary ? FlagService.GetFlag(TxtSecondaryNationality.Text, _selectedSecondaryNationId) : null;
                ImgSecondaryNationalityFlag.Source = secondaryFlag;
                if (BorderSecondaryNationalityFlag != null)
                {
                    BorderSecondaryNationalityFlag.Visibility = secondaryFlag == null ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        private void BtnSearchCity_Click(object sender, RoutedEventArgs e)
        {
            // The city list is built once per view. Later searches reuse it unless both strategies
            // produced nothing.
            if (_cachedCities == null || _cachedCities.Count == 0)
            {
                _cachedCities = new List<NamedEntity>();
                HashSet<ulong> seenIds = new();

                // ── Strategy 1: Re-use the city list the user already loaded on the Cities tab ──
                if (Window.GetWindow(this) is MainWindow mw
                    && mw.CachedCities != null && mw.CachedCities.Count > 0)
                {
                    foreach (var city in mw.CachedCities)
                    {
                        // Entries with a zero ID or a blank name are skipped. The shared HashSet
                        // drops repeated IDs, so each city appears once.
                        if (city.UniqueId > 0 && !string.IsNullOrWhiteSpace(city.Name) && seenIds.Add((ulong)city.UniqueId))
                        {
                            _cachedCities.Add(new NamedEntity((ulong)city.UniqueId, city.Name));
                        }
                    }
                }

                // ── Strategy 2 (fallback): bulk-scan the world pointer array directly ──
                // Only runs if Strategy 1 found nothing AND the process is attached.
                if (_cachedCities.Count == 0 && _engine.ModuleBase != IntPtr.Zero)
                {
                    // The two values read here are treated as the start and end addresses of an
                    // array of 8-byte pointers. The scan goes ahead only when the start is
                    // non-zero and the end lies past it.
                    ulong worldBase = _engine.Memory.ReadU64(_engine.ModuleBase + 0x4E49678);
                    ulong worldEnd  = _engine.Memory.ReadU64(_engine.ModuleBase + 0x4E49680);
                    if (worldBase != 0 && worldEnd > worldBase)
                    {
                        const int HierOffset = 0x288;
                        const int IdOffset   = 0x10;
                        const int DispOffset = 0x18;
                        // The entry count is the byte span divided by 8, capped at 1024. For
                        // example, a span of 0x4000 bytes gives 2048 entries, capped to 1024, so
                        // one bulk read of 8192 bytes is made.
                        ulong count = (worldEnd - worldBase) / 8;
                        ulong safeCount = Math.Min(count, 1024); // safety cap for direct Strategy 2 scan
                        byte[] worldBuffer = _engine.Memory.ReadBytes((IntPtr)worldBase, (int)(safeCount * 8));
                        if (worldBuffer != null)
                        {
                            for (int i = 0; i < (int)safeCount; i++)
                            {
                                ulong ptr = BitConverter.ToUInt64(worldBuffer, i * 8);
                                // Pointers below 0x10000 or above 0x7FFFFFFFFFFF are skipped
                                // before they are followed. The same bounds are applied to each
                                // later pointer in the chain.
                                if (ptr < 0x0000000000010000 || ptr > 0x00007FFFFFFFFFFF) continue;
                                IntPtr hierPtr = (IntPtr)ptr + HierOffset;
                                // The chain is: entry, then +0x288, then the location pointer at
                                // +0x80. BtnEditCity_Click follows the same offsets written in
                                // decimal (648 and 128).
                                ulong location = _engine.Memory.ReadU64(hierPtr + 0x80);
                                if (location < 0x0000000000010000 || location > 0x00007FFFFFFFFFFF) continue;
                                uint cityId = _engine.Memory.ReadU32((IntPtr)location + IdOffset);
                                // A zero ID, or an ID already added, ends this entry before its
                                // name is read.
                                if (cityId == 0 || !seenIds.Add(cityId)) continue;
                                ulong dispPtr = _engine.Memory.ReadU64((IntPtr)location + DispOffset);
                                if (dispPtr < 0x0000000000010000 || dispPtr > 0x00007FFFFFFFFFFF) continue;
                                // The name is stored as a 4-byte length followed by that many
                                // bytes, decoded as UTF-8. Lengths of 0 or above 64 are rejected,
                                // which limits each read to at most 64 bytes.
                                uint nameLen = _engine.Memory.ReadU32((IntPtr)dispPtr);
                                if (nameLen == 0 || nameLen > 64) continue;
                                byte[] nameBuf = _engine.Memory.ReadBytes((IntPtr)(dispPtr + 4), (int)nameLen);
                                if (nameBuf == null || nameBuf.Length == 0) continue;
                                string cityName = Encoding.UTF8.GetString(nameBuf).Trim();
                                if (!string.IsNullOrEmpty(cityName))
                                    _cachedCities.Add(new NamedEntity(cityId, cityName));
                            }
                        }
                    }
                }

                // Sorted by name, ordinal and case-insensitive, so both strategies give the picker
                // the same ordering.
                _cachedCities.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            }

            var dlg = new SearchPickerDialog("Change City", _cachedCities) { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
            {
                TxtCityOfBirth.Text = dlg.SelectedItem.Name;
                _selectedCityId = dlg.SelectedItem.Id;
            }
        }

        private void BtnEditCity_Click(object sender, RoutedEventArgs e)
        {
            // Without a player base pointer there is nothing to resolve, so the click does nothing
            // and shows no message.
            if (_player == null || _player.BasePointer == IntPtr.Zero) return;

            MainWindow? mw = Window.GetWindow(this) as MainWindow;
            City? city = null;

            // 1. Try matching from the cached world city registry first
            if (mw != null && mw.CachedCities != null && mw.CachedCities.Count > 0)
            {
                if (_selectedCityId > 0)
                {
                    // The picked ID is tried against all three ID fields of each cached city. The
                    // first match wins.
                    city = mw.CachedCities.FirstOrDefault(c => c.UniqueId == _selectedCityId || c.RowId == _selectedCityId || c.RandomId == _selectedCityId);
                }
                // This fallback matches the player's stored birth-city name, ignoring case. It
                // skips blank names and the "-" placeholder.
                if (city == null && !string.IsNullOrWhiteSpace(_player.CityOfBirth) && _player.CityOfBirth != "-")
                {
                    city = mw.CachedCities.FirstOrDefault(c => string.Equals(c.Name, _player.CityOfBirth, StringComparison.OrdinalIgnoreCase));
                }
            }

            // 2. If not found in cache, resolve location pointer directly from the live player struct
            // Player HierarchyEntity pointer: _player.BasePointer + 648 + _player.StructShift
            // Player connected location pointer is at offset 128 inside the hierarchy entity
            if (city == null && _engine != null && _engine.IsAttached)
            {
                try
                {
                    // The player's hierarchy block is at base + 648, moved by StructShift. Its
                    // location pointer is read from +128 inside that block.
                    IntPtr hierPtr = _player.BasePointer + 648 + _player.StructShift;
                    ulong cityPtr = _engine.Memory.ReadU64(hierPtr + 128);
                    if (cityPtr >= 0x0000000000010000 && cityPtr <= 0x00007FFFFFFFFFFF)
                    {
                        // First check if it is already cached in CachedCities
                        if (mw != null && mw.CachedCities != null)
                        {
                            // A cached city whose base pointer equals the live location pointer is
                            // preferred, and a fresh memory read is the last resort.
                            city = mw.CachedCities.FirstOrDefault(c => c.BasePointer == cityPtr);
                        }

                        // If still null, read fresh from memory
                        if (city == null)
                        {
                            // This is reached only when the pointer passed the address bounds
                            // check and no cached city had that base pointer.
                            city = _engine.ReadCity(cityPtr);
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore memory reading errors
                }
            }

            // 3. Open City Editor view
            if (city != null)
            {
                // If a city is resolved but the view is not hosted in a MainWindow, nothing opens
                // and no message is shown.
                if (mw != null)
                {
                    mw.OpenCityEditor(city);
                }
            }
            else
            {
                MessageBox.Show("No valid city of birth assigned to this player or city details could not be resolved.", 
                                "City Editor", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private bool ConfirmPresetAction(string actionTitle, string actionQuestion)
        {
            // Returns true only when the user presses OK. Cancel, or closing the box, returns
            // false.
            return MessageBox.Show(actionQuestion, actionTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        private void RegisterUnsavedChange(string? changeSummary = null)
        {
            // Each call adds exactly one to the count, whatever summary text is passed.
            _unsavedChangesCount++;
            UpdateUnsavedBadge();
        }

        private void ClearUnsavedChanges()
        {
            _unsavedChangesCount = 0;
            UpdateUnsavedBadge();
        }

        private void UpdateUnsavedBadge()
        {
            // Returns early when either badge control is missing, so the count still changes but
            // nothing is displayed.
            if (BadgeUnsavedChanges == null || TxtUnsavedChangesCount == null)
            {
                return;
            }

            if (_unsavedChangesCount > 0)
            {
                // Picks singular or plural text: a count of 1 shows "1 confirmed change not
                // saved", and a count of 3 shows "3 confirmed changes not saved".
                TxtUnsavedChangesCount.Text = _unsavedChangesCount == 1
                    ? "1 confirmed change not saved"
                    : $"{_unsavedChangesCount} confirmed changes not saved";

                BadgeUnsavedChanges.Visibility = Visibility.Visible;
            }
            else
            {
                BadgeUnsavedChanges.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
