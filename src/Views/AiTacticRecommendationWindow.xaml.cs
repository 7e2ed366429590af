using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views;

/// <summary>
/// Shows plans A, B and C side by side and hands the one the user applies to the caller.
/// </summary>
public partial class AiTacticRecommendationWindow : Window
{
    private readonly Action<OptimalTacticalRecommendation> _onChosen;

    public AiTacticRecommendationWindow(string clubName, TacticalTriplePlans plans, List<Player> squad, Action<OptimalTacticalRecommendation> onChosen)
    {
        InitializeComponent();
        _onChosen = onChosen;

        TxtHeader.Text = $"{clubName} • {squad.Count} players analysed";
        IcPlans.ItemsSource = new List<OptimalTacticalRecommendation> { plans.PlanA, plans.PlanB, plans.PlanC };
    }

    private void BtnChoosePlan_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.Tag is not OptimalTacticalRecommendation plan) return;
        _onChosen(plan);
        Close();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
