/*
 * Paints procedural textures in code and turns each into a WPF 3D material. Every method draws 2D
 * shapes into a DrawingVisual, renders it into a RenderTargetBitmap, freezes it, and passes the
 * bitmap with two numeric settings to CreateTextureMaterial. The plaza texture has no inputs, so
 * it is built once and kept in the static _cachedPlazaMaterial for all later calls and all view
 * instances. The seating, fascia and roof textures depend on the caller's colours or style string,
 * so each call builds a new bitmap and material.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace FM26Studio.Views
{
    public partial class StadiumEditorView : UserControl
    {
        /// <summary>
        /// Returns the cached material when one exists, so the 1024×1024 image and its thousands of
        /// draw calls only run on the first call. Layers are painted back to front: asphalt, track
        /// rings, banners, grass, pavilions, tribune ellipse, fans, then signs. Each later shape
        /// covers whatever it overlaps.
        /// </summary>
        private static System.Windows.Media.Media3D.Material CreateHighResPlazaMaterial()
        {
            // The check and the later assignment are not locked, so two threads that reach this
            // point together could each build a material; the last one to finish is the one
            // stored.
            if (_cachedPlazaMaterial != null)
                return _cachedPlazaMaterial;

            // Every position below is a fraction of this size or a pixel offset from one. Changing
            // it rescales the ellipses but not the fixed-pixel rectangles and dots.
            int size = 1024;
            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                // 1. Jet Black Base Asphalt
                context.DrawRectangle(new SolidColorBrush(Color.FromRgb(11, 17, 27)), null, new System.Windows.Rect(0, 0, size, size));

                // 2. Elegant Geometric Oval Racing Track & Center Concrete Plaza
                var trackPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(30, 41, 59)), 36.0);
                // The dashed ring uses the same centre and radii as the 36-pixel track ring, so it
                // lies along the middle of that wide band.
                var dashedPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(71, 85, 105)), 2.0);
                dashedPen.DashStyle = System.Windows.Media.DashStyles.Dash;
                
                // World Cup Gold Finish Lines
                var goldPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(234, 179, 8)), 2.0);

                // Main Track Border
                context.DrawEllipse(null, trackPen, new Point(size * 0.5, size * 0.5), size * 0.46, size * 0.44);
                // Drawn after the track ring so the dashes stay visible on top of it.
                context.DrawEllipse(null, dashedPen, new Point(size * 0.5, size * 0.5), size * 0.46, size * 0.44);
                // The two gold rings sit just outside (0.475/0.455) and just inside (0.445/0.425)
                // the track ring's 0.46/0.44 radii, framing its edges.
                context.DrawEllipse(null, goldPen, new Point(size * 0.5, size * 0.5), size * 0.475, size * 0.455);
                context.DrawEllipse(null, goldPen, new Point(size * 0.5, size * 0.5), size * 0.445, size * 0.425);

                // 3. World Cup Marketing Banners Orbiting the Track (Enhanced FIFA Colors)
                Color[] fifaColors = new Color[]
                {
                    Color.FromRgb(248, 250, 252), // Clean White
                    Color.FromRgb(239, 68, 68),   // Crimson Red
                    Color.FromRgb(59, 130, 246),  // Vibrant Blue
                    Color.FromRgb(148, 163, 184), // Silver Slate
                    Color.FromRgb(15, 23, 42)     // Dark Navy
                };

                // 32 steps of π/16 make exactly one full turn, one banner every 11.25 degrees.
                for (int i = 0; i < 32; i++)
                {
                    double angle = i * (Math.PI / 16.0);
                    // Even banners sit on a slightly larger radius than odd ones, so neighbours
                    // are staggered in and out.
                    double rx = (i % 2 == 0) ? 0.467 : 0.453;
                    // ry equals rx, and the 0.95 factor in the y formula below squashes the circle
                    // into an ellipse.
                    double ry = (i % 2 == 0) ? 0.467 : 0.453;
                    // For i = 0: angle 0, bx = 512 + 1 × 1024 × 0.467 ≈ 990.2, and by = 512, the
                    // right-hand edge of the ring.
                    double bx = size * 0.5 + Math.Cos(angle) * (size * rx);
                    double by = size * 0.5 + Math.Sin(angle) * (size * ry * 0.95);

                    // Colours cycle through the five entries, so banner i and banner i + 5 share a
                    // colour.
                    var banner = new SolidColorBrush(fifaColors[i % fifaColors.Length]);
                    // Fixed size rectangles representing FIFA World Cup gate banners
                    context.DrawRectangle(banner, null, new System.Windows.Rect(bx - 3, by - 2, 7, 4));
                }

                // 4. Elite Jade Green Center Field Sports Grass Turf
                var grassBrush = new SolidColorBrush(Color.FromRgb(20, 83, 45));
                // This grass ellipse (0.43/0.41) lies just inside the inner gold ring
                // (0.445/0.425), so the track stays visible around it.
                context.DrawEllipse(grassBrush, null, new Point(size * 0.5, size * 0.5), size * 0.43, size * 0.41);

                // Premium Grass Texture Stripes (Alternating Lime and Emerald mowing lines)
                var limeGrass = new SolidColorBrush(Color.FromRgb(21, 128, 61));
                // The alpha of 90 makes the shadow dots semi-transparent, so they darken the turf
                // instead of replacing it.
                var shadowGrass = new SolidColorBrush(Color.FromArgb(90, 5, 46, 22));

                // 48 steps of π/24 (7.5 degrees each) make one full ring of dots along the grass
                // edge.
                for (int i = 0; i < 48; i++)
                {
                    double angle = i * (Math.PI / 24.0);
                    double bx = size * 0.5 + Math.Cos(angle) * (size * 0.415);
                    double by = size * 0.5 + Math.Sin(angle) * (size * 0.395);
                    
                    // Alternating light/dark grass stripe pattern to simulate mowing texture
                    context.DrawEllipse(shadowGrass, null, new Point(bx + 2, by + 2), 6.5, 6.5);
                    // The lime dot goes on after its shadow, and the shadow is offset 2 px down
                    // and right with a 0.5 px larger radius, so a dark rim shows on one side.
                    context.DrawEllipse(limeGrass, null, new Point(bx, by), 6.0, 6.0);
                }

                // 5. Stacked VIP Hospitality Pavilion & Spotted Cars (Enhanced with dynamic shared structures)
                var hospBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59));
                // One pen and brush are shared by all four pavilion outlines.
                var hospPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(100, 116, 139)), 1.5);

                // Define pavilion boundaries with clean flat global side (Bottom: High positive Y)
                var pavilionLots = new Point[]
                {
                    new Point(size * 0.18, size * 0.18),  // Top-Left
                    new Point(size * 0.82, size * 0.18),  // Top-Right
                    new Point(size * 0.18, size * 0.82),  // Bottom-Left
                    new Point(size * 0.82, size * 0.82)   // Bottom-Right
                };

                // Each lot is the centre of a 120×90 rounded block. Lots sit at 0.18 and 0.82 of
                // the size, about 184 and 840 px, in the corners outside the track.
                foreach (var lot in pavilionLots)
                {
                    // Shared Pavilion Dark Scaffolding Array
                    context.DrawRoundedRectangle(hospBrush, hospPen, new System.Windows.Rect(lot.X - 60, lot.Y - 45, 120, 90), 8, 8);

                    // Draw 4 stacked levels of cars
                    for (int level = 0; level < 4; level++)
                    {
                        // Levels start 35 px above the centre and step down 22 px. Level 3 starts
                        // at lot.Y + 31, inside the seat strips drawn later, which then paint over
                        // those cars where they overlap.
                        double availY = lot.Y - 35 + (level * 22);
                        // Columns step 13 px from lot.X − 52. The last car spans lot.X + 39 to +
                        // 49, inside the block's right edge at lot.X + 60.
                        for (int col = 0; col < 8; col++)
                        {
                            // The skip rule removes columns 0 and 7 on level 0, then column 6, 5
                            // and 4 on levels 1 to 3. That leaves 27 of 32 cars per lot, in a
                            // diagonal gap.
                            double carX = lot.X - 52 + (col * 13);
                            // Skip some parking spots to show empty capacity slots
                            if ((col + level) % 7 == 0) continue;

                            // Index level × 8 + col runs 0 to 31, wrapped to the five colours.
                            // Level 1, column 2 gives 10 % 5 = 0, the first colour.
                            var carColor = fifaColors[(level * 8 + col) % fifaColors.Length];
                            // A new brush is created for every car even though only five colours
                            // exist.
                            var carBrush = new SolidColorBrush(carColor);
                            
                            // Drawing modern vista sedans aligned downward (Glass side facing track)
                            context.DrawRectangle(carBrush, null, new System.Windows.Rect(carX, availY, 10, 6));
                        }
                    }

                    // Spectator Seating Tiers facing inward (Bottom: High positive Y)
                    var seatBrush = new SolidColorBrush(Color.FromRgb(226, 232, 240));
                    // Three 24 px strips start 30 px apart (−45, −15, +15), leaving 6 px gaps,
                    // along the block's lower part at lot.Y + 28.
                    context.DrawRectangle(seatBrush, null, new System.Windows.Rect(lot.X - 45, lot.Y + 28, 24, 8));
                    context.DrawRectangle(seatBrush, null, new System.Windows.Rect(lot.X - 15, lot.Y + 28, 24, 8));
                    context.DrawRectangle(seatBrush, null, new System.Windows.Rect(lot.X + 15, lot.Y + 28, 24, 8));
                }

                // 6. Spectator Tribune Boxes (Vista Grandstands seating area)
                var tribuneBrush = new SolidColorBrush(Color.FromRgb(203, 213, 225));
                // The filled tribune ellipse covers the grass's inner area. Only the ring of grass
                // between 0.36/0.33 and 0.43/0.41 stays visible.
                var tribunePen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(148, 163, 184)), 4.0);
                // Drawn before the seat rows and fans so those appear on top of the tribune fill.
                context.DrawEllipse(tribuneBrush, tribunePen, new Point(size * 0.5, size * 0.5), size * 0.36, size * 0.33);

                // Internal curved seat rows
                var seatLinesPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(90, 100, 116, 139)), 1.8);
                // Rows r = 1 to 5 grow both radii by 0.026 each step: from 0.246/0.226 out to
                // 0.35/0.33, the last touching the tribune's 0.36/0.33 edge.
                for (int r = 1; r <= 5; r++)
                {
                    // Rows are outlines only (null brush), so the tribune fill shows between them.
                    context.DrawEllipse(null, seatLinesPen, new Point(size * 0.5, size * 0.5), size * (0.22 + r * 0.026), size * (0.20 + r * 0.026));
                }
                // Vertical dividers for tribunes
                for (int i = 0; i < 36; i++)
                {
                    // 36 steps of π/18 put one divider every 10 degrees around a full turn.
                    double angle = i * (Math.PI / 18.0);
                    // Each divider runs from an inner point on a 0.22/0.20 ellipse to an outer
                    // point on a 0.355/0.325 ellipse, across all five seat rows.
                    context.DrawLine(seatLinesPen, new Point(size * 0.5 + Math.Cos(angle) * size * 0.22, size * 0.5 + Math.Sin(angle) * size * 0.20), new Point(size * 0.5 + Math.Cos(angle) * size * 0.355, size * 0.5 + Math.Sin(angle) * size * 0.325));
                }

                // 7. Fanatical sports fans crowd confetti dots
                Color[] seatFanColors = new Color[]
                {
                    Color.FromRgb(239, 68, 68),  // Passionate Red
                    Color.FromRgb(59, 130, 246), // Joyful Blue
                    Color.FromRgb(248, 250, 252), // Snow White
                    Color.FromRgb(15, 23, 42),   // Navy Navy
                    Color.FromRgb(202, 138, 4)   // Sunny Gold
                };

                // The fixed seed makes the fan layout the same every time the texture is built.
                // The three random calls per dot must stay in this order, or every later dot
                // moves.
                var seedRnd = new System.Random(42);
                // 900 dots of radius 1.6 px are scattered over the tribune area.
                for (int i = 0; i < 900; i++)
                {
                    double angle = seedRnd.NextDouble() * Math.PI * 2.0;
                    // scaleX falls in [0.23, 0.35), so dots land between the inner divider radius
                    // and the tribune edge. The y radius is 0.92 of it, keeping the ellipse shape.
                    double scaleX = 0.23 + seedRnd.NextDouble() * 0.12;
                    double bx = size * 0.5 + Math.Cos(angle) * (size * scaleX);
                    double by = size * 0.5 + Math.Sin(angle) * (size * scaleX * 0.92);

                    // Next(length) returns 0 to 4, so each of the five fan colours can be picked.
                    var fanBrush = new SolidColorBrush(seatFanColors[seedRnd.Next(seatFanColors.Length)]);
                    context.DrawEllipse(fanBrush, null, new Point(bx, by), 1.6, 1.6);
                }

                // 8. World Cup Brand VIP Track Marketing Banners
                for (int i = 0; i < 6; i++)
                {
                    // Six signs 60 degrees apart, rotated by 0.25 rad so none sits exactly on the
                    // horizontal axis.
                    double angle = i * (Math.PI / 3.0) + 0.25;
                    double bx = size * 0.5 + Math.Cos(angle) * (size * 0.32);
                    // bz is used as the vertical image coordinate, like by elsewhere in this
                    // method.
                    double bz = size * 0.5 + Math.Sin(angle) * (size * 0.29);

                    // High-visibility World Cup branding sign placards
                    var poleBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68));
                    // Each 20×12 red placard is centred on (bx, bz). The 4 px yellow strip below
                    // starts at its bottom edge, bz + 6.
                    context.DrawRectangle(poleBrush, null, new System.Windows.Rect(bx - 10, bz - 6, 20, 12));
                    // Classic multi-color lettering strips
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(254, 240, 138)), null, new System.Windows.Rect(bx - 10, bz + 6, 20, 4));
                    
                    // Drawing bright stadium floodlight nodes above signs
                    for (int l = -1; l <= 1; l++)
                    {
                        // Three lights at x offsets −10, 0 and +10, 14 px above the sign centre.
                        // That places them just above the placard's top edge at bz − 6.
                        context.DrawEllipse(new SolidColorBrush(Color.FromRgb(56, 189, 248)), null, new Point(bx + l * 10, bz - 14), 4.5, 4.5);
                    }
                }
            }

            // 96 DPI makes one drawing unit equal one pixel, so the 1024-unit drawing fills the
            // 1024-pixel bitmap exactly. Pbgra32 is the pixel format WPF's RenderTargetBitmap
            // accepts for rendering.
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            // Freezing makes the bitmap read-only, so the cached material built from it can be
            // reused without the image changing.
            rtb.Freeze();

            _cachedPlazaMaterial = CreateTextureMaterial(rtb, 0.22, 12.0);
            return _cachedPlazaMaterial;
        }

        /// <summary>
        /// Builds a 1024×384 seat-tier texture of 30 horizontal rows tinted from primary, with
        /// aisle rows in secondary. baysCount vertical steel legs carry one seat marker each.
        /// </summary>
        private static System.Windows.Media.Media3D.Material CreateHighResSeatingMaterial(System.Windows.Media.Color primary, System.Windows.Media.Color secondary, int baysCount = 4)
        {
            int width = 1024;
            int height = 384;
            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                context.DrawRectangle(new SolidColorBrush(Color.FromRgb(30, 41, 59)), null, new System.Windows.Rect(0, 0, width, height));
                
                // 384 / 30 gives rowHeight = 12.8 px.
                int rows = 30;
                double rowHeight = (double)height / rows;
                
                // Adds 28 to each channel and clamps at 255 before casting to byte, so bright
                // colours saturate instead of wrapping. R = 240 becomes min(255, 268) = 255.
                var p1 = System.Windows.Media.Color.FromRgb((byte)System.Math.Min(255, primary.R + 28), (byte)System.Math.Min(255, primary.G + 28), (byte)System.Math.Min(255, primary.B + 28));
                var alternateBrush = new SolidColorBrush(primary);
                var lightBrush = new SolidColorBrush(p1);
                var aisleBrush = new SolidColorBrush(secondary);
                var shadowBrush = new SolidColorBrush(Color.FromArgb(135, 10, 15, 28));
                
                for (int r = 0; r < rows; r++)
                {
                    double y = r * rowHeight;
                    // Rows 0–2, 13–15 and 29 use the aisle colour (seven rows). Other rows
                    // alternate: even rows use primary, odd rows the lighter p1.
                    var rowBrush = (r <= 2 || (r >= 13 && r <= 15) || r == rows - 1) ? aisleBrush : ((r % 2 == 0) ? alternateBrush : lightBrush);
                    // Each row fills its top 76 percent (9.728 px) with colour and the remaining
                    // 24 percent (3.072 px) with the shadow band below.
                    context.DrawRectangle(rowBrush, null, new System.Windows.Rect(0, y, width, rowHeight * 0.76));
                    context.DrawRectangle(shadowBrush, null, new System.Windows.Rect(0, y + rowHeight * 0.76, width, rowHeight * 0.24));
                }
                
                var seatLinePen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(75, 15, 23, 42)), 1.2);
                // 128 columns give colWidth = 8 px. The line at c = 0 lies on the left edge; there
                // is none on the right edge.
                int cols = 128;
                double colWidth = (double)width / cols;
                for (int c = 0; c < cols; c++)
                {
                    context.DrawLine(seatLinePen, new System.Windows.Point(c * colWidth, 0), new System.Windows.Point(c * colWidth, height));
                }
                
                var legBrush = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                var steelPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(250, 204, 21)), 1.5);
                var seatWhiteBrush = new SolidColorBrush(Color.FromRgb(203, 213, 225));
                var seatDarkBrush = new SolidColorBrush(Color.FromRgb(9, 13, 22));
                
                // With the default 4 bays, bayWidth is 256 px. A baysCount of zero gives an
                // infinite double here without an exception, and the loop below then draws
                // nothing.
                double bayWidth = (double)width / baysCount;
                double structureThickness = 18;
                
                for (int i = 0; i < baysCount; i++)
                {
                    double xBay = i * bayWidth;
                    context.DrawRectangle(legBrush, null, new System.Windows.Rect(xBay, 0, structureThickness, height));
                    
                    // r steps by 2, so with 30 rows the yellow ties sit on rows 0, 2, …, 28:
                    // fifteen per leg.
                    for (int r = 0; r < rows; r += 2)
                    {
                        // Ties are inset 2 px on each side of the 18 px leg.
                        context.DrawLine(steelPen, new System.Windows.Point(xBay + 2, r * rowHeight), new System.Windows.Point(xBay + structureThickness - 2, r * rowHeight));
                    }
                    
                    // For bay 0 of 4: sx = 0 + 256 × 0.52 − 18 = 115.12. sy is 0.56 × 384 =
                    // 215.04.
                    double sx = xBay + bayWidth * 0.52 - 18;
                    double sy = height * 0.56;
                    // The 36×48 light frame starts 3 px up and left of the 30×44 dark panel drawn
                    // over it, leaving a 3 px border on three sides and 1 px at the bottom.
                    context.DrawRectangle(seatWhiteBrush, null, new System.Windows.Rect(sx - 3, sy - 3, 36, 48));
                    context.DrawRectangle(seatDarkBrush, null, new System.Windows.Rect(sx, sy, 30, 44));
                }
                
                // The top cap and bottom strip are drawn last, so they sit over the rows, column
                // lines and legs.
                context.DrawRectangle(legBrush, null, new System.Windows.Rect(0, 0, width, 10));
                context.DrawRectangle(new SolidColorBrush(Color.FromRgb(226, 232, 240)), null, new System.Windows.Rect(0, height - 8, width, 8));
            }

            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            rtb.Freeze();

            return CreateTextureMaterial(rtb, 0.26, 18.0);
        }

        /// <summary>
        /// Builds a 512×96 fascia strip: a row of lit panels above two bands in the caller's
        /// secondary then primary colours.
        /// </summary>
        private static System.Windows.Media.Media3D.Material CreateHighResVipFasciaMaterial(System.Windows.Media.Color primary, System.Windows.Media.Color secondary)
        {
            int width = 512;
            int height = 96;
            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                context.DrawRectangle(new SolidColorBrush(Color.FromRgb(15, 23, 42)), null, new System.Windows.Rect(0, 0, width, height));
                
                var blkBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                var ylwBrush = new SolidColorBrush(Color.FromRgb(253, 224, 71));
                int blocks = 16;
                // 512 / 16 gives blockWidth = 32 px.
                double blockWidth = (double)width / blocks;
                
                for (int i = 0; i < blocks; i++)
                {
                    // Each panel is inset 4 px per side, so it is 24 px wide, at y 14 to 50.
                    // Indices 0, 3, …, 15 are yellow: six of the sixteen.
                    context.DrawRectangle((i % 3 == 0) ? ylwBrush : blkBrush, null, new System.Windows.Rect(i * blockWidth + 4, 14, blockWidth - 8, 36));
                }
                
                // The secondary band covers y 64 to 82. The primary band below it covers y 82 to
                // 96, so the two meet with no gap.
                context.DrawRectangle(new SolidColorBrush(secondary), null, new System.Windows.Rect(0, height - 32, width, 18));
                context.DrawRectangle(new SolidColorBrush(primary), null, new System.Windows.Rect(0, height - 14, width, 14));
            }

            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            rtb.Freeze();

            return CreateTextureMaterial(rtb, 0.55, 40.0);
        }

        /// <summary>
        /// Paints one of four roof looks picked by exact, case-sensitive string match. Each look
        /// also sets the opacity and specularPower passed on with the bitmap. Any other string,
        /// including null, takes the final branch with the defaults of 0.32 and 35.
        /// </summary>
        private static System.Windows.Media.Media3D.Material CreateHighResRoofMaterial(string roofMatStyle)
        {
            int width = 512;
            int height = 256;
            var drawingVisual = new System.Windows.Media.DrawingVisual();
            // These defaults are kept only by the final branch; each named style overwrites both.
            double opacity = 0.32;
            double specularPower = 35.0;
            using (var context = drawingVisual.RenderOpen())
            {
                if (roofMatStyle == "PanoramaGlass")
                {
                    // The two bands split at 65 percent of the height, y ≈ 166.4 px.
                    context.DrawRectangle(new SolidColorBrush(Color.FromArgb(210, 56, 189, 248)), null, new System.Windows.Rect(0, 0, width, height * 0.65));
                    context.DrawRectangle(new SolidColorBrush(Color.FromArgb(225, 125, 211, 252)), null, new System.Windows.Rect(0, height * 0.65, width, height * 0.35));
                    var structBrush = new SolidColorBrush(Color.FromArgb(65, 255, 255, 255));
                    for (int s = 0; s < 8; s++)
                    {
                        // Eight translucent struts, each 32 px wide, start 6 px into every 64 px
                        // slot.
                        context.DrawRectangle(structBrush, null, new System.Windows.Rect(s * (width / 8.0) + 6, 0, width / 16.0, height));
                    }
                    opacity = 0.48;
                    specularPower = 70.0;
                }
                else if (roofMatStyle == "MetalTruss")
                {
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(148, 163, 184)), null, new System.Windows.Rect(0, 0, width, height * 0.82));
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(100, 116, 139)), null, new System.Windows.Rect(0, height * 0.82, width, height * 0.18));
                    var beamPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(71, 85, 105)), 2.0);
                    // 64 lines spaced 8 px apart. The first is on the left edge; none is on the
                    // right edge.
                    for (int b = 0; b < 64; b++)
                    {
                        context.DrawLine(beamPen, new Point(b * (width / 64.0), 0), new Point(b * (width / 64.0), height));
                    }
                    opacity = 0.22;
                    specularPower = 45.0;
                }
                else if (roofMatStyle == "Polycarbonate")
                {
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(203, 213, 225)), null, new System.Windows.Rect(0, 0, width, height * 0.35));
                    context.DrawRectangle(new SolidColorBrush(Color.FromArgb(220, 186, 230, 253)), null, new System.Windows.Rect(0, height * 0.35, width, height * 0.65));
                    opacity = 0.40;
                    specularPower = 50.0;
                }
                else
                {
                    // The default look is a light upper 70 percent over a translucent blue lower
                    // 30 percent.
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(248, 250, 252)), null, new System.Windows.Rect(0, 0, width, height * 0.70));
                    context.DrawRectangle(new SolidColorBrush(Color.FromArgb(205, 125, 211, 252)), null, new System.Windows.Rect(0, height * 0.70, width, height * 0.30));
                }
                
                // This grid is drawn for every style, over whatever background the branch painted.
                var regPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(135, 51, 65, 85)), 2.4);
                int vCells = 16;
                double cellWidth = (double)width / vCells;
                for (int c = 0; c <= vCells; c++)
                {
                    context.DrawLine(regPen, new Point(c * cellWidth, 0), new Point(c * cellWidth, height));
                }
                // Six horizontal lines at multiples of 256 / 7 ≈ 36.57 px. They split the height
                // into seven bands and leave the top and bottom edges without lines.
                for (int h = 1; h <= 6; h++)
                {
                    context.DrawLine(regPen, new Point(0, h * (height / 7.0)), new Point(width, h * (height / 7.0)));
                }
            }

            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            rtb.Freeze();

            // Unlike the plaza material, nothing is cached, so each call returns a new material
            // built from a new bitmap.
            return CreateTextureMaterial(rtb, opacity, specularPower);
        }
    }
}
