/*
 * Lets the user pick a squad player for one lineup slot. The constructor scores each player in the
 * passed squad against the slot's style blueprint through TacticalAdvisorService and wraps each
 * one in a PlayerSwapItem. It orders the rows by PrioritySort and preselects either the slot's
 * current player or the top row. The search box only swaps the list's item source between the full
 * ordered list and a filtered copy. ConfirmSelection hands the chosen Player back through
 * SelectedPlayer with a true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views;

/// <summary>
/// List row that pairs a Player with the slot it is offered for. The display properties read the
/// wrapped Player each time they are read, so Player has to be set.
/// </summary>
public class PlayerSwapItem
{
    public Player Player { get; set; }
    public string SlotName { get; set; } = string.Empty;
    public string TargetRole { get; set; } = string.Empty;
    public double SlotSuitability { get; set; }

    public PlayerSwapItem(Player player, string slotName, string targetRole, double suitability)
    {
        Player = player;
        SlotName = slotName;
        TargetRole = targetRole;
        SlotSuitability = suitability;
    }

    /// <summary>
    /// N0 rounds to a whole number, so a suitability of 87.6 shows as 88%.
    /// </summary>
    public string SlotSuitabilityFormatted => $"{SlotSuitability:N0}%";

    /// <summary>
    /// Only squad numbers 1 to 99 are shown. A 0, or any number above 99, displays as a dash.
    /// </summary>
    public string SquadNumberDisplay => Player.SquadNumber > 0 && Player.SquadNumber <= 99 ? Player.SquadNumber.ToString() : "-";
    public string Name => Player.Name;
    public string Position => Player.Position;
    public ushort Ca => Player.Ca;
    public ushort Condition => Player.Condition;
    public string ConditionFormatted
    {
        get
        {
            // Condition values above 100 are read as hundredths, so 9500 shows as 95%. A value of
            // 80 shows as 80%, and 0 is treated as full condition and shows 100%.
            double displayCondition = Player.Condition > 100 ? Player.Condition / 100.0 : (Player.Condition > 0 ? Player.Condition : 100.0);
            return $"{System.Math.Round(displayCondition):N0}%";
        }
    }

    public string StatusBadge => Player.StatusDisplay;
    public bool HasStatusBadge => !string.IsNullOrEmpty(StatusBadge);

    /// <summary>
    /// Any badge text not listed here falls to the purple default. StatusBg uses the same grouping
    /// for the background colour.
    /// </summary>
    public string StatusColor => StatusBadge switch
    {
        "Inj" => "#EF4444",
        "Sus" or "Ban" => "#DC2626",
        "Int" => "#38BDF8",
        "Ine" or "Unr" => "#F59E0B",
        _ => "#A855F7"
    };

    public string StatusBg => StatusBadge switch
    {
        "Inj" => "#450A0A",
        "Sus" or "Ban" => "#450A0A",
        "Int" => "#0C4A6E",
        "Ine" or "Unr" => "#451A03",
        _ => "#3B0764"
    };

    public bool IsAvailable => Player.IsAvailableForSelection;

    /// <summary>
    /// An available player gets 1000, squad numbers 1 to 25 add 500 and higher numbers add 200, and
    /// then suitability is added. For example, an available number 7 at 82% scores 1582, while an
    /// unavailable number 30 at 90% scores 290.
    /// </summary>
    public double PrioritySort => (IsAvailable ? 1000 : 0) +
                                 (Player.SquadNumber > 0 && Player.SquadNumber <= 25 ? 500 : (Player.SquadNumber > 25 ? 200 : 0)) +
                                 SlotSuitability;
}

public partial class PlayerSwapDialog : Window
{
    public Player? SelectedPlayer { get; private set; }

    private readonly List<PlayerSwapItem> _allItems = new();

    /// <summary>
    /// slot may be null. The titles then fall back to "Position" and "-", and the blueprint is
    /// looked up for that fallback name.
    /// </summary>
    public PlayerSwapDialog(BestXIPositionSlot? slot, IEnumerable<Player> squad, TacticalStyle style)
    {
        InitializeComponent();

        string slotName = slot?.SlotName ?? "Position";
        string targetRole = slot?.TargetRole ?? "-";

        TxtSlotTitle.Text = $"Swap Player for {slotName}";
        TxtSlotSubtitle.Text = $"Slot: {slotName} • Blueprint Role: {targetRole}";
        TxtSlotBadge.Text = slotName;

        var advisor = TacticalAdvisorService.Instance;
        string category = TacticalAdvisorService.ResolvePositionCategory(slotName);
        var blueprint = advisor.GetPositionStyleBlueprint(category, style);

        foreach (var p in squad)
        {
            // Players with a zero base pointer are left out. The same pointer is what identifies
            // the slot's current player below.
            if (p.BasePointer == IntPtr.Zero) continue;

            var analysis = advisor.AnalyzePlayer(p);
            double pct = advisor.CalculateBlueprintSuitability(analysis, blueprint);

            _allItems.Add(new PlayerSwapItem(p, slotName, targetRole, pct));
        }

        // Sort by PrioritySort descending
        _allItems = _allItems.OrderByDescending(x => x.PrioritySort).ToList();
        LstPlayers.ItemsSource = _allItems;

        // Find and select the current player in the list
        if (slot?.SelectedPlayer?.Player != null)
        {
            // The current player is matched by base pointer rather than by object reference, so a
            // separate Player instance for the same entry still matches. If no row matches,
            // nothing is preselected.
            var currentPlayer = _allItems.FirstOrDefault(x => x.Player.BasePointer == slot.SelectedPlayer.Player.BasePointer);
            if (currentPlayer != null)
            {
                LstPlayers.SelectedItem = currentPlayer;
            }
        }
        else if (_allItems.Count > 0)
        {
            // When the slot has no current player, the highest-priority row is preselected.
            LstPlayers.SelectedIndex = 0;
        }

        TxtSearch.Focus();
    }

    private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        string query = TxtSearch.Text.Trim();
        // An empty or whitespace-only query restores the full ordered list.
        if (string.IsNullOrEmpty(query))
        {
            LstPlayers.ItemsSource = _allItems;
            return;
        }

        // A row matches when its name, position or status badge contains the query, ignoring case.
        // It also matches when the squad number's text equals the query exactly, so "7" finds
        // number 7 but not number 17.
        var filtered = _allItems.Where(x =>
            x.Name.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            x.Player.SquadNumber.ToString() == query ||
            x.Position.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            x.StatusBadge.Contains(query, StringComparison.OrdinalIgnoreCase)
        ).OrderByDescending(x => x.PrioritySort).ToList();

        LstPlayers.ItemsSource = filtered;
    }

    private void LstPlayers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ConfirmSelection();
    }

    private void BtnAssign_Click(object sender, RoutedEventArgs e)
    {
        ConfirmSelection();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void ConfirmSelection()
    {
        // The selection comes from whichever list is currently shown, filtered or not. With
        // nothing selected, the dialog stays open and shows a notice.
        var selected = LstPlayers.SelectedItem as PlayerSwapItem;
        if (selected != null)
        {
            SelectedPlayer = selected.Player;
            DialogResult = true;
            Close();
        }
        else
        {
            MessageBox.Show("Please select a player to swap.", "Swap Player", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
