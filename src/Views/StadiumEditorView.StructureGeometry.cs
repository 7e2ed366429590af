/*
 * Builds the WPF 3D geometry for stadium structures: roof sectors that blend into neighbouring
 * stands, gable end walls, raked side walls, a cylindrical tower with a helical ramp, rods, boxes
 * and flat quads, plus frozen solid and emissive materials. Each mesh builder lays out positions
 * row by row, joins each quad with two triangles, and passes the mesh to RegisterStandModel on the
 * shared Model3DGroup; AddTexturedFlatQuad instead freezes its model and adds it to the group
 * directly. Stands are indexed 0–7 as a ring, so neighbour lookups wrap around. The apply-button
 * handler fills all eight stands from the generator controls, updates the capacity fields while a
 * sync flag is raised, and refreshes the 3D view. When a stadium with a non-zero address is
 * selected, it also writes capacities, an environment byte and two flag bits into the attached
 * process through the engine's memory accessor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views;

public partial class StadiumEditorView : UserControl
{
    /// <summary>
    /// Builds one stand's roof as a two-skinned arched shell, an outer fascia, a front drip fascia,
    /// a front flood rod, gable end walls and radial truss rods. Rim and outer depths blend toward
    /// roofed neighbours so adjacent sectors meet at shared values. The three arrays need at least
    /// eight entries because neighbour indices wrap over 0–7. A zero angSegs or radSegs turns u or
    /// t into NaN through double division.
    /// </summary>
    private void AddStandConnectedRoofSector(System.Windows.Media.Media3D.Model3DGroup group, int sIdx, int angSegs, int radSegs, double[] standOuters, double[] standRims, bool[] standHasRoof, bool squaredMode, double uRepeats, System.Windows.Media.Media3D.Material roofMat, System.Windows.Media.Media3D.Material fasciaMat, System.Windows.Media.Media3D.Material floodMat, System.Windows.Media.Media3D.Material trussMat, bool hasPillars)
    {
        // Determine half neighbors using actual active stand parameters
        if (!standHasRoof[sIdx]) return;

        // Adding 7 instead of subtracting 1 keeps the modulo non-negative: sIdx 0 gives prevIdx 7,
        // and sIdx 7 gives nextIdx 0.
        int prevIdx = (sIdx + 7) % 8;
        int nextIdx = (sIdx + 1) % 8;

        double myRim = standRims[sIdx];
        double myOut = standOuters[sIdx];
        // Each end averages with a roofed neighbour and otherwise keeps this stand's value. For
        // example, rim 20 here and 16 on a roofed previous stand give startRim 18, and that
        // neighbour's endRim is also (16 + 20) * 0.5 = 18, so both sectors agree at the shared
        // edge.
        double startRim = standHasRoof[prevIdx] ? (standRims[prevIdx] + myRim) * 0.5 : myRim;
        double startOut = standHasRoof[prevIdx] ? (standOuters[prevIdx] + myOut) * 0.5 : myOut;
        double endRim = standHasRoof[nextIdx] ? (myRim + standRims[nextIdx]) * 0.5 : myRim;
        double endOut = standHasRoof[nextIdx] ? (myOut + standOuters[nextIdx]) * 0.5 : myOut;
        (double rim, double outer) InterpolateRim(double u) => InterpolateRimOut(u, startRim, myRim, endRim, startOut, myOut, endOut);

        // Inner depth of the roof's front edge; the drip fascia, flood rod, gables and trusses are
        // all placed relative to it.
        double fMin = -1.5;

        MeshGeometry3D topMesh = new MeshGeometry3D();
        MeshGeometry3D bottomMesh = new MeshGeometry3D();

        // Rows run from the front edge (t = 0, depth fMin) to the back lip (t = 1, depth outer +
        // 0.8). The centre height is rim + 1.2 at the front and rim + 0.35 at the back, plus a
        // sine arch that peaks at 2.8. With rim 10 at t = 0.5: 10 + 0.175 + 0.6 + 2.8 = 13.575.
        for (int r = 0; r <= radSegs; r++)
        {
            double t = (double)r / radSegs;
            double arch = Math.Sin(t * Math.PI) * 2.8;

            for (int a = 0; a <= angSegs; a++)
            {
                double u = (double)a / angSegs;
                var rim = InterpolateRim(u);
                double rimLocal = rim.rim;
                double outLocal = rim.outer + 0.8;
                double dist = fMin + (outLocal - fMin) * t;
                double yPos = rimLocal + 0.35 * t + 1.2 * (1.0 - t) + arch;

                var p = GetStandSectorPoint(sIdx, u, dist, squaredMode);
                double sx = p.X, sz = p.Z;

                // The skins sit 0.25 above and below the centre surface, giving a 0.5-thick shell.
                // Their V coordinates run in opposite directions (1 - t versus t).
                topMesh.Positions.Add(new Point3D(sx, yPos + 0.25, sz));
                topMesh.TextureCoordinates.Add(new System.Windows.Point(u * uRepeats, 1.0 - t));

                bottomMesh.Positions.Add(new Point3D(sx, yPos - 0.25, sz));
                bottomMesh.TextureCoordinates.Add(new System.Windows.Point(u * uRepeats, t));
            }
        }

        // Vertices are stored row-major with angSegs + 1 per row: i1 and i2 are neighbours along
        // the sector, and i3 and i4 are the same columns one row further back. The bottom skin
        // uses the reverse winding of the top, so the two skins face opposite ways.
        int cols = angSegs + 1;
        for (int r = 0; r < radSegs; r++)
        {
            for (int a = 0; a < angSegs; a++)
            {
                int i1 = r * cols + a;
                int i2 = i1 + 1;
                int i3 = (r + 1) * cols + a;
                int i4 = i3 + 1;

                topMesh.TriangleIndices.Add(i1); topMesh.TriangleIndices.Add(i3); topMesh.TriangleIndices.Add(i4);
                topMesh.TriangleIndices.Add(i1); topMesh.TriangleIndices.Add(i4); topMesh.TriangleIndices.Add(i2);

                bottomMesh.TriangleIndices.Add(i1); bottomMesh.TriangleIndices.Add(i4); bottomMesh.TriangleIndices.Add(i3);
                bottomMesh.TriangleIndices.Add(i1); bottomMesh.TriangleIndices.Add(i2); bottomMesh.TriangleIndices.Add(i4);
            }
        }

        RegisterStandModel(group, topMesh, roofMat);
        RegisterStandModel(group, bottomMesh, fasciaMat);

        // 2. Build continuous outer fascia wall
        MeshGeometry3D sideWallMesh = new MeshGeometry3D();
        // The back-lip strip runs from the rim up to rim + 0.6. This matches the top skin's back
        // edge, where t = 1 gives rim + 0.35 + 0.25 with the arch at about zero. Each column adds
        // its bottom vertex, then its top vertex.
        for (int a = 0; a <= angSegs; a++)
        {
            double u = (double)a / angSegs;
            var rim = InterpolateRim(u);
            double rimLocal = rim.rim;
            double outLocal = rim.outer + 0.8;

            double yTop = rimLocal + 0.6;
            double yBottom = rimLocal;

            var p = GetStandSectorPoint(sIdx, u, outLocal, squaredMode);
            sideWallMesh.Positions.Add(new Point3D(p.X, yBottom, p.Z));
            sideWallMesh.Positions.Add(new Point3D(p.X, yTop, p.Z));
        }

        // Column a owns indices 2a (bottom) and 2a + 1 (top); the next column owns 2a + 2 and 2a +
        // 3. Each step therefore joins two neighbouring columns.
        for (int a = 0; a < angSegs; a++)
        {
            int i1 = a * 2;
            int i2 = i1 + 1;
            int i3 = i1 + 2;
            int i4 = i1 + 3;

            sideWallMesh.TriangleIndices.Add(i1); sideWallMesh.TriangleIndices.Add(i2); sideWallMesh.TriangleIndices.Add(i4);
            sideWallMesh.TriangleIndices.Add(i1); sideWallMesh.TriangleIndices.Add(i4); sideWallMesh.TriangleIndices.Add(i3);
        }
        RegisterStandModel(group, sideWallMesh, fasciaMat);

        // 3. Build inner front edge drip fascia wall
        MeshGeometry3D frontWallMesh = new MeshGeometry3D();
        // The strip is centred on rim + 1.2, the centre surface's front-edge height. Spanning
        // ±0.28 covers the ±0.25 skins at the front edge.
        for (int a = 0; a <= angSegs; a++)
        {
            double u = (double)a / angSegs;
            var rim = InterpolateRim(u);
            double rimLocal = rim.rim + 1.2;

            double yTop = rimLocal + 0.28;
            double yBottom = rimLocal - 0.28;

            var p = GetStandSectorPoint(sIdx, u, fMin, squaredMode);
            frontWallMesh.Positions.Add(new Point3D(p.X, yBottom, p.Z));
            frontWallMesh.Positions.Add(new Point3D(p.X, yTop, p.Z));
        }

        for (int a = 0; a < angSegs; a++)
        {
            int i1 = a * 2;
            int i2 = i1 + 1;
            int i3 = i1 + 2;
            int i4 = i1 + 3;

            // The winding is the reverse of the outer fascia's, so this wall faces the opposite
            // way.
            frontWallMesh.TriangleIndices.Add(i1); frontWallMesh.TriangleIndices.Add(i4); frontWallMesh.TriangleIndices.Add(i2);
            frontWallMesh.TriangleIndices.Add(i1); frontWallMesh.TriangleIndices.Add(i3); frontWallMesh.TriangleIndices.Add(i4);
        }
        RegisterStandModel(group, frontWallMesh, fasciaMat);

        // 4. Continuous bright flood light truss rod along the inner front edge of the connected roof
        var frontStart = GetStandSectorPoint(sIdx, 0.0, fMin + 0.5, squaredMode);
        double yStart = InterpolateRim(0.0).rim;
        var frontEnd = GetStandSectorPoint(sIdx, 1.0, fMin + 0.5, squaredMode);
        double yEnd = InterpolateRim(1.0).rim;
        AddRod3D(group, new Point3D(frontStart.X, yStart + 0.95, frontStart.Z), new Point3D(frontEnd.X, yEnd + 0.95, frontEnd.Z), 0.22, floodMat);

        // 5. End-cap vertical triangular side walls where the roof is disconnected (hole/gap corners)
        if (!standHasRoof[prevIdx])
        {
            AddRoofGableSideWall(group, sIdx, 0.0, fMin, startOut + 0.8, startRim, squaredMode, fasciaMat);
        }
        if (!standHasRoof[nextIdx])
        {
            AddRoofGableSideWall(group, sIdx, 1.0, fMin, endOut + 0.8, endRim, squaredMode, fasciaMat);
        }

        // 6. Sleek distributed radial gusset truss rods (High-tech connecting roofing supports)
        int trussCount = (sIdx % 2 == 1) ? 4 : 8;
        for (int i = 0; i < trussCount; i++)
        {
            double u = (i + 0.5) / trussCount;
            var rim = InterpolateRim(u);
            double rimLocal = rim.rim;
            double distLip = rim.outer + 0.8;

            var a = GetStandSectorPoint(sIdx, u, distLip - 0.2, squaredMode);
            var mid = GetStandSectorPoint(sIdx, u, (fMin + distLip) * 0.5, squaredMode);
            var b = GetStandSectorPoint(sIdx, u, fMin + 0.4, squaredMode);

            // Each truss bends from just inside the back lip (rim height) up to a mid point at rim
            // + 2.92, then down to rim + 0.6 near the front. A brace rises to the back point from
            // a foot 1.8 below the rim, offset by -2.2 times the sector point's Nx and Nz.
            double yA = rimLocal;
            double yMid = rimLocal + 0.77 + 2.5;
            double yB = rimLocal + 0.95;
            var pA = new Point3D(a.X, yA, a.Z);
            var pMid = new Point3D(mid.X, yMid - 0.35, mid.Z);
            var pB = new Point3D(b.X, yB - 0.35, b.Z);

            AddRod3D(group, pA, pMid, 0.30, trussMat);
            AddRod3D(group, pMid, pB, 0.24, trussMat);

            var foot = new Point3D(a.X - a.Nx * 2.2, rimLocal - 1.8, a.Z - a.Nz * 2.2);
            AddRod3D(group, foot, pA, 0.32, trussMat);

            if (hasPillars)
            {
                // Only add ground support stilts for even segments to keep structure balanced but open
                if (i % 2 == 0)
                {
                    // Posts rise from y = 1.0 to the truss front height (rim + 0.6) at depth fMin
                    // + 2.4. Only even i get one, so 4 trusses give 2 posts and 8 give 4.
                    var ground = GetStandSectorPoint(sIdx, u, fMin + 2.4, squaredMode);
                    var postBase = new Point3D(ground.X, 1.0, ground.Z);
                    var postTop = new Point3D(ground.X, yB - 0.35, ground.Z);
                    AddRod3D(group, postBase, postTop, 0.32, trussMat);
                }
            }
        }
    }

    /// <summary>
    /// Closes a roof sector's open end at u = fAlong using the roof's own profile: the top follows
    /// the top skin (centre height + 0.25). The bottom rises linearly from 20% of baseRim at the
    /// front to the full baseRim at the back and never drops below 1.0; baseRim 10 gives a bottom
    /// of 2 at the front and 10 at the back. Every quad is added in both windings, so the wall has
    /// faces pointing both ways.
    /// </summary>
    private void AddRoofGableSideWall(Model3DGroup group, int sIdx, double fAlong, double distInner, double distOuter, double baseRim, bool squaredMode, Material material)
    {
        int subDivs = 6;
        MeshGeometry3D mesh = new MeshGeometry3D();
        for (int i = 0; i <= subDivs; i++)
        {
            double t = (double)i / subDivs;
            double dist = distInner + (distOuter - distInner) * t;
            double arch = Math.Sin(t * Math.PI) * 2.8;
            double yTop = baseRim + 0.35 * t + 1.2 * (1.0 - t) + arch + 0.25;

            double yBot = Math.Max(1.0, baseRim * (0.2 + 0.8 * t));
            var p = GetStandSectorPoint(sIdx, fAlong, dist, squaredMode);

            mesh.Positions.Add(new Point3D(p.X, yBot, p.Z));
            mesh.Positions.Add(new Point3D(p.X, yTop, p.Z));
        }

        for (int i = 0; i < subDivs; i++)
        {
            int i1 = i * 2;
            int i2 = i1 + 1;
            int i3 = i1 + 2;
            int i4 = i1 + 3;

            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i2);
            mesh.TriangleIndices.Add(i4);
            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i4);
            mesh.TriangleIndices.Add(i3);

            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i4);
            mesh.TriangleIndices.Add(i2);
            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i3);
            mesh.TriangleIndices.Add(i4);
        }
        RegisterStandModel(group, mesh, material);
    }

    /// <summary>
    /// Adds one quad at u = fAlong, running from ground level (y = 0) up to yFront at distFront and
    /// yBack at distBack, so its top edge follows the rake between the two heights. Only one
    /// triangle winding is added.
    /// </summary>
    private void AddRakedStandSideWall(Model3DGroup group, int standIdx, double fAlong, double distFront, double distBack, double yFront, double yBack, bool squaredMode, Material material)
    {
        var pFront = GetStandSectorPoint(standIdx, fAlong, distFront, squaredMode);
        var pBack = GetStandSectorPoint(standIdx, fAlong, distBack, squaredMode);
        var mesh = new MeshGeometry3D();
        mesh.Positions.Add(new Point3D(pFront.X, 0, pFront.Z));
        mesh.Positions.Add(new Point3D(pBack.X, 0, pBack.Z));
        mesh.Positions.Add(new Point3D(pBack.X, yBack, pBack.Z));
        mesh.Positions.Add(new Point3D(pFront.X, yFront, pFront.Z));
        mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(1); mesh.TriangleIndices.Add(2);
        mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(2); mesh.TriangleIndices.Add(3);
        RegisterStandModel(group, mesh, material);
    }

    /// <summary>
    /// The core is an open cylinder of radius 0.72 * radius from y = 0 to height, with no caps. It
    /// uses 16 sides, and the first column is repeated at i = subDivs so the last quad closes the
    /// seam with its own vertices.
    /// </summary>
    private void AddCylinderTowerWithHelicalRamp(Model3DGroup group, double cx, double cz, double radius, double height, Material coreMat, Material rampMat)
    {
        int subDivs = 16;
        MeshGeometry3D coreMesh = new MeshGeometry3D();
        for (int i = 0; i <= subDivs; i++)
        {
            double ang = i * 2.0 * Math.PI / subDivs;
            double x = cx + Math.Cos(ang) * (radius * 0.72);
            double z = cz + Math.Sin(ang) * (radius * 0.72);
            coreMesh.Positions.Add(new Point3D(x, 0, z));
            coreMesh.Positions.Add(new Point3D(x, height, z));
        }
        for (int i = 0; i < subDivs; i++)
        {
            int i1 = i * 2;
            int i2 = i1 + 1;
            int i3 = i1 + 2;
            int i4 = i1 + 3;
            coreMesh.TriangleIndices.Add(i1);
            coreMesh.TriangleIndices.Add(i2);
            coreMesh.TriangleIndices.Add(i4);
            coreMesh.TriangleIndices.Add(i1);
            coreMesh.TriangleIndices.Add(i4);
            coreMesh.TriangleIndices.Add(i3);
        }
        RegisterStandModel(group, coreMesh, coreMat);

        int turns = 5;
        // Five turns at 16 steps per turn make 80 ramp segments. The ramp climbs from y = 0.5 at t
        // = 0 to height - 1.0 at t = 1.
        int rampSteps = turns * 16;
        var rampMesh = new MeshGeometry3D();
        for (int s = 0; s <= rampSteps; s++)
        {
            double t = (double)s / rampSteps;
            double angle = t * turns * 2.0 * Math.PI;
            double yt = t * (height - 1.5) + 0.5;

            double cosT = Math.Cos(angle);
            double sinT = Math.Sin(angle);

            // The inner edge at 0.7 * radius sits 0.02 * radius inside the core wall, so it is
            // embedded in the core. The outer edge at 1.06 * radius is 0.55 higher, which tilts
            // the ramp surface.
            rampMesh.Positions.Add(new Point3D(cx + cosT * (radius * 0.7), yt, cz + sinT * (radius * 0.7)));
            rampMesh.Positions.Add(new Point3D(cx + cosT * (radius * 1.06), yt + 0.55, cz + sinT * (radius * 1.06)));
        }
        for (int i = 0; i < rampSteps; i++)
        {
            int i1 = i * 2;
            int i2 = i1 + 1;
            int i3 = i1 + 2;
            int i4 = i1 + 3;
            rampMesh.TriangleIndices.Add(i1);
            rampMesh.TriangleIndices.Add(i3);
            rampMesh.TriangleIndices.Add(i4);
            rampMesh.TriangleIndices.Add(i1);
            rampMesh.TriangleIndices.Add(i4);
            rampMesh.TriangleIndices.Add(i2);
        }
        RegisterStandModel(group, rampMesh, rampMat);
    }

    /// <summary>
    /// Creates a horizontal rectangle at height cy, centred on (cx, cz), with one texture copy
    /// stretched over it. Unlike the other builders, it freezes the mesh and model itself and sets
    /// BackMaterial, so the quad renders from above and below. It then adds the model straight to
    /// the group.
    /// </summary>
    private static void AddTexturedFlatQuad(Model3DGroup group, double cx, double cy, double cz, double sx, double sz, Material material)
    {
        double hx = sx * 0.5;
        double hz = sz * 0.5;

        var mesh = new MeshGeometry3D();
        mesh.Positions.Add(new Point3D(cx - hx, cy, cz - hz));
        mesh.Positions.Add(new Point3D(cx + hx, cy, cz - hz));
        mesh.Positions.Add(new Point3D(cx + hx, cy, cz + hz));
        mesh.Positions.Add(new Point3D(cx - hx, cy, cz + hz));

        mesh.TextureCoordinates.Add(new System.Windows.Point(0, 0));
        mesh.TextureCoordinates.Add(new System.Windows.Point(1, 0));
        mesh.TextureCoordinates.Add(new System.Windows.Point(1, 1));
        mesh.TextureCoordinates.Add(new System.Windows.Point(0, 1));

        mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(2); mesh.TriangleIndices.Add(1);
        mesh.TriangleIndices.Add(0); mesh.TriangleIndices.Add(3); mesh.TriangleIndices.Add(2);

        mesh.Freeze();

        var model = new GeometryModel3D(mesh, material) { BackMaterial = material };
        model.Freeze();
        group.Children.Add(model);
    }

    /// <summary>
    /// Builds an uncapped six-sided prism between p0 and p1. Endpoints closer than 0.01 (squared
    /// length 0.0001) are skipped, because such a direction cannot be normalized reliably.
    /// </summary>
    private void AddRod3D(Model3DGroup group, Point3D p0, Point3D p1, double radius, Material material)
    {
        Vector3D dir = p1 - p0;
        if (dir.LengthSquared < 0.0001) return;
        dir.Normalize();

        // The helper axis switches to X when the rod is near vertical (|dir.Y| ≥ 0.9), so the
        // cross product never collapses toward zero. The resulting u and v are unit vectors
        // perpendicular to the rod and to each other.
        Vector3D arbitrary = Math.Abs(dir.Y) < 0.9 ? new Vector3D(0, 1, 0) : new Vector3D(1, 0, 0);
        Vector3D u = Vector3D.CrossProduct(dir, arbitrary);
        u.Normalize();
        Vector3D v = Vector3D.CrossProduct(dir, u);
        v.Normalize();

        int sides = 6;
        var mesh = new MeshGeometry3D();
        for (int i = 0; i < sides; i++)
        {
            double ang = i * 2.0 * Math.PI / sides;
            Vector3D offsetDir = (u * Math.Cos(ang) + v * Math.Sin(ang)) * radius;
            mesh.Positions.Add(p0 + offsetDir);
            mesh.Positions.Add(p1 + offsetDir);
        }
        for (int i = 0; i < sides; i++)
        {
            // next wraps 5 back to 0, so the sixth face closes the ring using the first edge's
            // vertices.
            int next = (i + 1) % sides;
            int i1 = i * 2;
            int i2 = i1 + 1;
            int i3 = next * 2;
            int i4 = i3 + 1;
            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i2);
            mesh.TriangleIndices.Add(i4);
            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i4);
            mesh.TriangleIndices.Add(i3);
        }

        RegisterStandModel(group, mesh, material);
    }

    /// <summary>
    /// The brush and material are frozen, which makes them immutable and lets one instance be
    /// shared by many models.
    /// </summary>
    private static DiffuseMaterial CreateMat(System.Windows.Media.Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        var mat = new DiffuseMaterial(brush);
        mat.Freeze();
        return mat;
    }

    /// <summary>
    /// Layers a diffuse base under an emissive layer of the same RGB. The emissive alpha is
    /// emissiveOpacity * 255, clamped to 0–255 and truncated by the byte cast: 0.5 gives 127.5,
    /// stored as 127.
    /// </summary>
    private static MaterialGroup CreateEmissiveMat(System.Windows.Media.Color color, double emissiveOpacity)
    {
        var group = new MaterialGroup();
        group.Children.Add(CreateMat(color));
        var emissiveBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
            (byte)Math.Clamp(emissiveOpacity * 255, 0, 255),
            color.R,
            color.G,
            color.B));
        emissiveBrush.Freeze();
        var emis = new EmissiveMaterial(emissiveBrush);
        emis.Freeze();
        group.Children.Add(emis);
        group.Freeze();
        return group;
    }

    /// <summary>
    /// Builds an axis-aligned box centred at (cx, cy, cz), where sx, sy and sz are full edge
    /// lengths. Each face gets its own four vertices (24 in all) instead of sharing the eight
    /// corners, so normals are not shared across edges.
    /// </summary>
    private void AddBox3D(Model3DGroup group, double cx, double cy, double cz, double sx, double sy, double sz, Material material)
    {
        double hx = sx * 0.5;
        double hy = sy * 0.5;
        double hz = sz * 0.5;

        var mesh = new MeshGeometry3D();
        var p = new Point3D[]
        {
            new Point3D(cx - hx, cy - hy, cz - hz),
            new Point3D(cx + hx, cy - hy, cz - hz),
            new Point3D(cx + hx, cy + hy, cz - hz),
            new Point3D(cx - hx, cy + hy, cz - hz),
            new Point3D(cx - hx, cy - hy, cz + hz),
            new Point3D(cx + hx, cy - hy, cz + hz),
            new Point3D(cx + hx, cy + hy, cz + hz),
            new Point3D(cx - hx, cy + hy, cz + hz)
        };

        // Copies the four corners in the given order and splits them into triangles (start, +1,
        // +2) and (start, +2, +3), so the corner order sets which way the face points.
        void AddQuad(int i1, int i2, int i3, int i4)
        {
            int start = mesh.Positions.Count;
            mesh.Positions.Add(p[i1]);
            mesh.Positions.Add(p[i2]);
            mesh.Positions.Add(p[i3]);
            mesh.Positions.Add(p[i4]);

            mesh.TriangleIndices.Add(start);
            mesh.TriangleIndices.Add(start + 1);
            mesh.TriangleIndices.Add(start + 2);

            mesh.TriangleIndices.Add(start);
            mesh.TriangleIndices.Add(start + 2);
            mesh.TriangleIndices.Add(start + 3);
        }

        AddQuad(4, 5, 6, 7); // Front
        AddQuad(1, 0, 3, 2); // Back
        AddQuad(3, 7, 6, 2); // Top
        AddQuad(0, 1, 5, 4); // Bottom
        AddQuad(5, 1, 2, 6); // Right
        AddQuad(0, 4, 7, 3); // Left

        RegisterStandModel(group, mesh, material);
    }

    private void BtnApplyGeneratedStadium_Click(object sender, RoutedEventArgs e)
    {
        // Both initialisers run first because the loop below indexes _standsList and _stand3DSpecs
        // directly.
        InitializeStandsStructure();
        EnsureStand3DSpecsInitialized();

        // The slider value is clamped to 2,000–120,000, and a missing slider gives 25,000. Each
        // combo falls back to its default tag when nothing, or no string tag, is selected.
        uint totalCap = (uint)Math.Clamp(SliderGenCapacity?.Value ?? 25000, 2000, 120000);
        string era = (CbGenEra?.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "2010_Present";
        string roof = (CbGenRoof?.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "FullCanopy";
        string corners = (CbGenCorners?.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "Curved";
        bool massiveEnd = ChkGenMassiveEnd?.IsChecked == true;

        // The eight values follow stand order. The summary message labels p1, p3, p5 and p7 as
        // North, West, East and South, and sums the even positions as corners.
        var (p1, p2, p3, p4, p5, p6, p7, p8) = Compute8StandCapacities(totalCap, corners, massiveEnd);
        uint[] caps = [p1, p2, p3, p4, p5, p6, p7, p8];

        // Pre1990 maps to age 45 and environment 3, and 1990_2010 to 20 and 4. 2010_Present maps
        // to 4 and 5, while any other tag gets age 4 with environment 3.
        byte ageTag = era == "Pre1990" ? (byte)45 : era == "1990_2010" ? (byte)20 : (byte)4;
        byte blight = era == "2010_Present" ? (byte)5 : era == "1990_2010" ? (byte)4 : (byte)3;

        int coveredCount = 0, activeCount = 0;
        // Stops at 8 or at the list length, whichever is smaller. A zero capacity marks a stand
        // unused, unseated and without roof or support. Index 0 always gets a tunnel, and every
        // other stand has its tunnel cleared.
        for (int i = 0; i < 8 && i < _standsList.Count; i++)
        {
            var s = _standsList[i];
            var spec = _stand3DSpecs![i];
            uint cap = caps[i];

            s.Capacity = cap;
            s.Age = ageTag;
            s.Condition = 100;
            s.IsInUse = cap > 0;
            s.IsSeated = cap > 0;
            s.HasRoof = cap > 0 && spec.HasRoof;
            s.HasRoofSupport = cap > 0 && spec.HasPillars;
            s.HasTunnel = (i == 0); // North stand always has starter tunnel
            s.IsTemporarilyClosed = false;
            s.IsUnderConstruction = false;

            if (cap > 0)
            {
                activeCount++;
                if (spec.HasRoof) coveredCount++;
            }
        }

        // Expansion is 125% of the total, capped at 150,000: 25,000 gives 31,250, and 120,000
        // gives 150,000.
        uint expansionCap = (uint)Math.Min(150000, Math.Round(totalCap * 1.25));

        // The flag stays raised for all the text and baseline updates and is cleared in finally,
        // even if one of them throws.
        _isSyncingCapacity = true;
        try
        {
            if (TxtTotalCapacity != null) TxtTotalCapacity.Text = totalCap.ToString("N0");
            if (TxtSeatingCapacity != null) TxtSeatingCapacity.Text = totalCap.ToString("N0");
            if (TxtUsedCapacity != null) TxtUsedCapacity.Text = totalCap.ToString("N0");
            if (TxtAllSeaterCapacity != null) TxtAllSeaterCapacity.Text = totalCap.ToString("N0");
            if (TxtExpansionCapacity != null) TxtExpansionCapacity.Text = expansionCap.ToString("N0");
            if (TxtStandsTotalCapacity != null) TxtStandsTotalCapacity.Text = totalCap.ToString("N0");
            if (TxtStandsSeatingCapacity != null) TxtStandsSeatingCapacity.Text = totalCap.ToString("N0");
            if (TxtStandsExpansionCapacity != null) TxtStandsExpansionCapacity.Text = expansionCap.ToString("N0");
            _stadiumCapacityBaseline = totalCap;
            _seatingCapacityBaseline = totalCap;
        }
        finally { _isSyncingCapacity = false; }

        // Covered means at least half the active stands (integer division) have roofs, with a
        // threshold of at least 1. Seven active stands need 3, and zero active stands always give
        // false.
        bool anyCovered = coveredCount >= Math.Max(1, activeCount / 2);
        if (ChkIsCovered != null) ChkIsCovered.IsChecked = anyCovered;
        if (ChkRetractableRoof != null) ChkRetractableRoof.IsChecked = roof == "Dome";

        if (CbStadiumEnvironment != null)
        {
            // Selects the item whose Tag is a byte equal to the environment value; if none
            // matches, the current selection is left as is.
            foreach (System.Windows.Controls.ComboBoxItem item in CbStadiumEnvironment.Items)
            {
                if (item.Tag is byte b && b == blight)
                {
                    CbStadiumEnvironment.SelectedItem = item;
                    break;
                }
            }
        }

        // These refresh calls come after every stand field is set, so they read the new values.
        if (_selectedStand != null) SelectStand(_selectedStand);
        UpdateStands3DPhotoDisplay();

        // Instantly write to the LIVE FM26 game process memory if a stadium is selected!
        if (_stadium != null && _stadium.Address != IntPtr.Zero)
        {
            ulong addr = (ulong)_stadium.Address.ToInt64();
            var mem = _engine.Memory;

            mem.WriteU32((IntPtr)(addr + 0x7C), totalCap);
            mem.WriteU32((IntPtr)(addr + 0x80), totalCap);
            mem.WriteU32((IntPtr)(addr + 0x84), totalCap);
            mem.WriteU32((IntPtr)(addr + 0x88), totalCap);
            mem.WriteU32((IntPtr)(addr + 0x8C), expansionCap);

            mem.WriteU8((IntPtr)(addr + 0xB0), blight);

            // A read-modify-write of the flag byte: only bit 0x01 (following anyCovered) and bit
            // 0x40 (following the Dome choice) change, and all other bits keep their read value.
            byte flags = mem.ReadU8((IntPtr)(addr + 0xB6));
            if (anyCovered)
                flags |= 0x01;
            else
                flags &= unchecked((byte)~0x01);

            if (roof == "Dome")
                flags |= 0x40;
            else
                flags &= unchecked((byte)~0x40);

            mem.WriteU8((IntPtr)(addr + 0xB6), flags);

            // Save updated stand data to memory
            BtnSaveStandData(addr);

            // Update the local selected SearchResultItem fields
            _stadium.TotalCapacity = (int)totalCap;
            _stadium.SeatingCapacity = (int)totalCap;

            // The bracket string is combined with the era tag in the summary shown after the live
            // write.
            string standsBracketLive = GetFm26PrefabCapBracket(totalCap);
            System.Windows.MessageBox.Show(
                $"3D Stadium Architecture applied & written to live FM26 memory!\n\n" +
                $"• Total & Seating Capacity: {totalCap:N0} (Expansion: {expansionCap:N0})\n" +
                $"• North: {p1:N0} | East: {p5:N0} | South: {p7:N0} | West: {p3:N0}\n" +
                $"• 4 Corner Stands: {p2 + p4 + p6 + p8:N0} total\n" +
                $"• Covered Stands: {coveredCount}/{activeCount} | FM26 Prefab Bracket: {standsBracketLive}_{era}",
                "3D Stadium Builder — Live Memory Updated",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        else
        {
            // Without a selected stadium address, only the editor state above changes, and no
            // process memory is written.
            System.Windows.MessageBox.Show("3D Stadium Architecture synced to all 8 Stands in the editor!", "3D Stadium Builder", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

}
