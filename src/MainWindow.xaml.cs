/*
 * Drives the main window of a WPF editor that attaches to a running process named fm, reads
 * players, clubs, staff, stadiums, competitions, nations, officials, agents and cities out of its
 * memory, and lets the user search them and open each in a closable editor tab. Each click of the
 * load button replaces every cache field, attaches the engine, and runs the scans in a fixed
 * order, because later scans take earlier results as input. FilterPlayers turns the cached lists
 * into the grids on the Home tab. The Open*Tab methods add one tab per entity, keyed by its Tag,
 * so opening the same entity again only selects the existing tab. The window also sets app-wide
 * font and theme resources, and exposes itself through a static Instance together with views of
 * the caches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.Views;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace FM26Studio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned in the constructor, so it points at the most recently built window and stays
        /// null until one exists; other code uses it to reach the caches and the Open*Tab methods.
        /// </summary>
        public static MainWindow? Instance { get; private set; }


        /// <summary>
        /// Built in the constructor rather than as a field initializer because it needs _engine;
        /// field initializers run before the constructor body, so _engine already exists when the
        /// service is created.
        /// </summary>
        private readonly Services.AgentService _agentService;

        /// <summary>
        /// One engine is shared by every scan, editor view and context-menu action in this window;
        /// its memory reads only mean something after Attach in BtnLoadGame_Click has succeeded.
        /// </summary>
        private readonly GameEngineService _engine = new GameEngineService();
        /// <summary>
        /// Each cache below is replaced with a new list on load rather than cleared, so a list
        /// handed out earlier through AllPlayers or the Cached* properties keeps its old contents
        /// after a reload.
        /// </summary>
        private List<Player> _allPlayers = new List<Player>();
        private List<ClubSearchResultItem> _cachedClubs = new List<ClubSearchResultItem>();
        private List<StadiumSearchResultItem> _cachedStadiums = new List<StadiumSearchResultItem>();
        private List<StaffMember> _cachedStaff = new List<StaffMember>();
        private List<Competition> _cachedCompetitions = new List<Competition>();
        private List<NationSearchResultItem> _cachedNations = new List<NationSearchResultItem>();
        private List<RefereeModel> _cachedOfficials = new List<RefereeModel>();
        private List<AgentModel> _cachedAgents = new List<AgentModel>();
        private List<City> _cachedCities = new List<City>();
        /// <summary>
        /// Kept for the life of the window, so custom-search settings survive between dialog
        /// openings; the same instance goes to the dialog and is read again by
        /// ApplyCustomSearchFilter.
        /// </summary>
        private readonly FM26Studio.ViewModels.SearchFilterViewModel _searchFilterVm = new FM26Studio.ViewModels.SearchFilterViewModel();

        public MainWindow()
        {
            Instance = this;
            _agentService = new Services.AgentService(_engine, null);
            InitializeComponent();
            // Sizing waits for Loaded, when the window has been built from XAML, so the values set
            // there are not replaced by the XAML ones.
            Loaded += MainWindow_Loaded;

            // At construction every cache is empty, so FilterPlayers returns at its empty-data
            // check without touching grids or headers; this call only has an effect once data has
            // been loaded.
            FilterPlayers(true);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window gets half the work area in each direction, enlarged by the factor
                // below, with a floor of 880 x 560, and is then centred. Example: a 1920 x 1040
                // work area gives 960 x 520, scaled to 1104 x 598, placed at left 408 and top 221.
                var work = SystemParameters.WorkArea;
                double scale = 1.15; // Increase initial window size by 15%
                double targetWidth = Math.Max(880, Math.Round((work.Width * 0.5) * scale));
                double targetHeight = Math.Max(560, Math.Round((work.Height * 0.5) * scale));

                // Set to Normal first because Width, Height, Left and Top describe the restored
                // window; a maximized window would not show the new size until it was restored.
                WindowState = WindowState.Normal;
                Width = targetWidth;
                Height = targetHeight;

                // Adding work.Left and work.Top keeps the window inside the work area when the
                // taskbar is docked at the left or top edge.
                Left = work.Left + (work.Width - targetWidth) / 2;
                Top = work.Top + (work.Height - targetHeight) / 2;
            }
            catch { /* Fall back to XAML-defined size and center position */ }
        }

        /// <summary>
        /// Starting size for the smaller and larger buttons, which step by half a point from here;
        /// only SetAppFontSize changes it.
        /// </summary>
        private double _currentFontSize = 11;

        /// <summary>
        /// Turns one font size into a set of app-wide resources. The size is rounded to one decimal
        /// and clamped to 9–14 pt, then mapped linearly onto the control, row and attribute-box
        /// sizes. Example for 12 pt: scale 0.6, small 10.5, header 14, control height 26, grid row
        /// 28, attribute box 24.4 high by 38.4 wide, mini button 24.4 by 21.2. Writing into
        /// Application.Current.Resources reaches every DynamicResource reference to these keys at
        /// once.
        /// </summary>
        public void SetAppFontSize(double size)
        {
            // Example: 8.93 rounds to 8.9 and is clamped to 9.0; 14.26 rounds to 14.3 and is
            // clamped to 14.0.
            _currentFontSize = Math.Clamp(Math.Round(size, 1), 9.0, 14.0);

            // Update Settings Slider display
            if (TxtSettingsFontSize != null)
            {
                TxtSettingsFontSize.Text = $"{_currentFontSize:0.#} pt";
            }
            // Setting Value raises ValueChanged, which calls this method again with the same size.
            // On that second call the difference is under the 0.05 tolerance, so the slider is not
            // set again and the round trip stops after one pass.
            if (SliderFontSize != null && Math.Abs(SliderFontSize.Value - _currentFontSize) > 0.05)
            {
                SliderFontSize.Value = _currentFontSize;
            }

            // 9.0 pt -> scale 0.0
            // 14.0 pt -> scale 1.0
            double scale = (_currentFontSize - 9.0) / 5.0;

            double baseFs = _currentFontSize;
            // At the 9 pt floor the difference is exactly 7.5, so with the current clamp the Max
            // never raises the value.
            double smallFs = Math.Max(7.5, Math.Round(_currentFontSize - 1.5, 1));
            double headerFs = Math.Round(_currentFontSize + 2.0, 1);

            double ctrlH = Math.Round(20.0 + scale * 10.0, 1); // 20 -> 30
            double gridRowH = Math.Round(22.0 + scale * 10.0, 1); // 22 -> 32
            double attrBoxH = Math.Round(19.0 + scale * 9.0, 1); // 19 -> 28
            double attrBoxW = Math.Round(30.0 + scale * 14.0, 1); // 30 -> 44
            // Mini buttons take the attribute box height, so the two always scale together.
            double miniBtnH = attrBoxH;
            double miniBtnW = Math.Round(17.0 + scale * 7.0, 1); // 17 -> 24

            Application.Current.Resources["BaseFontSize"] = baseFs;
            Application.Current.Resources["SmallFontSize"] = smallFs;
            Application.Current.Resources["HeaderFontSize"] = headerFs;
            Application.Current.Resources["ControlHeight"] = ctrlH;
            Application.Current.Resources["GridRowHeight"] = gridRowH;
            Application.Current.Resources["AttrBoxHeight"] = attrBoxH;
            Application.Current.Resources["AttrBoxWidth"] = attrBoxW;
            Application.Current.Resources["MiniBtnHeight"] = miniBtnH;
            Application.Current.Resources["MiniBtnWidth"] = miniBtnW;

            // The window's own FontSize is set too, so elements that inherit their size from the
            // window rather than from the resource keys follow the change.
            this.FontSize = baseFs;

            // Refreshes the player grid's items so its rows are rebuilt after the resources
            // change.
            RefreshPlayersGrid();
        }

        public void SetAppFontFamily(string familyName)
        {
            try
            {
                // If building the family throws, the empty catch below leaves the previous family
                // in place, both in the resource and on the window.
                var family = new System.Windows.Media.FontFamily(familyName);
                Application.Current.Resources["AppFontFamily"] = family;
                this.FontFamily = family;
            }
            catch { }
        }

        private void BtnFontSmaller_Click(object sender, RoutedEventArgs e)
        {
            // Steps of half a point. SetAppFontSize clamps, so clicking past either end leaves the
            // size unchanged: 9.0 - 0.5 = 8.5 is clamped back to 9.0.
            SetAppFontSize(_currentFontSize - 0.5);
        }

        private void BtnFontLarger_Click(object sender, RoutedEventArgs e)
        {
            SetAppFontSize(_currentFontSize + 0.5);
        }

        private void SliderFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still loading and the slider receives its
            // first value; the IsLoaded check stops those early calls from overwriting the font
            // resources.
            if (IsLoaded)
            {
                SetAppFontSize(e.NewValue);
            }
        }

        private void BtnOpenSettings_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsPopup != null)
            {
                // Toggles rather than opens, so the same button both shows and hides the settings
                // popup.
                SettingsPopup.IsOpen = !SettingsPopup.IsOpen;
            }
        }

        private void BtnCloseSettings_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsPopup != null)
            {
                SettingsPopup.IsOpen = false;
            }
        }

        private void ComboFontSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboFontSelector?.SelectedItem is ComboBoxItem item)
            {
                // The item's Tag holds the font family name to apply; items without a string Tag
                // are ignored.
                string? fontTag = item.Tag as string;
                if (fontTag != null)
                {
                    SetAppFontFamily(fontTag);
                }
            }
        }

        private void ComboThemeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboThemeSelector?.SelectedItem is ComboBoxItem item)
            {
                string? themeTag = item.Tag as string;
                // A Tag must spell an AppTheme member. This TryParse overload is case-sensitive,
                // so a tag such as "dark" would not parse and nothing would change.
                if (themeTag != null && Enum.TryParse<AppTheme>(themeTag, out var theme))
                {
                    ApplyTheme(theme);
                }
            }
        }

        public void RefreshPlayersGrid()
        {
            // Queued through the dispatcher, so code on any thread can ask for a refresh; it runs
            // later on the UI thread, and any exception it throws is discarded.
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    PlayersGrid?.Items?.Refresh();
                }
                catch { }
            });
        }

        private void CloseAllEntityTabs()
        {
            // Index 0 is the Home tab and is always kept; all entity tabs after it are removed by
            // taking index 1 until only the Home tab is left.
            while (MainTabControl.Items.Count > 1)
            {
                MainTabControl.Items.RemoveAt(1);
            }
            if (MainTabControl.Items.Count > 0)
            {
                MainTabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads a fresh snapshot. It resets every cache and grid, attaches to the chosen process,
        /// then scans in dependency order: players first, clubs from players, stadiums and
        /// competitions from clubs, staff from clubs, and nations, officials, agents and cities
        /// last. The button stays disabled until the finally block, so a second load cannot start
        /// while one is running. An exception from any scan is shown in a message box, and the
        /// caches filled before it keep their data.
        /// </summary>
        private async void BtnLoadGame_Click(object sender, RoutedEventArgs e)
        {
            CloseAllEntityTabs();
            SearchBox.Text = string.Empty;
            _allPlayers = new List<Player>();
            _cachedClubs = new List<ClubSearchResultItem>();
            _cachedStaff = new List<StaffMember>();
            _cachedStadiums = new List<StadiumSearchResultItem>();
            _cachedCompetitions = new List<Competition>();
            _cachedNations = new List<NationSearchResultItem>();
            _cachedOfficials = new List<RefereeModel>();
            _cachedAgents = new List<AgentModel>();
            _cachedCities = new List<City>();
            // The nation index lives in the engine, so it is reset here together with the window's
            // own caches and starts empty for the new load.
            _engine.NationMemory.ResetIndex();

            if (SearchBox != null) SearchBox.Text = string.Empty;
            if (PlayersGrid != null)
            {
                // Grids are unbound before any new list exists, so rows from the previous load are
                // not shown while scanning runs.
                PlayersGrid.ItemsSource = null;
            }
            if (ClubsGrid != null) ClubsGrid.ItemsSource = null;
            if (StaffGrid != null) StaffGrid.ItemsSource = null;
            if (StadiumsGrid != null) StadiumsGrid.ItemsSource = null;
            if (CompetitionsGrid != null) CompetitionsGrid.ItemsSource = null;
            if (NationsGrid != null) NationsGrid.ItemsSource = null;
            if (OfficialsGrid != null) OfficialsGrid.ItemsSource = null;
            if (AgentsGrid != null) AgentsGrid.ItemsSource = null;
            if (CitiesGrid != null) CitiesGrid.ItemsSource = null;

            // Reset tab headers to base titles
            if (TabPlayersResult != null) TabPlayersResult.Header = "👤 Players (0)";
            if (TabClubsResult != null) TabClubsResult.Header = "🛡️ Clubs (0)";
            if (TabStaffResult != null) TabStaffResult.Header = "👔 Staff (0)";
            if (TabStadiumsResult != null) TabStadiumsResult.Header = "🏟️ Stadiums (0)";
            if (TabCompetitionsResult != null) TabCompetitionsResult.Header = "🏆 Competitions (0)";
            if (TabNationsResult != null) TabNationsResult.Header = "🌍 Nations (0)";
            if (TabOfficialsResult != null) TabOfficialsResult.Header = "⚖️ Match Officials (0)";
            if (TabAgentsResult != null) TabAgentsResult.Header = "💼 Agents (0)";
            if (TabCitiesResult != null) TabCitiesResult.Header = "🏙️ Cities (0)";

            // Clear inner search subtabs containers
            if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Collapsed;
            // The welcome panel stays up during the scan, and the result tabs stay hidden until
            // data is bound.
            if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Visible;

            // Ensure Home tab is selected on new game load
            if (MainTabControl != null && MainTabControl.Items.Count > 0)
            {
                MainTabControl.SelectedIndex = 0;
            }

            StatusLabel.Text = "Scanning processes for Football Manager 26...";
            // Disabled before the process search, so the button cannot be clicked again during the
            // picker dialog or the scans.
            BtnLoadGame.IsEnabled = false;

            // With more than one game running, the user picks the one Attach gets.
            var games = System.Diagnostics.Process.GetProcessesByName("fm").Select(p => (Proc: p, Version: DetectGameVersion(p))).ToList();
            int gameIndex = 0;
            // Example: with two fm processes, the dialog lists both. If the user picks the second,
            // FindIndex returns 1, and that index is used both for Attach and for the version
            // lookup after it.
            if (games.Count > 1)
            {
                var picker = new Views.SelectGameVersionDialog(games) { Owner = this };
                // Closing the dialog, or confirming without a choice, cancels the load. The caches
                // were already cleared above, so the window stays empty.
                if (picker.ShowDialog() != true || picker.SelectedOption == null)
                {
                    StatusLabel.Text = "Load cancelled.";
                    BtnLoadGame.IsEnabled = true;
                    return;
                }
                gameIndex = games.FindIndex(g => g.Proc.Id == picker.SelectedOption.Process.Id);
            }

            bool attached = _engine.Attach("fm", gameIndex);
            if (!attached)
            {
                MessageBox.Show(
                    "Could not attach to Football Manager 26 (fm.exe).\nPlease ensure Football Manager 26 is running with a loaded save.",
                    "Attachment Failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                StatusLabel.Text = "Attachment failed. Game not found.";
                BtnLoadGame.IsEnabled = true;
                return;
            }

            // The version is stored in the engine before any scan runs, so the scans use the
            // offsets that match the attached executable.
            _engine.Version = games[gameIndex].Version;
            StatusLabel.Text = $"Attached to Football Manager 26 (PID {_engine.ProcessId}). Loading entities...";
            ScanProgress.Visibility = Visibility.Visible;

            // Progress<int> is created here on the UI thread, so each report from a scan thread is
            // posted back to it and can set the progress bar directly.
            var progress = new Progress<int>(p => ScanProgress.Value = p);
            try
            {

                // The Dbt record address is resolved before the player scan that follows it;
                // OpenClubTab repeats this step when the address is still zero.
                _engine.ResolveDbtRecordAddress();
                _allPlayers = await _engine.ScanPlayersAsync(progress);

                StatusLabel.Text = "Loading clubs and stadiums from database...";
                // The club scan takes the player list as input. A null or empty result switches to
                // the fallback below, which builds clubs by grouping players on club name.
                var clubsList = await _engine.ScanAllClubsAsync(_allPlayers);

                if (clubsList != null && clubsList.Count > 0)
                {
                    _cachedClubs = clubsList;

                    // Offload blocking Win32 cross-process memory operations to background thread to prevent WPF lockups
                    await Task.Run(() =>
                    {
                        // Fills gaps in each club in parallel across all cores: reputation when it
                        // is zero, the manager when it is missing or "-", and the nation when it
                        // is empty. Each iteration writes only to its own club object, so no
                        // locking is needed.
                        Parallel.ForEach(_cachedClubs,
                            new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                            (c) =>
                            {
                                // Resolve TeamPointer first so Reputation and Manager reads are correct
                                if (c.TeamPointer != IntPtr.Zero)
                                {
                                    if (c.Reputation == 0)
                                    {
                                        // Only values from 1 to 10000 are kept. Anything else
                                        // leaves Reputation at 0, which also keeps the club out of
                                        // the reputation-based checks below unless it has players.
                                        ushort repVal = _engine.Memory.ReadU16(c.TeamPointer + 168);
                                        if (repVal > 0 && repVal <= 10000)
                                            c.Reputation = (short)repVal;
                                    }

                                    // Only clubs with players, or with reputation of 1000 and
                                    // over, get a manager read; the rest keep their scanned value.
                                    // Example: a club with no players and reputation 850 is
                                    // skipped, and one with no players and 1200 is read.
                                    if ((c.PlayerCount > 0 || c.Reputation >= 1000) && (string.IsNullOrEmpty(c.Manager) || c.Manager == "-"))
                                    {
                                        var teamMgr = _engine.ReadTeamManager(c.TeamPointer, c.BasePointer);
                                        // A club whose manager cannot be read gets "-", the same
                                        // marker the check above treats as missing.
                                        c.Manager = teamMgr?.FullName ?? "-";
                                    }
                                }

                                // Resolve nation ONLY for clubs with players or major clubs (reputation >= 1000) to eliminate cross-process major reputation fallback walks for youth teams
                                if (string.IsNullOrEmpty(c.Nation))
                                {
                                    // The same players-or-reputation rule limits nation lookups,
                                    // so small clubs without players keep an empty Nation.
                                    if (c.PlayerCount > 0 || c.Reputation >= 1000)
                                    {
                                        c.Nation = _engine.ResolveClubNation(c.BasePointer);
                                    }
                                }
                            });

                        // Sort alphabetically
                        _cachedClubs = _cachedClubs.OrderBy(c => c.ClubName).ToList();
                    });
                }
                else
                {
                    // Fallback: Build club groups from players
                    var clubGroups = _allPlayers
                        .Where(p => !string.IsNullOrEmpty(p.Club))
                        .GroupBy(p => p.Club);

                    var staticClubs = new List<ClubSearchResultItem>();
                    foreach (var group in clubGroups)
                    {
                        var firstPlayer = group.First();
                        IntPtr basePtr = firstPlayer.BasePointer;

                        // Values outside 0x10000000000 to 0x7FFFFFFFFFFF are not followed as
                        // pointers. When this first value fails that check, actualPlayerStruct
                        // stays zero and the reads that need it are skipped for this group, while
                        // teamPtr below still starts from this raw value.
                        ulong playerArrayPtr = _engine.Memory.ReadU64(basePtr + 304);
                        IntPtr actualPlayerStruct = IntPtr.Zero;
                        if (playerArrayPtr >= 0x10000000000 && playerArrayPtr <= 0x7FFFFFFFFFFF)
                        {
                            ulong nextPtr = _engine.Memory.ReadU64((IntPtr)playerArrayPtr + 48);
                            // If the second value is out of range, the first value itself is used
                            // as the struct address.
                            actualPlayerStruct = (nextPtr >= 0x10000000000 && nextPtr <= 0x7FFFFFFFFFFF) ? (IntPtr)nextPtr : (IntPtr)playerArrayPtr;
                        }

                        IntPtr teamPtr = (IntPtr)playerArrayPtr;
                        if (actualPlayerStruct != IntPtr.Zero)
                        {
                            // The team pointer is reached through two reads, each accepted only
                            // from 0x10000 to 0x7FFFFFFFFFFF; if either read fails that check,
                            // teamPtr keeps the value set just above.
                            ulong teamVal = _engine.Memory.ReadU64(actualPlayerStruct + 24);
                            if (teamVal >= 0x10000 && teamVal <= 0x7FFFFFFFFFFF)
                            {
                                ulong realTeamVal = _engine.Memory.ReadU64((IntPtr)teamVal);
                                if (realTeamVal >= 0x10000 && realTeamVal <= 0x7FFFFFFFFFFF)
                                    teamPtr = (IntPtr)realTeamVal;
                            }
                        }

                        uint clubUid = 0;
                        if (actualPlayerStruct != IntPtr.Zero)
                        {
                            // A zero, or a value above 2,500,000,000, at +12 is rejected, and the
                            // 32-bit value at +16 is used instead without a second check.
                            clubUid = _engine.Memory.ReadU32(actualPlayerStruct + 12);
                            if (clubUid == 0 || clubUid > 2500000000u)
                                clubUid = _engine.Memory.ReadU32(actualPlayerStruct + 16);
                        }

                        // Nation and manager are read for every group here, unlike the parallel
                        // path, which limits them to clubs with players or high reputation. This
                        // loop runs on the UI thread, because the handler resumes there after its
                        // awaits.
                        staticClubs.Add(new ClubSearchResultItem
                        {
                            ClubName = group.Key,
                            PlayerCount = group.Count(),
                            Uid = clubUid,
                            BasePointer = actualPlayerStruct,
                            TeamPointer = teamPtr,
                            Nation = _engine.ResolveClubNation(actualPlayerStruct),
                            Manager = _engine.ReadTeamManager(teamPtr, actualPlayerStruct)?.FullName ?? "-"
                        });
                    }
                    // Both paths leave _cachedClubs sorted by name, and this sorted list is what
                    // the stadium, competition, staff and nation scans receive.
                    _cachedClubs = staticClubs.OrderBy(c => c.ClubName).ToList();
                }

                StatusLabel.Text = "Loading competitions & stadiums...";

                // Both scans start before either is awaited, so they run at the same time; each
                // takes the club list.
                var stadiumsTask = _engine.ScanAllStadiumsAsync(_cachedClubs);
                var competitionsTask = _engine.ScanAllCompetitionsAsync(_cachedClubs);

                // If either task faults, WhenAll rethrows here and control moves to the catch
                // below; the awaits that follow only collect results from tasks that have already
                // finished.
                await Task.WhenAll(stadiumsTask, competitionsTask);

                var unsortedStadiums = await stadiumsTask;
                _cachedStadiums = unsortedStadiums.OrderBy(s => s.Name).ToList();

                var finishedCompetitions = await competitionsTask;
                _cachedCompetitions = finishedCompetitions.OrderBy(c => c.Name).ToList();

                StatusLabel.Text = "Loading managers and staff...";

                // Scan staff/managers in background thread to prevent UI lockup
                _cachedStaff = await Task.Run(async () =>
                {
                    var staffBag = new System.Collections.Concurrent.ConcurrentBag<StaffMember>();
                    var seenStaff = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, byte>();

                    // First, walk the human manager's staff list immediately
                    var humanManager = _engine.FindHumanManager(_cachedClubs);
                    if (humanManager != null && seenStaff.TryAdd(humanManager.Address, 1))
                    {
                        staffBag.Add(humanManager);
                    }

                    // Cap at 2,500 clubs to prevent cross-process memory read storms
                    Parallel.ForEach(_cachedClubs.Where(c => c.PlayerCount > 0 || c.BasePointer != IntPtr.Zero).Take(2500).ToList(),
                                     new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                                     (club) =>
                                     {
                                         // A club with neither pointer has nothing to read from. A
                                         // club with only a team pointer still reaches the manager
                                         // read, while the group reads below receive its zero base
                                         // pointer.
                                         if (club.BasePointer == IntPtr.Zero && club.TeamPointer == IntPtr.Zero) return;

                                         var optimizedTeamPtr = club.TeamPointer;
                                         // When no team pointer was scanned, one is derived from
                                         // the base pointer: the value at +24 is dereferenced
                                         // once, and the inner value is used if it is in range,
                                         // otherwise the outer one. Example: if +24 holds
                                         // 0x2000000 and that address holds 5, the outer 0x2000000
                                         // is used.
                                         if (optimizedTeamPtr == IntPtr.Zero && club.BasePointer != IntPtr.Zero)
                                         {
                                             ulong playerArrayPtr = _engine.Memory.ReadU64(club.BasePointer + 24);
                                             if (playerArrayPtr >= 0x10000 && playerArrayPtr <= 0x7FFFFFFFFFFF)
                                             {
                                                 ulong val = _engine.Memory.ReadU64((IntPtr)playerArrayPtr);
                                                 if (val >= 0x10000 && val <= 0x7FFFFFFFFFFF)
                                                     optimizedTeamPtr = (IntPtr)val;
                                                 else
                                                     optimizedTeamPtr = (IntPtr)playerArrayPtr;
                                             }
                                         }

                                         // The manager and each staff group below follow one rule:
                                         // skip null entries and zero addresses, keep the first
                                         // object seen for an address, and stamp it with this
                                         // club's name. A person listed under two clubs gets the
                                         // name of whichever thread claimed the address first,
                                         // which depends on thread timing.
                                         var mgr = _engine.ReadTeamManager(optimizedTeamPtr, club.BasePointer);
                                         if (mgr != null && mgr.Address != IntPtr.Zero && seenStaff.TryAdd(mgr.Address, 1))
                                         {
                                             mgr.ClubName = club.ClubName;
                                             staffBag.Add(mgr);
                                         }

                                         // Coaching Staff
                                         var coaches = _engine.ReadClubCoachingStaff(club.BasePointer);
                                         if (coaches != null)
                                         {
                                             foreach (var coach in coaches)
                                             {
                                                 if (coach != null && coach.Address != IntPtr.Zero && seenStaff.TryAdd(coach.Address, 1))
                                                 {
                                                     coach.ClubName = club.ClubName;
                                                     staffBag.Add(coach);
                                                 }
                                             }
                                         }

                                         // Recruitment Staff
                                         var scouts = _engine.ReadClubRecruitmentStaff(club.BasePointer);
                                         if (scouts != null)
                                         {
                                             foreach (var scout in scouts)
                                             {
                                                 if (scout != null && scout.Address != IntPtr.Zero && seenStaff.TryAdd(scout.Address, 1))
                                                 {
                                                     scout.ClubName = club.ClubName;
                                                     staffBag.Add(scout);
                                                 }
                                             }
                                         }

                                         // Medical Staff
                                         var medics = _engine.ReadClubMedicalStaff(club.BasePointer);
                                         if (medics != null)
                                         {
                                             foreach (var medic in medics)
                                             {
                                                 if (medic != null && medic.Address != IntPtr.Zero && seenStaff.TryAdd(medic.Address, 1))
                                                 {
                                                     medic.ClubName = club.ClubName;
                                                     staffBag.Add(medic);
                                                 }
                                             }
                                         }

                                         // Board Members
                                         var directors = _engine.ReadClubBoardMembers(club.BasePointer);
                                         if (directors != null)
                                         {
                                             foreach (var dir in directors)
                                             {
                                                 if (dir != null && dir.Address != IntPtr.Zero && seenStaff.TryAdd(dir.Address, 1))
                                                 {
                                                     dir.ClubName = club.ClubName;
                                                     staffBag.Add(dir);
                                                 }
                                             }
                                         }
                                     }
                    );

                    // The global staff scan runs after the per-club pass. People already found
                    // through a club keep their ClubName, and only those no club listed are added
                    // from here.
                    var allStaff = await _engine.ScanAllStaffAsync();
                    foreach (var s in allStaff)
                    {
                        if (s != null && s.Address != IntPtr.Zero && seenStaff.TryAdd(s.Address, 1))
                        {
                            staffBag.Add(s);
                        }
                    }

                    // ConcurrentBag enumerates in no set order, so the ordering below is the only
                    // order the list has.
                    var sortedStaff = staffBag.ToList();

                    // Pin Human Manager at the top of the staff grid initially
                    var humanMgr = sortedStaff.FirstOrDefault(s => s.Role == "Manager" && _engine.IsHumanManager(s.Address));
                    var result = sortedStaff
                        .OrderByDescending(s => s.Ca)
                        .ThenBy(s => s.FullName)
                        .ToList();

                    if (humanMgr != null)
                    {
                        result.Remove(humanMgr);
                        result.Insert(0, humanMgr);
                    }
                    return result;
                });

                // Nations, Referees, Agents and Cities are extracted concurrently
                StatusLabel.Text = "Loading nations, officials, agents & cities in parallel...";

                // These four scans start together and are awaited as a group. Nations need clubs,
                // competitions and players; agents need players; cities come from the engine's
                // known list, read on a pool thread.
                var nationsTask = _engine.ScanAllNationsAsync(_cachedClubs, _cachedCompetitions, _allPlayers);
                var officialsTask = _engine.RefereeMemory.ScanAllOfficialsAsync();
                var agentsTask = _agentService.ScanAllAgentsAsync(_allPlayers, null);
                var citiesTask = Task.Run(() => _engine.GetAllKnownCities());

                await Task.WhenAll(nationsTask, officialsTask, agentsTask, citiesTask);

                var finishedNations = await nationsTask;
                // Each cache is stored already sorted. FilterPlayers re-sorts most of them on the
                // same keys, and for an empty query it shows officials in this stored order.
                _cachedNations = finishedNations.OrderByDescending(n => n.Reputation).ThenBy(n => n.Name).ToList();

                var finishedOfficials = await officialsTask;
                _cachedOfficials = finishedOfficials.OrderByDescending(o => o.CurrentAbility).ThenBy(o => o.FullName).ToList();

                var allAgents = await agentsTask;
                _cachedAgents = allAgents.OrderByDescending(a => a.ClientsCount).ThenBy(a => a.FullName).ToList();

                var citiesList = await citiesTask;
                _cachedCities = citiesList.OrderBy(c => c.Name).ToList();

                // SearchBox was cleared at the start, so this shows the empty-query view: the top
                // players by ability and the full lists for every other entity.
                PopulateSearchResultsData();

                if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Visible;
                if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Collapsed;

                // Counts are taken from the caches rather than the filtered grids, so they show
                // the full size of each scan.
                StatusLabel.Text = $"Ready | Indexed {_allPlayers.Count:N0} players, {_cachedClubs.Count:N0} clubs, {_cachedStaff.Count:N0} staff, {_cachedStadiums.Count:N0} stadiums, {_cachedCompetitions.Count:N0} competitions, {_cachedNations.Count:N0} nations, {_cachedOfficials.Count:N0} officials, {_cachedAgents.Count:N0} agents, {_cachedCities.Count:N0} cities.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error while reading entity array: {ex.Message}",
                    "Scanning Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                StatusLabel.Text = "Error during scanning.";
            }
            finally
            {
                // Runs after success and after an exception alike, so the progress bar is always
                // hidden and the load button enabled again.
                ScanProgress.Visibility = Visibility.Collapsed;
                BtnLoadGame.IsEnabled = true;
            }
        }

        /// <summary>
        /// Re-reads OOP fields and metadata from memory for the currently selected item in the active tab,
        /// bypassing all caching layers to show the latest database values instantly.
        /// </summary>
        private void BtnReloadCurrent_Click(object sender, RoutedEventArgs e)
        {
            // Without an attached process the editors' reads have no source, so the click stops
            // here with a notice.
            if (!_engine.IsAttached)
            {
                MessageBox.Show("Please load a game first before reloading data.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Check current active tab
            TabItem? activeTab = MainTabControl.SelectedItem as TabItem;
            if (activeTab == null) return;

            // Editors are tested by type in the order below, and the first match reloads and
            // returns. Agent and city tabs match none of these types and fall through to the
            // search reset at the end.
            var content = activeTab.Content;

            // 1. Club tab open? reload club squad
            if (content is ClubEditorView clubView)
            {
                // Club tabs reload three parts in turn: the club data, the squad, and the transfer
                // activity grid.
                clubView.LoadDataFromMemory();
                clubView.LoadSquadData();
                clubView.RefreshTransferActivityGrid(false);
                StatusLabel.Text = $"🔄 Reloaded latest data from memory for club '{clubView.ClubName}'.";
                return;
            }

            // 2. Player tab open? reload player
            if (content is PlayerEditorView playerView)
            {
                playerView.LoadDataFromMemory();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active player.";
                return;
            }

            // 3. Staff tab open? reload staff
            if (content is StaffEditorView staffView)
            {
                staffView.LoadDataFromMemory();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active staff member.";
                return;
            }

            // 4. Stadium tab open? reload stadium
            if (content is StadiumEditorView stadiumView)
            {
                // Stadium views reload through LoadStadiumData, unlike the other editors, which
                // use LoadDataFromMemory.
                stadiumView.LoadStadiumData();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active stadium.";
                return;
            }

            // 5. Competition tab open? reload competition
            if (content is CompetitionEditorView compView)
            {
                compView.LoadDataFromMemory();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active competition.";
                return;
            }

            // 6. Nation tab open? reload nation
            if (content is NationEditorView nationView)
            {
                nationView.LoadDataFromMemory();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active nation.";
                return;
            }

            // 7. Official tab open? reload official
            if (content is OfficialEditorView officialView)
            {
                officialView.LoadDataFromMemory();
                StatusLabel.Text = "🔄 Reloaded latest data from memory for active match official.";
                return;
            }

            // Home tab or Search tab: Clear search and return to main select page
            SearchBox.Text = string.Empty;
            PopulateSearchResultsData();
            if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Visible;
            if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Collapsed;
            StatusLabel.Text = $"Database ready | {_allPlayers.Count:N0} players indexed. {_cachedClubs.Count:N0} clubs, {_cachedNations.Count:N0} nations, {_cachedCompetitions.Count:N0} competitions, {_cachedAgents.Count:N0} agents, {_cachedCities.Count:N0} cities.";
        }


        /// <summary>
        /// Always uses FilterPlayers' default, so an empty query brings back the welcome panel.
        /// </summary>
        private void PopulateSearchResultsData()
        {
            FilterPlayers();
        }

        /// <summary>
        /// Central filter behind the search box, the gender boxes and the reloads. It builds one
        /// list per entity from the caches, filters by the query when there is one, narrows by
        /// gender, binds every grid, updates tab headers and visibility, picks a sub-tab and writes
        /// the status line. An empty query gives ranked full lists, with players capped at the 500
        /// highest by ability. A non-empty query matches names, accent-free names and identifiers,
        /// ignoring case. showWelcomeIfEmpty only decides whether an empty query shows the welcome
        /// panel or the result tabs.
        /// </summary>
        private void FilterPlayers(bool showWelcomeIfEmpty = true)
        {
            if (_allPlayers == null) _allPlayers = new List<Player>();
            if (_cachedNations == null) _cachedNations = new List<NationSearchResultItem>();
            if (_cachedClubs == null) _cachedClubs = new List<ClubSearchResultItem>();

            // With all three core caches empty there is nothing to show, so grids and headers are
            // left as they are; this early return is what makes the constructor's call harmless.
            if (_allPlayers.Count == 0 && _cachedNations.Count == 0 && _cachedClubs.Count == 0)
                return;

            string query = SearchBox.Text.Trim();
            if (showWelcomeIfEmpty && string.IsNullOrEmpty(query))
            {
                // Show welcome panel if search is empty, hide subtabs
                if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Visible;
                if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Collapsed;
                if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Visible;
            }

            // Ensure Home tab is selected when searching/filtering
            if (MainTabControl.Items.Count > 0)
            {
                MainTabControl.SelectedIndex = 0;
            }

            // Accents are stripped from the query once, so each entity can also be matched on its
            // accent-free name.
            var normalizedQuery = FM26Studio.Core.StringUtils.RemoveDiacritics(query);

            // Scan & extract Human Manager location before filters are applied
            var staffList = _cachedStaff ?? new List<StaffMember>();
            // The human manager is found before any filtering so it can be pinned later. The
            // cached staff list is tried first, and the engine search is the fallback. A non-zero
            // staff base address of theirs is stored in the engine.
            var humanManager = staffList.FirstOrDefault(s => s.Role == "Manager" && _engine.IsHumanManager(s.Address))
                               ?? _engine.FindHumanManager(_cachedClubs);

            if (humanManager != null && humanManager.StaffBaseAddress != IntPtr.Zero)
            {
                _engine.CachedHumanStaffBase = humanManager.StaffBaseAddress;
            }


            // Basic query filtering
            List<Player> players;
            List<StadiumSearchResultItem> stadiumsList;
            List<Competition> competitionsList;
            List<NationSearchResultItem> nationsList;
            List<RefereeModel> officialsList;
            List<AgentModel> agentsList;
            List<City> citiesList;

            var clubsList = _cachedClubs ?? new List<ClubSearchResultItem>();

            if (string.IsNullOrEmpty(query))
            {
                // Only the 500 highest by Ca are bound, while the header below still shows the
                // full player count.
                players = _allPlayers.OrderByDescending(p => p.Ca).Take(500).ToList();
                clubsList = clubsList.OrderByDescending(c => c.Reputation).ThenBy(c => c.ClubName).ToList();
                stadiumsList = (_cachedStadiums ?? new List<StadiumSearchResultItem>())
                    .OrderByDescending(s => s.TotalCapacity)
                    .ThenBy(s => s.Name)
                    .ToList();
                staffList = (_cachedStaff ?? new List<StaffMember>())
                    .OrderByDescending(s => s.Ca)
                    .ThenBy(s => s.FullName)
                    .ToList();
                competitionsList = (_cachedCompetitions ?? new List<Competition>())
                    .OrderByDescending(c => c.Reputation)
                    .ThenBy(c => c.Name)
                    .ToList();
                nationsList = (_cachedNations ?? new List<NationSearchResultItem>())
                    .OrderByDescending(n => n.Reputation)
                    .ThenBy(n => n.Name)
                    .ToList();
                // Officials keep the order the load stored them in: ability first, then name.
                officialsList = (_cachedOfficials ?? new List<RefereeModel>()).ToList();
                agentsList = (_cachedAgents ?? new List<AgentModel>())
                    .OrderByDescending(a => a.ClientsCount)
                    .ThenBy(a => a.FullName)
                    .ToList();
                citiesList = (_cachedCities ?? new List<City>())
                    .OrderBy(c => c.Name)
                    .ToList();

                // Ensure human manager is pinned top even in Home view
                if (humanManager != null && !staffList.Any(s => s.Address == humanManager.Address))
                {
                    // Added at the top only when missing from the list; if already present, the
                    // manager stays where their ability places them.
                    staffList.Insert(0, humanManager);
                }
            }
            else
            {
                // Officials match on full name or its accent-free form, nationality, birth city,
                // or any digits of a positive identifier. Example: query "12" matches UniqueId
                // 31245.
                officialsList = (_cachedOfficials ?? new List<RefereeModel>())
                    .Where(o => (!string.IsNullOrEmpty(o.FullName) && (o.FullName.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(o.FullName).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(o.Nationality) && o.Nationality.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
                                (!string.IsNullOrEmpty(o.CityOfBirth) && o.CityOfBirth.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
                                (o.UniqueId > 0 && o.UniqueId.ToString().Contains(query)))
                    .ToList();

                // Players match in two stages. First, the whole query is tested against name and
                // club, with and without accents. Second, for a query of several words, every word
                // must appear in one of the four fields. Words are split on spaces, commas and
                // hyphens.
                string[] playerSearchWords = query.Split(new[] { ' ', ',', '-' }, StringSplitOptions.RemoveEmptyEntries);

                players = _allPlayers
                    .Where(p =>
                    {
                        if (p == null) return false;
                        // The identifier test is a substring test on the decimal number, so "45"
                        // matches 1450 and 245 alike.
                        if (p.Uid > 0 && p.Uid.ToString().Contains(query)) return true;
                        var pName = p.Name ?? string.Empty;
                        var pNorm = p.NormalizedName ?? string.Empty;
                        var pClub = p.Club ?? string.Empty;
                        var pNormClub = p.NormalizedClub ?? string.Empty;

                        bool matchFull = pName.Contains(query, StringComparison.OrdinalIgnoreCase) || pNorm.Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase) ||
                                         pClub.Contains(query, StringComparison.OrdinalIgnoreCase) || pNormClub.Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase);
                        if (matchFull) return true;

                        // Each word may match a different field. Example: for player "Erik Lund"
                        // at "North FC", the query "Lund North" fails as one string, but "Lund" is
                        // in the name and "North" in the club, so the player matches.
                        if (playerSearchWords.Length > 1)
                        {
                            bool matchAll = playerSearchWords.All(w =>
                                pName.Contains(w, StringComparison.OrdinalIgnoreCase) ||
                                pNorm.Contains(w, StringComparison.OrdinalIgnoreCase) ||
                                pClub.Contains(w, StringComparison.OrdinalIgnoreCase) ||
                                pNormClub.Contains(w, StringComparison.OrdinalIgnoreCase)
                            );
                            if (matchAll) return true;
                        }
                        return false;
                    })
                    .OrderByDescending(p => p.Ca)
                    .ThenBy(p => p.Name)
                    .ToList();

                // Clubs go through SearchHelper.MatchesAny on name, nation and identifier, plus an
                // accent-free name test; a club with no name is never listed in a search.
                clubsList = (_cachedClubs ?? new List<ClubSearchResultItem>())
                    .Where(c => !string.IsNullOrEmpty(c.ClubName) &&
                                (FMStudio26.Core.Helpers.SearchHelper.MatchesAny(query, c.ClubName, c.Nation, c.Uid.ToString()) ||
                                 FM26Studio.Core.StringUtils.RemoveDiacritics(c.ClubName).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase)))
                    .OrderByDescending(c => c.Reputation)
                    .ThenBy(c => c.ClubName)
                    .ToList();

                // Stadiums match on their own name or their club's name, each also in accent-free
                // form.
                stadiumsList = (_cachedStadiums ?? new List<StadiumSearchResultItem>())
                    .Where(s => (!string.IsNullOrEmpty(s.Name) && (s.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(s.Name).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(s.ClubName) && (s.ClubName.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(s.ClubName).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))))
                    .OrderByDescending(s => s.TotalCapacity)
                    .ThenBy(s => s.Name)
                    .ToList();

                // Three-letter codes are tested only as typed, without the accent-free form.
                competitionsList = (_cachedCompetitions ?? new List<Competition>())
                    .Where(c => (!string.IsNullOrEmpty(c.Name) && (c.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(c.Name).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(c.ShortName) && (c.ShortName.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(c.ShortName).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(c.ThreeLetterName) && c.ThreeLetterName.Contains(query, StringComparison.OrdinalIgnoreCase)))
                    .OrderByDescending(c => c.Reputation)
                    .ThenBy(c => c.Name)
                    .ToList();

                nationsList = (_cachedNations ?? new List<NationSearchResultItem>())
                    .Where(n => (!string.IsNullOrEmpty(n.Name) && (n.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(n.Name).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(n.ThreeLetterName) && n.ThreeLetterName.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
                                (n.Uid > 0 && n.Uid.ToString().Contains(query)))
                    .OrderByDescending(n => n.Reputation)
                    .ThenBy(n => n.Name)
                    .ToList();

                agentsList = (_cachedAgents ?? new List<AgentModel>())
                    .Where(a => (!string.IsNullOrEmpty(a.FullName) && (a.FullName.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(a.FullName).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (!string.IsNullOrEmpty(a.Nationality) && a.Nationality.Contains(query, StringComparison.OrdinalIgnoreCase)) ||
                                (a.Uid > 0 && a.Uid.ToString().Contains(query)))
                    .OrderByDescending(a => a.ClientsCount)
                    .ThenBy(a => a.FullName)
                    .ToList();

                citiesList = (_cachedCities ?? new List<City>())
                    .Where(c => (!string.IsNullOrEmpty(c.Name) && (c.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || FM26Studio.Core.StringUtils.RemoveDiacritics(c.Name).Contains(normalizedQuery, StringComparison.OrdinalIgnoreCase))) ||
                                (c.UniqueId > 0 && c.UniqueId.ToString().Contains(query)))
                    .OrderBy(c => c.Name)
                    .ToList();

                // Split search query into distinct words
                string[] searchWords = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Advanced search: allow query words to be matched individually, in any order, against the staff member's name
                staffList = (_cachedStaff != null && _cachedStaff.Count > 0 ? _cachedStaff.ToList() : new List<StaffMember>())
                    .Where(s =>
                    {
                        if (s == null) return false;
                        string name = s.FullName ?? string.Empty;
                        string normName = FM26Studio.Core.StringUtils.RemoveDiacritics(name);
                        string role = s.Role ?? string.Empty;
                        string club = s.ClubName ?? string.Empty;

                        bool matchName = searchWords.Length > 0 && searchWords.All(w => name.Contains(w, StringComparison.OrdinalIgnoreCase) || normName.Contains(w, StringComparison.OrdinalIgnoreCase));
                        bool matchRole = role.Contains(query, StringComparison.OrdinalIgnoreCase);
                        bool matchClub = club.Contains(query, StringComparison.OrdinalIgnoreCase);
                        bool matchUid = s.Uid > 0 && s.Uid.ToString().Contains(query);

                        return matchName || matchRole || matchClub || matchUid;
                    })
                    .GroupBy(s => s.Address)
                    .Select(g => g.First())
                    .OrderByDescending(s => s.Ca)
                    .ThenBy(s => s.FullName)
                    .ToList();

                // Explicitly pin Human Manager if they match query tokens or generic keywords like "human"
                if (humanManager != null)
                {
                    // The pin test mirrors the staff filter but also accepts the exact keywords
                    // human, user and me. When it matches, every entry with the same address, or
                    // with a matching positive identifier, is removed first, so the manager
                    // appears once, at the top.
                    string hName = humanManager.FullName ?? string.Empty;
                    string hRole = humanManager.Role ?? string.Empty;
                    string hClub = humanManager.ClubName ?? string.Empty;

                    bool hIsHumanKeyword = query.Equals("human", StringComparison.OrdinalIgnoreCase) || query.Equals("user", StringComparison.OrdinalIgnoreCase) || query.Equals("me", StringComparison.OrdinalIgnoreCase);
                    bool hMatchesSearch = searchWords.All(w => hName.Contains(w, StringComparison.OrdinalIgnoreCase)) ||
                                          hRole.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                          hClub.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                          (humanManager.Uid > 0 && humanManager.Uid.ToString().Contains(query)) ||
                                          hIsHumanKeyword;

                    if (hMatchesSearch)
                    {
                        staffList.RemoveAll(s => s.Address == humanManager.Address || (humanManager.Uid > 0 && s.Uid == humanManager.Uid));
                        staffList.Insert(0, humanManager);
                    }
                }
            }


            // Apply Gender Filters (Male/Female)
            bool isMaleIncluded = ChkMale?.IsChecked ?? true;
            // A missing checkbox, or one whose state is null, counts as checked.
            bool isFemaleIncluded = ChkFemale?.IsChecked ?? true;

            // With both boxes cleared, players, clubs, staff, officials and agents become empty,
            // while stadiums, competitions, nations and cities are left as they are.
            if (!isMaleIncluded && !isFemaleIncluded)
            {
                // Strict mode: None selected => show nothing
                players = new List<Player>();
                clubsList = new List<ClubSearchResultItem>();
                staffList = new List<StaffMember>();
                officialsList = new List<RefereeModel>();
                agentsList = new List<AgentModel>();
            }
            else if (!isMaleIncluded) // Only Female
            {
                // Female-only keeps players, clubs and staff flagged female, and officials whose
                // Gender reads "Female"; agents and the other lists are not filtered.
                players = players.Where(p => p.IsFemale).ToList();
                clubsList = clubsList.Where(c => c.IsFemale).ToList();
                staffList = staffList.Where(s => s.IsFemale).ToList();
                officialsList = officialsList.Where(o => o.Gender.Equals("Female", StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (!isFemaleIncluded) // Only Male
            {
                players = players.Where(p => !p.IsFemale).ToList();
                clubsList = clubsList.Where(c => !c.IsFemale).ToList();
                staffList = staffList.Where(s => !s.IsFemale).ToList();
                officialsList = officialsList.Where(o => !o.Gender.Equals("Female", StringComparison.OrdinalIgnoreCase)).ToList();
            }
            // If both are selected, we just show everything normally!

            // Hydrate squad details for the first 500 filtered players before displaying
            if (players != null && players.Count > 0)
            {
                // Squad details are filled in only for the first 500 rows in display order; rows
                // further down are bound without this extra read.
                _engine.HydrateSquadDetails(players.Take(500));
            }

            // Bind filtered results to DataGrids
            PlayersGrid.ItemsSource = players;
            ClubsGrid.ItemsSource = clubsList;
            StaffGrid.ItemsSource = staffList;
            StadiumsGrid.ItemsSource = stadiumsList;
            CompetitionsGrid.ItemsSource = competitionsList;
            NationsGrid.ItemsSource = nationsList;
            OfficialsGrid.ItemsSource = officialsList;
            if (AgentsGrid != null) AgentsGrid.ItemsSource = agentsList;
            if (CitiesGrid != null) CitiesGrid.ItemsSource = citiesList;

            // Update unified base titles
            TabPlayersResult.Header = string.IsNullOrEmpty(query) ? $"👤 Players ({_allPlayers.Count:N0})" : $"👤 Players ({players.Count:N0})";
            TabClubsResult.Header = $"🛡️ Clubs ({clubsList.Count:N0})";
            TabStaffResult.Header = $"👔 Staff & Managers ({staffList.Count:N0})";
            TabStadiumsResult.Header = $"🏟️ Stadiums ({stadiumsList.Count:N0})";
            TabCompetitionsResult.Header = $"🏆 Competitions ({competitionsList.Count:N0})";
            TabNationsResult.Header = $"🌍 Nations ({nationsList.Count:N0})";
            TabOfficialsResult.Header = $"⚖️ Officials ({officialsList.Count:N0})";
            if (TabAgentsResult != null) TabAgentsResult.Header = $"💼 Agents ({agentsList.Count:N0})";
            if (TabCitiesResult != null) TabCitiesResult.Header = $"🏙️ Cities ({citiesList.Count:N0})";

            // Show/hide search subtab visibility depending on whether query yields items
            TabPlayersResult.Visibility = string.IsNullOrEmpty(query) ? (_allPlayers.Count > 0 ? Visibility.Visible : Visibility.Collapsed) : (players.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
            TabClubsResult.Visibility = clubsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            TabStaffResult.Visibility = staffList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            TabStadiumsResult.Visibility = stadiumsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            TabCompetitionsResult.Visibility = competitionsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            TabNationsResult.Visibility = nationsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // The officials tab stays visible even with no matches, unlike the other result tabs.
            TabOfficialsResult.Visibility = Visibility.Visible;
            if (TabAgentsResult != null) TabAgentsResult.Visibility = string.IsNullOrEmpty(query) ? (_cachedAgents.Count > 0 ? Visibility.Visible : Visibility.Collapsed) : (agentsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
            if (TabCitiesResult != null) TabCitiesResult.Visibility = string.IsNullOrEmpty(query) ? (_cachedCities.Count > 0 ? Visibility.Visible : Visibility.Collapsed) : (citiesList.Count > 0 ? Visibility.Visible : Visibility.Collapsed);
            // Auto-switch to first non-empty tab (keep home panel layout idle when no query!)
            if (!string.IsNullOrEmpty(query) && nationsList.Any(n => string.Equals(n.Name, query, StringComparison.OrdinalIgnoreCase) || string.Equals(n.ThreeLetterName, query, StringComparison.OrdinalIgnoreCase)) && nationsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabNationsResult;
            }
            else if (!string.IsNullOrEmpty(query) && players.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabPlayersResult;
            }
            else if (clubsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabClubsResult;
            }
            else if (nationsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabNationsResult;
            }
            else if (competitionsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabCompetitionsResult;
            }
            else if (stadiumsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabStadiumsResult;
            }
            else if (staffList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabStaffResult;
            }
            else if (players.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabPlayersResult;
            }
            else if (agentsList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabAgentsResult;
            }
            else if (citiesList.Count > 0)
            {
                SearchSubTabs.SelectedItem = TabCitiesResult;
            }

            if (string.IsNullOrEmpty(query))
            {
                // The clubs count here is taken after gender filtering, so it can be lower than
                // the load's total.
                StatusLabel.Text = $"Database ready | {_allPlayers.Count:N0} players indexed. {clubsList.Count:N0} clubs, {nationsList.Count:N0} nations, {competitionsList.Count:N0} competitions, {_cachedAgents.Count:N0} agents, {_cachedCities.Count:N0} cities.";
            }
            else
            {
                StatusLabel.Text = $"Found: {players.Count:N0} player(s), {clubsList.Count:N0} club(s), {nationsList.Count:N0} nation(s), {staffList.Count:N0} staff, {stadiumsList.Count:N0} stadium(s), {competitionsList.Count:N0} competition(s), {agentsList.Count:N0} agent(s), {citiesList.Count:N0} city(s).";
            }
        }

        /// <summary>
        /// Levels 0 and below never match. Example: a raw value of 16 passes levels 2 and 3 but
        /// fails level 1, and 18 passes all three.
        /// </summary>
        internal static bool CheckLevel(int level, string posCode, byte rawVal)
        {
            if (level <= 0) return false;
            if (level == 1) return rawVal >= 18; // Adequate

            // Favourite (2) or Preferred (3)
            return rawVal >= 15;
        }

        private void GenderFilter_Click(object sender, RoutedEventArgs e)
        {
            // Passing whether the box is empty keeps the welcome panel for an empty search and
            // shows the result tabs otherwise.
            FilterPlayers(string.IsNullOrEmpty(SearchBox.Text));
        }

        private string ReadStadiumName(ulong stadiumStructPtr)
        {
            return _engine.ReadStadiumNameFromPtr(stadiumStructPtr);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // The search button always shows the result tabs, even for an empty query, which then
            // lists the full ranked data.
            FilterPlayers(showWelcomeIfEmpty: false);
        }

        private void BtnCustomizeSearch_Click(object sender, RoutedEventArgs e)
        {
            // Sync filter type based on selected search sub-tab
            if (SearchSubTabs?.SelectedItem == TabClubsResult)
            {
                _searchFilterVm.SelectedEntityType = FM26Studio.ViewModels.SearchEntityType.Club;
            }
            else if (SearchSubTabs?.SelectedItem == TabStaffResult)
            {
                _searchFilterVm.SelectedEntityType = FM26Studio.ViewModels.SearchEntityType.Coach;
            }
            else
            {
                _searchFilterVm.SelectedEntityType = FM26Studio.ViewModels.SearchEntityType.Player;
            }

            var dlg = new FM26Studio.Views.CustomizeSearchView(_searchFilterVm)
            {
                Owner = this
            };
            // ShowDialog returns a nullable bool; only true applies the filter, so closing the
            // dialog changes nothing.
            bool result = dlg.ShowDialog() == true;
            if (result)
            {
                ApplyCustomSearchFilter();
            }
        }

        /// <summary>
        /// Applies the dialog's filters to one entity type and rebinds only that grid. The search
        /// text, the gender boxes and the other grids are not used or changed, and the player
        /// branch starts from all loaded players.
        /// </summary>
        private void ApplyCustomSearchFilter()
        {
            if (WelcomePanel != null) WelcomePanel.Visibility = Visibility.Collapsed;
            if (SearchSubTabs != null) SearchSubTabs.Visibility = Visibility.Visible;

            // Ensure Home tab is selected when customized search is applied
            if (MainTabControl.Items.Count > 0)
            {
                MainTabControl.SelectedIndex = 0;
            }

            if (_searchFilterVm.IsPlayerSelected)
            {
                var engine = _searchFilterVm.PlayerEngine;
                var allPlayers = _allPlayers ?? new List<Player>();

                // 1. Position Level Filtering (GK to ST, each with None/Adequate/Favourite/Preferred levels)
                if (_searchFilterVm.HasPitchPositionFilter)
                {
                    allPlayers = allPlayers.Where(p =>
                    {
                        // A player matches the position filter if they qualify as selected level for at least ONE active position!
                        // raw >= 18 for adequate, raw >= 15 for favourite
                        if (_searchFilterVm.PosGK_Level > 0 && CheckLevel(_searchFilterVm.PosGK_Level, "GK", p.ReadRawAttribute(336))) return true;
                        if (_searchFilterVm.PosDL_Level > 0 && CheckLevel(_searchFilterVm.PosDL_Level, "D (L)", p.ReadRawAttribute(338))) return true;
                        if (_searchFilterVm.PosDC_Level > 0 && CheckLevel(_searchFilterVm.PosDC_Level, "D (C)", p.ReadRawAttribute(339))) return true;
                        if (_searchFilterVm.PosDR_Level > 0 && CheckLevel(_searchFilterVm.PosDR_Level, "D (R)", p.ReadRawAttribute(340))) return true;
                        if (_searchFilterVm.PosDM_Level > 0 && CheckLevel(_searchFilterVm.PosDM_Level, "DM", p.ReadRawAttribute(341))) return true;
                        if (_searchFilterVm.PosML_Level > 0 && CheckLevel(_searchFilterVm.PosML_Level, "M (L)", p.ReadRawAttribute(342))) return true;
                        if (_searchFilterVm.PosMC_Level > 0 && CheckLevel(_searchFilterVm.PosMC_Level, "M (C)", p.ReadRawAttribute(343))) return true;
                        if (_searchFilterVm.PosMR_Level > 0 && CheckLevel(_searchFilterVm.PosMR_Level, "M (R)", p.ReadRawAttribute(344))) return true;
                        if (_searchFilterVm.PosAML_Level > 0 && CheckLevel(_searchFilterVm.PosAML_Level, "AM (L)", p.ReadRawAttribute(345))) return true;
                        if (_searchFilterVm.PosAMC_Level > 0 && CheckLevel(_searchFilterVm.PosAMC_Level, "AM (C)", p.ReadRawAttribute(346))) return true;
                        if (_searchFilterVm.PosAMR_Level > 0 && CheckLevel(_searchFilterVm.PosAMR_Level, "AM (R)", p.ReadRawAttribute(347))) return true;
                        if (_searchFilterVm.PosST_Level > 0 && CheckLevel(_searchFilterVm.PosST_Level, "ST", p.ReadRawAttribute(348))) return true;
                        return false;
                    }).ToList();
                }

                // 2. Traits filtering
                if (_searchFilterVm.HasActivePreferredMoveFilters)
                {
                    var activeTraits = _searchFilterVm.PreferredMovesList.Where(t => t.IsActive).ToList();
                    bool matchAll = _searchFilterVm.PreferredMovesMatchAll;

                    // Each active trait names one bit: ByteOffset * 8 + BitIndex. Example:
                    // ByteOffset 2 and BitIndex 5 give bit 21, tested as (mask >> 21) & 1.
                    // Match-all needs every active bit set; otherwise any single one is enough.
                    allPlayers = allPlayers.Where(p =>
                    {
                        ulong mask = p.ReadTraitsMask();
                        if (mask == 0) return false; // No traits recorded

                        if (matchAll)
                        {
                            return activeTraits.All(t =>
                            {
                                int idx = (t.ByteOffset * 8) + t.BitIndex;
                                return ((mask >> idx) & 1) != 0;
                            });
                        }
                        else
                        {
                            return activeTraits.Any(t =>
                            {
                                int idx = (t.ByteOffset * 8) + t.BitIndex;
                                return ((mask >> idx) & 1) != 0;
                            });
                        }
                    }).ToList();
                }

                // 3. Apply other criteria via generic engine
                var filteredPlayers = engine.Apply(allPlayers)
                    .OrderByDescending(p => p.Ca)
                    .ThenBy(p => p.Name)
                    .ToList();

                // Hydrate the first 500 rows only
                if (filteredPlayers != null && filteredPlayers.Count > 0)
                {
                    // Same 500-row cap as in FilterPlayers.
                    _engine.HydrateSquadDetails(filteredPlayers.Take(500));
                }

                PlayersGrid.ItemsSource = filteredPlayers;
                TabPlayersResult.Header = $"👤 Players ({filteredPlayers.Count:N0})";
                TabPlayersResult.Visibility = Visibility.Visible;
                SearchSubTabs.SelectedItem = TabPlayersResult;
                StatusLabel.Text = $"Custom Filter applied: {filteredPlayers.Count:N0} player(s) found.";
            }
            else if (_searchFilterVm.IsCoachSelected)
            {
                // The staff and club branches apply only their engine; they have no position or
                // trait passes.
                var engine = _searchFilterVm.StaffEngine;
                var allStaff = _cachedStaff ?? new List<StaffMember>();

                var filteredStaff = engine.Apply(allStaff)
                    .OrderByDescending(s => s.Ca)
                    .ThenBy(s => s.FullName)
                    .ToList();

                StaffGrid.ItemsSource = filteredStaff;
                TabStaffResult.Header = $"👔 Staff & Managers ({filteredStaff.Count:N0})";
                TabStaffResult.Visibility = Visibility.Visible;
                SearchSubTabs.SelectedItem = TabStaffResult;
                StatusLabel.Text = $"Custom Filter applied: {filteredStaff.Count:N0} staff member(s) found.";
            }
            else if (_searchFilterVm.IsClubSelected)
            {
                var engine = _searchFilterVm.ClubEngine;
                var allClubs = _cachedClubs ?? new List<ClubSearchResultItem>();

                var filteredClubs = engine.Apply(allClubs)
                    .OrderByDescending(c => c.Reputation)
                    .ThenBy(c => c.ClubName)
                    .ToList();

                ClubsGrid.ItemsSource = filteredClubs;
                TabClubsResult.Header = $"🛡️ Clubs ({filteredClubs.Count:N0})";
                TabClubsResult.Visibility = Visibility.Visible;
                SearchSubTabs.SelectedItem = TabClubsResult;
                StatusLabel.Text = $"Custom Filter applied: {filteredClubs.Count:N0} club(s) found.";
            }
        }

        private void TestAobButton_Click(object sender, RoutedEventArgs e)
        {
            // Pattern-scan check: it takes the first fm process, reads the PrimaryBasePointer
            // entry from signatures.json next to the executable, scans for its pattern and
            // resolves the hit as a relative address. The result is shown and copied to the
            // clipboard; if the 4-byte read fails, nothing is shown.
            var fmProcess = System.Diagnostics.Process.GetProcessesByName("fm").FirstOrDefault();
            if (fmProcess != null)
            {
                // Load signature from JSON configuration file
                string jsonPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signatures.json");
                if (!System.IO.File.Exists(jsonPath))
                {
                    MessageBox.Show("signatures.json not found in output directory!");
                    return;
                }

                var json = System.IO.File.ReadAllText(jsonPath);
                // Deserialized with default options, so the JSON property names must match the
                // model's property names, including case.
                var config = System.Text.Json.JsonSerializer.Deserialize<FM26Studio.Models.SignatureConfig>(json);
                var sig = config?.Signatures.FirstOrDefault(s => s.Name == "PrimaryBasePointer");

                if (sig == null)
                {
                    MessageBox.Show("PrimaryBasePointer signature not found in JSON.");
                    return;
                }

                IntPtr address = FM26Studio.Services.AobScanner.ScanProcess(fmProcess, sig.Pattern);

                if (address != IntPtr.Zero)
                {
                    byte[] buffer = new byte[4];
                    if (FM26Studio.Core.NativeMethods.ReadProcessMemory(fmProcess.Handle, (IntPtr)((long)address + sig.Offset), buffer, 4, out _))
                    {
                        int offset = BitConverter.ToInt32(buffer, 0);
                        // Target = hit + instruction length + the signed 32-bit displacement read
                        // at hit + Offset, the usual x64 relative-address form. Example: hit
                        // 0x140001000, InstructionLength 7 and displacement 0x2000 give
                        // 0x140003007, from which 8 bytes are then read.
                        long absoluteAddress = address.ToInt64() + sig.InstructionLength + offset;

                        long pointerValue = ReadInt64Pointer(fmProcess.Handle, absoluteAddress);
                        string result = $"[JSON Loaded]\n" +
                                        $"Base Hook: 0x{address.ToInt64():X}\n" +
                                        $"Resolved Pointer: 0x{absoluteAddress:X}\n" +
                                        $"Pointer Value: 0x{pointerValue:X}";

                        Clipboard.SetText(result);
                        MessageBox.Show(result + "\n\n(Successfully read from signatures.json and copied!)");
                    }
                }
                else
                {
                    MessageBox.Show("Signature not found in process memory.");
                }
            }
            else
            {
                MessageBox.Show("Football Manager process ('fm') not running or found.");
            }
        }

        /// <summary>
        /// The version is told by the major file version of the game's executable; anything else is
        /// taken as the version whose offsets the services use.
        /// </summary>
        private static GameVersion DetectGameVersion(System.Diagnostics.Process process)
        {
            try
            {
                // Example: a major file version of 26 gives "FM26". A version with no matching
                // GameVersion member, a null MainModule (which yields just "FM"), or an exception
                // while reading the module all give FM26.
                return Enum.TryParse($"FM{process.MainModule?.FileVersionInfo.FileMajorPart}", out GameVersion version) ? version : GameVersion.FM26;
            }
            catch (Exception)
            {
                return GameVersion.FM26;
            }
        }

        public static long ReadInt64Pointer(IntPtr hProcess, long address)
        {
            byte[] buffer = new byte[8];
            // Returns 0 when the read fails, so a caller cannot tell a failed read from a stored
            // zero; the bytes are decoded in the machine's byte order.
            if (FM26Studio.Core.NativeMethods.ReadProcessMemory(hProcess, new IntPtr(address), buffer, 8, out _))
                return BitConverter.ToInt64(buffer, 0);
            return 0;
        }

        /// <summary>
        /// Handle Enter key press inside the search box to start the search.
        /// </summary>
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FilterPlayers(showWelcomeIfEmpty: false);
            }
        }

        /// <summary>
        /// Instantly refresh and reset to Home panel when search textbox is cleared using the 'x' search cancel button!
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an empty box filters here; typed text is not searched until Enter or the search
            // button.
            if (string.IsNullOrEmpty(SearchBox.Text))
            {
                FilterPlayers(showWelcomeIfEmpty: true);
            }
        }

        /// <summary>
        /// Builds the same tab as OpenPlayerTab, whose body matches this one step for step, so a
        /// change to one needs the same change in the other. Player tabs are tagged with the uint
        /// Uid, so players with equal Uid share one tab.
        /// </summary>
        private void PlayersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (PlayersGrid.SelectedItem is not Player player)
                return;

            // Check if a tab with this player's UID is already open
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag is uint uid && uid == player.Uid)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            // Build closable tab header with UI Thread StackPanel & Button
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "👤 " + player.Name + " ",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = player.Uid,
                Content = new PlayerEditorView(_engine, player),
                Style = (Style)Application.Current.FindResource("PlayerTabItemStyle")
            };

            // Handle tab close
            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }


        private void CtxMenu_FreezePlayer_Click(object sender, RoutedEventArgs e)
        {
            // Every context-menu action needs a selected player with a non-zero base pointer;
            // otherwise it does nothing and shows no message.
            if (PlayersGrid.SelectedItem is not Player player || player.BasePointer == IntPtr.Zero)
                return;

            _engine.Freezer.FreezePlayer(player);
            RefreshPlayersGrid();
            MessageBox.Show($"❄️ {player.Name} is now FROZEN!\n\nAll attributes, condition, sharpness, and morale will be locked in memory.", "FM Studio Freezer", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CtxMenu_UnfreezePlayer_Click(object sender, RoutedEventArgs e)
        {
            if (PlayersGrid.SelectedItem is not Player player || player.BasePointer == IntPtr.Zero)
                return;

            // Unfreezing identifies the player by the base pointer as an unsigned 64-bit value,
            // while FreezePlayer takes the whole player object.
            _engine.Freezer.UnfreezePlayer((ulong)player.BasePointer.ToInt64());
            RefreshPlayersGrid();
            MessageBox.Show($"Player {player.Name} is now UN-FROZEN.", "FM Studio Freezer", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CtxMenu_RemoveUnhappiness_Click(object sender, RoutedEventArgs e)
        {
            if (PlayersGrid.SelectedItem is not Player player || player.BasePointer == IntPtr.Zero)
                return;

            // The badge is re-read and the message shown only when removal reports success; on
            // failure nothing visible changes.
            if (_engine.PlayerMemory.RemovePlayerUnhappiness(player.BasePointer))
            {
                // Re-resolve the status badge string
                player.Inf = _engine.ResolveStatusBadge(player.BasePointer);
                RefreshPlayersGrid();
                MessageBox.Show($"Successfully removed unhappiness for {player.Name}!\n\n• Morale set to Superb (20)\n• Happiness set to 100%\n• Transfer/loan request flags cleared", "Remove Unhappiness", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void CtxMenu_HealPlayer_Click(object sender, RoutedEventArgs e)
        {
            if (PlayersGrid.SelectedItem is not Player player || player.BasePointer == IntPtr.Zero)
                return;

            // Healing returns no success flag here, so the badge is re-read and the success
            // message shown in every case.
            _engine.PlayerMemory.HealPlayer(player.BasePointer);
            // Re-resolve the status badge string
            player.Inf = _engine.ResolveStatusBadge(player.BasePointer);
            RefreshPlayersGrid();
            MessageBox.Show($"Successfully healed {player.Name}!", "Heal Player", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CtxMenu_MaxFitness_Click(object sender, RoutedEventArgs e)
        {
            if (PlayersGrid.SelectedItem is not Player player || player.BasePointer == IntPtr.Zero)
                return;

            _engine.PlayerMemory.MaxMatchFitness(player.BasePointer);
            RefreshPlayersGrid();
            MessageBox.Show($"Match fitness maximized to 100% for {player.Name}!", "Max Fitness", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void CtxMenu_EditPlayer_Click(object sender, RoutedEventArgs e)
        {
            // The double-click handler reads only the grid selection and never its event args, so
            // passing null is enough to reuse it.
            PlayersGrid_MouseDoubleClick(sender, null!);
        }

        private void ClubsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ClubsGrid.SelectedItem is not ClubSearchResultItem clubItem)
                return;

            // Only the identifier, pointers, name and reputation come from the grid row;
            // OpenClubTab fills in the rest through HydrateClubDetails.
            var club = new Club
            {
                Uid = clubItem.Uid,
                BasePointer = clubItem.BasePointer,
                TeamPointer = clubItem.TeamPointer,
                Name = clubItem.ClubName,
                Reputation = clubItem.Reputation
            };

            OpenClubTab(club);
        }


        private void StaffGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StaffGrid.SelectedItem is StaffMember staff)
            {
                // A staff row with a zero address has nothing to read, so it gets a warning
                // instead of a tab.
                if (staff.Address != IntPtr.Zero)
                {
                    OpenStaffTab(staff);
                }
                else
                {
                    MessageBox.Show("Kunne ikke finde gyldig hukommelsesadresse for denne person.", "Fejl", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void StadiumsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StadiumsGrid.SelectedItem is not StadiumSearchResultItem stadiumItem) return;
            OpenStadiumTab(stadiumItem);
        }

        private void CompetitionsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CompetitionsGrid.SelectedItem is not Competition competition) return;
            OpenCompetitionTab(competition);
        }

        private void NationsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NationsGrid.SelectedItem is not NationSearchResultItem nationItem) return;
            OpenNationTab(nationItem);
        }

        private void OfficialsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OfficialsGrid.SelectedItem is not RefereeModel official) return;
            OpenOfficialTab(official);
        }

        private void AgentsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AgentsGrid.SelectedItem is not AgentModel agent) return;
            OpenAgentTab(agent);
        }

        private void CitiesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CitiesGrid.SelectedItem is not City city) return;
            OpenCityEditor(city);
        }

        private void BtnMatchOfficial_Click(object sender, RoutedEventArgs e)
        {
            // Choice order: the grid selection first, then the first cached official, and then
            // whatever the engine reports as active.
            if (OfficialsGrid.SelectedItem is RefereeModel official)
            {
                OpenOfficialTab(official);
                return;
            }
            // If nothing is selected, open the first cached match official
            if (_cachedOfficials != null && _cachedOfficials.Count > 0)
            {
                OpenOfficialTab(_cachedOfficials[0]);
                return;
            }
            // No cached officials? Read dynamically
            OpenOfficialTab();
        }

        public AppTheme CurrentTheme { get; private set; } = AppTheme.Dark;

        public void ApplyTheme(AppTheme theme)
        {
            // Slot 0 of the merged dictionaries is treated as the theme slot and replaced, and any
            // other merged dictionaries keep their places. Values without a case of their own load
            // the dark theme file.
            CurrentTheme = theme;

            string filename = theme switch
            {
                AppTheme.Light => "Themes/LightTheme.xaml",
                AppTheme.Medium => "Themes/MediumTheme.xaml",
                AppTheme.StudioCompact => "Themes/StudioCompactTheme.xaml",
                _ => "Themes/DarkTheme.xaml"
            };

            // The relative URI is resolved against the application's own resources.
            var newTheme = new ResourceDictionary { Source = new Uri(filename, UriKind.Relative) };
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (dictionaries.Count > 0)
                dictionaries[0] = newTheme;
            else
                dictionaries.Add(newTheme);

            // Sync ComboBox selector if changed via menu
            if (ComboThemeSelector != null)
            {
                foreach (ComboBoxItem item in ComboThemeSelector.Items)
                {
                    if (item.Tag as string == theme.ToString())
                    {
                        if (ComboThemeSelector.SelectedItem != item)
                        {
                            // The handler is detached while the combo box is set, so this change
                            // does not call ApplyTheme a second time; it is reattached right
                            // after.
                            ComboThemeSelector.SelectionChanged -= ComboThemeSelector_SelectionChanged;
                            ComboThemeSelector.SelectedItem = item;
                            ComboThemeSelector.SelectionChanged += ComboThemeSelector_SelectionChanged;
                        }
                        break;
                    }
                }
            }
        }

        // Legacy redirects
        private void MenuThemeDark_Click(object sender, RoutedEventArgs e) => ApplyTheme(AppTheme.Dark);
        /// <summary>
        /// Menu items call the same method, so the menu and the combo box stay in step through the
        /// sync in ApplyTheme.
        /// </summary>
        private void MenuThemeLight_Click(object sender, RoutedEventArgs e) => ApplyTheme(AppTheme.Light);
        private void MenuThemeMedium_Click(object sender, RoutedEventArgs e) => ApplyTheme(AppTheme.Medium);
        private void MenuThemeStudioCompact_Click(object sender, RoutedEventArgs e) => ApplyTheme(AppTheme.StudioCompact);



        private void BtnCaptureScreen_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty path counts as failure; on success only the file name goes in the
            // status line, and the full path goes in the message.
            string? savedPath = FM26Studio.Services.ScreenCaptureService.CaptureGameOrScreen(_engine.ProcessId);
            if (!string.IsNullOrEmpty(savedPath))
            {
                StatusLabel.Text = $"📸 Screenshot saved ({DateTime.Now:T}) to {System.IO.Path.GetFileName(savedPath)}";
                MessageBox.Show($"Game screenshot captured successfully!\nSaved to:\n{savedPath}\n\nYou can now tell the AI assistant: 'Look at the game screen'.", "Screenshot Captured", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Could not capture game window or screen.", "Capture Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Views of the caches for other code. CachedClubs returns the mutable list itself, while
        /// the others are typed read-only. Each returns the list current at the time of the call,
        /// and a new load replaces it with a fresh one.
        /// </summary>
        public IReadOnlyList<Player> AllPlayers => _allPlayers;
        public List<ClubSearchResultItem> CachedClubs => _cachedClubs;

        /// <summary>Currently selected player in the Search Players grid (or null).</summary>
        public Player? SelectedPlayer => PlayersGrid?.SelectedItem as Player;
        public IReadOnlyList<StaffMember> CachedStaff => _cachedStaff;
        public IReadOnlyList<Competition> CachedCompetitions => _cachedCompetitions;
        public IReadOnlyList<NationSearchResultItem> CachedNations => _cachedNations;
        public IReadOnlyList<AgentModel> CachedAgents => _cachedAgents;
        public IReadOnlyList<City> CachedCities => _cachedCities;

        public void OpenClubTab(Club club)
        {
            // Check if tab already open
            foreach (TabItem t in MainTabControl.Items)
            {
                // Club tabs are keyed by "Club_" plus the name, so two clubs with the same name
                // share one tab.
                if (t.Tag is string tag && tag == $"Club_{club.Name}")
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            // The record address is resolved if still zero, and the club is hydrated before the
            // editor is built; the editor also receives the full player list.
            if (_engine.CurrentDbtRecord == IntPtr.Zero)
                _engine.ResolveDbtRecordAddress();

            _engine.HydrateClubDetails(club);


            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "🛡️ " + club.Name + " ",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var editor = new ClubEditorView(_engine, club, _allPlayers);
            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = "Club_" + club.Name,
                Content = editor
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }


        public void OpenPlayerTab(Player player)
        {
            // Public counterpart of the player double-click; a null player is ignored.
            if (player == null) return;

            // Check if a tab with this player's UID is already open
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag is uint uid && uid == player.Uid)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            // Build closable tab header with UI Thread StackPanel & Button
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "👤 " + player.Name + " ",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = player.Uid,
                Content = new PlayerEditorView(_engine, player),
                Style = (Style)Application.Current.FindResource("PlayerTabItemStyle")
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }

        public void OpenStaffTab(StaffMember staff)
        {
            // Staff tabs key on the address in hex, so the same person opened from different lists
            // reuses one tab.
            string tagKey = $"Staff_{staff.AddressHex}";

            // Check if tab is already open
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            // Build closable tab header with UI Thread StackPanel & Button
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = staff.FullName,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Tag = tagKey,
                Content = new StaffEditorView(_engine, staff)
            };

            headerCloseBtn.Click += (s, e) => MainTabControl.Items.Remove(newTab);

            newTab.Header = headerPanel;

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }

        public void OpenStadiumTab(StadiumSearchResultItem stadium)
        {
            // Stadium tabs key on the name alone, so two stadiums with the same name share one
            // tab.
            string tagKey = $"Stadium_{stadium.Name}";

            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "🏟️ " + stadium.Name + " ",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = new StadiumEditorView(_engine, stadium)
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }
        public void OpenStadiumForClub(Club club)
        {
            // The cache is searched by club base pointer first, then by club name ignoring case;
            // process memory is read only when both miss.
            if (club == null) return;

            // 1. Look-up in loaded stadiums grid cache first!
            StadiumSearchResultItem? matchedStadium = null;
            if (_cachedStadiums != null && _cachedStadiums.Count > 0)
            {
                if (club.BasePointer != IntPtr.Zero)
                {
                    matchedStadium = _cachedStadiums.FirstOrDefault(s => s.ClubBasePointer == club.BasePointer);
                }
                if (matchedStadium == null && !string.IsNullOrEmpty(club.Name))
                {
                    matchedStadium = _cachedStadiums.FirstOrDefault(s =>
                        !string.IsNullOrEmpty(s.ClubName) && s.ClubName.Equals(club.Name, StringComparison.OrdinalIgnoreCase));
                }
            }

            // 2. Look-up live in process memory if not found in cache!
            if (matchedStadium == null)
            {
                IntPtr teamPtr = club.TeamPointer;
                // Same derivation as in the staff scan: without a team pointer, the value at base
                // +24 is dereferenced once, and the inner value is used when it is in range.
                if (teamPtr == IntPtr.Zero && club.BasePointer != IntPtr.Zero)
                {
                    ulong playerArrayPtr = _engine.Memory.ReadU64(club.BasePointer + 24);
                    if (playerArrayPtr >= 0x10000 && playerArrayPtr <= 0x7FFFFFFFFFFF)
                    {
                        ulong val = _engine.Memory.ReadU64((IntPtr)playerArrayPtr);
                        if (val >= 0x10000 && val <= 0x7FFFFFFFFFFF)
                            teamPtr = (IntPtr)val;
                        else
                            teamPtr = (IntPtr)playerArrayPtr;
                    }
                }

                if (teamPtr != IntPtr.Zero)
                {
                    // The value read must fall between 0x10000 and 0x7FFFFFFFFFFF; otherwise no
                    // stadium is built, and the not-found message follows.
                    ulong stadPtr = _engine.Memory.ReadU64(teamPtr + 0x78);
                    if (stadPtr >= 0x10000 && stadPtr <= 0x7FFFFFFFFFFF)
                    {
                        string name = _engine.ReadStadiumNameFromPtr(stadPtr);
                        byte[] totalArr = _engine.Memory.ReadBytes((IntPtr)(stadPtr + 124), 4);
                        // A read that returns anything other than four bytes gives a capacity of 0
                        // rather than an exception.
                        int total = totalArr != null && totalArr.Length == 4 ? BitConverter.ToInt32(totalArr, 0) : 0;
                        byte[] renArr = _engine.Memory.ReadBytes((IntPtr)(stadPtr + 128), 4);
                        int seating = renArr != null && renArr.Length == 4 ? BitConverter.ToInt32(renArr, 0) : 0;

                        // When no name is read, the stadium is named after the club with "
                        // Stadium" appended.
                        matchedStadium = new StadiumSearchResultItem
                        {
                            Name = !string.IsNullOrEmpty(name) ? name : $"{club.Name} Stadium",
                            ClubName = club.Name,
                            TotalCapacity = total,
                            SeatingCapacity = seating,
                            Address = (IntPtr)stadPtr,
                            ClubBasePointer = club.BasePointer
                        };
                    }
                }
            }

            if (matchedStadium != null)
            {
                OpenStadiumTab(matchedStadium);
            }
            else
            {
                MessageBox.Show($"Could not find a stadium associated with {club.Name}.", "Stadium Not Found", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        public void OpenCompetitionTab(Competition comp)
        {
            if (comp == null) return;

            // Competition tabs key on the base pointer, so two competitions with the same name
            // still get separate tabs.
            string tagKey = $"Competition_{comp.BasePointer}";

            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "🏆 " + comp.Name + " ",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = new CompetitionEditorView(_engine, comp, _cachedClubs)
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }

        public void OpenNationTab(NationSearchResultItem nationItem)
        {
            if (nationItem == null) return;

            // Resolves the nation in three steps. It finds the pointer by identifier when the row
            // has none, reads the nation live, and, if that gives nothing, builds one from the row
            // plus static capital, continent and reputation data. A reputation resolved here is
            // written back to the grid row.
            string tagKey = $"Nation_{nationItem.Uid}";
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            // Find exact pointer for this Uid if missing!
            if (nationItem.BasePointer == IntPtr.Zero)
            {
                nationItem.BasePointer = _engine.FindNationPointerByUid(nationItem.Uid, _cachedClubs, _cachedCompetitions, _allPlayers);
            }

            // Read live from memory!
            var nation = nationItem.BasePointer != IntPtr.Zero
                ? _engine.ReadNation(nationItem.BasePointer, 0)
                : null;

            if (nation == null)
            {
                // Fallback to cached data + static database O(1) lookup even if pointer is 0!
                nation = new Nation
                {
                    Uid = nationItem.Uid,
                    Name = nationItem.Name,
                    ThreeLetterName = nationItem.ThreeLetterName,
                    BasePointer = nationItem.BasePointer,
                    CapitalCityName = NationDatabase.GetCapital(nationItem.Uid),
                    ContinentName = NationDatabase.GetContinent(nationItem.Uid),
                    Reputation = nationItem.Reputation > 0 ? nationItem.Reputation : NationMemoryService.GetDefaultReputation(nationItem.Uid)
                };
            }
            else if (nation.Reputation <= 0)
            {
                // A live nation with zero or negative reputation takes the row's value, or the
                // default for its identifier when the row has none either.
                nation.Reputation = nationItem.Reputation > 0 ? nationItem.Reputation : NationMemoryService.GetDefaultReputation(nation.Uid);
            }

            // Update cached grid item reputation if resolved
            if (nationItem.Reputation <= 0 && nation.Reputation > 0)
            {
                nationItem.Reputation = nation.Reputation;
            }

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "🌍 " + nation.Name + " ",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = new NationEditorView(_engine, nation)
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);
            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }

        /// <summary>
        /// Opens an editor tab for the given match official, or for the active one when none is given.
        /// </summary>
        public void OpenOfficialTab(RefereeModel? referee = null)
        {
            // With no argument, the active official is read from the engine. The key uses UniqueId
            // when positive, else the entity address, else a fixed key, so all officials lacking
            // both share one tab.
            RefereeModel ozOfficial = referee ?? _engine.RefereeMemory.ReadActiveReferee(null);
            string tagKey = (ozOfficial.UniqueId > 0) ? $"Official_{ozOfficial.UniqueId}" : (ozOfficial.EntityBase != IntPtr.Zero ? $"Official_{ozOfficial.EntityBase.ToInt64()}" : "MatchOfficialTab");

            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }


            // Closable tab header with UI-thread StackPanel & Button
            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "⚖️ " + ozOfficial.FullName + " ",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);


            var editor = new OfficialEditorView(_engine, ozOfficial);
            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = editor
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);

            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }

        public void OpenAgentTab(AgentModel agent)
        {
            if (agent == null) return;

            // Agent tabs key on the agent's address.
            string tagKey = $"Agent_{agent.Address.ToInt64()}";

            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var headerTextBlock = new TextBlock
            {
                Text = "💼 " + agent.FullName + " ",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var agentView = new AgentEditorView(_agentService, agent);
            // The editor reports a player by pointer. A cached player matches if its base pointer
            // equals that pointer or differs from it by 648 either way. Example: pointer 0x5000
            // matches 0x5000, 0x4D78 or 0x5288. Found or not, personal details are read before the
            // tab opens, and an unmatched pointer gets a new Player holding only that pointer.
            agentView.OnPlayerSelected += (playerPtr) =>
            {
                var p = _allPlayers.FirstOrDefault(x => x.BasePointer == playerPtr ||
                                        x.BasePointer == playerPtr - 648 ||
                                        x.BasePointer == playerPtr + 648);
                if (p != null)
                {
                    // Hydrate all dynamic core personal profile details (DOB, Nation, Org, Estimated Value, Morale, etc.) from memory!
                    _engine.HydratePlayerPersonalDetails(p);
                    
                    OpenPlayerTab(p);
                }
                else
                {
                    var fallbackP = new Player { BasePointer = playerPtr };
                    _engine.HydratePlayerPersonalDetails(fallbackP);
                    OpenPlayerTab(fallbackP);
                }
            };

            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = agentView
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);
            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }
        public void OpenCityEditor(City city)
        {
            if (city == null) return;

            // City tabs key on both pointer and identifier, so an existing tab is reused only when
            // both match.
            string tagKey = $"city_{city.BasePointer}_{city.UniqueId}";
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Tag as string == tagKey)
                {
                    MainTabControl.SelectedItem = t;
                    return;
                }
            }

            var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            // A city with no name gets the header text "City".
            var headerTextBlock = new TextBlock
            {
                Text = "🏙️ " + (string.IsNullOrEmpty(city.Name) ? "City" : city.Name) + " ",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerCloseBtn = new Button
            {
                Content = "✕",
                Foreground = System.Windows.Media.Brushes.IndianRed,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0)
            };
            headerPanel.Children.Add(headerTextBlock);
            headerPanel.Children.Add(headerCloseBtn);

            var cityEditor = new FM26Studio.Views.CityEditorView(_engine, city);
            var newTab = new TabItem
            {
                Header = headerPanel,
                Tag = tagKey,
                Content = cityEditor
            };

            headerCloseBtn.Click += (s, ev) => MainTabControl.Items.Remove(newTab);
            MainTabControl.Items.Add(newTab);
            MainTabControl.SelectedItem = newTab;
        }
    }
}
