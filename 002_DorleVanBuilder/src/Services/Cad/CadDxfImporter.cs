/*
 * Loads a DXF drawing with netDxf and turns its model-space entities, including the contents of
 * block inserts reached recursively, into native-coordinate primitives (lines, circles, arcs,
 * elliptical arcs) and display-only visuals (fills, text, polylines) gathered in a CadImportReport
 * with per-type counters. A per-import ImportState holds the report, a case-insensitive layer map
 * and a running bounding box, and its AddPrimitive and AddVisual methods are handed down the walk
 * as callbacks. Each insert composes its own matrix onto the current transform before its block is
 * walked, so every emitter receives model-space coordinates. BuildGeometryStore is the second
 * step: it takes a finished report, scales and optionally recenters it into scene units, copies
 * layers, recounts entities per layer and builds a spatial index over the primitives.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Units;
using DorleVan.Builder.Models.Cad;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace DorleVan.Builder.Services.Cad;

public static class CadDxfImporter
{
    // Import limits: once the collected primitives and visuals reach
    // MaxPrimitiveCount, or the walked entities (nested blocks included)
    // reach MaxTraversalCount, the import stops and the report is flagged
    // as truncated.
    internal static int MaxPrimitiveCount = 1_500_000;
    internal static int MaxTraversalCount = 5_000_000;
    /// <summary>
    /// Relative tolerance EmitArc uses to decide whether the current transform keeps a circle
    /// circular: both the dot product of the mapped radius vectors and the difference of their
    /// lengths must stay within this fraction of their size.
    /// </summary>
    private const double ConformalTol = 1e-7;
    /// <summary>
    /// Inserts nested at or beyond this depth are still counted, but their blocks are not walked.
    /// </summary>
    private const int MaxBlockDepth = 32;

    internal static void IncrementCount(Dictionary<string, int> map, string key)
    {
        // A missing key starts at 1 and an existing one is incremented, so the map holds
        // occurrence counts per type name.
        map[key] = map.TryGetValue(key, out var v) ? v + 1 : 1;
    }

    private static int SplineSampleCount(Spline sp)
    {
        // Adaptive sampling: ~8 segments per control point with a floor of 24
        // and a ceiling of 256.
        var cp = sp.ControlPoints;
        // Worked values: 2 control points give 16, clamped up to 24; 5 give 40; 40 give 320,
        // clamped down to 256; a null array gives 64.
        int n = cp is null ? 64 : cp.Length * 8;
        return Math.Clamp(n, 24, 256);
    }

    // ---------- Hash ----------

    public static string ComputeFileHash(string path)
    {
        // Streams the file through SHA-256 and returns the 32-byte digest as a 64-character
        // uppercase hex string.
        using var fs = File.OpenRead(path);
        var h = SHA256.HashData(fs);
        return Convert.ToHexString(h);
    }

    // ---------- Unit code mapping ----------

    public static CadUnit ToCadUnit(DrawingUnits u) => u switch
    {
        DrawingUnits.Millimeters => CadUnit.Millimeters,
        DrawingUnits.Centimeters => CadUnit.Centimeters,
        DrawingUnits.Meters => CadUnit.Meters,
        _ => CadUnit.Unknown
    };

    // ---------- Top-level load ----------

    public static CadImportReport ImportDxf(string path)
    {
        var state = new ImportState();
        // The file is opened twice: once here for parsing and again by ComputeFileHash for the
        // digest.
        var doc = DxfDocument.Load(path);

        state.result = new CadImportReport
        {
            FilePath = path,
            FileHash = ComputeFileHash(path),
            DxfVersion = doc.DrawingVariables.AcadVer.ToString(),
            DetectedUnit = ToCadUnit(doc.DrawingVariables.InsUnits)
        };

        // The case-insensitive comparer lets entity layer names match declared layers regardless
        // of letter case; the same comparer governs GetOrAddLayer later.
        state.layerMap = new Dictionary<string, CadLayer>(StringComparer.OrdinalIgnoreCase);
        foreach (var l in doc.Layers)
        {
            var layer = new CadLayer
            {
                Name = l.Name,
                IsVisible = l.IsVisible,
                ColorArgb = MapAci(l.Color, 0xFFCCCCCC)
            };
            state.layerMap[l.Name] = layer;
            state.result.Layers.Add(layer);
        }

        // Running counter passed by reference through every walk level and emitter; each emitted
        // primitive takes its current value as Id, so numbering continues across nested blocks. It
        // is separate from result.TraversalCount, which drives the traversal limit.
        int traversal = 0;
        // Starts empty and grows only in AddPrimitive, so visuals never widen NativeBounds.
        state.bounds = Aabb.Empty;
        // Holds the block names on the current insert chain, so a block that inserts itself
        // directly or indirectly is not expanded again.
        var visited = new HashSet<string>();
        // An empty block name, depth 0 and the identity transform together mark model space.
        WalkEntities(CollectModelSpaceEntities(doc), Affine2.Identity, "", 0, state.result, state.layerMap,
                     state.GetOrAddLayer, ref traversal, state.AddPrimitive, state.AddVisual, visited);
        state.result.NativeBounds = state.bounds;
        return state.result;
    }

    /// <summary>
    /// Lazy enumeration of the model-space entities, grouped by entity type.
    /// </summary>
    private static IEnumerable<EntityObject> CollectModelSpaceEntities(DxfDocument doc)
    {
        // Entities are yielded grouped by type in this fixed order rather than in file order, so
        // primitive Ids follow this grouping. Types not listed here are never visited at the top
        // level.
        foreach (var e in doc.Entities.Lines) yield return e;
        foreach (var e in doc.Entities.Polylines2D) yield return e;
        foreach (var e in doc.Entities.Arcs) yield return e;
        foreach (var e in doc.Entities.Circles) yield return e;
        foreach (var e in doc.Entities.Ellipses) yield return e;
        foreach (var e in doc.Entities.Inserts) yield return e;
        foreach (var e in doc.Entities.Splines) yield return e;
        foreach (var e in doc.Entities.Hatches) yield return e;
        foreach (var e in doc.Entities.Dimensions) yield return e;
        foreach (var e in doc.Entities.Leaders) yield return e;
        foreach (var e in doc.Entities.Faces3D) yield return e;
        foreach (var e in doc.Entities.Solids) yield return e;
        foreach (var e in doc.Entities.Texts) yield return e;
        foreach (var e in doc.Entities.MTexts) yield return e;
        foreach (var e in doc.Entities.MLines) yield return e;
        foreach (var e in doc.Entities.Meshes) yield return e;
        foreach (var e in doc.Entities.Polylines3D) yield return e;
        foreach (var e in doc.Entities.Points) yield return e;
    }

    /// <summary>
    /// Mutable state for one import. ImportDxf assigns result and layerMap before the walk starts,
    /// and these methods must not be called before then.
    /// </summary>
    private sealed class ImportState
    {
        public Dictionary<string, CadLayer> layerMap = null!;
        public CadImportReport result = null!;
        public Aabb bounds;

        internal CadLayer GetOrAddLayer(string name)
        {
            if (layerMap.TryGetValue(name, out var l)) return l;
            // A layer referenced by an entity but not declared in the layer table is created with
            // default properties and appended to the report.
            var nl = new CadLayer { Name = name };
            layerMap[name] = nl;
            result.Layers.Add(nl);
            return nl;
        }

        internal bool IsAtCapacity()
        {
            // Primitives and visuals share one budget: with the default limit, 1,000,000
            // primitives plus 500,000 visuals reach 1,500,000, so the next add is dropped and
            // Truncated is set.
            if (result.NativePrimitives.Count + result.NativeVisuals.Count >= MaxPrimitiveCount)
            {
                result.Truncated = true;
                return true;
            }
            return false;
        }

        internal void AddPrimitive(CadPrimitive p)
        {
            // Testing Truncated first skips the recount; once set, every later add is silently
            // ignored.
            if (result.Truncated || IsAtCapacity()) return;
            result.NativePrimitives.Add(p);
            bounds = bounds.Union(p.Bounds);
            // The count is per emitted primitive, so a polyline split into five segments adds five
            // to its layer.
            GetOrAddLayer(p.Layer).EntityCount++;
            result.SupportedEntityCount++;
        }

        internal void AddVisual(CadVisual v)
        {
            // Visuals are counted per layer and in VisualEntityCount, but unlike primitives they
            // leave the bounds unchanged.
            if (result.Truncated || IsAtCapacity()) return;
            result.NativeVisuals.Add(v);
            GetOrAddLayer(v.Layer).EntityCount++;
            result.VisualEntityCount++;
        }
    }

    /// <summary>
    /// Recursive walker: ctm maps the given entities' coordinates to model space, blockName is the
    /// slash-joined path of enclosing blocks ("" in model space), and depth counts insert nesting.
    /// </summary>
    private static void WalkEntities(
        IEnumerable<EntityObject> entities,
        Affine2 ctm,
        string blockName,
        int depth,
        CadImportReport result,
        Dictionary<string, CadLayer> layerMap,
        Func<string, CadLayer> getOrCreateLayer,
        ref int traversal,
        Action<CadPrimitive> emitPrim,
        Action<CadVisual> emitVisual,
        HashSet<string> visited)
    {
        foreach (var ent in entities)
        {
            // Checked before each entity so that a truncation inside a nested block also stops
            // every enclosing loop as control returns to it.
            if (result.Truncated) return;
            result.TraversalCount++;
            // The count includes nested block content and is tested before the entity is handled,
            // so with a limit of 5,000,000 the entity that brings the count to 5,000,000 is not
            // processed.
            if (result.TraversalCount >= MaxTraversalCount)
            {
                result.Truncated = true;
                return;
            }
            // Counters updated before a failure inside this block, such as FunctionalByType, stay
            // incremented when the catch records the entity as malformed.
            try
            {
                switch (ent)
                {
                    case netDxf.Entities.Line l:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Line");
                        {
                            var a = ctm.ApplyPoint(ToVec2(l.StartPoint));
                            var b = ctm.ApplyPoint(ToVec2(l.EndPoint));
                            // Post-increment takes the Id even when AddPrimitive later drops the
                            // primitive because the import is at capacity.
                            emitPrim(new CadLine(a, b) { Id = traversal++, SourceHandle = l.Handle, SourceBlock = blockName, Layer = l.Layer.Name, ColorArgb = MapColor(l, layerMap) });
                        }
                        break;
                    case netDxf.Entities.Polyline2D pl:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Polyline2D");
                        EmitPolyline2D(pl, ctm, blockName, layerMap, ref traversal, emitPrim);
                        break;
                    case netDxf.Entities.Arc arc:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Arc");
                        // ARC angles are stored in degrees and converted here; isFull is false, so
                        // EmitArc keeps the start and end angles.
                        EmitArc(ToVec2(arc.Center), arc.Radius, Deg2Rad(arc.StartAngle), Deg2Rad(arc.EndAngle),
                                false, ctm, blockName, arc.Layer.Name, MapColor(arc, layerMap), ref traversal, emitPrim);
                        break;
                    case netDxf.Entities.Circle circ:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Circle");
                        // A circle is sent through the arc path as a full 0 to 2π sweep, with
                        // isFull set so it can become a CadCircle.
                        EmitArc(ToVec2(circ.Center), circ.Radius, 0, Math.PI * 2, true,
                                ctm, blockName, circ.Layer.Name, MapColor(circ, layerMap), ref traversal, emitPrim);
                        break;
                    case netDxf.Entities.Ellipse e:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Ellipse");
                        EmitEllipse(e, ctm, blockName, layerMap, ref traversal, emitPrim);
                        break;
                    case netDxf.Entities.Spline sp:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Spline");
                        // Counted as both functional and simplified because the curve is replaced
                        // by a sampled polyline.
                        IncrementCount(result.SimplifiedByType, "Spline");
                        {
                            // The sampled polyline gets the spline's layer and colour so that
                            // MapColor and the layer counts treat it like the spline itself.
                            var pl = sp.ToPolyline2D(SplineSampleCount(sp));
                            pl.Layer = sp.Layer;
                            pl.Color = sp.Color;
                            EmitPolyline2D(pl, ctm, blockName, layerMap, ref traversal, emitPrim);
                        }
                        break;
                    case netDxf.Entities.Insert ins:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        IncrementCount(result.FunctionalByType, "Insert");
                        // Past the depth limit the insert has been counted but its block is
                        // skipped.
                        if (depth >= MaxBlockDepth) break;
                        var blockKey = ins.Block?.Name ?? "";
                        // A block already on the current insert chain is skipped, which breaks
                        // self-referencing cycles.
                        if (blockKey.Length > 0 && visited.Contains(blockKey)) break;
                        // Added before recursing and removed afterwards, so the same block can
                        // still be inserted many times side by side; only recursion into itself is
                        // blocked.
                        if (blockKey.Length > 0) visited.Add(blockKey);
                        // The insert's matrix is applied first and the parent transform after it,
                        // the same Compose order InsertMatrix uses to build its steps.
                        var childCtm = ctm.Compose(InsertMatrix(ins));
                        // For example, block "B" inserted inside block "A" gets the path "A/B".
                        var childName = blockName.Length == 0 ? blockKey : blockName + "/" + blockKey;
                        WalkEntities(ins.Block.Entities, childCtm, childName, depth + 1, result, layerMap,
                                     getOrCreateLayer, ref traversal, emitPrim, emitVisual, visited);
                        if (blockKey.Length > 0) visited.Remove(blockKey);
                        break;
                    // Display-only types count toward model space but not toward FunctionalByType;
                    // EmitVisualEntity or the hatch converter records them instead.
                    case netDxf.Entities.Hatch: case netDxf.Entities.Solid: case netDxf.Entities.Face3D:
                    case netDxf.Entities.Text: case netDxf.Entities.MText:
                    case netDxf.Entities.Dimension: case netDxf.Entities.Leader:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        EmitVisualEntity(ent, ctm, layerMap, result, emitVisual);
                        break;
                    default:
                        if (depth == 0) result.ModelSpaceEntityCount++;
                        // Types the switch does not handle, including MLine, Mesh, Polyline3D and
                        // Point from the collector, are counted by type name and emit nothing.
                        var typeName = ent.Type.ToString();
                        IncrementCount(result.UnsupportedByType, typeName);
                        result.UnsupportedEntityCount++;
                        break;
                }
            }
            catch (Exception)
            {
                // Per-entity failure should not abort the whole import — surface
                // it in MalformedByType and continue with the next entity.
                IncrementCount(result.MalformedByType, ent.Type.ToString());
            }
        }
    }

    /// <summary>
    /// Resolves colour and layer once, then dispatches by type; apart from the hatch branch, each
    /// branch records its own VisualByType entry.
    /// </summary>
    private static void EmitVisualEntity(
        EntityObject ent, Affine2 ctm, Dictionary<string, CadLayer> layerMap,
        CadImportReport result, Action<CadVisual> emit)
    {
        var argb = MapColor(ent, layerMap);
        var layerName = ent.Layer.Name;

        switch (ent)
        {
            case netDxf.Entities.Hatch h:
                // The report is passed along, so any hatch counters are updated inside the
                // converter rather than here.
                HatchConverter.ConvertHatch(h, ctm, layerName, argb, emit, result);
                break;
            case netDxf.Entities.Solid solid:
                EmitSolidFill(solid, ctm, layerName, argb, emit, "Solid");
                IncrementCount(result.VisualByType, "Solid");
                break;
            case netDxf.Entities.Face3D face:
                EmitFace3DFill(face, ctm, layerName, argb, emit);
                IncrementCount(result.VisualByType, "Face3D");
                break;
            case netDxf.Entities.MText mt:
                // MText is drawn from its plain text with a fixed width factor of 1.0, while Text
                // keeps its own width factor.
                EmitText(mt.PlainText(), ToVec2(mt.Position), mt.Height, Deg2Rad(mt.Rotation),
                         1.0, ctm, layerName, argb, emit, "MText");
                IncrementCount(result.VisualByType, "MText");
                break;
            case netDxf.Entities.Text t:
                EmitText(t.Value, ToVec2(t.Position), t.Height, Deg2Rad(t.Rotation),
                         t.WidthFactor, ctm, layerName, argb, emit, "Text");
                IncrementCount(result.VisualByType, "Text");
                break;
            case netDxf.Entities.Dimension dim:
                EmitDimension(dim, ctm, layerName, argb, emit, result);
                break;
            case netDxf.Entities.Leader ld:
                // A leader is counted only when it had at least two vertices and something was
                // emitted.
                if (EmitLeader(ld, ctm, layerName, argb, emit))
                    IncrementCount(result.VisualByType, "Leader");
                break;
        }
    }

    private static void EmitSolidFill(
        Solid sol, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit, string sourceType)
    {
        // DXF SOLID vertex order: 1, 2, 4, 3 (rectangle).
        var ring = new List<Vec2>
        {
            ctm.ApplyPoint(ToVec2(sol.FirstVertex)),
            ctm.ApplyPoint(ToVec2(sol.SecondVertex)),
            ctm.ApplyPoint(ToVec2(sol.FourthVertex)),
            ctm.ApplyPoint(ToVec2(sol.ThirdVertex)),
        };
        // The four corners become the single ring of one fill.
        emit(new CadVisualFill(new[] { (IReadOnlyList<Vec2>)ring })
        {
            Layer = layer, ColorArgb = argb, SourceType = sourceType
        });
    }

    private static void EmitFace3DFill(
        Face3D f, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit)
    {
        // Z is dropped and the corners keep their stored order 1, 2, 3, 4, unlike the SOLID
        // reordering.
        var ring = new List<Vec2>
        {
            ctm.ApplyPoint(new Vec2(f.FirstVertex.X, f.FirstVertex.Y)),
            ctm.ApplyPoint(new Vec2(f.SecondVertex.X, f.SecondVertex.Y)),
            ctm.ApplyPoint(new Vec2(f.ThirdVertex.X, f.ThirdVertex.Y)),
            ctm.ApplyPoint(new Vec2(f.FourthVertex.X, f.FourthVertex.Y)),
        };
        emit(new CadVisualFill(new[] { (IReadOnlyList<Vec2>)ring })
        {
            Layer = layer, ColorArgb = argb, SourceType = "Face3D"
        });
    }

    private static void EmitText(
        string text, Vec2 origin, double heightMm, double rotRad, double widthFactor,
        Affine2 ctm, string layer, uint argb, Action<CadVisual> emit, string sourceType)
    {
        var p = ctm.ApplyPoint(origin);
        // Height and rotation are transformed: heights scale by the average
        // axis scale of the CTM (non-uniform CTMs stretch text, which is
        // acceptable for preview).
        double scale = CtmScaleAbs(ctm);
        double h = heightMm * scale;
        // The transform's rotation, taken from its first column, is added to the text's own
        // rotation.
        double rot = rotRad + CtmRotation(ctm);
        // Null text becomes an empty string so the visual always carries a string.
        emit(new CadVisualText(text ?? "", p, h, rot, widthFactor)
        {
            Layer = layer, ColorArgb = argb, SourceType = sourceType
        });
    }

    private static bool EmitLeader(
        Leader ld, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit)
    {
        var pts = new List<Vec2>();
        // Vertices are mapped through the transform with Z ignored.
        foreach (var v in ld.Vertexes)
            pts.Add(ctm.ApplyPoint(new Vec2(v.X, v.Y)));
        // Fewer than two points cannot form a line, so nothing is emitted and the caller does not
        // count the leader.
        if (pts.Count < 2) return false;
        emit(new CadVisualPolyline(pts, closed: false)
        {
            Layer = layer, ColorArgb = argb, SourceType = "Leader"
        });
        return true;
    }

    private static void EmitDimension(
        Dimension dim, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit, CadImportReport result)
    {
        // Prefer the pre-rendered DIMENSION block when present — that block
        // holds the full anatomy (extension lines, dim line, text), with the
        // stored text value rather than a recomputed measurement.
        var dimBlock = dim.Block;
        if (dimBlock is null)
        {
            // Update is asked to rebuild the block; any exception is swallowed and the block is
            // read again, possibly still null.
            try { dim.Update(); } catch { /* ignore — falls back below */ }
            dimBlock = dim.Block;
        }
        // A block that exists but has no entities also falls through to the synthesized outline.
        if (dimBlock is not null && dimBlock.Entities.Count > 0)
        {
            WalkDimensionBlock(dimBlock, ctm, layer, argb, emit, "Dimension");
            IncrementCount(result.VisualByType, "Dimension");
            return;
        }

        // Fallback: synthesize a simple dimension outline from the geometry.
        // Used when the block is not populated (some writers strip it).
        if (EmitDimensionFallback(dim, ctm, layer, argb, emit))
        {
            IncrementCount(result.VisualByType, "DimensionFallback");
            return;
        }
        // When neither path emits anything, the dimension is only counted as simplified.
        IncrementCount(result.SimplifiedByType, "Dimension");
    }

    private static bool EmitDimensionFallback(
        Dimension dim, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit)
    {
        Vec2 p1, p2;
        var frame = new AxisFrame();

        switch (dim)
        {
            // Aligned dimensions take their direction from the reference points, normalised to
            // unit length.
            case AlignedDimension al:
            {
                p1 = ToVec2(al.FirstReferencePoint);
                p2 = ToVec2(al.SecondReferencePoint);
                frame.Origin = ToVec2(al.DimLinePosition);
                var dx = p2 - p1;
                // Coincident reference points give no direction, so no outline is drawn.
                if (dx.LengthSq < 1e-18) return false;
                frame.Direction = dx * (1.0 / dx.Length);
                break;
            }
            // Linear dimensions take their direction from the rotation angle rather than from the
            // points.
            case LinearDimension ld:
            {
                p1 = ToVec2(ld.FirstReferencePoint);
                p2 = ToVec2(ld.SecondReferencePoint);
                frame.Origin = ToVec2(ld.DimLinePosition);
                var ang = Deg2Rad(ld.Rotation);
                frame.Direction = new Vec2(Math.Cos(ang), Math.Sin(ang));
                break;
            }
            default:
                return false;
        }

        // Projecting both reference points onto the dimension line gives the feet of the extension
        // lines. Example: rotation 0, DimLinePosition (0,10), points (0,0) and (50,0) give feet
        // (0,10) and (50,10), so the outline runs (0,0), (0,10), (50,10), (50,0).
        var d1 = ProjectOntoAxis(p1, ref frame);
        var d2 = ProjectOntoAxis(p2, ref frame);

        var ring = new List<Vec2> { ctm.ApplyPoint(p1), ctm.ApplyPoint(d1), ctm.ApplyPoint(d2), ctm.ApplyPoint(p2) };
        emit(new CadVisualPolyline(ring)
        {
            Layer = layer, ColorArgb = argb, SourceType = "Dimension"
        });
        return true;
    }

    // Projects a point onto the dimension line.
    private static Vec2 ProjectOntoAxis(Vec2 p, ref AxisFrame frame)
    {
        // Adds to the origin the component of (p − origin) along the unit direction, which is the
        // orthogonal projection of p onto the line.
        return frame.Origin + frame.Direction * (p - frame.Origin).Dot(frame.Direction);
    }

    /// <summary>
    /// Origin and unit direction of a dimension line.
    /// </summary>
    private struct AxisFrame
    {
        public Vec2 Origin;
        public Vec2 Direction;
    }

    /// <summary>
    /// Entity types other than the four below are ignored, nested inserts are not expanded, and
    /// every piece takes the dimension's layer and colour rather than its own.
    /// </summary>
    private static void WalkDimensionBlock(
        Block dimBlock, Affine2 ctm, string layer, uint argb, Action<CadVisual> emit, string sourceType)
    {
        // DIMENSION blocks contain a small primitive set: Line (extension +
        // dim lines), Solid (arrowheads), MText / Text (value). Walk each
        // and emit as visuals.
        foreach (var ent in dimBlock.Entities)
        {
            switch (ent)
            {
                case netDxf.Entities.Line l:
                    // Each block line becomes a two-point polyline visual.
                    emit(new CadVisualPolyline(new[]
                        {
                            ctm.ApplyPoint(ToVec2(l.StartPoint)),
                            ctm.ApplyPoint(ToVec2(l.EndPoint)),
                        })
                    {
                        Layer = layer, ColorArgb = argb, SourceType = sourceType
                    });
                    break;
                case netDxf.Entities.Solid solid:
                    EmitSolidFill(solid, ctm, layer, argb, emit, sourceType);
                    break;
                case netDxf.Entities.MText mt:
                    EmitText(mt.PlainText(), ToVec2(mt.Position), mt.Height, Deg2Rad(mt.Rotation),
                             1.0, ctm, layer, argb, emit, sourceType);
                    break;
                case netDxf.Entities.Text t:
                    EmitText(t.Value, ToVec2(t.Position), t.Height, Deg2Rad(t.Rotation),
                             t.WidthFactor, ctm, layer, argb, emit, sourceType);
                    break;
            }
        }
    }

    /// <summary>
    /// Example: a scale of (2, 4) gives column lengths 2 and 4, so text heights scale by 3; a 90°
    /// rotation with uniform scale 2 gives columns (0,2) and (−2,0), both of length 2.
    /// </summary>
    private static double CtmScaleAbs(Affine2 m)
    {
        // For rigid + uniform-scale CTMs, the column lengths recover the
        // scale magnitude. Non-uniform CTMs use the average.
        var s0 = new Vec2(m.M11, m.M21).Length;
        var s1 = new Vec2(m.M12, m.M22).Length;
        return (s0 + s1) * 0.5;
    }

    /// <summary>
    /// The angle of the first column: 30° for a 30° rotation at any uniform scale, and π when the X
    /// axis is mirrored (M11 = −1, M21 = 0).
    /// </summary>
    private static double CtmRotation(Affine2 m) => Math.Atan2(m.M21, m.M11);

    /// <summary>
    /// Keeps the low 24 colour bits and replaces the alpha byte: 0xFFFF0000 with a = 0x80 gives
    /// 0x80FF0000.
    /// </summary>
    internal static uint WithAlpha(uint argb, byte a) => (argb & 0x00FFFFFF) | ((uint)a << 24);

    /// <summary>
    /// Z is dropped; all geometry here is handled in the XY plane.
    /// </summary>
    private static Vec2 ToVec2(Vector3 v) => new(v.X, v.Y);

    private static Vec2 ToVec2(Vector2 v) => new(v.X, v.Y);

    private static double Deg2Rad(double deg) => deg * Math.PI / 180.0;

    // ---------- INSERT matrix (block expansion) ----------

    private static Affine2 InsertMatrix(Insert ins)
    {
        var p = ins.Position;
        var sc = ins.Scale;
        var rot = Deg2Rad(ins.Rotation);
        // A null block is treated as having its origin at zero.
        var bo = ins.Block?.Origin ?? Vector3.Zero;
        // The final translation drops the block origin at the local origin.
        var M = Affine2.Translation(p.X, p.Y);
        M = M.Compose(Affine2.Rotation(rot));
        M = M.Compose(Affine2.Scale(sc.X, sc.Y));
        // Traced example: insertion point (100,0), rotation 90°, unit scale, block origin (10,0).
        // The block point (11,0) becomes (1,0) after removing the origin, (0,1) after rotating,
        // and (100,1) after the final translation, so the block origin lands exactly on the
        // insertion point.
        return M.Compose(Affine2.Translation(-bo.X, -bo.Y));
    }

    // ---------- Primitive emitters ----------

    private static void EmitArc(
        Vec2 cN, double radius, double startRad, double endRad, bool isFull,
        Affine2 ctm, string blockName, string layer, uint argb,
        ref int traversal, Action<CadPrimitive> emit)
    {
        // Circle / arc in native coords: pick two orthogonal basis vectors of
        // length `radius` from the CTM. Conformal CTM (uniform scale, no
        // shear) keeps them orthogonal — we snap to circle.
        var e0 = ctm.ApplyVector(new Vec2(radius, 0));
        var e1 = ctm.ApplyVector(new Vec2(0, radius));
        var det = ctm.Determinant;
        // A positive determinant excludes mirrored transforms; the other two tests require the
        // mapped radius vectors to be perpendicular and of equal length. The small 1e-12 terms
        // keep the tolerance positive when the radius is zero. Example: a uniform scale of 2
        // passes and gives radius 2r; a scale of (2, 1) fails and yields an elliptical arc.
        bool conformal = det > 0
                         && Math.Abs(e0.Dot(e1)) <= ConformalTol * (e0.Length * e1.Length + 1e-12)
                         && Math.Abs(e0.Length - e1.Length) <= ConformalTol * (Math.Max(e0.Length, e1.Length) + 1e-12);

        var cM = ctm.ApplyPoint(cN);
        if (conformal)
        {
            double r = e0.Length;
            if (isFull)
            {
                emit(new CadCircle(cM, r)
                {
                    Id = traversal++, SourceBlock = blockName, Layer = layer, ColorArgb = argb,
                });
            }
            else
            {
                // Map the start/end endpoints through the CTM and take their
                // angles around the mapped center.
                var startN = new Vec2(cN.X + radius * Math.Cos(startRad), cN.Y + radius * Math.Sin(startRad));
                var endN = new Vec2(cN.X + radius * Math.Cos(endRad), cN.Y + radius * Math.Sin(endRad));
                var cA = ctm.ApplyPoint(startN);
                var cB = ctm.ApplyPoint(endN);
                var aMS = Math.Atan2(cA.Y - cM.Y, cA.X - cM.X);
                var aME = Math.Atan2(cB.Y - cM.Y, cB.X - cM.X);
                // The angles come from Atan2 and so lie in (−π, π]; the end angle may be
                // numerically smaller than the start angle.
                emit(new CadArc(cM, r, aMS, aME)
                {
                    Id = traversal++, SourceBlock = blockName, Layer = layer, ColorArgb = argb,
                });
            }
        }
        else
        {
            // In the non-conformal case the native angles are kept as parameters on the mapped
            // basis vectors, and the determinant's sign is passed as the orientation; a zero
            // determinant gives Sign 0 and therefore 1.
            emit(new CadEllipticalArc(cM, e0, e1, startRad, endRad, isFull, Math.Sign(det) < 0 ? -1 : 1)
            {
                Id = traversal++, SourceBlock = blockName, Layer = layer, ColorArgb = argb,
            });
        }
    }

    private static void EmitEllipse(
        Ellipse e, Affine2 ctm, string blockName,
        Dictionary<string, CadLayer> layerMap, ref int traversal, Action<CadPrimitive> emit)
    {
        // MajorAxis and MinorAxis are full lengths, so they are halved to get the semi-axes.
        var a = e.MajorAxis / 2.0;
        var b = e.MinorAxis / 2.0;
        var rot = Deg2Rad(e.Rotation);

        // Native basis vectors of the source ellipse: E0 = (a cos θ, a sin θ),
        // E1 = (-b sin θ, b cos θ). ctm.ApplyVector then produces the M-space
        // semi-axes, which stays exact under any linear CTM.
        var e1 = new Vec2(a * Math.Cos(rot), a * Math.Sin(rot));
        var e2 = new Vec2(-b * Math.Sin(rot), b * Math.Cos(rot));
        var cM = ctm.ApplyPoint(ToVec2(e.Center));
        var basisX = ctm.ApplyVector(e1);
        var basisY = ctm.ApplyVector(e2);
        double startRad = Deg2Rad(e.StartAngle);
        double endRad = Deg2Rad(e.EndAngle);
        // Three tests mark a full ellipse: the normalised angle difference is near zero, the span
        // is 360° within 1e-6, or the angles are exactly 0 and 360.
        bool isFull = Math.Abs(CadAngles.Norm(endRad - startRad)) < 1e-9
                      || Math.Abs((e.EndAngle - e.StartAngle) - 360.0) < 1e-6
                      || (e.StartAngle == 0 && e.EndAngle == 360);

        var probeDet = ctm.Determinant;
        // Ellipses always become elliptical arcs, even under a conformal transform, with
        // orientation −1 only for a negative determinant.
        emit(new CadEllipticalArc(cM, basisX, basisY, startRad, endRad, isFull,
                                  orientationSign: probeDet < 0 ? -1 : 1)
        {
            Id = traversal++,
            SourceBlock = blockName,
            Layer = e.Layer.Name,
            ColorArgb = MapColor(e, layerMap)
        });
    }

    private static void EmitPolyline2D(
        Polyline2D pl, Affine2 ctm, string blockName,
        Dictionary<string, CadLayer> layerMap, ref int traversal, Action<CadPrimitive> emit)
    {
        var verts = pl.Vertexes;
        int n = verts.Count;
        // A polyline with fewer than two vertices has no segment and emits nothing.
        if (n < 2) return;
        uint argb = MapColor(pl, layerMap);
        var layer = pl.Layer.Name;
        // A closed polyline adds the wrap-around segment from the last vertex to the first: four
        // vertices give four segments when closed and three when open.
        var count = pl.IsClosed ? n : n - 1;
        for (int i = 0; i < count; i++)
        {
            var v0 = verts[i];
            var v1 = verts[(i + 1) % n];
            var p0 = new Vec2(v0.Position.X, v0.Position.Y);
            var p1 = new Vec2(v1.Position.X, v1.Position.Y);
            // The bulge stored on a segment's starting vertex decides whether that segment is
            // straight or an arc.
            double bulge = v0.Bulge;
            if (Math.Abs(bulge) < 1e-12 || IsBulgeDegenerate(p0, p1, bulge))
            {
                var a = ctm.ApplyPoint(p0);
                var b = ctm.ApplyPoint(p1);
                // Segments that collapse to zero length after transformation are dropped without
                // using up an Id.
                if ((b - a).LengthSq > 1e-24)
                    emit(new CadLine(a, b) { Id = traversal++, SourceBlock = blockName, Layer = layer, ColorArgb = argb });
            }
            else
            {
                ComputeBulgeArc(p0, p1, bulge, out var center, out double radius, out double sa, out double ea);
                // The bulge arc is computed in native coordinates and sent through EmitArc, so it
                // gets the same circle-or-ellipse decision as ARC entities.
                EmitArc(center, radius, sa, ea, false, ctm, blockName, layer, argb, ref traversal, emit);
            }
        }
    }

    /// <summary>
    /// Uses the same test as the guard in ComputeBulgeArc, so a segment reaching ComputeBulgeArc
    /// from EmitPolyline2D never takes its zero-radius branch.
    /// </summary>
    private static bool IsBulgeDegenerate(Vec2 a, Vec2 b, double bulge)
    {
        var d = (b - a).Length;
        var theta = 2.0 * Math.Atan(bulge);
        // d ≈ 0 (coincident vertices) or the arc collapses to a flat line.
        return d < 1e-9 || Math.Abs(Math.Tan(theta)) < 1e-12;
    }

    /// <summary>
    /// AutoCAD bulge → arc geometry. For a chord (p0, p1) of length d and
    /// bulge b, the swept angle is θ = 4·atan(b) (+ CCW, − CW). The center
    /// lies on the perpendicular bisector of the chord at the signed offset
    /// (d/2) / tan(θ/2) from the chord midpoint. For a negative bulge the
    /// start and end angles are swapped so the arc always runs CCW.
    /// </summary>
    public static void ComputeBulgeArc(
        Vec2 p0, Vec2 p1, double bulge,
        out Vec2 center, out double radius, out double startAngle, out double endAngle)
    {
        var chord = p1 - p0;
        double d = chord.Length;
        // theta is half the swept angle, so tan(theta) is the tan(θ/2) in the formula above.
        double theta = 2.0 * Math.Atan(bulge);
        if (d < 1e-9 || Math.Abs(Math.Tan(theta)) < 1e-12)
        {
            // In the degenerate case the result is radius 0 at the chord midpoint, with both
            // angles set to zero.
            center = (p0 + p1) * 0.5;
            radius = 0;
            startAngle = endAngle = 0;
            return;
        }
        double h = d / 2.0 / Math.Tan(theta);              // signed offset from chord midpoint
        var mid = (p0 + p1) * 0.5;
        // The unit left normal of the chord; a positive h places the centre on the left side of
        // p0→p1.
        var normal = new Vec2(-chord.Y, chord.X) * (1.0 / d);
        center = mid + normal * h;
        radius = (p0 - center).Length;
        double sa = Math.Atan2(p0.Y - center.Y, p0.X - center.X);
        double ea = Math.Atan2(p1.Y - center.Y, p1.X - center.X);
        // Worked example: p0 (0,0), p1 (2,0), bulge tan(π/8) ≈ 0.4142 gives theta π/4 and h = 1,
        // so the centre is (1,1) and the radius √2. The start angle is −135° and the end angle
        // −45°, a 90° counter-clockwise sweep that passes below the chord.
        if (bulge >= 0)
        { startAngle = sa; endAngle = ea; }
        else
        { startAngle = ea; endAngle = sa; }
    }

    // ---------- Color helpers ----------

    private static uint MapColor(EntityObject ent, Dictionary<string, CadLayer> layerMap)
    {
        var c = ent.Color;
        // ByBlock is resolved like ByLayer, from the entity's own layer and not from the enclosing
        // insert; a layer missing from the map gives light grey.
        if (c.IsByLayer || c.IsByBlock)
        {
            return layerMap.TryGetValue(ent.Layer.Name, out var l) ? l.ColorArgb : 0xFFCCCCCC;
        }
        return MapAci(c, 0xFFCCCCCC);
    }

    private static uint MapAci(AciColor c, uint fb)
    {
        // Only indexes 1 to 9 have fixed colours; every other index returns fb, which every caller
        // here sets to opaque light grey.
        return c.Index switch
        {
            1 => 0xFFFF0000,
            2 => 0xFFFFFF00,
            3 => 0xFF00FF00,
            4 => 0xFF00FFFF,
            5 => 0xFF0000FF,
            6 => 0xFFFF00FF,
            7 => 0xFFFFFFFF,
            8 => 0xFF808080,
            9 => 0xFFC0C0C0,
            _ => fb,
        };
    }

    // ---------- Finalization ----------

    public static CadGeometryStore BuildGeometryStore(CadImportReport model, CadUnit sourceUnit, CadPlacementMode placement, out double shiftX, out double shiftY)
    {
        // Every native coordinate is multiplied by this factor.
        double mmToSceneScale = CadReferenceState.ScaleFor(sourceUnit);
        var nb = model.NativeBounds;

        double minX = nb.MinX * mmToSceneScale;
        double minY = nb.MinY * mmToSceneScale;
        double maxX = nb.MaxX * mmToSceneScale;
        double maxY = nb.MaxY * mmToSceneScale;

        shiftX = 0; shiftY = 0;
        // The shift is the centre of the scaled bounds. Example: bounds from (0,0) to (200,100)
        // with a factor of 0.001 give a shift of (0.1, 0.05). An empty report is never shifted.
        if (placement == CadPlacementMode.CenterOnImportedBounds && !nb.IsEmpty)
        {
            shiftX = (minX + maxX) * 0.5;
            shiftY = (minY + maxY) * 0.5;
        }

        // Scaling is applied first and the translation after it; continuing the example, (200,100)
        // becomes (0.2,0.1) and then (0.1,0.05), so the bounds centre lands at the origin.
        var scale = Affine2.Translation(-shiftX, -shiftY).Compose(Affine2.Scale(mmToSceneScale, mmToSceneScale));

        var outStore = new CadGeometryStore();
        var layerLookup = new Dictionary<string, CadLayer>(StringComparer.OrdinalIgnoreCase);
        foreach (var l in model.Layers)
        {
            // Layers are copied so that resetting and recounting below leaves the report's layer
            // objects unchanged.
            var nl = new CadLayer { Name = l.Name, IsVisible = l.IsVisible, ColorArgb = l.ColorArgb };
            layerLookup[l.Name] = nl;
            outStore.Layers.Add(nl);
        }

        foreach (var prim in model.NativePrimitives)
            outStore.Primitives.Add(TransformPrim(prim, scale));
        foreach (var vsl in model.NativeVisuals)
            outStore.Visuals.Add(TransformVis(vsl, scale));

        // Bounds must be recomputed before the spatial index is built, because the index receives
        // outStore.Bounds.
        outStore.RecomputeBounds();
        outStore.RecomputeContentBounds();

        // Per-layer counts are rebuilt from what was actually stored, replacing the counts
        // accumulated during import.
        foreach (var l in outStore.Layers) l.EntityCount = 0;
        foreach (var p in outStore.Primitives)
        {
            if (layerLookup.TryGetValue(p.Layer, out var layer)) layer.EntityCount++;
        }
        foreach (var v in outStore.Visuals)
        {
            if (layerLookup.TryGetValue(v.Layer, out var layer)) layer.EntityCount++;
        }

        // Only primitives are indexed; visuals stay out of the spatial index.
        outStore.Index = new SpatialIndex(outStore.Primitives, outStore.Bounds);
        return outStore;
    }

    private static CadPrimitive TransformPrim(CadPrimitive prim, Affine2 M)
    {
        switch (prim)
        {
            case CadLine line:
                return new CadLine(M.ApplyPoint(line.A), M.ApplyPoint(line.B))
                {
                    Id = line.Id, SourceHandle = line.SourceHandle, SourceBlock = line.SourceBlock,
                    Layer = line.Layer, ColorArgb = line.ColorArgb
                };
            case CadCircle circle:
                // Scaling the radius by |M11| holds because M here is a uniform scale plus a
                // translation.
                return new CadCircle(M.ApplyPoint(circle.Center), (circle.Radius * Math.Abs(M.M11)))
                {
                    Id = circle.Id, SourceHandle = circle.SourceHandle, SourceBlock = circle.SourceBlock,
                    Layer = circle.Layer, ColorArgb = circle.ColorArgb
                };
            case CadArc arc:
                // Angles are left as they are, since a positive uniform scale and a translation do
                // not rotate.
                return new CadArc(M.ApplyPoint(arc.Center), (arc.Radius * Math.Abs(M.M11)), arc.StartAngle, arc.EndAngle)
                {
                    Id = arc.Id, SourceHandle = arc.SourceHandle, SourceBlock = arc.SourceBlock,
                    Layer = arc.Layer, ColorArgb = arc.ColorArgb
                };
            case CadEllipticalArc ea:
                // The basis vectors go through ApplyVector, so only the scale applies to them and
                // the translation does not.
                return new CadEllipticalArc(M.ApplyPoint(ea.Center), M.ApplyVector(ea.BasisX), M.ApplyVector(ea.BasisY),
                                            ea.StartParam, ea.EndParam, ea.IsFullEllipse, ea.OrientationSign)
                {
                    Id = ea.Id, SourceHandle = ea.SourceHandle, SourceBlock = ea.SourceBlock,
                    Layer = ea.Layer, ColorArgb = ea.ColorArgb
                };
            default:
                // Primitive types not listed are returned as the same instance, untransformed.
                return prim;
        }
    }

    private static CadVisual TransformVis(CadVisual vis, Affine2 M)
    {
        // Text height uses the same |M11| factor; rotation and width factor are copied unchanged.
        double scale = Math.Abs(M.M11);
        switch (vis)
        {
            case CadVisualPolyline vp:
            {
                var pts = new List<Vec2>(vp.Points.Count);
                foreach (var p in vp.Points) pts.Add(M.ApplyPoint(p));
                // The Closed flag is carried over to the new polyline.
                return new CadVisualPolyline(pts, vp.Closed)
                {
                    Layer = vp.Layer, ColorArgb = vp.ColorArgb, SourceType = vp.SourceType
                };
            }
            case CadVisualFill vf:
            {
                var rings = new List<IReadOnlyList<Vec2>>(vf.Rings.Count);
                foreach (var ring in vf.Rings)
                {
                    var pts = new List<Vec2>(ring.Count);
                    foreach (var p in ring) pts.Add(M.ApplyPoint(p));
                    rings.Add(pts);
                }
                return new CadVisualFill(rings)
                {
                    Layer = vf.Layer, ColorArgb = vf.ColorArgb, SourceType = vf.SourceType
                };
            }
            case CadVisualText vt:
                return new CadVisualText(vt.Text, M.ApplyPoint(vt.Position),
                                         vt.Height * scale, vt.Rotation, vt.WidthFactor)
                {
                    Layer = vt.Layer, ColorArgb = vt.ColorArgb, SourceType = vt.SourceType
                };
            default:
                return vis;
        }
    }
}
