/*
 * Builds the materials and outline geometry for the stadium's 3D view.
 * CreateHighResExteriorFacadeMaterial paints one of several facade patterns into a 512×256 bitmap
 * and passes it to CreateTextureMaterial, which layers it as diffuse, emissive and specular
 * material. GetBowlContourPoint traces a rounded superellipse bowl, and GetStandSectorPoint either
 * maps a stand onto that bowl or onto an eight-segment squared outline. RegisterStandModel freezes
 * each finished mesh into a model and, while _activeBuildingStandIdx holds 0–7, records which
 * stand the model belongs to in _modelToStandIndex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace FM26Studio.Views;

public partial class StadiumEditorView : UserControl
{
    /// <summary>
    /// Paints a facade pattern chosen by exteriorStyle into an off-screen bitmap, with primary and
    /// secondary as accent colours. Each branch may also change the emissive opacity and specular
    /// power. The brick, concrete and default branches keep 0.28 and 35.
    /// </summary>
    private static Material CreateHighResExteriorFacadeMaterial(string exteriorStyle, Color primary, Color secondary)
    {
        const int textureWidth = 512;
        const int textureHeight = 256;

        var drawing = new DrawingVisual();
        double emissiveOpacity = 0.28;
        double specularPower = 35.0;

        using (var dc = drawing.RenderOpen())
        {
            if (exteriorStyle is "ArchitecturalRibbing")
            {
                // Dark base with a lit band, vertical ribs and fine white lines
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(15, 23, 42)), null, new Rect(0, 0, textureWidth, textureHeight));
                var cyanDown = new SolidColorBrush(Color.FromArgb(220, 56, 189, 248));
                // Lit band covers 22%–60% of the height, i.e. about 56 to 154 px.
                dc.DrawRectangle(cyanDown, null, new Rect(0, textureHeight * 0.22, textureWidth, textureHeight * 0.38));
                var yellowBands = new SolidColorBrush(Color.FromArgb(170, 254, 240, 138));
                // 16 bands on a 32 px pitch, 20 px wide from a 6 px inset: band 0 spans 6–26 and
                // band 15 spans 486–506.
                for (int x = 0; x < 16; x++)
                    dc.DrawRectangle(yellowBands, null, new Rect(x * 32 + 6, textureHeight * 0.28, 20, textureHeight * 0.22));
                var primaryBottom = new SolidColorBrush(primary);
                dc.DrawRectangle(primaryBottom, null, new Rect(0, textureHeight * 0.60, textureWidth, textureHeight * 0.14));
                var steelBelow = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                for (int x = 0; x < 32; x++)
                    dc.DrawRectangle(steelBelow, null, new Rect(x * 16 + 2, textureHeight * 0.78, 12, textureHeight * 0.22));
                var whitePen = new Pen(new SolidColorBrush(Color.FromRgb(241, 245, 249)), 3.5);
                for (int x = 0; x <= 64; x++)
                    dc.DrawLine(whitePen, new Point(x * (textureWidth / 64.0), 0), new Point(x * (textureWidth / 64.0), textureHeight));

                emissiveOpacity = 0.42;
                specularPower = 65.0;
            }
            else if (exteriorStyle is "DiamondCushions" or "ApexDiamonds" or "AllianzDiamonds")
            {
                // Texture grid of dark background with colored diamonds (cushions / diamonds)
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(15, 23, 42)), null, new Rect(0, 0, textureWidth, textureHeight));
                int cols = 12;
                int rows = 6;
                // Both cells come out about 42.67 px (512/12 and 256/6), so the diamonds are
                // symmetric.
                double cellW = (double)textureWidth / cols;
                double cellH = (double)textureHeight / rows;
                
                var diamondPen = new Pen(new SolidColorBrush(Color.FromRgb(30, 41, 59)), 2.5);
                var primaryBrush = new SolidColorBrush(primary);
                var secondaryBrush = new SolidColorBrush(secondary);
                // The primary colour lightened by 55 per channel, clamped at 255 so the byte cast
                // cannot wrap.
                var darkBrush = new SolidColorBrush(Color.FromRgb((byte)Math.Min(255, primary.R + 55), (byte)Math.Min(255, primary.G + 55), (byte)Math.Min(255, primary.B + 55)));
                
                for (int r = 0; r < rows; r++)
                {
                    // Columns run from -1 to cols so that, in odd rows shifted half a cell, the
                    // partial diamonds at both edges are still drawn and the tile wraps without
                    // gaps.
                    for (int c = -1; c <= cols; c++)
                    {
                        double offsetX = (r % 2 == 0 ? 0 : 0.5);
                        double x = (c + offsetX) * cellW;
                        double y = (r + 0.5) * cellH;
                        var diamondGeo = new StreamGeometry();
                        using (var ctx = diamondGeo.Open())
                        {
                            // Half-extents of 0.48 of a cell leave a thin gap between neighbouring
                            // diamonds for the outline pen.
                            ctx.BeginFigure(new Point(x, y - cellH * 0.48), true, true);
                            ctx.LineTo(new Point(x + cellW * 0.48, y), true, false);
                            ctx.LineTo(new Point(x, y + cellH * 0.48), true, false);
                            ctx.LineTo(new Point(x - cellW * 0.48, y), true, false);
                        }
                        diamondGeo.Freeze();
                        // Rows 2 and 3, the middle band, use the secondary colour. Other cells
                        // alternate on (c + r) parity between the lightened and plain primary.
                        Brush fill = (r == 2 || r == 3) ? secondaryBrush : (((c + r) % 2 == 0) ? darkBrush : primaryBrush);
                        dc.DrawGeometry(fill, diamondPen, diamondGeo);
                    }
                }

                emissiveOpacity = 0.62;
                specularPower = 50.0;
            }
            else if (exteriorStyle is "HeritageBrick" or "OldTraffordBrick")
            {
                // Brick red base with a steel upper section and white beams
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(127, 29, 29)), null, new Rect(0, textureHeight * 0.45, textureWidth, textureHeight * 0.55));
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(15, 76, 92)), null, new Rect(0, 0, textureWidth, textureHeight * 0.45));
                var gusteel = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                for (int x = 0; x < 16; x++)
                    dc.DrawRectangle(gusteel, null, new Rect(x * 32 + 4, 18, 24, textureHeight * 0.32));
                var whiteIbeams = new SolidColorBrush(Color.FromRgb(248, 250, 252));
                // Nine beams on a 64 px pitch centred on each multiple of 64. The first (-4 to 4)
                // and last (508 to 516) are half clipped, so the seam matches when the texture
                // tiles.
                for (int i = 0; i <= 8; i++)
                    dc.DrawRectangle(whiteIbeams, null, new Rect(i * 64 - 4, 0, 8, textureHeight));
                // Primary stripe at about 107.5 px, drawn last so it sits over the brick and steel
                // boundary at about 115.2 px.
                dc.DrawRectangle(new SolidColorBrush(primary), null, new Rect(0, textureHeight * 0.42, textureWidth, 12));
            }
            else if (exteriorStyle is "MetallicRibbon" or "BernabeuMetal")
            {
                // Metallic ribbon panels with accent stripes
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(203, 213, 225)), null, new Rect(0, 0, textureWidth, textureHeight));
                var steelSilver = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                var metallicGold = new SolidColorBrush(primary);
                for (int i = 0; i < 10; i++)
                {
                    // Ten stripes on a 25.6 px pitch, each 11 px tall.
                    double y = i * (textureHeight / 10.0);
                    dc.DrawRectangle(steelSilver, null, new Rect(0, y, textureWidth, 11));
                    // True for i = 1, 4 and 7, placing a 4 px accent directly under those three
                    // stripes.
                    if (i % 3 == 1)
                    {
                        dc.DrawRectangle(metallicGold, null, new Rect(0, y + 11, textureWidth, 4));
                    }
                }

                emissiveOpacity = 0.38;
                specularPower = 75.0;
            }
            else if (exteriorStyle is "ConcreteBalconies" or "CampNouBalconies" or "SpiralTowers" or "SanSiroTowers")
            {
                // Industrial concrete cantilevers tower with yellow light bands
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(51, 65, 85)), null, new Rect(0, 0, textureWidth, textureHeight));
                var yellowLights = new SolidColorBrush(Color.FromRgb(253, 224, 71));
                for (int r = 0; r < 3; r++)
                {
                    // Three storeys of about 85.3 px each.
                    double yLvl = r * (textureHeight / 3.0);
                    for (int i = 0; i < 12; i++)
                    {
                        // Twelve lights per storey, each about 42.7 px cell minus a 6 px margin on
                        // both sides, so about 30.7 px wide.
                        dc.DrawRectangle(yellowLights, null, new Rect(i * (textureWidth / 12.0) + 6, yLvl + 22, textureWidth / 12.0 - 12, 24));
                    }
                    // Slab band drawn after the lights of its storey so it stays on top of them.
                    dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(203, 213, 225)), null, new Rect(0, yLvl, textureWidth, 16));
                }
                // Drawn after the loop so it overlays the top storey, just under its 16 px slab.
                dc.DrawRectangle(new SolidColorBrush(primary), null, new Rect(0, 16, textureWidth, 10));
            }
            else
            {
                // Default facade of vertical steel bars
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(51, 65, 85)), null, new Rect(0, 0, textureWidth, textureHeight));
                var steelBars = new SolidColorBrush(Color.FromRgb(71, 85, 105));
                int bars = 16;
                double barW = (double)textureWidth / bars;
                for (int b = 0; b < bars; b++)
                {
                    // Only even bars are drawn, each 85% of its 32 px slot (27.2 px), so the
                    // background shows between them.
                    if (b % 2 == 0)
                        dc.DrawRectangle(steelBars, null, new Rect(b * barW, 0, barW * 0.85, textureHeight));
                }
                // Horizontal friezes
                var white = new SolidColorBrush(Color.FromRgb(226, 232, 240));
                dc.DrawRectangle(white, null, new Rect(0, 0, textureWidth, 16));
                dc.DrawRectangle(white, null, new Rect(0, textureHeight * 0.36, textureWidth, 14));
                dc.DrawRectangle(white, null, new Rect(0, textureHeight * 0.70, textureWidth, 14));
                // Laser bands
                dc.DrawRectangle(new SolidColorBrush(primary), null, new Rect(0, 16, textureWidth, 10));
                dc.DrawRectangle(new SolidColorBrush(secondary), null, new Rect(0, 26, textureWidth, 6));
                // Vertical mullions
                for (int v = 0; v <= bars; v += 2)
                    dc.DrawRectangle(white, null, new Rect(v * barW - 3, 0, 6, textureHeight));
            }
        }

        // At 96 DPI one drawing unit is one pixel, so the 512×256 coordinates above map directly
        // onto the bitmap.
        var renderTarget = new RenderTargetBitmap(textureWidth, textureHeight, 96, 96, PixelFormats.Pbgra32);
        renderTarget.Render(drawing);
        // Freezing makes the bitmap read-only so the brushes built from it can share it.
        renderTarget.Freeze();

        return CreateTextureMaterial(renderTarget, emissiveOpacity, specularPower);
    }

    /// <summary>
    /// Stacks up to three layers: the bitmap as diffuse, the same bitmap as a faded emissive glow,
    /// and a faint white specular highlight.
    /// </summary>
    private static MaterialGroup CreateTextureMaterial(BitmapSource bmp, double emissiveOpacity, double specularPower)
    {
        var group = new MaterialGroup();
        // An absolute 1×1 viewport with tiling makes one image span texture coordinates 0–1 and
        // repeat beyond them, so meshes can use coordinates above 1 to tile the facade.
        var diffuseBrush = new ImageBrush(bmp)
        {
            ViewportUnits = BrushMappingMode.Absolute,
            Viewport = new Rect(0, 0, 1, 1),
            TileMode = TileMode.Tile
        };
        diffuseBrush.Freeze();
        group.Children.Add(new DiffuseMaterial(diffuseBrush));

        // Opacities of 0.01 or less add no emissive layer at all.
        if (emissiveOpacity > 0.01)
        {
            var emissiveBrush = new ImageBrush(bmp)
            {
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, 1, 1),
                TileMode = TileMode.Tile,
                Opacity = emissiveOpacity
            };
            emissiveBrush.Freeze();
            group.Children.Add(new EmissiveMaterial(emissiveBrush));
        }

        if (specularPower > 0)
        {
            // White at alpha 55 keeps the highlight subtle. specularPower sets its sharpness.
            group.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromArgb(55, 255, 255, 255)), specularPower));
        }

        group.Freeze();
        return group;
    }

    /// <summary>
    /// Maps a fraction of a full turn to a point on a superellipse bowl and its unit outward normal
    /// in the XZ plane. radialDist grows the long semi-axis by 1.05 and the short one by 1.00 per
    /// unit.
    /// </summary>
    private static (double x, double z, double nx, double nz) GetBowlContourPoint(double uAngle, double radialDist)
    {
        // Only the fractional part counts, so 1.25 and 0.25 both give theta = π/2.
        double frac = uAngle - Math.Floor(uAngle);
        double theta = frac * 2.0 * Math.PI;
        double cosT = Math.Cos(theta);
        double sinT = Math.Sin(theta);
        
        // Superellipse exponent of the bowl
        const double nExp = 6.2;
        // Clamping keeps the Pow bases positive and non-zero at the axes.
        double absC = Math.Max(1e-6, Math.Abs(cosT));
        double absS = Math.Max(1e-6, Math.Abs(sinT));
        
        double aRadius = 64.0 + radialDist * 1.05;
        double bRadius = 44.0 + radialDist * 1.00;
        
        // Worked example with radialDist 0 (a = 64, b = 44) at 45°: 0.7071^(2/6.2) ≈ 0.894, giving
        // x ≈ 57.2 and z ≈ 39.3. At theta 0 the point is (64, 0).
        double x = Math.Sign(cosT) * aRadius * Math.Pow(absC, 2.0 / nExp);
        double z = Math.Sign(sinT) * bRadius * Math.Pow(absS, 2.0 / nExp);
        
        // Outward normal
        double dx_dtheta = Math.Sign(cosT) * Math.Pow(absC, 2.0 * (nExp - 1.0) / nExp) / aRadius;
        double dz_dtheta = Math.Sign(sinT) * Math.Pow(absS, 2.0 * (nExp - 1.0) / nExp) / bRadius;
        
        double nx = dx_dtheta;
        double nz = dz_dtheta;
        
        double mag = Math.Sqrt(nx * nx + nz * nz);
        // Below 1e-6 the vector is returned unnormalised.
        if (mag > 1e-6)
        {
            nx /= mag;
            nz /= mag;
        }
        return (x, z, nx, nz);
    }

    /// <summary>
    /// Returns a point and outward normal a fraction fAlong along stand standIdx at radialDist.
    /// Outside squared mode it interpolates within the stand's entry in StandAngularBounds on the
    /// bowl contour.
    /// </summary>
    private static (double X, double Z, double Nx, double Nz) GetStandSectorPoint(int standIdx, double fAlong, double radialDist, bool squaredMode)
    {
        if (!squaredMode)
        {
            var (lo, hi) = StandAngularBounds[standIdx];
            double uAngle = lo + (hi - lo) * fAlong;
            return GetBowlContourPoint(uAngle, radialDist);
        }

        // Squared-mode half extents at radialDist 0: sides ±44 in X at z = ±43, ends at x = ±63.5
        // spanning z = ±25. Stands 0–7 run around the loop, each ending where the next begins,
        // e.g. stand 1 goes from (44, −43) to (63.5, −25), which is where stand 2 starts.
        double halfL = 44.0 + radialDist * 0.50;
        double halfS = 43.0 + radialDist * 1.00;
        double goalline = 63.5 + radialDist * 1.05;
        double cornerS = 25.0 + radialDist * 0.50;
        // Corner bulge is zero at both ends and 4.5 at fAlong 0.5, so corners bow outward along
        // their diagonal normal without breaking the joins.
        double cornerDiag = 4.5 * Math.Sin(fAlong * Math.PI);

        switch (standIdx)
        {
            case 0: // Side (-Z)
            {
                double x = -halfL + (2.0 * halfL) * fAlong;
                double z = -halfS;
                return (x, z, 0, -1);
            }
            case 1: // Corner (+X/-Z)
            {
                double x = halfL + (goalline - halfL) * fAlong + cornerDiag * 0.70710678;
                double z = -halfS + (halfS - cornerS) * fAlong - cornerDiag * 0.70710678;
                return (x, z, 0.70710678, -0.70710678);
            }
            case 2: // End (+X)
            {
                double x = goalline;
                double z = -cornerS + (2.0 * cornerS) * fAlong;
                return (x, z, 1, 0);
            }
            case 3: // Corner (+X/+Z)
            {
                double x = goalline + (halfL - goalline) * fAlong + cornerDiag * 0.70710678;
                double z = cornerS + (halfS - cornerS) * fAlong + cornerDiag * 0.70710678;
                return (x, z, 0.70710678, 0.70710678);
            }
            case 4: // Side (+Z)
            {
                double x = halfL - (2.0 * halfL) * fAlong;
                double z = halfS;
                return (x, z, 0, 1);
            }
            case 5: // Corner (-X/+Z)
            {
                double x = -halfL + (-goalline - -halfL) * fAlong - cornerDiag * 0.70710678;
                double z = halfS + (cornerS - halfS) * fAlong + cornerDiag * 0.70710678;
                return (x, z, -0.70710678, 0.70710678);
            }
            case 6: // End (-X)
            {
                double x = -goalline;
                double z = cornerS - (2.0 * cornerS) * fAlong;
                return (x, z, -1, 0);
            }
            case 7: // Corner (-X/-Z)
            {
                double x = -goalline + (-halfL - -goalline) * fAlong - cornerDiag * 0.70710678;
                double z = -cornerS + (-halfS - -cornerS) * fAlong - cornerDiag * 0.70710678;
                return (x, z, -0.70710678, -0.70710678);
            }
            // Any index outside 0–7 gives the origin with a +Z normal.
            default: return (0, 0, 0, 1);
        }
    }

    /// <summary>
    /// Freezes the mesh and model, so neither can be edited after this call. Using the same
    /// material on the back faces keeps the stand visible from either side.
    /// </summary>
    private void RegisterStandModel(Model3DGroup group, MeshGeometry3D mesh, Material material)
    {
        mesh.Freeze();
        var gm = new GeometryModel3D(mesh, material) { BackMaterial = material };
        gm.Freeze();
        // Models added while the index is outside 0–7 are still drawn but get no stand mapping.
        if (_activeBuildingStandIdx >= 0 && _activeBuildingStandIdx < 8)
        {
            _modelToStandIndex[gm] = _activeBuildingStandIdx;
        }
        group.Children.Add(gm);
    }
}
