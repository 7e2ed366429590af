/*
 * Shows one competition read from game memory through GameEngineService and writes edits back to
 * it. The constructor fills the trophy list, binds both grids to their collections and loads the
 * header and field boxes at once. It then starts a background load that reads standings first and
 * prize money second. Reload runs that same sequence again. Save copies the numeric boxes into the
 * competition, writes it, then writes every standings record and prize tier that has a nonzero
 * address. Double-clicking a standings row builds a Club from the cached search results and asks
 * the main window to open it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class CompetitionEditorView : System.Windows.Controls.UserControl
    {
        private readonly GameEngineService _engine;
        /// <summary>
        /// Replaced by a fresh read on every LoadDataFromMemory call, so Save always writes the
        /// most recently read object.
        /// </summary>
        private Competition _competition;
        /// <summary>
        /// Optional. It is handed to ReadLeagueTable and used for the double-click lookups. When it
        /// is null, a double-click builds the Club from the standings record alone.
        /// </summary>
        private readonly IEnumerable<ClubSearchResultItem>? _cachedClubs;
        /// <summary>
        /// Bound once to StandingsGrid in the constructor and only cleared and refilled after that,
        /// so the grid binding never has to be reset.
        /// </summary>
        private ObservableCollection<TeamRecord> _standings = new ObservableCollection<TeamRecord>();
        private ObservableCollection<PrizeMoneyItem> _prizeMoney = new ObservableCollection<PrizeMoneyItem>();
 
        public CompetitionEditorView(GameEngineService engine, Competition competition, IEnumerable<ClubSearchResultItem>? cachedClubs = null)
        {
            InitializeComponent();
            _engine = engine;
            _competition = competition;
            _cachedClubs = cachedClubs;

            // The trophy type is one byte (competition +412) saved as the selected index; no names
            // for its values are known, so every byte value is listed and round-trips unchanged.
            for (int i = 0; i <= byte.MaxValue; i++) CmbTrophyType.Items.Add(i.ToString());

            StandingsGrid.ItemsSource = _standings;
            PrizeMoneyGrid.ItemsSource = _prizeMoney;

            LoadDataFromMemory();
            // Fire-and-forget, so the constructor returns before standings and prize money arrive.
            // LoadStandingsAsync catches read errors, and LoadPrizeMoneyAsync swallows its own.
            _ = LoadStandingsThenPrizeMoneyAsync();
        }
 
        public void LoadDataFromMemory()
        {
            // Re-read latest memory representation
            var fresh = _engine.ReadCompetition(_competition.BasePointer);
            if (fresh != null)
            {
                _competition = fresh;
            }

            // Header
            TxtCompetitionName.Text = _competition.Name;
            TxtAddressHex.Text = _competition.AddressHex;
 
            // Fields
            TxtFullName.Text = _competition.Name;
            TxtShortName.Text = _competition.ShortName;
            TxtThreeLetter.Text = _competition.ThreeLetterName;
            TxtNation.Text = _competition.Nation;
            TxtContinent.Text = _competition.Continent;
            TxtReputation.Text = _competition.Reputation.ToString();
            TxtOrigReputation.Text = _competition.OriginalReputation.ToString();
 
            // This is the last valid index, 255 with the 256 entries added in the constructor.
            int comboCount = CmbTrophyType.Items.Count - 1;
            // Clamped so an out-of-range trophy value still selects an entry.
            CmbTrophyType.SelectedIndex = Math.Clamp((int)_competition.TrophyType, 0, comboCount);
 
            TxtLowestCategory.Text = _competition.LowestCategory.ToString();
            TxtMinPitchLength.Text = _competition.MinPitchLength.ToString();
            TxtMinPitchWidth.Text = _competition.MinPitchWidth.ToString();
            TxtMaxPitchLength.Text = _competition.MaxPitchLength.ToString();
            TxtMaxPitchWidth.Text = _competition.MaxPitchWidth.ToString();
        }
 
        public async Task LoadStandingsAsync()
        {
            // This check sits outside the try block, so the refresh button is left as it was when
            // no game is attached.
            if (!_engine.IsAttached) { TxtStandingsStatus.Text = "Not attached to game"; return; }
 
            TxtStandingsStatus.Text = "Reading standings from memory...";
            BtnRefreshStandings.IsEnabled = false;
 
            try
            {
                // The memory read runs on the thread pool. The await resumes on the WPF
                // dispatcher, so the observable collection is changed on the UI thread.
                var list = await Task.Run(() => _engine.ReadLeagueTable(_competition.BasePointer, _cachedClubs));
                _standings.Clear();
                foreach (var item in list)
                    _standings.Add(item);
 
                if (_standings.Count > 0)
                {
                    TxtStandingsStatus.Text = $"Loaded {_standings.Count} team(s) at {DateTime.Now:T}";
                    // The tab header is updated only when rows were found. An empty result leaves
                    // the count from the previous load in the header.
                    TabLeagueStandings.Header = $"📊 League Standings ({_standings.Count})";
                }
                else
                {
                    TxtStandingsStatus.Text = "No active standings container resolved for this competition";
                }
            }
            catch (Exception ex)
            {
                TxtStandingsStatus.Text = "Error: " + ex.Message;
            }
            finally
            {
                BtnRefreshStandings.IsEnabled = true;
            }
        }

        public async Task LoadPrizeMoneyAsync()
        {
            // Unlike the standings load, this returns without setting any status text.
            if (!_engine.IsAttached) return;

            BtnRefreshPrizeMoney.IsEnabled = false;
            try
            {
                // The count is taken when this starts. In the constructor and on Reload this runs
                // after LoadStandingsAsync has finished, so the count reflects the latest standings.
                var teamCount = _standings.Count;
                // The standings count sets how many tiers are read. For example, 20 loaded teams
                // passes 20.
                var list = await Task.Run(() => _engine.ReadLeaguePrizeMoney(_competition.BasePointer, teamCount));
                _prizeMoney.Clear();
                foreach (var item in list)
                    _prizeMoney.Add(item);

                TabPrizeMoney.Header = _prizeMoney.Count > 0
                    ? $"💰 Prize Money ({_prizeMoney.Count})"
                    : "💰 Prize Money";
            }
            catch (Exception)
            {
                // Prize money is auxiliary — ignore failures
            }
            finally
            {
                BtnRefreshPrizeMoney.IsEnabled = true;
            }
        }
 
        /// <summary>
        /// The order matters: the prize money read takes its team count from _standings, so it must
        /// wait for the standings load to finish.
        /// </summary>
        private async Task LoadStandingsThenPrizeMoneyAsync()
        {
            await LoadStandingsAsync();
            await LoadPrizeMoneyAsync();
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            LoadDataFromMemory();
            _ = LoadStandingsThenPrizeMoneyAsync();
        }
 
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // A zero base pointer means there is no competition in memory to write to.
            if (!_engine.IsAttached || _competition.BasePointer == IntPtr.Zero)
            {
                MessageBox.Show("Game engine is not attached!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
 
            // Each field changes only if its text parses within the target type's range. For
            // example, "70000" fails the ushort parse, so Reputation keeps its current value
            // without any message.
            if (ushort.TryParse(TxtReputation.Text, out ushort rep)) _competition.Reputation = rep;
            if (ushort.TryParse(TxtOrigReputation.Text, out ushort orep)) _competition.OriginalReputation = orep;
            // With 256 entries the index is at most 255, so the cast to byte never wraps.
            if (CmbTrophyType.SelectedIndex >= 0) _competition.TrophyType = (byte)CmbTrophyType.SelectedIndex;
            if (byte.TryParse(TxtLowestCategory.Text, out byte lowCat)) _competition.LowestCategory = lowCat;
            if (short.TryParse(TxtMinPitchLength.Text, out short minL)) _competition.MinPitchLength = minL;
            if (short.TryParse(TxtMinPitchWidth.Text, out short minW)) _competition.MinPitchWidth = minW;
            if (short.TryParse(TxtMaxPitchLength.Text, out short maxL)) _competition.MaxPitchLength = maxL;
            if (short.TryParse(TxtMaxPitchWidth.Text, out short maxW)) _competition.MaxPitchWidth = maxW;
 
            // This is called even when no box parsed, and then it writes back the values that were
            // last read.
            _engine.SaveCompetition(_competition);

            int standingsSaved = 0;
            if (_standings.Count > 0)
            {
                foreach (var record in _standings)
                {
                    // Rows without a record address are skipped and left out of the count in the
                    // message.
                    if (record.RecordAddress != IntPtr.Zero)
                    {
                        _engine.SaveTeamRecord(record);
                        standingsSaved++;
                    }
                }
            }

            int prizesSaved = 0;
            if (_prizeMoney.Count > 0)
            {
                foreach (var item in _prizeMoney)
                {
                    // A tier is counted only when WritePrizeMoney reports success.
                    if (item.Address != IntPtr.Zero && _engine.WritePrizeMoney(item.Address, item.PrizeMoney))
                        prizesSaved++;
                }
            }

            // Only show one consolidated save message at the end of the sequence
            var saveParts = new List<string> { "Competition changes" };
            if (standingsSaved > 0) saveParts.Add($"{standingsSaved} standings record(s)");
            if (prizesSaved > 0) saveParts.Add($"{prizesSaved} prize money tier(s)");

            // For example, 20 records and 3 tiers give "Competition changes and 20 standings
            // record(s) and 3 prize money tier(s) saved successfully to game memory!". The message
            // always begins with the competition part.
            MessageBox.Show(string.Join(" and ", saveParts) + " saved successfully to game memory!",
                "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// An async void handler. LoadStandingsAsync catches errors from the memory read itself.
        /// </summary>
        private async void BtnRefreshStandings_Click(object sender, RoutedEventArgs e)
        {
            await LoadStandingsAsync();
        }

        /// <summary>
        /// Can be used while standings are empty, in which case the current count of 0 is passed as
        /// the team count.
        /// </summary>
        private async void BtnRefreshPrizeMoney_Click(object sender, RoutedEventArgs e)
        {
            await LoadPrizeMoneyAsync();
        }

        private void StandingsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StandingsGrid.SelectedItem is not TeamRecord selectedRecord) return;

            // The lookups run in priority order, and each runs only if the earlier ones found
            // nothing. The first is by UID when it is positive, the second by pointer, the third
            // by a case-insensitive name. FirstOrDefault takes the first of any duplicates.
            Club? club = null;
            if (_cachedClubs != null)
            {
                if (selectedRecord.ClubId > 0)
                {
                    var item = _cachedClubs.FirstOrDefault(c => c.Uid == selectedRecord.ClubId);
                    if (item != null)
                    {
                        club = new Club
                        {
                            Uid = item.Uid,
                            BasePointer = item.BasePointer,
                            TeamPointer = item.TeamPointer,
                            Name = item.ClubName,
                            Reputation = item.Reputation
                        };
                    }
                }

                if (club == null && selectedRecord.TeamPointer != IntPtr.Zero)
                {
                    // The record's team pointer is matched against both the cached team pointer
                    // and the cached base pointer.
                    var item = _cachedClubs.FirstOrDefault(c => c.TeamPointer == selectedRecord.TeamPointer || c.BasePointer == selectedRecord.TeamPointer);
                    if (item != null)
                    {
                        club = new Club
                        {
                            Uid = item.Uid,
                            BasePointer = item.BasePointer,
                            TeamPointer = item.TeamPointer,
                            Name = item.ClubName,
                            Reputation = item.Reputation
                        };
                    }
                }

                if (club == null && !string.IsNullOrEmpty(selectedRecord.TeamName))
                {
                    var item = _cachedClubs.FirstOrDefault(c => c.ClubName.Equals(selectedRecord.TeamName, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        club = new Club
                        {
                            Uid = item.Uid,
                            BasePointer = item.BasePointer,
                            TeamPointer = item.TeamPointer,
                            Name = item.ClubName,
                            Reputation = item.Reputation
                        };
                    }
                }
            }

            if (club == null)
            {
                // Without a cache match, BasePointer keeps its default and only the UID, team
                // pointer and name come from the record. "Club" stands in for an empty name.
                club = new Club
                {
                    Uid = selectedRecord.ClubId,
                    TeamPointer = selectedRecord.TeamPointer,
                    Name = !string.IsNullOrEmpty(selectedRecord.TeamName) ? selectedRecord.TeamName : "Club"
                };
            }

            // The application's main window is preferred and the static instance is the fallback.
            // If neither is available the double-click does nothing.
            var mainWin = Application.Current.MainWindow as MainWindow;
            if (mainWin != null)
            {
                mainWin.OpenClubTab(club);
            }
            else if (MainWindow.Instance != null)
            {
                MainWindow.Instance.OpenClubTab(club);
            }
        }
    }
}
