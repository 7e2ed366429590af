/*
 * Edits one club through a partial WPF user control by reading values from an attached game
 * process's memory and showing them in designer-defined controls. The constructor binds the youth
 * and board view-models to their panels, fills the fields through LoadDataFromMemory, then loads
 * squad data and the youth grid, and starts a background task that gathers squad player addresses
 * and caches transfer deals. Each load ends by recording a snapshot of selected controls, so
 * Changed can later tell which fields the user has edited, while a separate counter drives the
 * unsaved-changes badge. Most pointers read from memory are range-checked before being followed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    public partial class ClubEditorView : UserControl
    {
        /// <summary>
        /// Set once in the constructor and used as the data context of the youth academy panel.
        /// </summary>
        public ClubYouthViewModel YouthViewModel { get; }
        /// <summary>
        /// One instance is the data context of both the board and vision panels, so both show the
        /// same loaded allowances and objectives.
        /// </summary>
        public ClubBoardViewModel BoardViewModel { get; }

        // State snapshot dictionary to monitor unsaved interventions
        private readonly Dictionary<FrameworkElement, string> _loadedSnapshot = new();

        /// <summary>
        /// Reduces a control to a comparable string. A text box gives its text, with null as empty.
        /// A combo box gives its selected index. A toggle button gives its checked state, with an
        /// indeterminate null read as false. Any other element gives an empty string, so it can
        /// never count as changed.
        /// </summary>
        private static string GetControlState(FrameworkElement c)
        {
            return c switch
            {
                TextBox tb       => tb.Text ?? string.Empty,
                ComboBox cb      => cb.SelectedIndex.ToString(),
                ToggleButton tgl => tgl.IsChecked.GetValueOrDefault().ToString(),
                _                => string.Empty
            };
        }

        /// <summary>
        /// Rebuilds the snapshot from scratch so it holds only the latest load; LoadDataFromMemory
        /// calls it after every field below has been filled.
        /// </summary>
        private void TakeLoadedSnapshot()
        {
            _loadedSnapshot.Clear();
            // The list is typed nullable because some of these named controls are null-checked
            // elsewhere; a null entry is skipped rather than stored as a key.
            foreach (var c in new FrameworkElement?[]
            {
                CmbClubStatus, ChkLicensedKit, TxtTeamReputation, TxtBalance, TxtTransferBudget,
                TxtRemainingBudget, TxtWageBudget, TxtCurrentWageTotal, TxtCurrentWageBonuses,
                TxtMaxWageAllowed, TxtTransferRevenuePct, TxtAvgSeasonTicketPrice, TxtAvgMatchTicketPrice,
                CmbRichBenefactor, ChkBenefactorIncreasesFinances, ChkInAdministration,
                TxtSeasonTickets, TxtChairmanStatus, TxtClubMorale, TxtTrainingFacilities,
                TxtCorporateFacilities, TxtOverviewName, TxtOverviewShortName, TxtOverviewNickname,
                TxtOverviewSixLetterName, CmbOwnershipType, TxtPrimaryColor, TxtSecondaryColor, TxtTextColor
            })
            {
                if (c != null) _loadedSnapshot[c] = GetControlState(c);
            }
        }

        /// <summary>
        /// True only for a control that is in the snapshot and whose current state string differs.
        /// For example, CmbClubStatus loaded at index 1 and then set to 2 compares "1" with "2" and
        /// returns true; null or never-snapshotted controls return false.
        /// </summary>
        private bool Changed(FrameworkElement? c) =>
            c != null && _loadedSnapshot.TryGetValue(c, out var s) && s != GetControlState(c);

        /// <summary>
        /// Shows a modal Yes/No question and returns true only when the user answers Yes.
        /// </summary>
        private bool ConfirmPresetAction(string actionTitle, string actionQuestion)
        {
            var result = MessageBox.Show(actionQuestion,
                actionTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Each call adds exactly one to the count and refreshes the badge text.
        /// </summary>
        private void RegisterUnsavedChange(string? changeSummary = null)
        {
            _unsavedChangesCount++;
            UpdateUnsavedBadge();
        }

        /// <summary>
        /// Resetting to zero makes UpdateUnsavedBadge collapse the badge.
        /// </summary>
        private void ClearUnsavedChanges()
        {
            _unsavedChangesCount = 0;
            UpdateUnsavedBadge();
        }

        private void UpdateUnsavedBadge()
        {
            // Does nothing when either badge control is null.
            if (BadgeUnsavedChanges == null || TxtUnsavedChangesCount == null) return;

            if (_unsavedChangesCount > 0)
            {
                // A count of 1 uses the singular wording; any larger count is formatted into the
                // plural text, for example 3 gives "3 confirmed changes not saved".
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

        /// <summary>
        /// Sub-team tabs whose player lists seed GetAllClubSquadPlayerAddresses and whose count is
        /// written to the preload log.
        /// </summary>
        private readonly List<SubTeamTabViewModel> _subTeams = new();
        private readonly FM26Studio.Services.GameEngineService _engine;
        private FM26Studio.Models.Club _club;
        private readonly List<FM26Studio.Models.Player> _allPlayers;
        private readonly FM26Studio.Services.TransferDealService _transferDealService;
        private SubTeamTabViewModel? _activeSubTeam;
        private readonly FM26Studio.Services.TransferOverrideService _transferOverrideService;
        private readonly FM26Studio.Services.NegotiationBypassService _bypassService;
        /// <summary>
        /// Number of confirmed edits not yet saved; only RegisterUnsavedChange and
        /// ClearUnsavedChanges change it.
        /// </summary>
        private int _unsavedChangesCount = 0;

        // Performance cache
        private List<FM26Studio.Models.TransferDealModel> _cachedDeals = null!;
        private bool _isUpdatingDetailCard;
        private FM26Studio.Services.TacticalTriplePlans? _currentTriplePlans;
        private OppositionTacticalProfile? _currentOpponentProfile;
        private TeamTacticalReport? _currentTacticalReport;
        private Popup? _activeRolePopup;
        private bool _isApplyingRecommendation;


        public ClubEditorView(FM26Studio.Services.GameEngineService engine, FM26Studio.Models.Club club, List<FM26Studio.Models.Player> allPlayers)
        {
            // Must run first so the named controls exist before any of the assignments and null
            // checks below.
            InitializeComponent();
            // Registered as a resource so the XAML can bind the sponsor income-type choices under
            // this key.
            Resources["AvailableIncomeTypes"] = FM26Studio.Models.ClubSponsor.AvailableIncomeTypes;
            _engine = engine;
            _club = club;
            // A null player list becomes an empty one, so the name-based fallback in
            // GetAllClubSquadPlayerAddresses has a list to query.
            _allPlayers = allPlayers ?? new List<FM26Studio.Models.Player>();
            // All three services are built on the same engine instance as this view.
            _transferDealService = new FM26Studio.Services.TransferDealService(_engine);
            _transferOverrideService = new FM26Studio.Services.TransferOverrideService(_engine);
            _bypassService = new FM26Studio.Services.NegotiationBypassService(_engine);

            // Initialize Youth view-model and bind it to the designer-authored youth panel.
            YouthViewModel = new ClubYouthViewModel(_engine, _club)
            {
                TargetPlayerAddressResolver = () =>
                    GetYouthPlayersForIntake().Select(p => p.BasePointer.ToInt64())
            };
            if (PanelYouthAcademy != null)
            {
                PanelYouthAcademy.DataContext = YouthViewModel;
            }

            // Initialize Board view-model and its two designer-authored tabs (Board control / Vision).
            BoardViewModel = new ClubBoardViewModel();
            // Allowances and objectives are loaded only when a club is supplied, and only after
            // both pointers have been assigned.
            if (_club != null)
            {
                BoardViewModel.CurrentTeamPointer = _club.TeamPointer;
                BoardViewModel.CurrentClubPointer = _club.BasePointer;
                BoardViewModel.LoadAllowances();
                BoardViewModel.LoadObjectives();
            }

            if (PanelBoard != null)
            {
                PanelBoard.DataContext = BoardViewModel;
            }
            if (PanelVision != null)
            {
                PanelVision.DataContext = BoardViewModel;
            }

            // Fields are filled first, and that call ends by taking the change snapshot; squad
            // data and the youth grid are loaded afterwards.
            LoadDataFromMemory();
            LoadSquadData();
            RefreshYouthSquadGrid();

            // Background Pre-Load:
            // Because teams for all tabs are already loaded from squad data,
            // we can pre-fetch all unique squad player addresses in background parallel and cached deals!
            Task.Run(() => PreloadTransferActivityAsync());
        }

        /// <summary>
        /// Collects all unique player addresses in the club's primary squad pile.
        /// </summary>
        private List<nint> GetAllClubSquadPlayerAddresses()
        {
            // Starts from the players already loaded into sub-team tabs, dropping null pointers.
            var addresses = _subTeams
                .SelectMany(t => t.Players)
                .Select(p => p.BasePointer)
                .Where(ptr => ptr != IntPtr.Zero)
                .ToList();

            // The memory walk runs only when the club has a nonzero pointer and the engine is
            // attached.
            if (_club != null && _club.BasePointer != IntPtr.Zero && _engine.IsAttached)
            {
                // Any failed read ends the walk silently, and the addresses gathered up to that
                // point are kept.
                try
                {
                    // The value at club + 0x18 is followed as an array of sub-team pointers.
                    ulong clubSquadPile = _engine.Memory.ReadU64(_club.BasePointer + 0x18);
                    // Only values from 0x10000 to 0x00007FFFFFFFFFFF are followed; anything else
                    // skips the walk.
                    if (clubSquadPile >= 0x10000 && clubSquadPile <= 0x00007FFFFFFFFFFF)
                    {
                        // Reads at most 8 slots, stopping at the first slot outside the accepted
                        // range.
                        for (int i = 0; i < 8; i++)
                        {
                            ulong subTeamHashPile = _engine.Memory.ReadU64((nint)((long)clubSquadPile + i * 8));
                            if (subTeamHashPile < 0x10000 || subTeamHashPile > 0x00007FFFFFFFFFFF) break;

                            // Each sub-team holds a pointer array whose start is at +0x38 and end
                            // at +0x40.
                            ulong dataPtrBase = _engine.Memory.ReadU64((nint)subTeamHashPile + 0x38);
                            ulong dataPtrEnd = _engine.Memory.ReadU64((nint)subTeamHashPile + 0x40);

                            // The array must be non-empty and at most 0x400 bytes, which is 128
                            // eight-byte entries.
                            if (dataPtrBase >= 0x10000 && dataPtrEnd > dataPtrBase && (dataPtrEnd - dataPtrBase) <= 0x400)
                            {
                                // For example, a span of 0xC8 bytes divided by 8 gives 25 player
                                // slots.
                                int playerCount = (int)((dataPtrEnd - dataPtrBase) / 8);
                                for (int j = 0; j < playerCount; j++)
                                {
                                    ulong pPtr = _engine.Memory.ReadU64((nint)((long)dataPtrBase + j * 8));
                                    // An out-of-range entry is skipped rather than ending the
                                    // inner loop.
                                    if (pPtr >= 0x10000 && pPtr <= 0x00007FFFFFFFFFFF)
                                    {
                                        addresses.Add((nint)pPtr);
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // The name match runs only when no address was found at all. A player counts when
            // their club text starts with the club name, ignoring case, so a club named "Ajax"
            // also matches "Ajax Amateurs".
            if (addresses.Count == 0 && _allPlayers != null && _club != null)
            {
                // Fetch all players associated with this club from the supplied team list
                var clubPlayers = _allPlayers
                    .Where(p => !string.IsNullOrEmpty(p.Club) && 
                                (p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase) || 
                                 p.Club.StartsWith(_club.Name, StringComparison.OrdinalIgnoreCase)))
                    .Select(p => p.BasePointer)
                    .Where(ptr => ptr != IntPtr.Zero)
                    .ToList();
                addresses.AddRange(clubPlayers);
            }

            // Duplicates are removed because a player can appear both in a tab and in the memory
            // walk.
            return addresses.Distinct().ToList();
        }

        /// <summary>
        /// Preloads all club transfer deals in the background and caches them 
        /// so they appear instantly when the tab is clicked.
        /// </summary>
        private void PreloadTransferActivityAsync()
        {
            // Exits without touching the cache when there is no club or the engine is detached.
            if (_club == null || !_engine.IsAttached) return;
            try
            {
                var squadAddresses = GetAllClubSquadPlayerAddresses();
                var clubPtr = _club.BasePointer;
                FM26Studio.Services.TransferDealService.DebugLog(
                    $"[ClubEditorView.PreloadTransferActivityAsync] Club='{_club?.Name}' (0x{_club?.BasePointer.ToInt64():X}), " +
                    $"SubTeams count=" + _subTeams.Count + ", " +
                    $"SquadAddresses resolved=" + squadAddresses.Count);

                // With squad addresses it reads future transfers for those players; with none it
                // reads the club's deals from the club pointer instead.
                var resultList = squadAddresses.Count > 0
                    ? _transferDealService.ReadSquadFutureTransfers(clubPtr, squadAddresses, false)
                    : _transferDealService.ReadClubDeals(clubPtr, false);
                    
                // The cache is replaced only on success; if anything throws, the previous value
                // stays and the error message is logged.
                _cachedDeals = resultList;
            }
            catch (Exception ex)
            {
                FM26Studio.Services.TransferDealService.DebugLog("[ClubEditorView.PreloadTransferActivityAsync ERROR]: " + ex.Message);
            }
        }

        // Called to reload this editor's fields from memory (Useful to force refresh)
        public void LoadDataFromMemory()
        {
            // Exits when the club pointer is zero, leaving every field and the snapshot as they
            // were.
            if (_club.BasePointer == IntPtr.Zero) return;

            YouthViewModel?.LoadClub(_club);

            var ptr = _club.BasePointer;
            var mem = _engine.Memory;
            // Hydration runs before the fields below read the club's properties.
            _engine.HydrateClubDetails(_club);
            // Hydration replaces the sponsor list, so the grid shows, and Save writes, the new one.
            if (GridClubSponsors != null) GridClubSponsors.ItemsSource = _club.Sponsors;

            TxtClubName.Text = _club.Name;
            TxtBasePointer.Text = $"0x{ptr.ToInt64():X}";

            TxtOverviewName.Text = _club.Name;
            if (TxtOverviewShortName != null) TxtOverviewShortName.Text = _club.ShortName;
            TxtOverviewNickname.Text = _club.Nickname;
            if (TxtOverviewSixLetterName != null) TxtOverviewSixLetterName.Text = _club.SixLetterName;
            // The ownership value is clamped to the combo's range, so 12 selects index 8 and -1
            // selects index 0.
            if (CmbOwnershipType != null) CmbOwnershipType.SelectedIndex = Math.Clamp((int)_club.OwnershipType, 0, 8);
            
            TxtPrimaryColor.Text = _club.PrimaryColorHex;
            TxtSecondaryColor.Text = _club.SecondaryColorHex;
            TxtTextColor.Text = _club.TextColorHex;
            // Runs after the three hex texts are set, so the previews and banner use the new
            // colours.
            UpdateColorPreviews();
            UpdateHeaderBannerColor();

            TxtOverviewUid.Text = _club.Uid.ToString();
            
            var clubNation = _engine.ResolveClubNation(_club.BasePointer);
            TxtOverviewNation.Text = clubNation;
            TxtTeamName.Text = _club.Name;

            var flag = FM26Studio.Services.FlagService.GetFlag(clubNation);
            if (ImgClubHeaderFlag != null) ImgClubHeaderFlag.Source = flag;
            if (ImgOverviewNationFlag != null) ImgOverviewNationFlag.Source = flag;
            // A blank or whitespace nation is shown as "-".
            if (TxtClubHeaderNation != null) TxtClubHeaderNation.Text = !string.IsNullOrWhiteSpace(clubNation) ? clubNation : "-";
            if (TxtClubHeaderCompetition != null) TxtClubHeaderCompetition.Text = _engine.ResolveClubCompetitionName(_club.BasePointer, _club.TeamPointer);
            
            // Set Year Found via ResolveYearFound pointer chain fallback
            var resolvedYear = _engine.ResolveYearFound(_club.BasePointer);
            TxtYearFounded.Text = resolvedYear.ToString();

            int st = _engine.ResolveClubStatusRaw(_club.BasePointer);
            // Raw status 1, 2 and 3 map to indexes 0, 1 and 2; every other value falls back to
            // index 0.
            if (st == 1) CmbClubStatus.SelectedIndex = 0;      // Professional
            else if (st == 2) CmbClubStatus.SelectedIndex = 1; // Semi-Professional
            else if (st == 3) CmbClubStatus.SelectedIndex = 2; // Amateur
            else CmbClubStatus.SelectedIndex = 0;              // Fallback

            ChkLicensedKit.IsChecked = _engine.ReadLicensedKit(_club.BasePointer, _club.TeamPointer);

            // Personnel values come from the ChairmanPointer
            ulong clubExtendedPtr = mem.ReadU64(ptr + 0x100);
            // The lower bound is strict here, so exactly 0x10000 is rejected.
            if (clubExtendedPtr > 0x10000 && clubExtendedPtr <= 0x00007FFFFFFFFFFF)
            {
                IntPtr chairmanPtr = (IntPtr)clubExtendedPtr;
                // Chairman status is a 16-bit value at +0xD6; morale is the single byte at +0x119.
                ushort chairmanStatus = mem.ReadU16(chairmanPtr + 0xD6);
                TxtChairmanStatus.Text = chairmanStatus.ToString();

                byte morale = mem.ReadU8(chairmanPtr + 0x119);
                TxtClubMorale.Text = morale.ToString();
            }

            // TeamPointer for Reputation
            if (_club.TeamPointer != IntPtr.Zero)
            {
                ushort reputation = mem.ReadU16(_club.TeamPointer + 0xA8);
                // The memory value replaces the stored reputation only when it is between 1 and
                // 10000; 0 or 12000 leaves the existing value.
                if (reputation > 0 && reputation <= 10000) _club.Reputation = (short)reputation;
            }
            TxtTeamReputation.Text = _club.Reputation.ToString();

            TxtAvgAttendance.Text = _club.AverageAttendance.ToString();
            TxtMinAttendance.Text = _club.MinimumAttendance.ToString();
            TxtMaxAttendance.Text = _club.MaxAttend.ToString();
            TxtSeasonTickets.Text = _club.SeasonTicketHolders.ToString();

            // Facilities are written only when the club has a team pointer; otherwise the text
            // boxes keep their earlier text.
            if (_club.TeamPointer != IntPtr.Zero)
            {
                TxtCorporateFacilities.Text = _club.CorporateFacilities.ToString();
                TxtTrainingFacilities.Text = _club.TrainingFacilities.ToString();
            }



            // Finance settings from the finance pointer memory
            if (_club.TeamPointer != IntPtr.Zero)
            {
                var bankBalance = _engine.ResolveClubBankBalance(ptr);
                // A zero balance is shown as "-" rather than "0".
                TxtBalance.Text = bankBalance != 0 ? bankBalance.ToString("N0") : "-";

                ulong financePtr = mem.ReadU64(ptr + 0x150);
                // Budget fields are read only when the finance pointer is above 0x1000000000;
                // otherwise every budget box keeps its earlier text.
                if (financePtr > 0x1000000000)
                {
                    // Each budget field is read as 4 raw bytes and converted through BitConverter;
                    // a failed read shows 0.
                    int transferBudget = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x7D0), 4) ?? new byte[4], 0);
                    // "N0" adds group separators and no decimals, so 2500000 is shown as 2,500,000
                    // in an English culture.
                    TxtTransferBudget.Text = transferBudget.ToString("N0");

                    int remainingTransferBudget = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x7CC), 4) ?? new byte[4], 0);
                    TxtRemainingBudget.Text = remainingTransferBudget.ToString("N0");

                    byte transferRevPct = mem.ReadU8((nint)financePtr + 0x7D8);
                    TxtTransferRevenuePct.Text = transferRevPct.ToString();

                    int wageBudget = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x820), 4) ?? new byte[4], 0);
                    TxtWageBudget.Text = wageBudget.ToString("N0");

                    int currentWageTotal = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x828), 4) ?? new byte[4], 0);
                    TxtCurrentWageTotal.Text = currentWageTotal.ToString("N0");

                    int currentWageBonuses = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x82C), 4) ?? new byte[4], 0);
                    TxtCurrentWageBonuses.Text = currentWageBonuses.ToString("N0");

                    int maxWageAllowed = BitConverter.ToInt32(mem.ReadBytes((IntPtr)(financePtr + 0x824), 4) ?? new byte[4], 0);
                    TxtMaxWageAllowed.Text = maxWageAllowed.ToString("N0");

                    // Ticket prices are 32-bit floats at +0x1C and +0x18, shown with two decimals.
                    float avgSeasonTicketPrice = BitConverter.ToSingle(mem.ReadBytes((IntPtr)(financePtr + 0x1C), 4) ?? new byte[4], 0);
                    TxtAvgSeasonTicketPrice.Text = avgSeasonTicketPrice.ToString("0.00");

                    float avgMatchTicketPrice = BitConverter.ToSingle(mem.ReadBytes((IntPtr)(financePtr + 0x18), 4) ?? new byte[4], 0);
                    TxtAvgMatchTicketPrice.Text = avgMatchTicketPrice.ToString("0.00");
                    
                    byte benefactorBehaviour = mem.ReadU8((nint)financePtr + 0x3C);
                    // The byte is used as the index only when the combo has that many items; any
                    // larger value selects item 0.
                    if (benefactorBehaviour < CmbRichBenefactor.Items.Count)
                        CmbRichBenefactor.SelectedIndex = (int)benefactorBehaviour;
                    else
                        CmbRichBenefactor.SelectedIndex = 0;
                }

                // Season tickets sold are read from StadiumMainPtr + 0xB8
                ulong stadiumMainPtr = mem.ReadU64(ptr + 0x100);
                // The same +0x100 pointer read for the chairman is read again here and checked
                // only against the lower bound.
                if (stadiumMainPtr > 0x10000)
                {
                    uint ticketsSold = mem.ReadU32((IntPtr)(stadiumMainPtr + 0xB8));
                    // This replaces the SeasonTicketHolders value written earlier, so inside this
                    // block the memory count is what the user sees.
                    TxtSeasonTickets.Text = ticketsSold.ToString("N0");
                }
                else
                {
                    // An invalid pointer shows "0" rather than keeping the earlier value.
                    TxtSeasonTickets.Text = "0";
                }
            }

            // Taken after every field is filled, so these loaded values become the baseline that
            // Changed compares against.
            TakeLoadedSnapshot();

            // Refresh Contractual clauses tab when club finishes loading from memory
            if (NavPlayerClauses?.IsChecked == true)
            {
                // Clauses are reloaded only when their navigation item is the one currently
                // checked.
                LoadPlayerClauses();
            }
        }
    }
}
