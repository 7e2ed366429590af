using FM26Studio.Models;
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FM26Studio.Services;

namespace FM26Studio.Views;

public partial class PlayerEditorView : UserControl
{
    private static readonly Brush PitchNaturalBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
    private static readonly Brush PitchAccomplishedBrush = new SolidColorBrush(Color.FromRgb(132, 204, 22));
    private static readonly Brush PitchCompetentBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
    private static readonly Brush PitchUnconvincingBrush = new SolidColorBrush(Color.FromRgb(234, 88, 12));
    private static readonly Brush PitchAwkwardBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68));
    private static readonly Brush PitchIneffectiveBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
    private static readonly Brush PitchGhostBorderBrush = new SolidColorBrush(Color.FromRgb(71, 85, 105));
    private static readonly Brush PitchActiveBorderBrush = new SolidColorBrush(Color.FromRgb(15, 23, 42));

    private void DpBirthDate_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (DpBirthDate != null && DpBirthDate.SelectedDate.HasValue)
        {
            int currentYear = 2026; // FM 2026
            // Age counts calendar years only, so any 2008 birth date gives 18 whether or not the
            // birthday has passed yet.
            int age = currentYear - DpBirthDate.SelectedDate.Value.Year;
            // Outside 14–65 the age box keeps its previous text rather than being cleared.
            if (age >= 14 && age <= 65)
            {
                TxtAge.Text = age.ToString();
            }
        }
    }

    internal static string FormatAbility(byte value)
    {
        // Rounds up onto the 1–20 scale: 100 gives 20 and 6 gives 2. 0 is lifted to 1, and
        // anything above 100 is capped at 20.
        int quadrant = System.Math.Clamp((value + 4) / 5, 1, 20);
        return quadrant.ToString();
    }
}
