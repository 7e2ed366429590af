/*
 * Rebuilds the 3D stadium scene inside StadiumModelGroup3D from the per-sector specs in
 * _stand3DSpecs. It first removes the old geometry, then lays down the plaza, pitch, goals, corner
 * flags and hoardings, and then walks the eight sectors around the pitch. In each sector it stacks
 * tiers outward and upward, adds facade and roof pieces chosen by style strings, and can finish
 * with dome truss arcs. Sector geometry comes from AddStandSectorSweep and AddStandCushionFacade,
 * which sample GetStandSectorPoint over a grid of angular fraction and distance and pass each mesh
 * to RegisterStandModel. While a sector is being built, _activeBuildingStandIdx holds its index;
 * it is -1 before and after the loop.
 */
namespace FM26Studio.Views;

using System;
using System.Windows;
using System.Windows.Controls;

public partial class StadiumEditorView : UserControl
{
    /// <summary>
    /// Tier depth and height scale with totalCap, and the style strings pick the facade, roof
    /// material and dome. Sectors are indexed 0–7, and odd indexes get the lighter corner
    /// treatment.
    /// </summary>
    private void BuildHighDetail3DStadium(uint totalCap, int maxTierCount, string era, string cornerMode, string roofMode, string exteriorStyle, string roofMatStyle)
    {
        // Without the target group there is nothing to rebuild, so the method returns before
        // touching any state.
        if (StadiumModelGroup3D == null) return;

        // The specs must exist before the projection pass and the sector loop index _stand3DSpecs
        // from 0 to 7.
        EnsureStand3DSpecsInitialized();
        // The model-to-stand map is emptied because every stand model is recreated below.
        _modelToStandIndex.Clear();
        _activeBuildingStandIdx = -1;

        // Clear dynamic stadium models
        for (int i = StadiumModelGroup3D.Children.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt never shifts a child that has not been visited
            // yet. Only GeometryModel3D children are removed, so children of other Model3D types
            // stay in the group across rebuilds.
            if (StadiumModelGroup3D.Children[i] is System.Windows.Media.Media3D.GeometryModel3D)
            {
                StadiumModelGroup3D.Children.RemoveAt(i);
            }
        }

        // 1. Materials
        var pitchMat = CreateHighResPitchMaterial();
        var plazaMat = CreateHighResPlazaMaterial();
        var touchlineMat = CreateMat(System.Windows.Media.Color.FromRgb(20, 83, 45)); // Darker bold neon green chalk boundaries visible from afar
        var goalPostMat = CreateMat(System.Windows.Media.Color.FromRgb(248, 250, 252));
        var goalNetMat = CreateEmissiveMat(System.Windows.Media.Color.FromArgb(140, 241, 245, 249), 0.35);
        var cornerPoleMat = CreateMat(System.Windows.Media.Color.FromRgb(250, 204, 21));
        var cornerClothMat = CreateMat(System.Windows.Media.Color.FromRgb(220, 38, 38));
        var seatMat = CreateHighResSeatingMaterial(_genPrimaryColor, _genSecondaryColor, 5);
        var fascMat = CreateHighResSeatingMaterial(_genPrimaryColor, _genSecondaryColor, 2);
        var vipFascMat = CreateHighResVipFasciaMaterial(_genPrimaryColor, _genSecondaryColor);
        var roofMat = CreateHighResRoofMaterial(roofMatStyle);
        var concreteLegMat = CreateHighResExteriorFacadeMaterial(exteriorStyle, _genPrimaryColor, _genSecondaryColor);
        var pillarMat = CreateMat(System.Windows.Media.Color.FromRgb(226, 232, 240));

        var wallMat = CreateMat(System.Windows.Media.Color.FromRgb(148, 163, 184));
        var darkCornerMat = CreateMat(System.Windows.Media.Color.FromRgb(203, 213, 225));
        var brickMat = CreateMat(System.Windows.Media.Color.FromRgb(127, 29, 29));
        var floodLightMat = CreateEmissiveMat(System.Windows.Media.Color.FromRgb(2, 132, 199), 0.35);
        var marqueeFrameMat = CreateMat(System.Windows.Media.Color.FromRgb(15, 23, 42));
        var vipTerraceMat = CreateEmissiveMat(_genSecondaryColor, 0.45);
        var vipMatGold = CreateEmissiveMat(_genPrimaryColor, 0.65);
        var ledBandMat = CreateEmissiveMat(System.Windows.Media.Color.FromRgb(56, 189, 248), 0.85); // Sleek LED Tiffo Sapphire Blue Glow
        var goldMat = CreateEmissiveMat(System.Windows.Media.Color.FromRgb(254, 240, 138), 0.9);

        // Draw 4K HD Seamless Pitch Plazas
        AddTexturedFlatQuad(StadiumModelGroup3D, 0.0, -0.25, 0.0, 275.0, 235.0, plazaMat);
        // The frame box is one unit wider and deeper than the plaza quad above it, so its edges
        // show around the plaza.
        AddBox3D(StadiumModelGroup3D, 0.0, -1.5, 0.0, 276.0, 2.2, 236.0, marqueeFrameMat);

        // Draw 4K HD Football Pitch Turf
        AddTexturedFlatQuad(StadiumModelGroup3D, 0.0, 0.04, 0.0, 142.0, 98.0, touchlineMat);
        // The 118×80 pitch quad sits 0.04 above the 142×98 touchline quad, so the darker border
        // stays visible around it and the two coplanar-looking layers do not fight for depth.
        AddTexturedFlatQuad(StadiumModelGroup3D, 0.0, 0.08, 0.0, 118.0, 80.0, pitchMat);

        // 1.2 Authentic Realistic Metallic Goals, Netting & Corner Posts
        AddRealisticFootballGoal(StadiumModelGroup3D, -52.8, -1.0, goalPostMat, goalNetMat);
        AddRealisticFootballGoal(StadiumModelGroup3D, 52.8, 1.0, goalPostMat, goalNetMat);

        // Each flag's dirX has the same sign as its x, so the cloth, drawn at x - dirX*0.35,
        // extends toward the pitch centre. For example, x -52.8 with dirX -1 puts the cloth edge
        // at -52.45.
        AddCornerFlag(StadiumModelGroup3D, -52.8, -34.0, -1.0, cornerPoleMat, cornerClothMat);
        AddCornerFlag(StadiumModelGroup3D, -52.8, 34.0, -1.0, cornerPoleMat, cornerClothMat);
        AddCornerFlag(StadiumModelGroup3D, 52.8, -34.0, 1.0, cornerPoleMat, cornerClothMat);
        AddCornerFlag(StadiumModelGroup3D, 52.8, 34.0, 1.0, cornerPoleMat, cornerClothMat);

        // 1.3 Solid Touchline Dasher Walls (Advertising Hoardings)
        // Long Touchline Dashers
        AddBox3D(StadiumModelGroup3D, 0.0, 0.55, -35.8, 104.0, 0.95, 0.35, vipTerraceMat);
        AddBox3D(StadiumModelGroup3D, 0.0, 0.55, 35.8, 104.0, 0.95, 0.35, vipTerraceMat);
        // End Dasher Walls
        AddBox3D(StadiumModelGroup3D, -55.5, 0.55, -19.5, 0.35, 0.95, 29.0, vipTerraceMat);
        AddBox3D(StadiumModelGroup3D, -55.5, 0.55, 19.5, 0.35, 0.95, 29.0, vipTerraceMat);
        AddBox3D(StadiumModelGroup3D, 55.5, 0.55, -19.5, 0.35, 0.95, 29.0, vipTerraceMat);
        AddBox3D(StadiumModelGroup3D, 55.5, 0.55, 19.5, 0.35, 0.95, 29.0, vipTerraceMat);

        // 1.4 Dynamic Sector-Based Stands & Main Stand Shape Structural Mapping
        double capScaleMul = 0.78 + (System.Math.Sqrt(System.Math.Clamp(totalCap, 2000u, 120000u) / 70000.0) * 0.50);
        // At 70000 seats the tiers are 7.4*1.28 = 9.472 deep and 6.2*1.28 = 7.936 high. Kop walls
        // later multiply these by 2.35 and 2.45.
        double ringDepth = 7.4 * capScaleMul;
        double stepHeight = 6.2 * capScaleMul;
        // 14.0 is the floor for the tallest projected roof height, which later sets the dome's
        // base height.
        double maxRoofY = 14.0;

        // When at least two populated stands are tagged "Squared", the odd-index sectors are also
        // built squared, not just the tagged ones.
        bool allSquared = System.Linq.Enumerable.Count(_stand3DSpecs, s => s.ShapeTag == "Squared" && s.ActualTiers > 0) >= 2;

        // Pre-calculate absolute positions of all 8 stands for perfectly connected, seamless roof continuity
        double[] projectedRoofZs = new double[8];
        double[] projectedRoofYs = new double[8];
        bool[] standHasRoof = new bool[8];
        for (int k = 0; k < 8; k++)
        {
            var s = _stand3DSpecs[k];
            standHasRoof[k] = s.HasRoof && s.ActualTiers > 0;
            if (s.ActualTiers > 0)
            {
                double cumZProj = 0.0;
                double cumYProj = 1.0;
                for (int tIdx = 0; tIdx < s.ActualTiers; tIdx++)
                {
                    double actDepth = s.IsKopWall ? (ringDepth * 2.35) : ringDepth;
                    double actHeight = s.IsKopWall ? (stepHeight * 2.45) : stepHeight;
                    cumZProj += (actDepth - 0.5);
                    cumYProj += (actHeight + 2.0);
                }
                // With one standard tier at 70000 seats: cumZ = 9.472 - 0.5 = 8.972, giving rZ =
                // 11.172; cumY = 1 + 7.936 + 2 = 10.936, giving rY = 11.536. The main loop reaches
                // the same mainTierZ and mainTierY.
                double rZ = cumZProj + 2.2;
                double rY = cumYProj + 0.6;
                projectedRoofZs[k] = rZ;
                projectedRoofYs[k] = rY;
                if (rY > maxRoofY) maxRoofY = rY;
            }
        }

        for (int standIdx = 0; standIdx < 8; standIdx++)
        {
            // The field is set before any geometry of this sector is added and is cleared to -1
            // after the loop.
            _activeBuildingStandIdx = standIdx;

            // Elegant cantilevered Main Stand shape architecture (squared/sharp edges for main stand only)
            var curr = _stand3DSpecs[standIdx];
            // Adding 7 before the modulo wraps backwards without a negative index, so sector 0
            // sees sector 7 as prev, and sector 7 sees sector 0 as next.
            var prev = _stand3DSpecs[(standIdx + 7) % 8];
            var next = _stand3DSpecs[(standIdx + 1) % 8];
            bool isCornerOrAway = (standIdx % 2) == 1;
            bool squaredMode = curr.ShapeTag == "Squared" || (isCornerOrAway && allSquared);
            int actTiers = curr.ActualTiers;
            bool isKoppite = curr.IsKopWall;

            // Connecting Edge Walls & Bottom Foundations (ALL 8 SECTORS)
            if (actTiers <= 0)
            {
                AddStandSectorSweep(StadiumModelGroup3D, standIdx, 8, 2, 0.0, 0.8, 0.0, 1.3, squaredMode, 1.0, wallMat);
            }
            else
            {
                // Ultra-smooth angular subdivision mapping for curves and double resolution for flat north/south sets
                int angularSegs = isCornerOrAway ? 10 : 20;
                int radSegs = 6;
                double uRepeatMul = isCornerOrAway ? 1.0 : 2.5;
                var standSeatMat = isCornerOrAway ? fascMat : seatMat;

                // Base concrete foundation walls of main stand body
                AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, 0.0, 0.6, 0.0, 1.4, squaredMode, uRepeatMul, wallMat);

                // Pitchside Control Gantry / Technical Area
                if (standIdx == _selectedBuilderStandIdx)
                {
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, -0.4, 0.3, 1.42, 1.85, squaredMode, 1.0, ledBandMat);
                }

                // These track the inner edge and height where the next tier starts. The first tier
                // starts at distance 0, height 1.
                double prevDistEnd = 0.0;
                double prevYEnd = 1.0;

                for (int tIdx = 0; tIdx < actTiers; tIdx++)
                {
                    double actDepth = isKoppite ? ringDepth * 2.35 : ringDepth;
                    double actHeight = isKoppite ? stepHeight * 2.45 : stepHeight;

                    double currDistEnd = prevDistEnd + actDepth;
                    double currYEnd = prevYEnd + actHeight;

                    // Technical Walkway / Aisle between tiers (all 8 sectors)
                    if (tIdx > 0)
                    {
                        AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, prevDistEnd - 0.8, prevDistEnd + 0.5, prevYEnd - 1.9, prevYEnd - 1.9, squaredMode, uRepeatMul, wallMat);
                        AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, prevDistEnd - 0.6, prevDistEnd, prevYEnd - 1.9, prevYEnd + 0.3, squaredMode, uRepeatMul, vipFascMat);
                    }

                    // Seating or Grass Terrace Tier slices
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, radSegs, prevDistEnd, currDistEnd, prevYEnd, currYEnd, squaredMode, uRepeatMul, standSeatMat);

                    // Natural continuous side walls folding perfectly into neighbor sides ONLY if there IS a next stand (all 8 sectors)
                    bool sideWallLeft = prev.ActualTiers <= tIdx;
                    bool sideWallRight = next.ActualTiers <= tIdx;

                    if (sideWallLeft) AddRakedStandSideWall(StadiumModelGroup3D, standIdx, 0.0, prevDistEnd, currDistEnd + 1.2, prevYEnd, currYEnd + 0.8, squaredMode, darkCornerMat);
                    if (sideWallRight) AddRakedStandSideWall(StadiumModelGroup3D, standIdx, 1.0, prevDistEnd, currDistEnd + 1.2, prevYEnd, currYEnd + 0.8, squaredMode, darkCornerMat);

                    // The next tier starts 0.5 back inside this one and 2.0 higher, matching the
                    // projection pass above.
                    prevDistEnd = currDistEnd - 0.5;
                    prevYEnd = currYEnd + 2.0;
                }

                // These points, just behind and above the last tier, anchor the back wall, the
                // facades and the roof.
                double mainTierZ = prevDistEnd + 2.2;
                double mainTierY = prevYEnd + 0.6;
                
                // Main Concourse / Back Wall structural body mass
                AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, prevDistEnd, mainTierZ + 0.6, mainTierY, mainTierY, squaredMode, uRepeatMul, darkCornerMat);

                // HD Exterior Stadium Cushion / Facade / Stairwell Envelopes per style
                if (exteriorStyle == "DiamondCushions" || exteriorStyle == "ApexDiamonds" || exteriorStyle == "AllianzDiamonds")
                {
                    // The cushion facade runs from 1.2 above the top tier down to the ground and
                    // bulges out to 3.8 beyond the back edge at mid-height.
                    AddStandCushionFacade(StadiumModelGroup3D, standIdx, angularSegs, 6, mainTierZ, mainTierZ + 3.8, mainTierY + 1.2, 0.0, squaredMode, uRepeatMul, concreteLegMat);
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ + 1.5, mainTierZ + 2.5, 0.2, 1.4, squaredMode, 1.0, vipMatGold);
                }
                else if (exteriorStyle == "MetallicRibbon" || exteriorStyle == "TitanMetal" || exteriorStyle == "BernabeuMetal")
                {
                    AddStandCushionFacade(StadiumModelGroup3D, standIdx, angularSegs, 6, mainTierZ, mainTierZ + 3.4, mainTierY + 2.0, 0.0, squaredMode, uRepeatMul, concreteLegMat);
                }
                else
                {
                    // Default/Soft HD Panels
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 4, mainTierZ, mainTierZ + 0.8, mainTierY, 0.0, squaredMode, uRepeatMul, concreteLegMat);
                }

                // Concourse Cafés, VIP Suites & Marquee Glowing Letter Bands (part of main tier, no overlap)
                AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ + 0.88, mainTierZ + 1.18, mainTierY * 0.42, mainTierY * 0.58, squaredMode, uRepeatMul, vipTerraceMat);
                AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ - 0.2, mainTierZ + 1.2, 0.0, 3.2, squaredMode, uRepeatMul, floodLightMat);

                // Recessed Window grids & Flat Grey Balconies for un-glazed exterior stadium design
                if (exteriorStyle == "GlassPromenade")
                {
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ - 0.2, mainTierZ + 3.2, mainTierY * 0.36, mainTierY * 0.36 + 0.6, squaredMode, uRepeatMul, darkCornerMat);
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ - 0.2, mainTierZ + 2.6, mainTierY * 0.68, mainTierY * 0.68 + 0.6, squaredMode, uRepeatMul, darkCornerMat);
                }
                else if (exteriorStyle == "ConcreteBalconies" || exteriorStyle == "ColosseumBalconies" || exteriorStyle == "CampNouBalconies")
                {
                    // Three balconies at 26%, 52% and 78% of the back-wall height project 3.9, 3.3
                    // and 2.7 beyond it, so higher balconies stick out less. Each gets a short
                    // parapet at its outer edge.
                    for (int bIdx = 1; bIdx <= 3; bIdx++)
                    {
                        double bY = mainTierY * (bIdx * 0.26);
                        double bZ = mainTierZ + 4.5 - (bIdx * 0.6);
                        AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ, bZ, bY, bY + 0.55, squaredMode, uRepeatMul, darkCornerMat);
                        AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, bZ - 0.2, bZ, bY + 0.55, bY + 1.65, squaredMode, uRepeatMul, wallMat);
                    }
                }
                else if (exteriorStyle == "HeritageBrick" || exteriorStyle == "CartagonovaBrick" || exteriorStyle == "OldTraffordBrick")
                {
                    AddStandSectorSweep(StadiumModelGroup3D, standIdx, angularSegs, 2, mainTierZ + 0.4, mainTierZ + 2.4, mainTierY * 0.42, 0.0, squaredMode, uRepeatMul, brickMat);
                    // Only even sectors get the centred brick mass. Its footprint is 5.5 on the
                    // axis picked by the sector normal at the midpoint and 18.0 on the other axis,
                    // or 18.0 on both when neither normal component exceeds 0.5.
                    if (!isCornerOrAway)
                    {
                        // Elegant centered Main Stand roof/bullseye brick band mass
                        var mainPt = GetStandSectorPoint(standIdx, 0.5, mainTierZ + 2.6, squaredMode);
                        AddBox3D(StadiumModelGroup3D, mainPt.X, mainTierY * 0.52, mainPt.Z, System.Math.Abs(mainPt.Nz) > 0.5 ? 5.5 : 18.0, mainTierY * 1.04, System.Math.Abs(mainPt.Nx) > 0.5 ? 5.5 : 18.0, floodLightMat);
                    }
                }

                // Seamless shared continuous roof sweep spanning the whole ring
                if (curr.HasRoof && curr.ActualTiers > 0)
                {
                    // The roof builder gets all eight projected roof edges and roof flags, not
                    // just this sector's, so it can join the neighbouring roofs.
                    AddStandConnectedRoofSector(StadiumModelGroup3D, standIdx, angularSegs, 8, projectedRoofZs, projectedRoofYs, standHasRoof, squaredMode, uRepeatMul, roofMat, darkCornerMat, goldMat, pillarMat, curr.HasPillars);
                }
            }
        }
        _activeBuildingStandIdx = -1;

        // Closed dome truss arcs
        if (roofMode == "Dome")
        {
            double domeHY = maxRoofY + 4.0;
            double[] trussZs = { -22.0, 22.0 };
            foreach (var tz in trussZs)
            {
                int arcSteps = 24;
                double domeRadius = 168.0;
                for (int i = 0; i < arcSteps; i++)
                {
                    double x1 = (i / (double)arcSteps) * 2.0 - 1.0;
                    double x2 = ((i + 1) / (double)arcSteps) * 2.0 - 1.0;
                    var p1 = new System.Windows.Media.Media3D.Point3D(x1 * domeRadius * 0.5, domeHY + ((1.0 - (x1 * x1)) * 18.0), tz);
                    var p2 = new System.Windows.Media.Media3D.Point3D(x2 * domeRadius * 0.5, domeHY + ((1.0 - (x2 * x2)) * 18.0), tz);
                    AddRod3D(StadiumModelGroup3D, p1, p2, 0.95, pillarMat);
                }
            }
        }
    }

    /// <summary>
    /// Builds a goal whose mouth lies in the plane x = gx: posts at z ±3.66, a 2.44 crossbar and a
    /// net frame 2.10 deep in the direction of dir, with its top bar lowered to 2.0.
    /// </summary>
    private void AddRealisticFootballGoal(System.Windows.Media.Media3D.Model3DGroup group, double gx, double dir, System.Windows.Media.Media3D.Material postMat, System.Windows.Media.Media3D.Material netMat)
    {
        double nz = -3.66;
        double fz = 3.66;
        double gh = 2.44;
        double gd = 2.10;
        double backX = gx + (dir * gd);
        double pr = 0.08;

        var ntl = new System.Windows.Media.Media3D.Point3D(gx, 0.0, nz);
        var ncl = new System.Windows.Media.Media3D.Point3D(gx, gh, nz);
        var nbl = new System.Windows.Media.Media3D.Point3D(gx, 0.0, fz);
        var ncr = new System.Windows.Media.Media3D.Point3D(gx, gh, fz);

        // Two uprights and the crossbar use the thickest rods, 0.08.
        AddRod3D(group, ntl, ncl, pr, postMat);
        AddRod3D(group, nbl, ncr, pr, postMat);
        AddRod3D(group, ncl, ncr, pr, postMat);

        var btl = new System.Windows.Media.Media3D.Point3D(backX, 0.0, nz);
        var bbl = new System.Windows.Media.Media3D.Point3D(backX, 0.0, fz);
        var bcl = new System.Windows.Media.Media3D.Point3D(backX, 2.0, nz);
        var bcr = new System.Windows.Media.Media3D.Point3D(backX, 2.0, fz);

        // Net Support Rods
        AddRod3D(group, ntl, btl, 0.05, postMat);
        AddRod3D(group, nbl, bbl, 0.05, postMat);
        AddRod3D(group, btl, bbl, 0.05, postMat);
        AddRod3D(group, ncl, bcl, 0.04, postMat);
        AddRod3D(group, ncr, bcr, 0.04, postMat);
        AddRod3D(group, bcl, btl, 0.04, postMat);
        AddRod3D(group, bcr, bbl, 0.04, postMat);

        // Interwoven High-Resolution Structural Net Mesh
        AddNetMeshQuad(group, btl, bbl, bcr, bcl, netMat);
        AddNetMeshQuad(group, ncl, ncr, bcr, bcl, netMat);
        AddNetMeshQuad(group, ntl, ncl, bcl, btl, netMat);
        AddNetMeshQuad(group, nbl, ncr, bcr, bbl, netMat);
    }

    /// <summary>
    /// Builds one two-sided textured quad. Corners p0 to p3 map to texture corners (0,0), (1,0),
    /// (1,1) and (0,1), so the points must be given in order around the quad.
    /// </summary>
    private static void AddNetMeshQuad(System.Windows.Media.Media3D.Model3DGroup group, System.Windows.Media.Media3D.Point3D p0, System.Windows.Media.Media3D.Point3D p1, System.Windows.Media.Media3D.Point3D p2, System.Windows.Media.Media3D.Point3D p3, System.Windows.Media.Media3D.Material netMat)
    {
        var mesh = new System.Windows.Media.Media3D.MeshGeometry3D();
        mesh.Positions.Add(p0);
        mesh.Positions.Add(p1);
        mesh.Positions.Add(p2);
        mesh.Positions.Add(p3);
        mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
        mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));
        mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
        mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));
        // Front facing
        mesh.TriangleIndices.Add(0);
        mesh.TriangleIndices.Add(1);
        mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(0);
        mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(3);
        // Back facing
        mesh.TriangleIndices.Add(0);
        mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(1);
        mesh.TriangleIndices.Add(0);
        mesh.TriangleIndices.Add(3);
        mesh.TriangleIndices.Add(2);
        // Freezing makes the mesh and model unmodifiable, so they can no longer be changed after
        // being added to the group.
        mesh.Freeze();

        var model = new System.Windows.Media.Media3D.GeometryModel3D(mesh, netMat) { BackMaterial = netMat };
        model.Freeze();
        group.Children.Add(model);
    }

    /// <summary>
    /// Draws a 0.035-radius pole from just above the turf to 1.45, and a 0.35-wide cloth between
    /// heights 1.15 and 1.42 in the x–y plane at z. The cloth extends toward -dirX.
    /// </summary>
    private void AddCornerFlag(System.Windows.Media.Media3D.Model3DGroup group, double x, double z, double dirX, System.Windows.Media.Media3D.Material poleMat, System.Windows.Media.Media3D.Material clothMat)
    {
        var polePos = new System.Windows.Media.Media3D.Point3D(x, 0.08, z);
        var poleTop = new System.Windows.Media.Media3D.Point3D(x, 1.45, z);
        AddRod3D(group, polePos, poleTop, 0.035, poleMat);

        var clothMesh = new System.Windows.Media.Media3D.MeshGeometry3D();
        clothMesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(x, 1.15, z));
        clothMesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(x - dirX * 0.35, 1.15, z));
        clothMesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(x - dirX * 0.35, 1.42, z));
        clothMesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(x, 1.42, z));
        // The cloth mesh has no texture coordinates and lists both windings, so a solid material
        // shows on either side.
        clothMesh.TriangleIndices.Add(0);
        clothMesh.TriangleIndices.Add(1);
        clothMesh.TriangleIndices.Add(2);
        clothMesh.TriangleIndices.Add(0);
        clothMesh.TriangleIndices.Add(2);
        clothMesh.TriangleIndices.Add(3);
        clothMesh.TriangleIndices.Add(0);
        clothMesh.TriangleIndices.Add(2);
        clothMesh.TriangleIndices.Add(1);
        clothMesh.TriangleIndices.Add(0);
        clothMesh.TriangleIndices.Add(3);
        clothMesh.TriangleIndices.Add(2);
        clothMesh.Freeze();

        var clothModel = new System.Windows.Media.Media3D.GeometryModel3D(clothMesh, clothMat) { BackMaterial = clothMat };
        clothModel.Freeze();
        group.Children.Add(clothModel);
    }

    /// <summary>
    /// Builds a (radSegs+1) × (angSegs+1) vertex grid. Rows step from distStart to distEnd away
    /// from the pitch; columns step the angular fraction from 0 to 1 across the sector, placed
    /// through GetStandSectorPoint, whose Y is ignored in favour of the computed height. For
    /// example, 20×6 segments give 147 vertices and 240 triangles.
    /// </summary>
    private void AddStandSectorSweep(System.Windows.Media.Media3D.Model3DGroup group, int standIdx, int angSegs, int radSegs, double distStart, double distEnd, double yStart, double yEnd, bool squaredMode, double uRepeats, System.Windows.Media.Media3D.Material material)
    {
        var mesh = new System.Windows.Media.Media3D.MeshGeometry3D();
        for (int rS = 0; rS <= radSegs; rS++)
        {
            double fr = rS / (double)radSegs; // 0.0 at pitch boundary, 1.0 at outer wall bottom edge
            double dist = distStart + ((distEnd - distStart) * fr);
            // A rising sweep is eased so that fr 0.5 reaches 0.45 of the rise and fr 1.0 reaches
            // all of it. Flat or falling sweeps are interpolated linearly.
            double yFrac = yEnd > yStart ? (0.8 * fr + 0.2 * (fr * fr)) : fr;
            double y = yStart + ((yEnd - yStart) * yFrac);
            for (int aS = 0; aS <= angSegs; aS++)
            {
                double af = aS / (double)angSegs;
                var pt = GetStandSectorPoint(standIdx, af, dist, squaredMode);
                mesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(pt.X, y, pt.Z));
                // u repeats uRepeats times across the sector, and v runs from 1 at the inner edge
                // to 0 at the outer edge.
                mesh.TextureCoordinates.Add(new System.Windows.Point(af * uRepeats, 1.0 - fr));
            }
        }
        // Vertices are stored row by row, so stride jumps to the same column in the next row. i0
        // and i1 are neighbours in one row, and i2 and i3 lie directly outward from them.
        int stride = angSegs + 1;
        for (int rS = 0; rS < radSegs; rS++)
        {
            for (int aS = 0; aS < angSegs; aS++)
            {
                int i0 = (rS * stride) + aS;
                int i1 = i0 + 1;
                int i2 = ((rS + 1) * stride) + aS;
                int i3 = i2 + 1;
                mesh.TriangleIndices.Add(i0); mesh.TriangleIndices.Add(i2); mesh.TriangleIndices.Add(i3);
                mesh.TriangleIndices.Add(i0); mesh.TriangleIndices.Add(i3); mesh.TriangleIndices.Add(i1);
            }
        }
        RegisterStandModel(group, mesh, material);
    }

    /// <summary>
    /// Builds a vertical band whose height runs linearly from yTop to yBottom while its distance
    /// bulges outward. It uses the same grid layout and triangle order as the sector sweep, but v
    /// is not flipped.
    /// </summary>
    private void AddStandCushionFacade(System.Windows.Media.Media3D.Model3DGroup group, int standIdx, int angSegs, int vertSegs, double distInner, double distMaxBulge, double yTop, double yBottom, bool squaredMode, double uRepeats, System.Windows.Media.Media3D.Material material)
    {
        var mesh = new System.Windows.Media.Media3D.MeshGeometry3D();
        for (int rS = 0; rS <= vertSegs; rS++)
        {
            double vt = rS / (double)vertSegs;
            // sin(vt·π) is 0 at the top and bottom rows and 1 at mid-height. With 6 vertical
            // segments, row 3 reaches distMaxBulge while the end rows stay at distInner.
            double bulge = System.Math.Sin(vt * System.Math.PI);
            double dist = distInner + ((distMaxBulge - distInner) * bulge);
            double y = yTop + ((yBottom - yTop) * vt);
            for (int aS = 0; aS <= angSegs; aS++)
            {
                double af = aS / (double)angSegs;
                var pt = GetStandSectorPoint(standIdx, af, dist, squaredMode);
                mesh.Positions.Add(new System.Windows.Media.Media3D.Point3D(pt.X, y, pt.Z));
                mesh.TextureCoordinates.Add(new System.Windows.Point(af * uRepeats, vt));
            }
        }
        int stride = angSegs + 1;
        for (int rS = 0; rS < vertSegs; rS++)
        {
            for (int aS = 0; aS < angSegs; aS++)
            {
                int i0 = (rS * stride) + aS;
                int i1 = i0 + 1;
                int i2 = ((rS + 1) * stride) + aS;
                int i3 = i2 + 1;
                mesh.TriangleIndices.Add(i0); mesh.TriangleIndices.Add(i2); mesh.TriangleIndices.Add(i3);
                mesh.TriangleIndices.Add(i0); mesh.TriangleIndices.Add(i3); mesh.TriangleIndices.Add(i1);
            }
        }
        RegisterStandModel(group, mesh, material);
    }
}
