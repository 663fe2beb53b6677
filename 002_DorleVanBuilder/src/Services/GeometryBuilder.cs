/*
 * Turns the builder's structural model into WPF 3D geometry for a viewport. Beams and columns can
 * be drawn as wire segments; slabs, columns, beams, walls, foundations, piles and retaining walls
 * become solid prisms; levels get outlines and labels; slab openings get outline lines. Each solid
 * builder looks up level elevations by level name, skips elements whose level is unknown, and
 * extrudes a 2D footprint between a bottom and a top elevation through one of two shared prism
 * routines. When a tag dictionary is passed, each solid model maps to a string made from a
 * resolved prefix and the element's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static class GeometryBuilder
{
    /// <summary>
    /// Shared map from a rendered model to its tag string. The builders only fill the dictionary
    /// passed to them, so a caller must pass this one to populate it, and must clear it between
    /// rebuilds so stale models are not kept.
    /// </summary>
    public static System.Collections.Generic.Dictionary<GeometryModel3D, string> ElementTags { get; } = new();

    /// <summary>
    /// Clearing also drops the references to old models held as keys.
    /// </summary>
    public static void ClearElementTags() => ElementTags.Clear();

    /// <summary>
    /// Both segment helpers return points in consecutive pairs, one start and one end per segment,
    /// so n elements give 2n points.
    /// </summary>
    public static Point3DCollection ColumnSegmentPoints(System.Collections.Generic.List<BuilderColumn> cols) => Lines(cols.Select(c => (c.Start, c.End)));

    public static Point3DCollection BeamSegmentPoints(System.Collections.Generic.List<BuilderBeam> beams) => Lines(beams.Select(b => (b.Start, b.End)));

    /// <summary>
    /// Point Z values are copied as stored, so wire segments sit at whatever heights the element
    /// end points carry, unlike the solids, which take their heights from levels.
    /// </summary>
    private static Point3DCollection Lines(System.Collections.Generic.IEnumerable<(BuilderPoint s, BuilderPoint e)> segments)
    {
        var coll = new Point3DCollection();
        foreach (var (a, b) in segments)
        {
            coll.Add(new Point3D(a.X, a.Y, a.Z));
            coll.Add(new Point3D(b.X, b.Y, b.Z));
        }
        return coll;
    }

    /// <summary>
    /// Slabs hang downward from their storey's elevation by their thickness, so the top face is
    /// flush with the level.
    /// </summary>
    public static Model3DGroup SlabModels(
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SlabElement>> slabsByStorey,
        System.Collections.Generic.IEnumerable<BuilderLevel> levels,
        System.Collections.Generic.IEnumerable<SlabTypeDefinition> slabTypes,
        System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        // ToDictionary throws on duplicate keys, so two slab types with the same name, or two
        // levels with the same name, make the whole call fail.
        var slabTypeThickness = slabTypes.ToDictionary(t => t.Name, t => t.ThicknessMm);
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);

        foreach (var (storeyId, slabs) in slabsByStorey)
        {
            // Slabs keyed by a storey that has no matching level name are silently dropped.
            if (!levelElevations.TryGetValue(storeyId, out var topElevation)) continue;
            foreach (var slab in slabs)
            {
                // A footprint needs at least three points to enclose an area; shorter point lists
                // are skipped.
                if (slab.Geometry.Points.Count < 3) continue;
                // Thickness is chosen in order: the slab's own value if positive, else its slab
                // type's value, else 0. For example, 0 on the slab with a type of 250 gives 250.
                var thicknessMm = slab.Geometry.ThicknessMm > 0
                    ? slab.Geometry.ThicknessMm
                    : (slabTypeThickness.TryGetValue(slab.Definition.SlabType, out var t) ? t : 0);
                // Converts millimetres to metres; a thickness that is still zero or negative falls
                // back to 0.05, so every slab gets a visible depth. A 200 thickness gives 0.2, so
                // at elevation 3.0 the bottom is 2.8.
                var thicknessM = thicknessMm > 0 ? thicknessMm / 1000.0 : 0.05;
                var top = topElevation;
                var bottom = topElevation - thicknessM;
                // The fan centre is the plain average of the vertices, not the area centroid.
                var geom = BuildPrismMesh(slab.Geometry.Points, slab.Geometry.Points.Count,
                    slab.Geometry.Points.Average(p => p.X), slab.Geometry.Points.Average(p => p.Y), top, bottom);
                // Alpha 200 of 255 makes slabs partly see-through, so columns and beams behind
                // them stay visible.
                var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 107, 174, 255)));
                var model = new GeometryModel3D { Geometry = geom, Material = mat, BackMaterial = mat };
                // The tag is the resolved prefix string followed by the slab's internal id; only
                // models built here are tagged.
                if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock74.Bytes74, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + slab.Identity.InternalId;
                group.Children.Add(model);
            }
        }
        return group;
    }

    /// <summary>
    /// Builds a closed prism from a polygon. Vertex layout: index 0 is the top centre, 1..n the top
    /// ring, n+1 the bottom centre, and n+2..2n+1 the bottom ring. The top and bottom caps are
    /// triangle fans from the centre point, so a cap is covered correctly only when every edge is
    /// visible from that point, as it is for convex shapes. For n=4 there are 10 positions and 16
    /// triangles (4 top, 4 bottom, 8 side), which is 48 indices. Point Z values are ignored.
    /// </summary>
    private static MeshGeometry3D BuildPrismMesh(System.Collections.Generic.List<BuilderPoint> pts, int n, double cx, double cy, double top, double bottom)
    {
        var positions = new Point3DCollection();
        var indices = new System.Windows.Media.Int32Collection();
        // The centre goes in first so that index 0 is the top fan's hub.
        positions.Add(new Point3D(cx, cy, top));
        for (var i = 0; i < n; i++) positions.Add(new Point3D(pts[i].X, pts[i].Y, top));
        for (var i = 0; i < n; i++)
        {
            // The modulo wraps the last edge back to the first ring vertex, closing the cap.
            var k = 1 + i; var k2 = 1 + ((i + 1) % n);
            indices.Add(0); indices.Add(k); indices.Add(k2);
        }
        // The bottom centre's index is n+1 because the top half used exactly n+1 positions.
        var botStart = n + 1;
        positions.Add(new Point3D(cx, cy, bottom));
        for (var i = 0; i < n; i++) positions.Add(new Point3D(pts[i].X, pts[i].Y, bottom));
        for (var i = 0; i < n; i++)
        {
            var k = botStart + 1 + i; var k2 = botStart + 1 + ((i + 1) % n);
            // The two ring indices are swapped compared with the top fan, so the bottom cap faces
            // the opposite way.
            indices.Add(botStart); indices.Add(k2); indices.Add(k);
        }
        // Each polygon edge becomes one side quad, split into two triangles across the top-A to
        // bottom-B diagonal.
        for (var i = 0; i < n; i++)
        {
            var i1 = (i + 1) % n;
            var tiA = 1 + i; var tiB = 1 + i1;
            var biA = botStart + 1 + i; var biB = botStart + 1 + i1;
            indices.Add(tiA); indices.Add(tiB); indices.Add(biB);
            indices.Add(tiA); indices.Add(biB); indices.Add(biA);
        }
        return new MeshGeometry3D { Positions = positions, TriangleIndices = indices };
    }

    /// <summary>
    /// Columns are placed between two levels: the base comes from the column's own level and the
    /// top from its span's top level.
    /// </summary>
    public static Model3DGroup ColumnModels(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ColumnElement>> colsByStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 192, 160, 96)));
        foreach (var cols in colsByStorey.Values)
        foreach (var col in cols)
        {
            // A column is skipped if either level name is missing from the list.
            if (!levelElevations.TryGetValue(col.Identity.LevelId, out var baseElevation)) continue;
            if (!levelElevations.TryGetValue(col.LevelSpan.TopLevelId, out var topElevation)) continue;
            // A column whose top is not above its base would have zero or inverted height, so it
            // is skipped.
            if (topElevation <= baseElevation) continue;

            List<(double X, double Y)> footprint;
            // Round columns become a regular 16-sided polygon; every other shape is treated as a
            // rotated rectangle.
            if (col.Geometry.Shape == ColumnShape.Circular)
            {
                // The diameter is halved and converted to metres in one step; 600 gives a radius
                // of 0.3.
                var r = col.Geometry.DiameterMm / 2000.0;
                footprint = Enumerable.Range(0, 16).Select(i =>
                {
                    var angle = 2 * Math.PI * i / 16.0;
                    return (col.Geometry.X + r * Math.Cos(angle), col.Geometry.Y + r * Math.Sin(angle));
                }).ToList();
            }
            else
            {
                // The stored angle is negated before use, so a positive angle turns the rectangle
                // clockwise in plan.
                var rotRad = -col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
                var halfW = col.Geometry.WidthMm / 2000.0;
                var halfD = col.Geometry.DepthMm / 2000.0;
                var cosR = Math.Cos(rotRad);
                var sinR = Math.Sin(rotRad);
                // Corners are listed counter-clockwise. With no rotation, 400 by 300 at (0,0)
                // gives (0.2,0.15), (-0.2,0.15), (-0.2,-0.15) and (0.2,-0.15).
                footprint =
                [
                    (col.Geometry.X + halfW * cosR - halfD * sinR, col.Geometry.Y + halfW * sinR + halfD * cosR),
                    (col.Geometry.X - halfW * cosR - halfD * sinR, col.Geometry.Y - halfW * sinR + halfD * cosR),
                    (col.Geometry.X - halfW * cosR + halfD * sinR, col.Geometry.Y - halfW * sinR - halfD * cosR),
                    (col.Geometry.X + halfW * cosR + halfD * sinR, col.Geometry.Y + halfW * sinR - halfD * cosR)
                ];
            }

            // The column material is created once per call and shared by all column models.
            var model = PrismModel(footprint, baseElevation, topElevation, mat);
            if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock01Size16.Bytes75, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + col.Identity.InternalId;
            group.Children.Add(model);
        }
        return group;
    }

    /// <summary>
    /// Uses the same vertex layout and winding as BuildPrismMesh, but takes plain XY tuples,
    /// computes its own centre and wraps the mesh in a model with front and back materials set.
    /// Setting BackMaterial keeps the faces visible from either side whatever the winding.
    /// </summary>
    private static GeometryModel3D PrismModel(System.Collections.Generic.List<(double X, double Y)> footprint, double bottom, double top, System.Windows.Media.Media3D.Material mat)
    {
        var n = footprint.Count;
        var cx = footprint.Average(p => p.X);
        var cy = footprint.Average(p => p.Y);

        var positions = new Point3DCollection();
        var indices = new System.Windows.Media.Int32Collection();

        positions.Add(new Point3D(cx, cy, top));
        for (var i = 0; i < n; i++) positions.Add(new Point3D(footprint[i].X, footprint[i].Y, top));
        for (var i = 0; i < n; i++)
        {
            indices.Add(0);
            indices.Add(1 + i);
            indices.Add(1 + ((i + 1) % n));
        }

        var botStart = n + 1;
        positions.Add(new Point3D(cx, cy, bottom));
        for (var i = 0; i < n; i++) positions.Add(new Point3D(footprint[i].X, footprint[i].Y, bottom));
        for (var i = 0; i < n; i++)
        {
            indices.Add(botStart);
            indices.Add(botStart + 1 + ((i + 1) % n));
            indices.Add(botStart + 1 + i);
        }

        for (var i = 0; i < n; i++)
        {
            var i1 = (i + 1) % n;
            var tiA = 1 + i; var tiB = 1 + i1;
            var biA = botStart + 1 + i; var biB = botStart + 1 + i1;
            indices.Add(tiA); indices.Add(tiB); indices.Add(biB);
            indices.Add(tiA); indices.Add(biB); indices.Add(biA);
        }

        var geom = new MeshGeometry3D { Positions = positions, TriangleIndices = indices };
        return new GeometryModel3D { Geometry = geom, Material = mat, BackMaterial = mat };
    }

    /// <summary>
    /// Beams hang below their storey level by their depth, with the top face flush with the level.
    /// </summary>
    public static Model3DGroup BeamModels(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<BeamElement>> beamsByStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 255, 140, 0)));
        foreach (var (storeyId, beams) in beamsByStorey)
        {
            if (!levelElevations.TryGetValue(storeyId, out var topElevation)) continue;
            foreach (var beam in beams)
            {
                // A depth of 600 at elevation 3.0 puts the bottom at 2.4.
                var bottom = topElevation - beam.Geometry.DepthMm / 1000.0;
                // The width is halved and converted to metres, and the rectangle is centred on the
                // beam's start-to-end line.
                var footprint = OrientedRectFootprint(beam.Geometry.StartX, beam.Geometry.StartY, beam.Geometry.EndX, beam.Geometry.EndY, beam.Geometry.WidthMm / 2000.0);
                var model = PrismModel(footprint, bottom, topElevation, mat);
                if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock02Size16.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + beam.Identity.InternalId;
                group.Children.Add(model);
            }
        }
        return group;
    }

    /// <summary>
    /// Walls span from their base level to their top level by name, in the same way as columns, and
    /// skip the same missing or non-rising cases.
    /// </summary>
    public static Model3DGroup WallModels(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<StructureWall>> wallsByStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 144, 160, 192)));
        foreach (var walls in wallsByStorey.Values)
        foreach (var wall in walls)
        {
            // The storey key is not used here; only the wall's own level names decide its height.
            if (!levelElevations.TryGetValue(wall.BaseLevelName, out var bottom)) continue;
            if (!levelElevations.TryGetValue(wall.TopLevelName, out var top)) continue;
            if (top <= bottom) continue;
            var footprint = OrientedRectFootprint(wall.StartX, wall.StartY, wall.EndX, wall.EndY, wall.ThicknessMm / 2000.0);
            var model = PrismModel(footprint, bottom, top, mat);
            if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock03Size16.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + wall.Id;
            group.Children.Add(model);
        }
        return group;
    }

    /// <summary>
    /// Foundations hang below their storey level by DepthMm. Their plan shape depends on
    /// FoundationType, and they are meshed through BuildPrismMesh.
    /// </summary>
    public static Model3DGroup FoundationModels(
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<FoundationElement>> byStorey,
        System.Collections.Generic.IEnumerable<BuilderLevel> levels,
        System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 160, 120, 64)));
        foreach (var (storeyId, elements) in byStorey)
        {
            if (!levelElevations.TryGetValue(storeyId, out var topElevation)) continue;
            foreach (var elem in elements)
            {
                // Depth, not thickness, sets the vertical extent; for strip footings ThicknessMm
                // is used as the plan width.
                var bottom = topElevation - elem.DepthMm / 1000.0;
                List<(double X, double Y)> footprint;
                // Case order matters: a raft with fewer than three polygon points fails its guard
                // and falls through to the default box.
                switch (elem.FoundationType)
                {
                    case FoundationType.StripFooting:
                        footprint = OrientedRectFootprint(elem.X1, elem.Y1, elem.X2, elem.Y2, elem.ThicknessMm / 2000.0);
                        break;
                    // A raft uses its own polygon points in their stored order.
                    case FoundationType.Raft when elem.PolygonPoints.Count >= 3:
                        footprint = elem.PolygonPoints.Select(p => (p.X, p.Y)).ToList();
                        break;
                    // Any other type, or a raft with too few points, becomes an axis-aligned
                    // rectangle with X1,Y1 and X2,Y2 as opposite corners.
                    default:
                        footprint =
                        [
                            (elem.X1, elem.Y1),
                            (elem.X2, elem.Y1),
                            (elem.X2, elem.Y2),
                            (elem.X1, elem.Y2)
                        ];
                        break;
                }
                var cx = footprint.Average(p => p.X);
                var cy = footprint.Average(p => p.Y);
                // The points are wrapped as BuilderPoint only to fit BuildPrismMesh's signature;
                // the zero Z is ignored there.
                var pts = footprint.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();
                var model = new GeometryModel3D { Geometry = BuildPrismMesh(pts, pts.Count, cx, cy, topElevation, bottom), Material = mat, BackMaterial = mat };
                if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock04Size16.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + elem.Id;
                group.Children.Add(model);
            }
        }
        return group;
    }

    /// <summary>
    /// Piles extend downward from their storey's elevation, used here as the pile-cap level, by
    /// their length.
    /// </summary>
    public static Model3DGroup PileModels(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PileElement>> byStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, 64, 128, 255)));
        foreach (var (storeyId, piles) in byStorey)
        {
            if (!levelElevations.TryGetValue(storeyId, out var pilecapElevation)) continue;
            foreach (var pile in piles)
            {
                var r = pile.Geometry.DiameterMm / 2000.0;
                // A length of 12000 at elevation -1.5 puts the pile tip at -13.5.
                var bottom = pilecapElevation - pile.Geometry.LengthMm / 1000.0;
                // Same 16-sided circle as round columns, centred on the pile's XY.
                var footprint = Enumerable.Range(0, 16).Select(i =>
                {
                    var angle = 2 * Math.PI * i / 16.0;
                    return (pile.Geometry.X + r * Math.Cos(angle), pile.Geometry.Y + r * Math.Sin(angle));
                }).ToList();
                var model = PrismModel(footprint, bottom, pilecapElevation, mat);
                if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock05Size16.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + pile.Identity.InternalId;
                group.Children.Add(model);
            }
        }
        return group;
    }

    /// <summary>
    /// Retaining walls follow the same base-to-top level rule as WallModels and differ only in
    /// material and tag prefix.
    /// </summary>
    public static Model3DGroup RetainingWallModels(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<RetainingWallElement>> wallsByStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IDictionary<GeometryModel3D, string>? tags = null)
    {
        var group = new Model3DGroup();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        var mat = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 106, 144, 128)));
        foreach (var walls in wallsByStorey.Values)
        foreach (var wall in walls)
        {
            if (!levelElevations.TryGetValue(wall.BaseLevelName, out var bottom)) continue;
            if (!levelElevations.TryGetValue(wall.TopLevelName, out var top)) continue;
            if (top <= bottom) continue;
            var footprint = OrientedRectFootprint(wall.StartX, wall.StartY, wall.EndX, wall.EndY, wall.ThicknessMm / 2000.0);
            var model = PrismModel(footprint, bottom, top, mat);
            if (tags != null) tags[model] = StringLookup.Resolve(ConstantTables.ByteBlock06Size16.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + wall.Id;
            group.Children.Add(model);
        }
        return group;
    }

    /// <summary>
    /// Builds a rectangle around the segment from A to B, offset by halfWidth on each side along
    /// the unit normal (-dy, dx). For A=(0,0), B=(4,0) and halfWidth 0.1 the normal is (0,0.1),
    /// which gives (0,0.1), (4,0.1), (4,-0.1) and (0,-0.1).
    /// </summary>
    private static System.Collections.Generic.List<(double X, double Y)> OrientedRectFootprint(double ax, double ay, double bx, double by, double halfWidth)
    {
        var dx = bx - ax;
        var dy = by - ay;
        var len = Math.Sqrt(dx * dx + dy * dy);
        // A segment shorter than 1e-6 has no usable direction, so the result is a four-point quad
        // with no width, built from the endpoints, and it renders as a flat, zero-area prism.
        if (len < 1e-6)
            return
            [
                (ax, ay),
                (bx, by),
                (bx, by),
                (ax, ay)
            ];
        // Dividing by the length makes the normal a unit vector before it is scaled, so the width
        // does not depend on segment length.
        var nx = -dy / len * halfWidth;
        var ny = dx / len * halfWidth;
        return
        [
            (ax + nx, ay + ny),
            (bx + nx, by + ny),
            (bx - nx, by - ny),
            (ax - nx, ay - ny)
        ];
    }

    /// <summary>
    /// Draws one rectangle per level at its elevation, covering the grid extent padded by 1.0 on
    /// each side. X comes from nGrids and Y from aGrids. Points come in segment pairs, with 4 edges
    /// giving 8 points per level.
    /// </summary>
    public static Point3DCollection LevelGridLines(System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IEnumerable<BuilderGrid> aGrids, System.Collections.Generic.IEnumerable<BuilderGrid> nGrids)
    {
        var coll = new Point3DCollection();
        var xs = nGrids.Select(g => g.Position).ToList();
        var ys = aGrids.Select(g => g.Position).ToList();
        // With no nGrids there is no X extent, so nothing is drawn even if aGrids exist.
        if (!xs.Any()) return coll;
        var xMin = xs.Min() - 1.0; var xMax = xs.Max() + 1.0;
        // With no aGrids the Y range defaults to -1 to 1, so a thin strip is still drawn.
        var yMin = ys.Any() ? ys.Min() - 1.0 : -1.0;
        var yMax = ys.Any() ? ys.Max() + 1.0 : 1.0;

        // Each corner is added twice because every edge is a separate start and end pair.
        foreach (var level in levels)
        {
            var z = level.Elevation;
            coll.Add(new Point3D(xMin, yMin, z));
            coll.Add(new Point3D(xMax, yMin, z));
            coll.Add(new Point3D(xMax, yMin, z));
            coll.Add(new Point3D(xMax, yMax, z));
            coll.Add(new Point3D(xMax, yMax, z));
            coll.Add(new Point3D(xMin, yMax, z));
            coll.Add(new Point3D(xMin, yMax, z));
            coll.Add(new Point3D(xMin, yMin, z));
        }
        return coll;
    }

    /// <summary>
    /// Places one billboard label per level at the grid's minimum corner, at the level's elevation.
    /// </summary>
    public static System.Collections.Generic.IList<BillboardTextItem> LevelLabels(System.Collections.Generic.IEnumerable<BuilderLevel> levels, System.Collections.Generic.IEnumerable<BuilderGrid> aGrids, System.Collections.Generic.IEnumerable<BuilderGrid> nGrids)
    {
        var labels = new System.Collections.Generic.List<BillboardTextItem>();
        var xs = nGrids.Select(g => g.Position).ToList();
        var ys = aGrids.Select(g => g.Position).ToList();
        if (!xs.Any()) return labels;
        // The padding of 1.5 puts labels just outside the 1.0-padded outline corner from
        // LevelGridLines, so the text does not sit on the line.
        var xMin = xs.Min() - 1.5; var yMin = ys.Any() ? ys.Min() - 1.5 : -1.5;
        foreach (var level in levels) labels.Add(new BillboardTextItem { Text = level.Name, Position = new Point3D(xMin, yMin, level.Elevation) });
        return labels;
    }

    /// <summary>
    /// Draws each slab opening at its storey elevation as closed outline segments plus the two
    /// diagonals of its bounding box, which form a cross over the opening.
    /// </summary>
    public static Point3DCollection SlabOpeningOutlines(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SlabOpening>> byStorey, System.Collections.Generic.IEnumerable<BuilderLevel> levels)
    {
        var coll = new Point3DCollection();
        var levelElevations = levels.ToDictionary(l => l.Name, l => l.Elevation);
        foreach (var (storeyId, openings) in byStorey)
        {
            if (!levelElevations.TryGetValue(storeyId, out var elevation)) continue;
            foreach (var opening in openings)
            {
                // Two points are accepted; the wrap-around then draws the same edge twice, from A
                // to B and from B to A.
                if (opening.Points.Count < 2) continue;
                var n = opening.Points.Count;
                // The modulo joins the last point back to the first, closing the outline.
                for (var i = 0; i < n; i++)
                {
                    var a = opening.Points[i];
                    var b = opening.Points[(i + 1) % n];
                    coll.Add(new Point3D(a.X, a.Y, elevation));
                    coll.Add(new Point3D(b.X, b.Y, elevation));
                }
                // The diagonals join min-min to max-max and max-min to min-max across the
                // axis-aligned bounding box, not the polygon itself.
                var minX = opening.Points.Min(p => p.X); var maxX = opening.Points.Max(p => p.X);
                var minY = opening.Points.Min(p => p.Y); var maxY = opening.Points.Max(p => p.Y);
                coll.Add(new Point3D(minX, minY, elevation));
                coll.Add(new Point3D(maxX, maxY, elevation));
                coll.Add(new Point3D(maxX, minY, elevation));
                coll.Add(new Point3D(minX, maxY, elevation));
            }
        }
        return coll;
    }
}
