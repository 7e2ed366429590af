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

    private TextBox[] PitchPositionBoxes => new[] { Pos_GK, Pos_DL, Pos_DC, Pos_DR, Pos_WBL, Pos_WBR, Pos_DM, Pos_ML, Pos_MC, Pos_MR, Pos_AML, Pos_AMC, Pos_AMR, Pos_ST };

    /// <summary>
    /// Repaints the pitch whenever a position box changes. Runs before RegisterAttributeMaps, so
    /// the boxes are listed here rather than taken from _positions.
    /// </summary>
    private void WirePitchPositionSync()
    {
        foreach (var box in PitchPositionBoxes)
        {
            box.TextChanged += (s, e) => UpdatePitchMarkers();
        }
    }

    /// <summary>
    /// The position boxes sit on the pitch and are the markers: each is filled by its 1-20
    /// rating band and outlined when the position counts as played (15 or more, the threshold
    /// Player.ResolvePositionsString lists).
    /// </summary>
    private void UpdatePitchMarkers()
    {
        foreach (var box in PitchPositionBoxes)
        {
            byte.TryParse(box.Text, out byte rating);
            box.Background = rating switch
            {
                >= 18 => PitchNaturalBrush,
                >= 15 => PitchAccomplishedBrush,
                >= 12 => PitchCompetentBrush,
                >= 9 => PitchUnconvincingBrush,
                >= 5 => PitchAwkwardBrush,
                _ => PitchIneffectiveBrush
            };
            box.BorderBrush = rating >= 15 ? PitchActiveBorderBrush : PitchGhostBorderBrush;
        }
    }
}
