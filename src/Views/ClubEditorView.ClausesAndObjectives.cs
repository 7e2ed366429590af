/*
 * Handles the club editor's buttons, menus and radio buttons for player clauses, staff allowances,
 * board objectives and the tactical advisor. Clause and board actions hand their work to
 * PlayerClauseService or BoardViewModel, then call RegisterUnsavedChange with a label when
 * something was changed. The advisor gathers the squad, reads extra squad details from the game
 * when the engine is attached, and builds a set of plans in _currentTriplePlans. ApplyPlanToUi
 * then copies one plan into the formation, style and mentality combo boxes, the starting XI grid
 * and the synergy badge. RbPlan_Click relies on _currentTriplePlans, and it builds the plans first
 * when they are still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FM26Studio.Models;
using FM26Studio.ViewModels;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class ClubEditorView : UserControl
    {
        private void MenuDeleteClause_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a club is loaded with a non-zero base pointer, because the
            // removal is done at that address in memory.
            if (_club == null || _club.BasePointer == IntPtr.Zero) return;
            // A context-menu click with no row selected, or a selected row that is not a
            // PlayerClauseItem, does nothing.
            if (GridPlayerClauses?.SelectedItem is not PlayerClauseItem clause) return;

            var result = MessageBox.Show($"Are you sure you want to delete and clear the clause '{clause.ClauseType}' for {clause.PlayerName}?",
                                         "Confirm Delete Clause", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
                return;

            // RemoveClause gets the club base pointer and the clause's own address and reports
            // success as a bool. Only on success is the change registered and the grid reloaded,
            // so the deleted row disappears. A failure leaves the grid as it was.
            bool success = PlayerClauseService.Instance.RemoveClause(_club.BasePointer, clause.ClauseAddress);
            if (success)
            {
                RegisterUnsavedChange($"Delete Clause ({clause.PlayerName})");
                // Refresh clause grid data
                LoadPlayerClauses();
            }
            else
            {
                MessageBox.Show("Failed to remove clause from memory.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The double click and the context menu item both go through OpenSelectedClausePlayer, so
        /// they behave the same.
        /// </summary>
        private void GridPlayerClauses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedClausePlayer();
        }

        private void MenuOpenClausePlayer_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectedClausePlayer();
        }

        private void OpenSelectedClausePlayer()
        {
            if (GridPlayerClauses?.SelectedItem is not PlayerClauseItem clause)
                return;

            // find player in _allPlayers or MainWindow
            Player? player = _allPlayers?.FirstOrDefault(p => p.Uid == clause.PlayerUid) ?? 
                             MainWindow.Instance?.AllPlayers?.FirstOrDefault(p => p.Uid == clause.PlayerUid);

            // The player above is matched by Uid, first in this view's _allPlayers and then in
            // MainWindow.Instance.AllPlayers. If neither list has the player, nothing opens.
            if (player != null)
            {
                // The tab is opened through Application.Current.MainWindow. If that window is not
                // a MainWindow, the click is silently ignored.
                var main = Application.Current.MainWindow as MainWindow;
                if (main != null)
                {
                    main.OpenPlayerTab(player);
                }
            }
        }

        /// <summary>
        /// The three allowance buttons pass 5, 10 and 0 to SetAllStaffAllowances and record a
        /// change labelled to match. Unlike Save, they show no message.
        /// </summary>
        private void BtnStaffAllowancePlus5_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            BoardViewModel.SetAllStaffAllowances(5);
            RegisterUnsavedChange("Set All Staff Allowances (+5)");
        }

        private void BtnStaffAllowancePlus10_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            BoardViewModel.SetAllStaffAllowances(10);
            RegisterUnsavedChange("Set All Staff Allowances (+10)");
        }

        private void BtnStaffAllowanceReset_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            BoardViewModel.SetAllStaffAllowances(0);
            RegisterUnsavedChange("Reset Staff Allowances (0)");
        }

        private void BtnStaffAllowanceSave_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;

            // SaveAllowances reports success as a bool. A change is registered only when it
            // succeeds, and a failure shows a warning instead.
            bool success = BoardViewModel.SaveAllowances();
            if (success)
            {
                RegisterUnsavedChange("Save Staff Allowances");
                MessageBox.Show("Extra staff allowances saved to game memory successfully!", "Staff Allowances", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Could not save staff allowances. Please ensure you are managing a club in the game.", "Staff Allowances", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BtnRefreshObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            // Refreshing reloads the objectives and registers no unsaved change.
            BoardViewModel.LoadObjectives();
        }

        private void BtnFilterAllObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            // The filter buttons only set CurrentFilter to one of the string keys "All", "Board"
            // or "Supporter", and they register no change.
            BoardViewModel.CurrentFilter = "All";
        }

        private void BtnFilterBoardObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            BoardViewModel.CurrentFilter = "Board";
        }

        private void BtnFilterSupporterObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            BoardViewModel.CurrentFilter = "Supporter";
        }

        private void BtnMaxObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            // Every objective gets weight 10. The confirmation is shown without checking any
            // result from the view model.
            BoardViewModel.SetAllObjectiveWeights(10);
            RegisterUnsavedChange("Maximize Board Objectives (Importance 10)");
            MessageBox.Show("All board objectives set to Maximum Priority (Importance 10) in game memory!", "Board Objectives", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnNullifyObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            // Every objective gets weight 1, the lowest value these buttons use. As with the
            // maximise button, the message is always shown.
            BoardViewModel.SetAllObjectiveWeights(1);
            RegisterUnsavedChange("Dismiss Board Objectives (Importance 1)");
            MessageBox.Show("All board objectives set to Minimum / Low Priority (Importance 1) in game memory!", "Board Objectives", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnSaveObjectives_Click(object sender, RoutedEventArgs e)
        {
            if (BoardViewModel == null) return;
            // SaveObjectives returns nothing that is checked here, so the change label and the
            // success message follow every call.
            BoardViewModel.SaveObjectives();
            RegisterUnsavedChange("Save Board Objectives");
            MessageBox.Show("Board objectives updated and saved to game memory successfully!", "Board Objectives", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private TacticalStyle GetSelectedTacticalStyle()
        {
            // With no selection, the fallback text "Gegenpress" reaches the default arm. Any text
            // not listed, such as a misspelt item, also ends up as TacticalStyle.Gegenpress. For
            // example, "Park the Bus" maps to ParkTheBus.
            var styleStr = (CmbTacticalStyle?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Gegenpress";
            return styleStr switch
            {
                "Tiki-Taka" => TacticalStyle.TikiTaka,
                "Vertical Tiki-Taka" => TacticalStyle.VerticalTikiTaka,
                "Control Possession" => TacticalStyle.ControlPossession,
                "Wing Play" => TacticalStyle.WingPlay,
                "Route One" => TacticalStyle.RouteOne,
                "Fluid Counter-Attack" => TacticalStyle.FluidCounterAttack,
                "Direct Counter-Attack" => TacticalStyle.DirectCounterAttack,
                "Catenaccio" => TacticalStyle.Catenaccio,
                "Park the Bus" => TacticalStyle.ParkTheBus,
                _ => TacticalStyle.Gegenpress
            };
        }

        private TacticalMentality GetSelectedTacticalMentality()
        {
            // The same fallback rule applies here. A missing selection or unknown text becomes
            // Positive, so "Positive" also appears as its own case.
            var mentalityStr = (CmbTacticalMentality?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Positive";
            return mentalityStr switch
            {
                "Very Attacking" => TacticalMentality.VeryAttacking,
                "Attacking" => TacticalMentality.Attacking,
                "Positive" => TacticalMentality.Positive,
                "Balanced" => TacticalMentality.Balanced,
                "Cautious" => TacticalMentality.Cautious,
                "Defensive" => TacticalMentality.Defensive,
                "Very Defensive" => TacticalMentality.VeryDefensive,
                _ => TacticalMentality.Positive
            };
        }

        private void LoadTacticalAdvisor()
        {
            // Any exception in this method is swallowed. Controls updated before the failure keep
            // their new state, and the rest stay unchanged.
            try
            {
                // Players come from the active sub-team, then from the first sub-team, and
                // otherwise from an empty list. An active sub-team with an empty list still counts
                // as the source.
                var players = _activeSubTeam?.Players ?? _subTeams.FirstOrDefault()?.Players ?? new List<Player>();
                
                // Fallback: if no sub-team players are available, gather players matching club name
                if (players.Count == 0 && _allPlayers != null && _club != null)
                {
                    // Club names are compared without regard to case, and players with an empty
                    // club are skipped.
                    players = _allPlayers.Where(p => !string.IsNullOrEmpty(p.Club) && p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // With no players, the method returns before plans, radio labels or grids are
                // touched, so the previous plans stay.
                if (players.Count == 0) return;

                // Hydrate squad details from game memory
                if (_engine != null && _engine.IsAttached)
                {
                    // Hydration runs only when the engine is attached. Otherwise the plans below
                    // are generated from the player data already loaded.
                    _engine.HydrateSquadDetails(players);
                }

                // Run complete 3-plan strategy generator
                _currentTriplePlans = TacticalAdvisorService.Instance.GenerateTriplePlans(players, _currentOpponentProfile);

                // Update radio button labels
                if (RbPlanA != null && _currentTriplePlans.PlanA != null)
                    RbPlanA.Content = $"\U0001f170\ufe0f {_currentTriplePlans.PlanA.FormationDisplayShort} ({_currentTriplePlans.PlanA.SynergyFormatted})";

                // Each plan label is set only when both the radio button and its plan exist. A
                // missing plan leaves the old label in place.
                if (RbPlanB != null && _currentTriplePlans.PlanB != null)
                    RbPlanB.Content = $"\U0001f171\ufe0f {_currentTriplePlans.PlanB.FormationDisplayShort} ({_currentTriplePlans.PlanB.SynergyFormatted})";

                if (RbPlanC != null && _currentTriplePlans.PlanC != null)
                    RbPlanC.Content = $"\U0001f172 {_currentTriplePlans.PlanC.FormationDisplayShort} ({_currentTriplePlans.PlanC.SynergyFormatted})";

                // The favourite button is shown only when a preferred plan exists. Collapsing it
                // does not clear its IsChecked state, which is why the selection below also checks
                // PreferredPlan.
                if (RbPlanFav != null)
                {
                    if (_currentTriplePlans.PreferredPlan != null)
                    {
                        RbPlanFav.Visibility = Visibility.Visible;
                        RbPlanFav.Content = $"⭐ {_currentTriplePlans.PreferredPlan.Formation} ({_currentTriplePlans.PreferredPlan.SynergyFormatted})";
                    }
                    else
                    {
                        RbPlanFav.Visibility = Visibility.Collapsed;
                    }
                }

                // Select currently ticked plan from RadioButtons to apply to UI
                var selectedPlan = _currentTriplePlans.PlanA;
                // B is checked first, then C, then the favourite, and plan A is the default. For
                // example, if the favourite is checked but PreferredPlan is null, plan A is
                // applied.
                if (RbPlanB?.IsChecked == true) selectedPlan = _currentTriplePlans.PlanB;
                else if (RbPlanC?.IsChecked == true) selectedPlan = _currentTriplePlans.PlanC;
                else if (RbPlanFav?.IsChecked == true && _currentTriplePlans.PreferredPlan != null) selectedPlan = _currentTriplePlans.PreferredPlan;

                ApplyPlanToUi(selectedPlan);
            }
            catch (Exception)
            {
            }
        }

        private void ApplyPlanToUi(OptimalTacticalRecommendation? plan)
        {
            // A null plan, such as a missing PlanB, leaves the whole advisor UI unchanged.
            if (plan == null)
                return;

            // The flag is true only while the three combo boxes are being set. The finally block
            // clears it even if one of the selections throws.
            _isApplyingRecommendation = true;
            try
            {
                // Select formation in ComboBox
                if (CmbTacticalFormation != null)
                {
                    // The loop casts every entry to ComboBoxItem, so the combo boxes must hold
                    // only ComboBoxItem entries. The formation must match the item text exactly,
                    // ignoring case, or the current selection stays.
                    foreach (ComboBoxItem item in CmbTacticalFormation.Items)
                    {
                        if (string.Equals(item.Content?.ToString(), plan.Formation, StringComparison.OrdinalIgnoreCase))
                        {
                            CmbTacticalFormation.SelectedItem = item;
                            break;
                        }
                    }
                }

                // Select Style
                if (CmbTacticalStyle != null)
                {
                    string styleStr = plan.Style.ToString(); // e.g. TikiTaka, Gegenpress, Catenaccio, ParkTheBus
                    foreach (ComboBoxItem item in CmbTacticalStyle.Items)
                    {
                        // Spaces and hyphens are removed on both sides, so the item text "Fluid
                        // Counter-Attack" becomes "FluidCounterAttack" and matches the enum name.
                        if (string.Equals(item.Content?.ToString()?.Replace(" ", "").Replace("-", ""), styleStr.Replace(" ", "").Replace("-", ""), StringComparison.OrdinalIgnoreCase))
                        {
                            CmbTacticalStyle.SelectedItem = item;
                            break;
                        }
                    }
                }

                // Select Mentality
                if (CmbTacticalMentality != null)
                {
                    string menStr = plan.Mentality.ToString(); // e.g. VeryAttacking, Attacking, Positive, Balanced, Defensive, VeryDefensive
                    foreach (ComboBoxItem item in CmbTacticalMentality.Items)
                    {
                        // Only spaces are removed from the item text here, so "Very Attacking"
                        // matches VeryAttacking. An unmatched mentality leaves the selection as it
                        // was.
                        if (string.Equals(item.Content?.ToString()?.Replace(" ", ""), menStr, StringComparison.OrdinalIgnoreCase))
                        {
                            CmbTacticalMentality.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
            finally
            {
                // The report is built after the flag is cleared. The plan's rationale is its only
                // strength entry, and the plan's lineup becomes the grid source.
                _isApplyingRecommendation = false;
            }

            // Build report
            _currentTacticalReport = new TeamTacticalReport
            {
                Style = plan.Style,
                Mentality = plan.Mentality,
                OverallSynergyScore = plan.OverallSynergyScore,
                KeyStrengths = new List<string> { plan.Rationale },
                Lineup = plan.Lineup
            };

            // Update DataGrid for Best XI
            if (GridStartingXI != null)
                GridStartingXI.ItemsSource = _currentTacticalReport.Lineup;

            // Update Synergy Badge with plan type
            if (TxtTeamSynergyBadge != null && BdTeamSynergy != null)
            {
                TxtTeamSynergyBadge.Text = $"\u26a1 {plan.DisplayStyleName} ({plan.SynergyFormatted} Fit)";
                BdTeamSynergy.ToolTip = $"{plan.PlanType}\nSystem: {plan.DisplayStyleName} ({plan.SynergyFormatted} Synergy)\nFormation: {plan.FormationDisplayShort}";
                // The foreground comes from the BadgeSynergyFg resource when one exists. Otherwise
                // the report's SynergyColor string is converted into a solid brush.
                var fgBrush = TryFindResource("BadgeSynergyFg") as Brush;
                if (fgBrush != null) TxtTeamSynergyBadge.Foreground = fgBrush;
                else TxtTeamSynergyBadge.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_currentTacticalReport.SynergyColor));
            }

            // Auto-select first lineup player to show player details in right pane immediately
            if (plan.Lineup.Count > 0 && GridStartingXI != null)
            {
                // The first slot that has a player is preferred, and slot 0 is used when none do.
                // The count check above keeps Lineup[0] in range.
                var firstAssignedPlayerSlot = plan.Lineup.FirstOrDefault(s => s.SelectedPlayer != null) ?? plan.Lineup[0];
                GridStartingXI.SelectedItem = firstAssignedPlayerSlot;
                DisplayAdvisorPlayerDetails(firstAssignedPlayerSlot);
            }
        }

        private void RbPlan_Click(object sender, RoutedEventArgs e)
        {
            // With no plans yet, the click builds them instead. LoadTacticalAdvisor then applies
            // the checked plan itself.
            if (_currentTriplePlans == null)
            {
                LoadTacticalAdvisor();
                return;
            }

            var selectedPlan = _currentTriplePlans.PlanA;
            // The checked plan is chosen with the same order used in LoadTacticalAdvisor, so both
            // paths pick the same plan for the same radio state.
            if (RbPlanB?.IsChecked == true) selectedPlan = _currentTriplePlans.PlanB;
            else if (RbPlanC?.IsChecked == true) selectedPlan = _currentTriplePlans.PlanC;
            else if (RbPlanFav?.IsChecked == true && _currentTriplePlans.PreferredPlan != null) selectedPlan = _currentTriplePlans.PreferredPlan;

            ApplyPlanToUi(selectedPlan);
        }

        private void BtnOptimizePreferredFormation_Click(object sender, RoutedEventArgs e)
        {
            // The squad is gathered the same way as in LoadTacticalAdvisor. Unlike there, there is
            // no hydration and no catch around the optimisation.
            var players = _activeSubTeam?.Players ?? _subTeams.FirstOrDefault()?.Players ?? new List<Player>();
            if (players.Count == 0 && _allPlayers != null && _club != null)
            {
                players = _allPlayers.Where(p => !string.IsNullOrEmpty(p.Club) && p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (players.Count == 0) return;

            // Parse selected formation from dropdown
            string formationStr = (CmbTacticalFormation?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "4-3-3 DM Wide (Suggested)";
            // Any parenthesised suffix is removed, so "4-3-3 DM Wide (Suggested)" becomes "4-3-3
            // DM Wide" before it is optimised.
            formationStr = Regex.Replace(formationStr, @"\s*\([^)]*\)", "").Trim();

            // Optimize
            OptimalTacticalRecommendation preferredPlan = TacticalAdvisorService.Instance.OptimizePreferredFormation(players, formationStr, _currentOpponentProfile);

            if (_currentTriplePlans == null)
            {
                // When no plans exist yet, all four slots point to the optimised plan. Clicking A,
                // B or C then shows that plan rather than a null.
                _currentTriplePlans = new TacticalTriplePlans
                {
                    PlanA = preferredPlan,
                    PlanB = preferredPlan,
                    PlanC = preferredPlan,
                    PreferredPlan = preferredPlan,
                    OpponentProfile = _currentOpponentProfile
                };
            }
            else
            {
                // Existing plans keep A, B and C, and only the preferred slot is replaced.
                _currentTriplePlans.PreferredPlan = preferredPlan;
            }

            // Show and select the Preferred Plan radio button
            if (RbPlanFav != null)
            {
                RbPlanFav.Visibility = Visibility.Visible;
                RbPlanFav.Content = $"⭐ {preferredPlan.Formation} ({preferredPlan.SynergyFormatted})";
                // In WPF, setting IsChecked in code does not raise Click, so RbPlan_Click does not
                // run here. That is why the plan is applied directly on the next line.
                RbPlanFav.IsChecked = true;
            }

            ApplyPlanToUi(preferredPlan);
        }
    }
}
