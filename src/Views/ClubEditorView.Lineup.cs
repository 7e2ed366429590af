using FM26Studio.Models;
using FM26Studio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FM26Studio.Views
{
    public partial class ClubEditorView : UserControl
    {
        // ---------------------------------------------------------------
        // Role/Duty picker dropdown programmatic builder
        // ---------------------------------------------------------------
        private void BtnChangeOopRole_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not BestXIPositionSlot slot || slot.SelectedPlayer == null) return;

            // Close any already-open dropdown first
            if (_activeRolePopup != null) { _activeRolePopup.IsOpen = false; _activeRolePopup = null; }

            // If no roles are valid for the slot, the popup still opens, with an empty panel.
            var valid = TacticalAdvisorService.Instance.GetAvailableOopRolesForSlot(slot.SlotName);

            // StaysOpen = false closes the dropdown on any click outside it. AllowsTransparency
            // must be true for the Fade animation, the rounded corners and the drop shadow to
            // render.
            var popup = new Popup
            {
                PlacementTarget = btn,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Focusable = true,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade
            };

            var panel = new Border
            {
                Background = (Brush)Application.Current.FindResource("WindowBg"),
                BorderBrush = (Brush)Application.Current.FindResource("GridBorder"),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                Margin = new Thickness(0, 3, 0, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Colors.Black, BlurRadius = 14, ShadowDepth = 3, Opacity = 0.25
                }
            };

            var stack = new StackPanel { Orientation = Orientation.Vertical };

            foreach (string role in valid)
            {
                // Roles are compared after normalisation, so differently written forms of the
                // current role still get the checkmark.
                bool isCurrent = NormalizeRoleName(slot.OopRole) == NormalizeRoleName(role);

                // Row: checkmark + role name
                var rowBorder = new Border
                {
                    Background = Brushes.Transparent,
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 5, 12, 5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(1)
                };
                rowBorder.MouseEnter += (s, ev) => rowBorder.Background = (Brush)Application.Current.FindResource("RowSelectedBg");
                rowBorder.MouseLeave += (s, ev) => rowBorder.Background = Brushes.Transparent;

                var row = new Grid();
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });   // checkmark
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) }); // text

                var checkTb = new TextBlock
                {
                    Text = isCurrent ? "✓" : "",
                    FontWeight = FontWeights.Bold,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Color.FromRgb(5, 150, 105)),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                Grid.SetColumn(checkTb, 0);
                row.Children.Add(checkTb);

                var nameTb = new TextBlock
                {
                    Text = role,
                    FontWeight = isCurrent ? FontWeights.Bold : FontWeights.SemiBold,
                    FontSize = 12,
                    Foreground = (Brush)Application.Current.FindResource("TextPrimary"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(nameTb, 1);
                row.Children.Add(nameTb);

                rowBorder.Child = row;

                string capturedRole = role;
                rowBorder.MouseDown += (s, args) =>
                {
                    // Order matters here. The role is set and the duty is cleared before the
                    // synergy is recalculated and the details panel redrawn, so both read the new
                    // role. No duty from the previous role carries over.
                    popup.IsOpen = false;
                    slot.OopRole = capturedRole;
                    slot.OopDuty = ""; // reset duty
                    RecalculateCurrentLineupSynergy();
                    DisplayAdvisorPlayerDetails(slot);
                };

                stack.Children.Add(rowBorder);
            }

            panel.Child = stack;
            popup.Child = panel;
            _activeRolePopup = popup;
            // Closed fires asynchronously, possibly after a newer popup has been stored in
            // _activeRolePopup. The identity check stops an old popup from clearing the new one's
            // reference.
            popup.Closed += (s, ev) => { if (_activeRolePopup == popup) _activeRolePopup = null; };
            popup.IsOpen = true;
        }

        private void RecalculateCurrentLineupSynergy()
        {
            if (_currentTacticalReport?.Lineup == null || _currentTacticalReport.Lineup.Count == 0) return;

            // Empty slots are excluded from the average. If every slot is empty, the early return
            // leaves the previous score and badge unchanged.
            var activeSlots = _currentTacticalReport.Lineup.Where(s => s.SelectedPlayer != null).ToList();
            if (activeSlots.Count == 0) return;

            // Each slot counts as an even mix of style fit and role fit, and the mean is clamped
            // to 30–99. Example: slots (80, 60) and (100, 100) give 70 and 100, averaging 85. If
            // every slot is (20, 20), the result is raised to 30.
            double avgSynergy = activeSlots.Average(s => (s.StyleFitness * 0.50) + (s.BlueprintRoleFitness * 0.50));
            _currentTacticalReport.OverallSynergyScore = Math.Clamp(avgSynergy, 30.0, 99.0);

            if (TxtTeamSynergyBadge != null)
            {
                string styleStr = _currentTacticalReport.Style.ToString();
                TxtTeamSynergyBadge.Text = $"⚡ Tactical Identity • {styleStr} ({_currentTacticalReport.OverallSynergyScore:F0}% Fit)";
            }
        }

        private void BtnSyncLivePitchXI_Click(object sender, RoutedEventArgs e)
        {
            // The sync needs both a loaded club and an attached engine.
            if (_club == null || !_engine.IsAttached)
            {
                MessageBox.Show("Please attach to Football Manager first.", "Live Pitch Sync", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Squad source order is: the active sub-team, then the first sub-team, then an empty
            // list. Only an empty result falls back to matching all players by club name, ignoring
            // case.
            var sourcePlayers = _activeSubTeam?.Players ?? _subTeams.FirstOrDefault()?.Players ?? new List<Player>();
            List<Player> squad = sourcePlayers;

            if (squad.Count == 0 && _allPlayers != null)
            {
                squad = _allPlayers.Where(p => !string.IsNullOrEmpty(p.Club) && p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // Only available players numbered 1 to 25 inclusive count. The sync continues only if
            // at least one exists.
            var firstTeamPlayers = squad.Where(p => p.SquadNumber >= 1 && p.SquadNumber <= 25 && p.IsAvailableForSelection)
                                        .OrderBy(p => p.SquadNumber)
                                        .ToList();

            if (firstTeamPlayers.Count == 0)
            {
                MessageBox.Show("No active registered first-team players found with squad numbers (#1–#25).", "Live Pitch Sync", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            LoadTacticalAdvisor();
            MessageBox.Show($"Successfully synced starting squad with registered first-team players!\nPrioritized {firstTeamPlayers.Count} registered squad members with numbers #1–#25.", "Live Pitch Sync", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void GridStartingXI_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridStartingXI?.SelectedItem is BestXIPositionSlot slot && slot.SelectedPlayer != null)
            {
                DisplayAdvisorPlayerDetails(slot);
            }
        }

        private void DisplayAdvisorPlayerDetails(BestXIPositionSlot slot)
        {
            var playerAnalysis = slot.SelectedPlayer;
            if (playerAnalysis == null) return;

            TxtAdvisorPlayerName.Text = playerAnalysis.PlayerName;
            TxtAdvisorPlayerMeta.Text = $"Position: {playerAnalysis.PositionString} | CA: {playerAnalysis.Ca} | PA: {playerAnalysis.Pa}";

            var currentStyle = GetSelectedTacticalStyle();
            string posCat = TacticalAdvisorService.ResolvePositionCategory(slot.SlotName);
            var blueprint = TacticalAdvisorService.Instance.GetPositionStyleBlueprint(posCat, currentStyle);
            double fitness = TacticalAdvisorService.Instance.CalculateBlueprintSuitability(playerAnalysis, blueprint);

            // Show the slot's selected role/duty from lineup
            string bestRoleStr = !string.IsNullOrEmpty(slot.TargetRole) ? slot.TargetRole + " (" + slot.TargetDuty + ")" : blueprint.RoleName + " (" + blueprint.Duty + ")";
            // A slot fitness of zero or less is treated as unset, and the freshly computed
            // blueprint fitness is shown instead.
            double displayFitness = slot.BlueprintRoleFitness > 0 ? slot.BlueprintRoleFitness : fitness;

            TxtAdvisorBestRoleName.Text = bestRoleStr;
            TxtAdvisorBestRoleScore.Text = $"{displayFitness:F0}%";

            // Score bands: 80 and above, 65 to under 80, 50 to under 65, and below 50. Example:
            // 64.9 falls in the third band.
            string scoreColor = displayFitness >= 80 ? "#34D399" : displayFitness >= 65 ? "#38BDF8" : displayFitness >= 50 ? "#FBBF24" : "#F87171";
            TxtAdvisorBestRoleScore.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(scoreColor));

            if (TxtAdvisorStyleBlueprintTitle != null)
                TxtAdvisorStyleBlueprintTitle.Text = $"🎯 {blueprint.RoleName} ({blueprint.Duty})";
            if (TxtAdvisorStyleBlueprintHint != null)
                TxtAdvisorStyleBlueprintHint.Text = blueprint.TacticalDemandHint;

            if (TxtAdvisorKeyAttributesHeader != null)
                TxtAdvisorKeyAttributesHeader.Text = "KEY ATTRIBUTES FOR " + currentStyle.ToString().ToUpper() + " (LIVE RATINGS)";

            if (IcAdvisorRoleTraits != null)
                IcAdvisorRoleTraits.ItemsSource = blueprint.Traits;

            if (IcAdvisorKeyAttributes != null)
            {
                var keyAttrList = new List<RoleAttributeItem>();
                // Key attributes are read live from the player for the current style's blueprint,
                // in blueprint order.
                foreach (var attrName in blueprint.KeyAttributeNames)
                {
                    byte val = playerAnalysis.GetAttributeValue(attrName);
                    keyAttrList.Add(playerAnalysis.CreateAttributeItem(attrName, val));
                }
                IcAdvisorKeyAttributes.ItemsSource = keyAttrList;
            }

            if (TxtAdvisorIpRole != null)
                TxtAdvisorIpRole.Text = slot.IpRoleDisplay;
            if (TxtAdvisorOopRole != null)
                TxtAdvisorOopRole.Text = slot.OopRoleDisplay;

            if (TxtAdvisorStyleFit != null)
            {
                TxtAdvisorStyleFit.Text = $"{slot.StyleFitness:N0}%";
                TxtAdvisorStyleFit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(slot.StyleFitnessColor));
            }

            if (TxtAdvisorStyleWarnings != null)
            {
                if (slot.StyleWarnings.Count > 0)
                {
                    TxtAdvisorStyleWarnings.Text = string.Join("\n", slot.StyleWarnings);
                    TxtAdvisorStyleWarnings.Visibility = Visibility.Visible;
                }
                else
                {
                    TxtAdvisorStyleWarnings.Visibility = Visibility.Collapsed;
                }
            }

            IcAdvisorDirectives.ItemsSource = playerAnalysis.Directives;
            // The first top role is dropped and at most the next five are shown. A player with one
            // or no top roles gets an empty list.
            IcAdvisorAlternativeRoles.ItemsSource = playerAnalysis.TopRoles.Skip(1).Take(5).ToList();
        }

        public void ShowAdvisorView(bool isGuide)
        {
            // Both views must exist before anything is toggled. The method returns if either is
            // still null.
            if (ViewAdvisorLineup == null || ViewAdvisorGuide == null) return;

            ViewAdvisorLineup.Visibility = isGuide ? Visibility.Collapsed : Visibility.Visible;
            ViewAdvisorGuide.Visibility = isGuide ? Visibility.Visible : Visibility.Collapsed;

            if (RbAdvisorViewLineup != null)
                RbAdvisorViewLineup.IsChecked = !isGuide;
        }

        private void AdvisorSubTab_Checked(object sender, RoutedEventArgs e)
        {
            ShowAdvisorView(false);
        }

        private void BtnTacticalGuide_Click(object sender, RoutedEventArgs e)
        {
            ShowAdvisorView(true);
        }

        private void BtnBackToLineup_Click(object sender, RoutedEventArgs e)
        {
            ShowAdvisorView(false);
        }

        private void BtnAiMasterOptimize_Click(object sender, RoutedEventArgs e)
        {
            var sourcePlayers = _activeSubTeam?.Players ?? _subTeams.FirstOrDefault()?.Players ?? new List<Player>();
            List<Player> squad = sourcePlayers;
            if (squad.Count == 0 && _allPlayers != null && _club != null)
                squad = _allPlayers.Where(p => !string.IsNullOrEmpty(p.Club) && p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase)).ToList();

            if (squad.Count == 0)
            {
                MessageBox.Show("No squad players found to optimize.", "AI Tactical Advisor", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Plans are built against the current opponent profile. Choosing a plan in the dialog
            // applies it through ApplyPlanToUi.
            var triple = TacticalAdvisorService.Instance.GenerateTriplePlans(squad, _currentOpponentProfile);

            var plansWindow = new AiTacticRecommendationWindow(_club?.Name ?? "Active Club", triple, squad, chosenPlan =>
            {
                ApplyPlanToUi(chosenPlan);
            });
            // Setting the owner ties the modal dialog to the window hosting this view.
            plansWindow.Owner = Window.GetWindow(this);
            plansWindow.ShowDialog();
        }

        private void ApplyTacticalRecommendation(OptimalTacticalRecommendation rec, List<Player> squad)
        {
            ApplyPlanToUi(rec);
        }

        private void TxtClubHeaderNation_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string nationName = TxtClubHeaderNation?.Text?.Trim() ?? string.Empty;
            // "-" is the placeholder for an empty header, so it opens nothing.
            if (string.IsNullOrEmpty(nationName) || nationName == "-") return;

            if (MainWindow.Instance is MainWindow mw)
            {
                // The header text may be a full name or a three-letter code, so both fields are
                // compared, ignoring case. The first match wins.
                var matchedNation = mw.CachedNations?.FirstOrDefault(n => 
                    string.Equals(n.Name, nationName, StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(n.ThreeLetterName, nationName, StringComparison.OrdinalIgnoreCase));
                    
                if (matchedNation != null)
                {
                    mw.OpenNationTab(matchedNation);
                }
                else
                {
                    // With no cached nation, the tab still opens, keyed only by name, with Uid 0
                    // and a zero pointer.
                    var fallbackNation = new NationSearchResultItem
                    {
                        Name = nationName,
                        Uid = 0,
                        BasePointer = IntPtr.Zero
                    };
                    mw.OpenNationTab(fallbackNation);
                }
            }
        }

        private void TxtClubHeaderCompetition_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string compName = TxtClubHeaderCompetition?.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(compName) || compName == "-") return;

            if (MainWindow.Instance is MainWindow mw)
            {
                var matchedComp = mw.CachedCompetitions?.FirstOrDefault(c => 
                    string.Equals(c.Name, compName, StringComparison.OrdinalIgnoreCase) || 
                    string.Equals(c.ShortName, compName, StringComparison.OrdinalIgnoreCase));
                    
                // A cached match returns before any live memory is read.
                if (matchedComp != null)
                {
                    mw.OpenCompetitionTab(matchedComp);
                    return;
                }
            }

            // Sync live if missing from cache
            try
            {
                // Any exception from the memory reads is swallowed by the empty catch below, and
                // the handler falls through to the name-only competition.
                nint leaguePtr = _club?.TeamPointer ?? IntPtr.Zero;
                if (leaguePtr == IntPtr.Zero && _club != null && _club.BasePointer != IntPtr.Zero)
                {
                    // A pointer is taken from the club record only when TeamPointer is zero. The
                    // 64-bit value read here is accepted only between 0x10000 and 0x7FFFFFFFFFFF,
                    // so zero, small values and values above that bound are never dereferenced.
                    ulong ptr = _engine.Memory.ReadU64((nint)(_club.BasePointer.ToInt64() + 0x18));
                    if (ptr >= 0x10000UL && ptr <= 0x7FFFFFFFFFFFUL)
                        leaguePtr = (nint)ptr;
                }
                if (leaguePtr != IntPtr.Zero)
                {
                    // Second hop from leaguePtr, with the same range check. Only a value inside
                    // that window reaches ReadCompetition.
                    ulong actualLeaguePtr = _engine.Memory.ReadU64(leaguePtr + 0x50);
                    if (actualLeaguePtr >= 0x10000UL && actualLeaguePtr <= 0x7FFFFFFFFFFFUL)
                    {
                        var parsedComp = _engine.ReadCompetition((nint)actualLeaguePtr);
                        if (parsedComp != null && MainWindow.Instance is MainWindow mwm)
                        {
                            mwm.OpenCompetitionTab(parsedComp);
                            return;
                        }
                    }
                }
            }
            catch { }

            // This point is reached when there is no cache match, the live read fails, or the read
            // returns null. The tab then opens with just the header text and a zero pointer.
            if (MainWindow.Instance is MainWindow mwFallback)
            {
                var fallbackComp = new Competition
                {
                    Name = compName,
                    BasePointer = IntPtr.Zero
                };
                mwFallback.OpenCompetitionTab(fallbackComp);
            }
        }
    }
}
