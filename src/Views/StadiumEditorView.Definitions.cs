/*
 * Holds the shared pieces of the stadium editor: fixed brushes for overlay polygons and cards,
 * stand name and angular-span tables, helpers that parse text and write it into process memory,
 * and a cosine blend of stand profile values. It also defines the JSON package shapes for
 * exporting and importing stand generator settings. A per-frame render handler spins the 3D camera
 * while the generator panel is shown.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FM26Studio.Core;
using Microsoft.Win32;

namespace FM26Studio.Views;

public partial class StadiumEditorView
{
    // ── Overlay / card brushes ────────────────────────────────────────────────

    private static readonly SolidColorBrush PolyTransparentIdle = new(Color.FromArgb(1, 0, 0, 0));
    private static readonly SolidColorBrush PolySelectedStroke = new(Color.FromRgb(56, 189, 248));
    private static readonly SolidColorBrush PolySelectedFill = new(Color.FromArgb(80, 2, 132, 199));
    private static readonly SolidColorBrush PolyHoverStroke = new(Color.FromRgb(56, 189, 248));
    private static readonly SolidColorBrush PolyHoverFill = new(Color.FromArgb(53, 56, 189, 248));
    private static readonly SolidColorBrush PolyBorderMainIdle = new(Color.FromRgb(56, 189, 248));
    private static readonly SolidColorBrush PolyBorderCornerIdle = new(Color.FromRgb(167, 139, 160));
    private static readonly SolidColorBrush CardIdleBorder = new(Color.FromRgb(42, 36, 77));
    private static readonly SolidColorBrush CardIdleBg = new(Color.FromRgb(22, 18, 44));
    private static readonly SolidColorBrush CardSelectedBorder = new(Color.FromRgb(56, 189, 248));
    private static readonly SolidColorBrush CardSelectedBg = new(Color.FromArgb(255, 36, 30, 74));
    private static readonly SolidColorBrush FeatureYesBrush = new(Color.FromRgb(74, 222, 128));
    private static readonly SolidColorBrush FeatureNoBrush = new(Color.FromRgb(100, 116, 139));

    // ── Stand layout tables ───────────────────────────────────────────────────

    private static readonly string[] Stand3DDisplayNames =
    {
        "0: North Stand (Touchline)",
        "1: NE Corner Stand",
        "2: West Stand (GoalLine)",
        "3: SE Corner Stand",
        "4: East Stand (Touchline)",
        "5: SW Corner Stand",
        "6: South Stand (GoalLine)",
        "7: NW Corner Stand"
    };

    /// <summary>
    /// Pairs line up by index with Stand3DDisplayNames. Touchline and goal-line spans are 0.19 wide
    /// and corners 0.06, chained end to start from 0.095 up to 1.095, so together they cover one
    /// full turn. Entry 2 runs past 1.0, crossing the wrap point.
    /// </summary>
    private static readonly (double, double)[] StandAngularBounds =
    {
        (0.655, 0.845),
        (0.845, 0.905),
        (0.905, 1.095),
        (0.095, 0.155),
        (0.155, 0.345),
        (0.345, 0.405),
        (0.405, 0.595),
        (0.595, 0.655)
    };

    // ── Memory write helpers ──────────────────────────────────────────────────

    private static void WriteU32FromText(string rawInput, int offset, MemoryReader mem, ulong stadiumPtr)
    {
        // Blank input leaves memory unchanged.
        if (string.IsNullOrWhiteSpace(rawInput)) return;
        // Commas and periods are stripped, so "45,000" and "45.000" both become 45000. Negative or
        // too-large values fail to parse, and nothing is written.
        if (uint.TryParse(rawInput.Replace(",", "").Replace(".", "").Trim(), out var value))
            mem.WriteU32((nint)((long)stadiumPtr + offset), value);
    }

    private static void WriteClampedByte(TextBox tb, int offset, byte min, byte max, MemoryReader mem, nint supporterBase)
    {
        // Text that is not a whole number from 0 to 255 fails the parse and skips the write.
        if (byte.TryParse(tb.Text.Trim(), out var value))
        {
            // For example, with a min of 1 and a max of 10, an entry of 50 is stored as 10.
            byte clamped = Math.Clamp(value, min, max);
            mem.WriteU8(supporterBase + offset, clamped);
        }
    }

    // ── Stand profile easing (cosine blend start → mid → end) ─────────────────

    private static (double Rim, double Out) InterpolateRimOut(
        double fA,
        double startRim, double myRim, double endRim,
        double startOut, double myOut, double endOut)
    {
        double rim, outer;
        // The first half of fA blends start toward the stand's own values, and the second half
        // blends them toward end.
        if (fA < 0.5)
        {
            double t = fA * 2.0;
            // At fA = 0.25, t = 0.5 and ease = 0.5, which gives the midpoint. The ease has zero
            // slope at both ends, so the two halves join at fA = 0.5 without a kink.
            double ease = 0.5 * (1.0 - Math.Cos(t * Math.PI));
            rim = startRim + (myRim - startRim) * ease;
            outer = startOut + (myOut - startOut) * ease;
        }
        else
        {
            // At exactly fA = 0.5 this branch runs with t = 0, so it returns myRim and myOut,
            // matching where the first half ends.
            double t = (fA - 0.5) * 2.0;
            double ease = 0.5 * (1.0 - Math.Cos(t * Math.PI));
            rim = myRim + (endRim - myRim) * ease;
            outer = myOut + (endOut - myOut) * ease;
        }
        return (rim, outer);
    }

    // ══════════════════════════════════════════════════════════════════════════
    // STAND 3D GENERATOR EXPORT / IMPORT
    // ══════════════════════════════════════════════════════════════════════════

    public sealed class Stand3DBuilderSpec
    {
        /// <summary>
        /// "0" gives 0 tiers, and "10" marks a kop wall counted as one tier. Other numbers parse as
        /// written, for example "3" gives 3, and text that is not a number falls back to 2.
        /// </summary>
        public int ActualTiers => TiersTag switch { "0" => 0, "10" => 1, _ => int.TryParse(TiersTag, out var n) ? n : 2 };
        public bool IsKopWall => TiersTag == "10";
        /// <summary>
        /// A stand with zero tiers never gets a roof, whatever RoofTag holds. Pillars also imply a
        /// roof.
        /// </summary>
        public bool HasRoof => ActualTiers > 0 && (RoofTag == "Covered" || RoofTag == "Pillars");
        public bool HasPillars => ActualTiers > 0 && RoofTag == "Pillars";

        public string TiersTag { get; set; } = "2";
        public string ShapeTag { get; set; } = "Curved";
        public string RoofTag { get; set; } = "Covered";
    }

    /// <summary>
    /// These are System.Text.Json data shapes. Properties that are missing on import keep their
    /// defaults, either null or 0.
    /// </summary>
    private sealed class FmStadiumPackageDto
    {
        public string? StadiumName { get; set; }
        public string? ClubName { get; set; }
        public uint Capacity { get; set; }

        public string? PresetTag { get; set; }
        public string? ExteriorTag { get; set; }
        public string? RoofMaterialTag { get; set; }
        public string? EraTag { get; set; }
        public string? CornersTag { get; set; }
        public string? RoofTag { get; set; }
        public bool IsMassiveEnd { get; set; }
        public string? SeatColorPrimary { get; set; }
        public string? SeatColorSecondary { get; set; }

        public List<Stand3DBuilderSpec>? StandSpecs { get; set; }
        public string? ExportDate { get; set; }
    }

    // ── GeneratorPanel backdrop ───────────────────────────────────────────────

    private void OnCompositionTargetRendering(object? sender, EventArgs e)
    {
        // The spin is skipped while the user drags the view, so the two do not fight over the yaw.
        if (GeneratorPanel is { Visibility: Visibility.Visible } && !_isDragging3D)
        {
            if (BtnCamAutoSpin?.IsChecked == true)
            {
                // The camera turns 0.4 degrees per rendered frame, so the speed follows the frame
                // rate: at 60 fps a full turn takes 15 seconds. The modulo keeps the yaw within
                // [0, 360).
                _camYawDeg = (_camYawDeg + 0.4) % 360.0;
                UpdateCamera3D();
            }
        }
    }
}
