/*
 * Lets the club editor change a club in the attached game's memory: squad registration, the UEFA
 * eligibility hook, licensed kits, contract expiries, transfer deals, staff lists and player
 * clauses, plus switching between the editor's panels. The preset buttons ask ConfirmPresetAction
 * before they write and then record the change with RegisterUnsavedChange. Nav_Checked shows one
 * panel at a time and starts that panel's load, such as the transfer grid, the clause grid or the
 * staff lists. A transfer row fills the detail card, and SaveActiveTransferDeal writes the card's
 * edits back through the deal service. The shared _isUpdatingDetailCard flag keeps the edit
 * highlight off while the card is filled by code.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    public partial class ClubEditorView : UserControl
    {
        /// <summary>
        /// Does three things for the open club in this order: registers the squad for UEFA, turns
        /// on anytime registration, and installs the eligibility hook. Nothing happens if no club
        /// is loaded or its base pointer is zero.
        /// </summary>
        private void BtnUnlockRegistration_Click(object sender, RoutedEventArgs e)
        {
            if (_club != null && _club.BasePointer != IntPtr.Zero)
            {
                if (!ConfirmPresetAction("Unlock Registration", "Do you want to unlock squad registration anytime and register squad for UEFA?"))
                {
                    return;
                }
                
                // Both registration writes take the club's base pointer, so they act on this club
                // only.
                _engine.PlayerMemory.RegisterSquadForUefa(_club.BasePointer);
                _engine.PlayerMemory.UnlockSquadRegistrationAnytime(_club.BasePointer, true);

                // Uses the same InstallHook arguments as the activate branch of
                // BtnUefaEligibilityHook_Click, so the two buttons leave the hook in the same
                // state.
                _engine.EligibilityHook.InstallHook(true, false);
                RegisterUnsavedChange("Unlock Registration Anytime");
            }
        }

        /// <summary>
        /// Toggles the eligibility hook. It reads the current bypass state first so that the prompt
        /// and the action match what is live in the game.
        /// </summary>
        private void BtnUefaEligibilityHook_Click(object sender, RoutedEventArgs e)
        {
            if (!_engine.IsAttached)
            {
                MessageBox.Show("Football Manager 2026 process is not attached.", "Eligibility Hook", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The live bypass state, not any stored flag, decides whether this click turns the
            // hook off or on.
            bool active = _engine.EligibilityHook.IsEligibilityBypassActive();
            string message = active
                ? "Do you want to deactivate the UEFA Matchday Squad Eligibility Hook?"
                : "Do you want to activate the UEFA Matchday Squad Eligibility Hook?";

            if (!ConfirmPresetAction("UEFA Eligibility Hook", message))
            {
                return;
            }

            // Turning the hook off only disables the bypass. The hook itself is not removed, and
            // turning it back on goes through InstallHook again.
            if (active)
            {
                _engine.EligibilityHook.SetBypassEnabled(false);
                RegisterUnsavedChange("Deactivate UEFA Hook");
            }
            else
            {
                _engine.EligibilityHook.InstallHook(true, false);
                RegisterUnsavedChange("Activate UEFA Hook");
            }
        }

        /// <summary>
        /// Flips the club's licensed-kit flag by reading the current value and writing its inverse.
        /// Two clicks therefore bring back the value the club started with.
        /// </summary>
        private void BtnToggleLicensedKits_Click(object sender, RoutedEventArgs e)
        {
            if (_club != null && _club.BasePointer != IntPtr.Zero)
            {
                if (!ConfirmPresetAction("Licensed Kits", "Do you want to toggle licensed kits status for this club?"))
                {
                    return;
                }

                // The read and the write pass the same second argument, so both act on the same
                // location.
                bool current = _engine.ReadLicensedKit(_club.BasePointer, IntPtr.Zero);
                _engine.WriteLicensedKit(_club.BasePointer, IntPtr.Zero, !current);
                RegisterUnsavedChange("Toggle Licensed Kits");
            }
        }

        /// <summary>
        /// Pushes each squad contract's expiry three years later, for example 30 June 2027 becomes
        /// 30 June 2030. WriteSquadContractExpiry calls the lambda once for each contract address.
        /// </summary>
        private void BtnRenewContracts_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfirmPresetAction("Renew Contracts", "Do you want to renew squad contracts by +3 years?"))
            {
                return;
            }
            // A contract without a readable expiry date is left alone.
            WriteSquadContractExpiry(contract =>
            {
                // The raw game date is turned into a DateTime so the years can be added, and then
                // turned back with ToFmDate.
                var expiry = FmDateHelper.ToDateTime(_engine.Memory.ReadU32(contract + OffsetContractExpiry));
                // AddYears moves a 29 February expiry to 28 February when the target year is not a
                // leap year.
                return expiry.HasValue ? FmDateHelper.ToFmDate(expiry.Value.AddYears(3)) : 0;
            });
            RegisterUnsavedChange("Renew Contracts");
        }

        /// <summary>
        /// Sets each squad contract's expiry to that contract's start date, using the same
        /// per-contract callback as the renew button.
        /// </summary>
        private void BtnExpireContracts_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfirmPresetAction("Release Contracts", "Do you want to release / expire contracts for this squad?"))
            {
                return;
            }
            // The expiry moves back to the day the contract started, which has always passed.
            WriteSquadContractExpiry(contract =>
            {
                // The start date is written back exactly as it was read. It is only converted to
                // check that it is a readable date.
                uint started = _engine.Memory.ReadU32(contract + OffsetContractStarted);
                // Returning 0 for a start date that can't be read uses the same skip rule as the
                // renew callback.
                return FmDateHelper.ToDateTime(started).HasValue ? started : 0;
            });
            RegisterUnsavedChange("Release Contracts");
        }

        /// <summary>
        /// Opens the stadium editor for this club through the main window. Nothing happens if the
        /// application's main window is not a MainWindow.
        /// </summary>
        private void BtnNavStadium_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mw)
            {
                mw.OpenStadiumForClub(_club);
            }
        }

        /// <summary>
        /// Runs when a navigation radio button is checked. The button's Tag must hold the x:Name of
        /// the panel to show, and a button without a string Tag is ignored.
        /// </summary>
        private void Nav_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton btn) || btn.Tag is not string panelName) return;
            // Every panel that navigation can show is listed here. A new panel must be added to
            // this list, or it will never be collapsed when another panel is chosen.
            var all = new FrameworkElement[] { PanelInfo, PanelSquads, PanelStaff, PanelFinance, PanelSponsors, PanelYouthAcademy, PanelTransferActivity, PanelPlayerClauses, PanelBoard, PanelVision, PanelTacticalAdvisor };
            foreach (var p in all)
            {
                // Panels are matched by their Name, so a Tag that matches no panel collapses them
                // all.
                if (p != null) p.Visibility = p.Name == panelName ? Visibility.Visible : Visibility.Collapsed;
            }

            // The board view model holds the club and team pointers, so they are set for this club
            // before the refresh reads state.
            if (panelName == "PanelBoard")
            {
                if (_club != null && BoardViewModel != null)
                {
                    BoardViewModel.CurrentTeamPointer = _club.TeamPointer;
                    BoardViewModel.CurrentClubPointer = _club.BasePointer;
                }
                BoardViewModel?.RefreshState();
            }
            else if (panelName == "PanelVision")
            {
                // Vision shares the board view model. It points it at this club, loads the
                // objectives, and then filters them to the board category.
                if (_club != null && BoardViewModel != null)
                {
                    BoardViewModel.CurrentTeamPointer = _club.TeamPointer;
                    BoardViewModel.CurrentClubPointer = _club.BasePointer;
                    BoardViewModel.LoadObjectives();
                    BoardViewModel.CurrentFilter = "Board";
                }
            }
            else if (panelName == "PanelPlayerClauses")
            {
                LoadPlayerClauses();
            }
            else if (panelName == "PanelTacticalAdvisor")
            {
                LoadTacticalAdvisor();
            }

            // The tactical advisor and vision panels use the full width, so the right-hand presets
            // column is shrunk to 0 and its border collapsed. Every other panel gets the 165-pixel
            // column back.
            bool isFullWidthPanel = panelName == "PanelTacticalAdvisor" || panelName == "PanelVision";
            if (ColRightPresets != null && BorderRightPresets != null)
            {
                ColRightPresets.Width = isFullWidthPanel ? new GridLength(0) : new GridLength(165);
                BorderRightPresets.Visibility = isFullWidthPanel ? Visibility.Collapsed : Visibility.Visible;
            }

            bool isSquads = panelName == "PanelSquads";
            bool isFinance = panelName == "PanelFinance";
            // The squad sub-tab row appears only when there is more than one sub-team to choose
            // from. A club with a single team has nothing to switch between.
            RowSquadSubTabs.Visibility = isSquads && _subTeams.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            RowFinanceSubTabs.Visibility = isFinance ? Visibility.Visible : Visibility.Collapsed;
            // One separator is shared by the squad and finance sub-tab rows. It shows whenever
            // either row is shown.
            SeparatorSquadSubTabs.Visibility = (isSquads && _subTeams.Count > 1) || isFinance ? Visibility.Visible : Visibility.Collapsed;

            // Opening Finance always starts on the main finance sub-tab with sponsors hidden,
            // whatever sub-tab was last chosen.
            if (panelName == "PanelFinance")
            {
                if (RbFinanceMain != null) RbFinanceMain.IsChecked = true;
                if (PanelFinance != null) PanelFinance.Visibility = Visibility.Visible;
                if (PanelSponsors != null) PanelSponsors.Visibility = Visibility.Collapsed;
            }
            else if (panelName == "PanelTransferActivity")
            {
                RefreshTransferActivityGrid();
            }
            else if (panelName == "PanelYouthAcademy")
            {
                YouthViewModel?.ReloadInfrastructure();
                RefreshYouthSquadGrid();
            }
            else if (panelName == "PanelStaff")
            {
                // Staff lists are read again from memory each time the panel opens. The filter
                // handler is then called directly to bind whichever staff category is checked.
                if (_club != null && _club.BasePointer != IntPtr.Zero)
                {
                    _club.BoardMembers = _engine.ReadClubBoardMembers(_club.BasePointer);
                    _club.CoachingStaff = _engine.ReadClubCoachingStaff(_club.BasePointer);
                    _club.RecruitmentStaff = _engine.ReadClubRecruitmentStaff(_club.BasePointer);
                    _club.MedicalStaff = _engine.ReadClubMedicalStaff(_club.BasePointer);

                    StaffFilter_Checked(this, new RoutedEventArgs());
                }
            }
        }


        /// <summary>
        /// Switches between the finance and sponsors sub-panels using the button's Tag. Sponsors
        /// are read again from memory each time that sub-tab is chosen.
        /// </summary>
        private void FinanceSubTab_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton btn && btn.Tag is string panelName)
            {
                if (PanelFinance != null) PanelFinance.Visibility = panelName == "PanelFinance" ? Visibility.Visible : Visibility.Collapsed;
                if (PanelSponsors != null) PanelSponsors.Visibility = panelName == "PanelSponsors" ? Visibility.Visible : Visibility.Collapsed;

                if (panelName == "PanelSponsors" && _club != null && _club.BasePointer != IntPtr.Zero)
                {
                    _club.Sponsors = _engine.ReadClubSponsors(_club.BasePointer);
                    if (GridClubSponsors != null)
                    {
                        // ItemsSource is cleared before being set again so the grid rebuilds its
                        // rows, even when the same list instance is given back.
                        GridClubSponsors.ItemsSource = null;
                        GridClubSponsors.ItemsSource = _club.Sponsors;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the club's transfer deals on a worker thread. When forceRefresh is true it first
        /// asks the service to rescan its deal pointers, which is what the refresh button does.
        /// </summary>
        public async void RefreshTransferActivityGrid(bool forceRefresh = false)
        {
            if (GridTransferActivity == null) return;
            if (_club == null || _club.BasePointer == IntPtr.Zero)
            {
                GridTransferActivity.ItemsSource = null;
                return;
            }

            // The grid is emptied before the background load, so old rows from the previous club
            // are not shown while the new deals load.
            GridTransferActivity.ItemsSource = null;

            if (forceRefresh)
            {
                await System.Threading.Tasks.Task.Run(() => _transferDealService.RefreshDealPointers());
            }

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Deals are looked up by both club name and base pointer. The lookup runs off the
                // UI thread, so the grid has to be set through the dispatcher.
                var deals = _transferDealService.GetDealsForClub(_club.Name, _club.BasePointer);

                Dispatcher.Invoke(() =>
                {
                    if (GridTransferActivity != null)
                    {
                        // After a rebind no row is selected, so the detail fields go back to their
                        // "-" placeholders.
                        GridTransferActivity.ItemsSource = deals;

                        // Clear details card
                        TxtDetailFrom.Text = "-";
                        TxtDetailTo.Text = "-";
                        TxtDetailValue.Text = "-";
                        CmbDetailStatus.SelectedIndex = -1;
                        TxtDetailContractType.Text = "-";
                        TxtDetailWages.Text = "-";
                        DpDetailStarted.SelectedDate = null;
                        DpDetailExpires.SelectedDate = null;
                    }
                });
            });
        }

        private void BtnRefreshTransferActivity_Click(object sender, RoutedEventArgs e)
        {
            RefreshTransferActivityGrid(true);
        }

        /// <summary>
        /// The three checkboxes pass their state straight to the bypass service. An indeterminate
        /// check state counts as off because of the == true comparison.
        /// </summary>
        private void ChkForceTransferAcceptance_Click(object sender, RoutedEventArgs e)
        {
            _bypassService.SetForceTransferAcceptance(ChkForceTransferAcceptance.IsChecked == true);
        }

        private void ChkForceContractAcceptance_Click(object sender, RoutedEventArgs e)
        {
            _bypassService.SetForceContractAcceptance(ChkForceContractAcceptance.IsChecked == true);
        }

        private void ChkAllPlayersInterested_Click(object sender, RoutedEventArgs e)
        {
            _bypassService.SetAllPlayersInterested(ChkAllPlayersInterested.IsChecked == true);
        }

        /// <summary>
        /// Falls back to "Club" when no club is loaded.
        /// </summary>
        public string ClubName => _club?.Name ?? "Club";

        /// <summary>
        /// Paints an editable detail box white with a blue border when it takes focus, to show it
        /// is being edited. Read-only boxes and focus changes made while the card is being filled
        /// are ignored.
        /// </summary>
        private void TransferDetailInput_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingDetailCard) return;
            if (sender is TextBox tb && !tb.IsReadOnly)
            {
                tb.Background = Brushes.White;
                tb.Foreground = new SolidColorBrush(Color.FromRgb(26, 29, 36));
                tb.CaretBrush = Brushes.Black;
                tb.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
            }
        }

        private void TransferDetailInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isUpdatingDetailCard) return;
            // IsFocused is checked so that text set by code on an unfocused box does not turn on
            // the edit highlight.
            if (sender is TextBox tb && !tb.IsReadOnly && tb.IsFocused)
            {
                tb.Background = Brushes.White;
                tb.Foreground = new SolidColorBrush(Color.FromRgb(26, 29, 36));
                tb.CaretBrush = Brushes.Black;
                tb.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
            }
        }

        /// <summary>
        /// Undoes the edit highlight on the two editable detail boxes, the fee and the wages.
        /// SetResourceReference puts the theme brushes back in place of the fixed ones set on
        /// focus, and ClearValue returns the caret brush to its style default.
        /// </summary>
        private void ResetTransferDetailInputHighlight()
        {
            if (TxtDetailValue != null)
            {
                TxtDetailValue.SetResourceReference(TextBox.BackgroundProperty, "InputBg");
                TxtDetailValue.SetResourceReference(TextBox.ForegroundProperty, "TextPrimary");
                TxtDetailValue.SetResourceReference(TextBox.BorderBrushProperty, "InputBorder");
                TxtDetailValue.ClearValue(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty);
            }
            if (TxtDetailWages != null)
            {
                TxtDetailWages.SetResourceReference(TextBox.BackgroundProperty, "InputBg");
                TxtDetailWages.SetResourceReference(TextBox.ForegroundProperty, "TextPrimary");
                TxtDetailWages.SetResourceReference(TextBox.BorderBrushProperty, "InputBorder");
                TxtDetailWages.ClearValue(System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty);
            }
        }

        /// <summary>
        /// Fills the detail card from the selected deal. _isUpdatingDetailCard is raised for the
        /// whole fill so that the text changes made here don't trigger the edit highlight, and
        /// finally lowers it even if a step throws.
        /// </summary>
        private void GridTransferActivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _isUpdatingDetailCard = true;
            try
            {
                ResetTransferDetailInputHighlight();

                if (GridTransferActivity?.SelectedItem is TransferDealModel deal)
                {
                    if (LblTransferDetailHeader != null)
                        LblTransferDetailHeader.Text = "Information & Contract Details — " + deal.PlayerName;
                    if (TxtDetailFrom != null)
                        TxtDetailFrom.Text = deal.FromClubName;
                    if (TxtDetailTo != null)
                        TxtDetailTo.Text = deal.ToClubName;
                    if (TxtDetailValue != null)
                        TxtDetailValue.Text = deal.TransferFee.ToString();
                    if (CmbDetailStatus != null)
                    {
                        // The status combo is matched by its item label, ignoring case. If no
                        // label matches, the combo keeps whatever it showed before.
                        foreach (ComboBoxItem item in CmbDetailStatus.Items)
                        {
                            if (string.Equals(item.Content?.ToString(), deal.Status, StringComparison.OrdinalIgnoreCase))
                            {
                                CmbDetailStatus.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    if (TxtDetailContractType != null)
                        TxtDetailContractType.Text = deal.DealType;
                    if (TxtDetailWages != null)
                        TxtDetailWages.Text = deal.WagesWeekly > 0 ? deal.WagesWeekly.ToString() : "-";
                    if (DpDetailStarted != null)
                        DpDetailStarted.SelectedDate = deal.StartedDate;
                    if (DpDetailExpires != null)
                        DpDetailExpires.SelectedDate = deal.ExpiryDate;
                }
                else
                {
                    ClearTransferDetailCard();
                }
            }
            finally
            {
                _isUpdatingDetailCard = false;
            }
        }

        /// <summary>
        /// Resets every detail field and the header to the card's empty state. It is used when the
        /// selection is cleared.
        /// </summary>
        private void ClearTransferDetailCard()
        {
            ResetTransferDetailInputHighlight();

            if (LblTransferDetailHeader != null)
                LblTransferDetailHeader.Text = "Information & Contract Details";
            if (TxtDetailFrom != null)
                TxtDetailFrom.Text = "-";
            if (TxtDetailTo != null)
                TxtDetailTo.Text = "-";
            if (TxtDetailValue != null)
                TxtDetailValue.Text = "-";
            if (CmbDetailStatus != null)
                CmbDetailStatus.SelectedIndex = -1;
            if (TxtDetailContractType != null)
                TxtDetailContractType.Text = "-";
            if (TxtDetailWages != null)
                TxtDetailWages.Text = "-";
            if (DpDetailStarted != null)
                DpDetailStarted.SelectedDate = null;
            if (DpDetailExpires != null)
                DpDetailExpires.SelectedDate = null;
        }

        /// <summary>
        /// Copies the detail card back into the selected deal and writes it through the deal
        /// service. Each field is applied only if it parses or has a value, so a field that can't
        /// be read keeps the deal's current value.
        /// </summary>
        public void SaveActiveTransferDeal()
        {
            if (GridTransferActivity?.SelectedItem is not TransferDealModel deal) return;

            if (TxtDetailValue != null)
            {
                // Only digits and '-' are kept, so "1,250,000" becomes 1250000. A bare "-"
                // placeholder or a value beyond int range fails TryParse and leaves the fee
                // unchanged.
                string valStr = new string(TxtDetailValue.Text.Where(c => char.IsDigit(c) || c == '-').ToArray());
                if (int.TryParse(valStr, out int newFee))
                {
                    deal.TransferFee = newFee;
                }
            }

            if (CmbDetailStatus?.SelectedItem is ComboBoxItem selectedStatus)
            {
                string statusText = selectedStatus.Content?.ToString() ?? "";
                int newRaw;
                // Each status label maps to a fixed raw code. An unknown label keeps the deal's
                // current raw code, and the display string is then built from that code so the two
                // stay consistent.
                switch (statusText)
                {
                    case "Offer made": newRaw = 0x00FF00; break;
                    case "Offer Accepted": newRaw = 0x00FF02; break;
                    case "Player accepted": newRaw = 0x000700; break;
                    case "Confirmed": newRaw = 0x000701; break;
                    case "Delayed": newRaw = 0x0100FF02; break;
                    case "Rejected": newRaw = 0x00FF04; break;
                    case "Cancelled": newRaw = 0x00FF05; break;
                    default: newRaw = deal.StatusRaw; break;
                }
                deal.StatusRaw = newRaw;
                deal.Status = TransferDealService.GetStatusString(newRaw);
            }

            if (TxtDetailWages != null)
            {
                // Wages use the same digit filter as the fee. "-" or an empty box leaves the
                // stored wage as it is.
                string wageStr = new string(TxtDetailWages.Text.Where(c => char.IsDigit(c) || c == '-').ToArray());
                if (int.TryParse(wageStr, out int newWages))
                {
                    deal.WagesWeekly = newWages;
                }
            }

            if (DpDetailStarted != null)
            {
                // A date picker with no date does not clear the deal's date. Only a chosen date
                // replaces it.
                if (DpDetailStarted.SelectedDate.HasValue) deal.StartedDate = DpDetailStarted.SelectedDate.Value;
            }
            if (DpDetailExpires != null)
            {
                if (DpDetailExpires.SelectedDate.HasValue) deal.ExpiryDate = DpDetailExpires.SelectedDate.Value;
            }

            _transferDealService.SaveDeal(deal);
            // Items.Refresh redraws the grid rows so the edited deal shows its new values.
            GridTransferActivity?.Items.Refresh();
        }

        /// <summary>
        /// Saves the selected deal and then clears the edit highlight. If no row is selected, the
        /// save does nothing but the message still appears.
        /// </summary>
        private void BtnSaveTransferOffer_Click(object sender, RoutedEventArgs e)
        {
            SaveActiveTransferDeal();
            ResetTransferDetailInputHighlight();
            MessageBox.Show("Transfer deal changes saved safely to live memory!", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnForceAcceptDeal_Click(object sender, RoutedEventArgs e)
        {
            if (GridTransferActivity?.SelectedItem is TransferDealModel deal)
            {
                // The service writes the accepted status. Its result decides which message is
                // shown.
                bool success = _transferDealService.ForceAcceptOffer(deal);
                if (CmbDetailStatus != null)
                {
                    // The status combo is moved to "Offer Accepted" by matching the label the same
                    // way as in the selection handler.
                    foreach (ComboBoxItem item in CmbDetailStatus.Items)
                    {
                        if (string.Equals(item.Content?.ToString(), "Offer Accepted", StringComparison.OrdinalIgnoreCase))
                        {
                            CmbDetailStatus.SelectedItem = item;
                            break;
                        }
                    }
                }
                GridTransferActivity?.Items.Refresh();

                if (success)
                {
                    MessageBox.Show($"Bid for {deal.PlayerName} has been FORCE ACCEPTED!\n\nThe selling club ({deal.FromClubName}) has officially accepted your offer in live game memory.", "FM26 Studio - Bid Force Accepted", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Could not write deal status to memory. Please ensure FM26 is attached.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("Please select a transfer offer from the list first.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Makes the checked sub-team tab the active one. It marks only that tab as selected and
        /// binds its players to the squad grid, highest Ca first.
        /// </summary>
        private void DynamicSquadFilter_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton rb && rb.DataContext is SubTeamTabViewModel selectedTab)
            {
                _activeSubTeam = selectedTab;

                foreach (var tab in _subTeams)
                {
                    tab.IsSelected = tab == selectedTab;
                }

                if (GridClubSquad != null && selectedTab.Players != null)
                {
                    GridClubSquad.ItemsSource = null;
                    // The sort builds a new list, so the grid is bound to a sorted copy and not to
                    // the tab's own Players collection.
                    GridClubSquad.ItemsSource = selectedTab.Players.OrderByDescending(p => p.Ca).ToList();
                }

                // If another panel is showing, checking the squads navigation button brings the
                // squad grid into view.
                if (PanelSquads != null && PanelSquads.Visibility != Visibility.Visible && NavSquads != null)
                {
                    NavSquads.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// All four staff categories share one grid. The checked radio button decides which list is
        /// bound, and the count falls back to 0 when that list is null. If no radio button is
        /// checked, the grid is left as it is.
        /// </summary>
        private void StaffFilter_Checked(object sender, RoutedEventArgs e)
        {
            if (_club == null || GridBoardMembers == null) return;

            if (RbStaffBoard?.IsChecked == true)
            {
                GridBoardMembers.ItemsSource = _club.BoardMembers;
                TxtBoardCount.Text = $"Board Members ({_club.BoardMembers?.Count ?? 0})";
            }
            else if (RbStaffCoaching?.IsChecked == true)
            {
                GridBoardMembers.ItemsSource = _club.CoachingStaff;
                TxtBoardCount.Text = $"Coaches ({_club.CoachingStaff?.Count ?? 0})";
            }
            else if (RbStaffRecruitment?.IsChecked == true)
            {
                GridBoardMembers.ItemsSource = _club.RecruitmentStaff;
                TxtBoardCount.Text = $"Recruitment ({_club.RecruitmentStaff?.Count ?? 0})";
            }
            else if (RbStaffMedical?.IsChecked == true)
            {
                GridBoardMembers.ItemsSource = _club.MedicalStaff;
                TxtBoardCount.Text = $"Medical Staff ({_club.MedicalStaff?.Count ?? 0})";
            }
        }

        /// <summary>
        /// Double-clicking a staff row opens that person in a staff tab in the main window.
        /// </summary>
        private void GridBoardMembers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid grid && grid.SelectedItem is StaffMember selStaff)
            {
                if (Application.Current.MainWindow is MainWindow mw)
                {
                    mw.OpenStaffTab(selStaff);
                }
            }
        }

        /// <summary>
        /// Turns a colour string into an ARGB value. "#336699" gains full alpha and becomes
        /// 0xFF336699, and an 8-digit string is taken as ARGB unchanged. Null, blank, other lengths
        /// and non-hex text all give 0.
        /// </summary>
        private static uint ParseHexColor(string? hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return 0;
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 6 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint rgb))
                return 0xFF000000 | rgb;
            if (hex.Length == 8 && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint argb))
                return argb;
            return 0;
        }

        /// <summary>
        /// Sets the human manager as unsackable through the manager security service, after
        /// checking the game is attached and asking for confirmation.
        /// </summary>
        private void BtnBecomeUnsackable_Click(object sender, RoutedEventArgs e)
        {
            if (!_engine.IsAttached)
            {
                MessageBox.Show("Please attach to the game process first.", "Become Unsackable", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!ConfirmPresetAction("Become Unsackable", "Do you want to grant your manager Unsackable immunity? The board will never terminate your contract."))
            {
                return;
            }

            bool success = ManagerSecurityService.Instance.SetUnsackable(true);
            if (success)
            {
                RegisterUnsavedChange("Become Unsackable");
                // On success the board state is refreshed so the board panel shows the new status.
                BoardViewModel?.RefreshState();
            }
            else
            {
                MessageBox.Show("Could not locate active human manager profile in game memory.", "Become Unsackable", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Reads the club's player clauses on a worker thread. With no club, a zero pointer or no
        /// attached game, the grid is emptied and the count shows 0.
        /// </summary>
        public async void LoadPlayerClauses()
        {
            if (_club == null || _club.BasePointer == IntPtr.Zero || !_engine.IsAttached)
            {
                if (GridPlayerClauses != null) GridPlayerClauses.ItemsSource = null;
                if (TxtClausesCount != null) TxtClausesCount.Text = "Clauses (0)";
                return;
            }

            try
            {
                // The pointer is copied to a local so the background read uses the club that was
                // open when the load started, even if _club changes while it runs.
                IntPtr clubPtr = _club.BasePointer;
                var loadedClauses = await System.Threading.Tasks.Task.Run(() =>
                    PlayerClauseService.Instance.ReadClubPlayerClauses(clubPtr));

                Dispatcher.Invoke(() =>
                {
                    if (GridPlayerClauses != null) GridPlayerClauses.ItemsSource = loadedClauses;
                    if (TxtClausesCount != null) TxtClausesCount.Text = $"Clauses ({loadedClauses.Count})";
                });
            }
            catch (Exception)
            {
            }
        }

        private void BtnRefreshClauses_Click(object sender, RoutedEventArgs e)
        {
            LoadPlayerClauses();
        }

        /// <summary>
        /// Runs when a clause cell edit ends. Only committed edits from a text box on a
        /// PlayerClauseItem row are handled.
        /// </summary>
        private void GridPlayerClauses_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (e.Row.Item is not PlayerClauseItem clause) return;
            if (e.EditingElement is not TextBox textBox) return;

            // The text is read now, while the editing box still holds the typed value.
            string newText = textBox.Text?.Trim() ?? string.Empty;

            // The write is queued at Background priority, so it runs after the edit-ending work
            // that is already queued. An unsaved change is recorded only if the service reports
            // that the update succeeded.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (PlayerClauseService.Instance.UpdateClauseDetails(clause, newText))
                {
                    RegisterUnsavedChange($"Edit Clause ({clause.PlayerName})");
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
