/*
 * Drives the tactical-advisor part of the club editor: scouting an opponent, rebuilding a custom
 * tactic when style, mentality or formation changes, swapping a player into a lineup slot, and
 * picking an in-possession role for a slot from a popup. Most handlers resolve the current squad
 * and hand it to TacticalAdvisorService, then show the result. They share the fields
 * _currentOpponentProfile, _currentTacticalReport, _currentTriplePlans, _isApplyingRecommendation
 * and _activeRolePopup. Scouting must store the opponent profile before LoadTacticalAdvisor or
 * ReevaluateCustomSelection run, because both run after it and the custom build receives that
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views;

public partial class ClubEditorView : UserControl
{
    // =========================================================================
    // TACTICAL ADVISOR & XI AUTO-PICKER CORE METHODS
    // =========================================================================

    private void BtnScoutOpponent_Click(object sender, RoutedEventArgs e)
    {
        // Opponents come first from the main window's club cache, with nameless clubs skipped and
        // the rest sorted by name. Each club's Uid is carried as the entity Id.
        var selectableOpponents = MainWindow.Instance?.CachedClubs != null
            ? MainWindow.Instance.CachedClubs.Where(c => !string.IsNullOrWhiteSpace(c.ClubName))
                                             .OrderBy(c => c.ClubName)
                                             .Select(c => new NamedEntity(c.Uid, c.ClubName))
                                             .ToList()
            : new List<NamedEntity>();

        // When the cache gives nothing, the fallback is the distinct club names found on loaded
        // players. These entries have Id 0 because no club identifier is known for them.
        if (selectableOpponents.Count == 0 && _allPlayers != null)
        {
            selectableOpponents = _allPlayers.Where(p => !string.IsNullOrWhiteSpace(p.Club))
                .Select(p => p.Club)
                .Distinct()
                .OrderBy(n => n)
                .Select(name => new NamedEntity(0, name))
                .ToList();
        }

        // With neither source available there is nothing to pick, so the user is told and the
        // handler stops.
        if (selectableOpponents.Count == 0)
        {
            MessageBox.Show("No opponent clubs available in database cache. Load clubs or players first.",
                            "Scout Opponent", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var dlg = new SearchPickerDialog("Select Opponent Club to Scout & Counter", selectableOpponents);
        dlg.Owner = Window.GetWindow(this);
        if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
        {
            string oppName = dlg.SelectedItem.Name;
            // The opponent Club is built only from the picked name and Id, with the Id cast to
            // IntPtr as BasePointer. For an entry from the player-name fallback that pointer is
            // zero.
            Club opponent = new Club { Name = oppName, BasePointer = (IntPtr)dlg.SelectedItem.Id };
            // The opponent squad is every loaded player whose club name matches
            // case-insensitively. A club with no loaded players yields an empty list, not null.
            List<Player> opponentSquad = _allPlayers != null
                ? _allPlayers.Where(p => !string.IsNullOrWhiteSpace(p.Club) && p.Club.Equals(oppName, StringComparison.OrdinalIgnoreCase)).ToList()
                : new List<Player>();

            // Our side's average CA, taken over filled slots only, e.g. eleven players totalling
            // 1320 give 120. It is 110 when no slot is filled.
            double avgCa = _currentTacticalReport?.Lineup?.Any(l => l.SelectedPlayer != null) == true
                ? _currentTacticalReport.Lineup.Where(l => l.SelectedPlayer != null).Average(l => (double)l.SelectedPlayer.Ca)
                : 110d;

            // The profile is kept in a field so that later custom-tactic builds in
            // ReevaluateCustomSelection can receive it.
            _currentOpponentProfile = TacticalAdvisorService.Instance.AnalyzeOpponent(opponent, opponentSquad, avgCa);

            // Every scouting-card control is null-checked before use, so a missing element is
            // skipped and does not abort the update.
            if (TxtOpponentName != null)
                TxtOpponentName.Text = $"{_currentOpponentProfile.OpponentClubName} (Avg CA: {_currentOpponentProfile.AverageCa:F1})";
            
            if (TxtOpponentThreat != null)
                TxtOpponentThreat.Text = "Threat: " + _currentOpponentProfile.HighThreatArea;
            
            if (TxtOpponentWeakness != null)
                TxtOpponentWeakness.Text = "Weakness: " + _currentOpponentProfile.ExploitableWeakness;
            
            if (TxtOpponentAdvice != null)
                TxtOpponentAdvice.Text = "💡 " + _currentOpponentProfile.TacticalCounterAdvice;
                
            if (BorderOpponentScoutingCard != null)
                BorderOpponentScoutingCard.Visibility = Visibility.Visible;
                
            if (BtnClearOpponent != null)
                BtnClearOpponent.Visibility = Visibility.Visible;
                
            if (BtnScoutOpponent != null)
                BtnScoutOpponent.Content = "⚔️ " + oppName;

            // The advisor is rerun only after the profile is stored and the card filled, so the
            // rerun happens with the scouted opponent set.
            LoadTacticalAdvisor();
        }
    }

    private void BtnClearOpponent_Click(object sender, RoutedEventArgs e)
    {
        // Nulling the profile means later custom builds get no opponent. The card, the clear
        // button and the scout button label then return to their unscouted state before the
        // advisor is rerun.
        _currentOpponentProfile = null;
        if (BorderOpponentScoutingCard != null)
            BorderOpponentScoutingCard.Visibility = Visibility.Collapsed;
            
        if (BtnClearOpponent != null)
            BtnClearOpponent.Visibility = Visibility.Collapsed;
            
        if (BtnScoutOpponent != null)
            BtnScoutOpponent.Content = "🔍 Select Opponent...";

        LoadTacticalAdvisor();
    }

    private void CmbTacticalStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // While _isApplyingRecommendation is set, selection changes made from code are ignored, so
        // filling the combos does not start another evaluation.
        if (_isApplyingRecommendation) return;
        
        try
        {
            // For Catenaccio or ParkTheBus, a formation label containing 4-3-3, 4-2-4, 3-4-3 or
            // 3-2-4-1 is swapped for the 5-2-1-2 DM WB item. Any other formation is left as
            // chosen.
            var selStyle = GetSelectedTacticalStyle();

            // Auto-align formation when selecting Park The Bus or Catenaccio
            if (selStyle == TacticalStyle.Catenaccio || selStyle == TacticalStyle.ParkTheBus)
            {
                string currentForm = (CmbTacticalFormation?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                if (currentForm.Contains("4-3-3") || currentForm.Contains("4-2-4") || currentForm.Contains("3-4-3") || currentForm.Contains("3-2-4-1"))
                {
                    // Setting the combo's SelectedItem raises its SelectionChanged event as well.
                    SelectFormationInCombo("5-2-1-2 DM WB");
                }
            }

            // The tactic is recomputed only while the advisor panel is visible. Otherwise the
            // style change is simply kept for the next run.
            if (PanelTacticalAdvisor?.Visibility == Visibility.Visible)
            {
                ReevaluateCustomSelection();
            }
        }
        catch (Exception ex)
        {
            // Errors are written to debug output and swallowed, so a failed evaluation never
            // escapes the UI event.
            Debug.WriteLine($"CmbTacticalStyle SelectionChanged error: {ex.Message}");
        }
    }

    private void CmbTacticalMentality_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isApplyingRecommendation) return;
        try
        {
            var selMen = GetSelectedTacticalMentality();
            // A Defensive mentality applies the same attacking-to-5-2-1-2 swap as the defensive
            // styles.
            if (selMen == TacticalMentality.Defensive)
            {
                string currentForm = (CmbTacticalFormation?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                if (currentForm.Contains("4-3-3") || currentForm.Contains("4-2-4") || currentForm.Contains("3-4-3") || currentForm.Contains("3-2-4-1"))
                {
                    SelectFormationInCombo("5-2-1-2 DM WB");
                }
            }

            if (PanelTacticalAdvisor?.Visibility == Visibility.Visible)
            {
                ReevaluateCustomSelection();
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"CmbTacticalMentality SelectionChanged error: {ex.Message}");
        }
    }

    /// <summary>
    /// Selects the first item whose text contains the given name, ignoring case. Because the match
    /// uses Contains, a label with an added suffix such as "(Suggested)" still matches. With no
    /// match the selection stays unchanged.
    /// </summary>
    private void SelectFormationInCombo(string name)
    {
        if (CmbTacticalFormation == null) return;
        foreach (ComboBoxItem item in CmbTacticalFormation.Items)
        {
            string itemContent = item.Content?.ToString() ?? "";
            if (itemContent.Contains(name, StringComparison.OrdinalIgnoreCase))
            {
                CmbTacticalFormation.SelectedItem = item;
                break;
            }
        }
    }

    private void CmbTacticalFormation_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isApplyingRecommendation) return;
        try
        {
            if (PanelTacticalAdvisor?.Visibility == Visibility.Visible)
            {
                ReevaluateCustomSelection();
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"CmbTacticalFormation SelectionChanged error: {ex.Message}");
        }
    }

    private void ReevaluateCustomSelection()
    {
        try
        {
            // The squad is taken from the active sub-team, else the first sub-team, else an empty
            // list. An empty result then falls back to loaded players whose club name matches this
            // club.
            var currentSquad = _activeSubTeam?.Players ??
                               _subTeams.FirstOrDefault()?.Players ??
                               new List<Player>();

            if (currentSquad.Count == 0 && _allPlayers != null && _club != null)
            {
                currentSquad = _allPlayers.Where(p =>
                    !string.IsNullOrEmpty(p.Club) &&
                    p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // With no players there is nothing to evaluate, so the plans and UI keep their
            // previous state.
            if (currentSquad.Count == 0) return;

            // Squad details are hydrated only while the engine is attached, so without it the
            // build uses the player data as already loaded.
            if (_engine != null && _engine.IsAttached)
            {
                _engine.HydrateSquadDetails(currentSquad);
            }

            // With no formation selected, the default label is used.
            string fullFormName = (CmbTacticalFormation?.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "4-2-3-1 DM Wide (Suggested)";
            // Any parenthesised text is stripped, e.g. "4-2-3-1 DM Wide (Suggested)" becomes
            // "4-2-3-1 DM Wide", so the service receives the bare formation name.
            string formationName = System.Text.RegularExpressions.Regex.Replace(fullFormName, @"\s*\([^)]*\)", "").Trim();
            var style = GetSelectedTacticalStyle();
            var mentality = GetSelectedTacticalMentality();

            var customRec = TacticalAdvisorService.Instance.BuildCustomTactic(
                currentSquad, formationName, style, mentality, _currentOpponentProfile);

            // The first custom build fills plans A, B and C and the preferred plan with the same
            // recommendation. Later builds replace only PreferredPlan and leave the A/B/C plans as
            // they were.
            if (_currentTriplePlans == null)
            {
                _currentTriplePlans = new TacticalTriplePlans
                {
                    PlanA = customRec,
                    PlanB = customRec,
                    PlanC = customRec,
                    PreferredPlan = customRec,
                    OpponentProfile = _currentOpponentProfile
                };
            }
            else
            {
                _currentTriplePlans.PreferredPlan = customRec;
            }

            // The favourite radio button is shown, labelled with the short formation and synergy,
            // and checked, so the custom plan becomes the displayed one.
            if (RbPlanFav != null)
            {
                RbPlanFav.Visibility = Visibility.Visible;
                RbPlanFav.Content = $"⭐ {customRec.FormationDisplayShort} ({customRec.SynergyFormatted})";
                RbPlanFav.IsChecked = true;
            }

            ApplyPlanToUi(customRec);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"ReevaluateCustomSelection error: {ex.Message}");
        }
    }

    /// <summary>
    /// Both buttons only rerun the full advisor.
    /// </summary>
    private void BtnAutoPickXI_Click(object sender, RoutedEventArgs e)
    {
        LoadTacticalAdvisor();
    }

    private void BtnAnalyzeTactics_Click(object sender, RoutedEventArgs e)
    {
        LoadTacticalAdvisor();
    }

    /// <summary>
    /// Double-clicking a row opens the swap dialog for the slot bound to that row.
    /// </summary>
    private void GridStartingXI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (GridStartingXI?.SelectedItem is BestXIPositionSlot slot)
        {
            OpenPlayerSwapDialog(slot);
        }
    }

    private void BtnSwapPlayer_Click(object sender, RoutedEventArgs e)
    {
        // The swap button carries its lineup slot in Tag. A button without one does nothing.
        if (sender is Button btn && btn.Tag is BestXIPositionSlot slot)
        {
            OpenPlayerSwapDialog(slot);
        }
    }



    private void OpenPlayerSwapDialog(BestXIPositionSlot slot)
    {
        if (slot == null) return;

        // The squad is resolved the same way as in ReevaluateCustomSelection, so the dialog offers
        // the same players the tactic was built from.
        var currentSquad = _activeSubTeam?.Players ??
                           _subTeams.FirstOrDefault()?.Players ??
                           new List<Player>();

        if (currentSquad.Count == 0 && _allPlayers != null && _club != null)
        {
            currentSquad = _allPlayers.Where(p =>
                !string.IsNullOrEmpty(p.Club) &&
                p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        if (_engine != null && _engine.IsAttached && currentSquad.Count > 0)
        {
            _engine.HydrateSquadDetails(currentSquad);
        }

        var style = GetSelectedTacticalStyle();
        var dialog = new PlayerSwapDialog(slot, currentSquad, style);
        dialog.Owner = Window.GetWindow(this);
        // Nothing changes unless the dialog is confirmed with a player chosen.
        if (dialog.ShowDialog() == true && dialog.SelectedPlayer != null)
        {
            var chosen = dialog.SelectedPlayer;
            // The plan id follows the checked radio button. PlanA is the default whenever neither
            // B nor C is checked, including when the favourite plan is checked.
            string planId = "PlanA";
            if (RbPlanB?.IsChecked == true) planId = "PlanB";
            else if (RbPlanC?.IsChecked == true) planId = "PlanC";

            TacticalAdvisorService.Instance.SwapPlayer(slot, chosen, style, planId);

            if (_currentTacticalReport != null)
            {
                // After the swap, team synergy is recomputed from the report's lineup. The badge
                // uses the BadgeSynergyFg resource if it exists, and otherwise the report's own
                // colour string.
                _currentTacticalReport.OverallSynergyScore = TacticalAdvisorService.Instance.RecalculateTeamSynergy(_currentTacticalReport.Lineup);
                if (TxtTeamSynergyBadge != null)
                {
                    TxtTeamSynergyBadge.Text = $"⚡ Team Fit: {_currentTacticalReport.SynergyFormatted} ({_currentTacticalReport.SynergyRating})";
                    var synergyBrush = TryFindResource("BadgeSynergyFg") as Brush;
                    if (synergyBrush != null)
                    {
                        TxtTeamSynergyBadge.Foreground = synergyBrush;
                    }
                    else
                    {
                        TxtTeamSynergyBadge.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_currentTacticalReport.SynergyColor));
                    }
                }
            }

            // The swapped slot is reselected in the grid and its details refreshed, so the panel
            // shows the new player.
            GridStartingXI.SelectedItem = slot;
            DisplayAdvisorPlayerDetails(slot);
        }
    }

    /// <summary>
    /// Makes role names comparable by turning hyphens into spaces, reducing double spaces, trimming
    /// and lowercasing, e.g. "Box-To-Box" becomes "box to box". Null or blank input gives an empty
    /// string.
    /// </summary>
    private static string NormalizeRoleName(string r)
    {
        if (string.IsNullOrWhiteSpace(r)) return string.Empty;
        return r.Replace("-", " ").Replace("  ", " ").Trim().ToLowerInvariant();
    }


    private void BtnChangeIpRole_Click(object sender, RoutedEventArgs e)
    {
        // The handler needs a button tagged with a slot that holds a player, because fitness is
        // computed for that player.
        if (!(sender is Button btn) || !(btn.Tag is BestXIPositionSlot slot) || slot.SelectedPlayer == null)
        {
            return;
        }

        // Any previous role popup is closed first, so at most one is tracked and open.
        if (_activeRolePopup != null)
        {
            _activeRolePopup.IsOpen = false;
            _activeRolePopup = null;
        }

        var style = GetSelectedTacticalStyle();
        var availableRoles = TacticalAdvisorService.Instance.GetAvailableIpRolesForSlot(slot.SlotName);

        // With StaysOpen false the popup closes on a click outside it.
        var popup = new Popup
        {
            PlacementTarget = btn,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Focusable = true,
            PopupAnimation = PopupAnimation.Fade
        };

        var outerBorder = new Border
        {
            Background = (Brush)Application.Current.FindResource("WindowBg"),
            BorderBrush = (Brush)Application.Current.FindResource("GridBorder"),
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(4),
            Margin = new Thickness(0, 3, 0, 0),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 14,
                ShadowDepth = 3,
                Opacity = 0.25
            }
        };

        var stackPanel = new StackPanel { Orientation = Orientation.Vertical };

        foreach (var role in availableRoles)
        {
            // Both fitness values are computed for this slot's player in each offered role, with
            // an empty duty string.
            double roleFit = TacticalAdvisorService.Instance.CalculateCustomRoleFitness(slot.SelectedPlayer, role, "");
            double styleFit = TacticalAdvisorService.Instance.CalculateCustomStyleFit(slot.SelectedPlayer, role, "", style, slot.SlotName);

            // The current role is found by comparing normalized names, so differences in hyphens,
            // case or spacing still mark the row.
            bool isSelected = NormalizeRoleName(slot.IpRole) == NormalizeRoleName(role);

            var rowBorder = new Border
            {
                Background = Brushes.Transparent,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 5, 10, 5),
                Cursor = Cursors.Hand,
                Margin = new Thickness(1)
            };

            // The row is highlighted on hover and cleared when the pointer leaves.
            rowBorder.MouseEnter += (s, ev) =>
            {
                rowBorder.Background = (Brush)Application.Current.FindResource("RowSelectedBg");
            };
            rowBorder.MouseLeave += (s, ev) =>
            {
                rowBorder.Background = Brushes.Transparent;
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });  // Checkmark
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) }); // Role name
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(68) });  // Stars
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });     // Fit badge

            // 1. Checkmark
            var checkTxt = new TextBlock
            {
                Text = isSelected ? "✓" : "",
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(5, 150, 105)), // Emerald green check
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(checkTxt, 0);
            grid.Children.Add(checkTxt);

            // 2. Role Name
            var nameTxt = new TextBlock
            {
                Text = role,
                FontWeight = isSelected ? FontWeights.Bold : FontWeights.SemiBold,
                FontSize = 12,
                Foreground = (Brush)Application.Current.FindResource("TextPrimary"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(nameTxt, 1);
            grid.Children.Add(nameTxt);

            // 3. Star Rating
            int stars = roleFit >= 82 ? 5 : roleFit >= 74 ? 4 : roleFit >= 65 ? 3 : roleFit >= 55 ? 2 : 1;
            // The filled and hollow stars always total five.
            string starStr = new string('★', stars) + new string('☆', 5 - stars);
            var starsTxt = new TextBlock
            {
                Text = starStr,
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromRgb(217, 119, 6)), // Amber star
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Segoe UI Symbol, Segoe UI")
            };
            Grid.SetColumn(starsTxt, 2);
            grid.Children.Add(starsTxt);

            // 4. Fit Badge (e.g. "82% Fit • 85% Style")
            var fitBadge = new Border
            {
                Background = (Brush)Application.Current.FindResource("TacticalSubCardBg"),
                BorderBrush = (Brush)Application.Current.FindResource("TacticalSubCardBorder"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            var fitTxt = new TextBlock
            {
                Text = $"{roleFit:N0}% Fit  •  {styleFit:N0}% Style",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)Application.Current.FindResource("TextPrimary")
            };
            fitBadge.Child = fitTxt;
            Grid.SetColumn(fitBadge, 3);
            grid.Children.Add(fitBadge);

            rowBorder.Child = grid;

            // The click handler uses these per-row copies, so each row applies its own role and
            // fitness values.
            string capturedRole = role;
            double capturedRoleFit = roleFit;
            double capturedStyleFit = styleFit;
            // Clicking a row closes the popup, sets the role as both the in-possession and the
            // target role, and clears both duties. It then stores the row's fitness values and
            // recomputes lineup synergy before refreshing the slot details.
            rowBorder.MouseDown += (s, args) =>
            {
                popup.IsOpen = false;
                slot.IpRole = capturedRole;
                slot.IpDuty = "";
                slot.TargetRole = capturedRole;
                slot.TargetDuty = "";
                slot.BlueprintRoleFitness = capturedRoleFit;
                slot.StyleFitness = capturedStyleFit;

                RecalculateCurrentLineupSynergy();
                DisplayAdvisorPlayerDetails(slot);
            };

            stackPanel.Children.Add(rowBorder);
        }

        outerBorder.Child = stackPanel;
        popup.Child = outerBorder;
        _activeRolePopup = popup;

        // The field is cleared only if it still refers to this popup, so closing an older popup
        // cannot drop a newer one.
        popup.Closed += (s, ev) =>
        {
            if (_activeRolePopup == popup) _activeRolePopup = null;
        };

        // The popup is opened only after all rows are built and it is recorded as the active
        // popup.
        popup.IsOpen = true;
    }
}
