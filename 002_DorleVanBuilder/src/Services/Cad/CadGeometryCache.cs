/*
 * Saves a parsed CAD geometry store to a binary file in the user's application-data folder and
 * reads it back, so the drawing need not be parsed again. SaveGeometry and TryLoadGeometry walk
 * the same layout in the same order: layers, then primitives, then visuals. Each Write helper has
 * a Read twin that must consume its fields in exactly the order they were written. ComputeCacheKey
 * turns the import settings into a hex digest. Bounds and the spatial index are not stored;
 * loading rebuilds them from the decoded primitives.
 */
using System.IO;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

/// <summary>
/// Silent on-disk cache of a parsed CAD geometry store.
/// Shape: a magic number, the exact counts, then for each layer
/// its name/visibility/colour/entity-count, then each primitive as a kind byte + its id/source/
/// block/layer/colour + its coordinates, then each visual as a kind byte + its fields.
/// A file with a different magic is rejected outright as a miss rather than mis-decoded; any read
/// problem also degrades to a miss (the caller then simply parses normally). Writes are similarly
/// best-effort.
/// </summary>
public static class CadGeometryCache
{
    /// <summary>
    /// Cache files are named by the given string alone, so two stores saved under the same string
    /// overwrite each other.
    /// </summary>
    private static string CachePath(string fileHash) => Path.Combine(CacheDir, fileHash + ".bin");

    /// <summary>
    /// The folder is created only on save, so a load before any save finds no file and reports a
    /// miss.
    /// </summary>
    private static string CacheDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DORLEVAN", "Builder", "cad-cache");

    /// <summary>
    /// This is the only format check, so a layout change that keeps this value would let older
    /// files be decoded with the new field order.
    /// </summary>
    private const int Magic = 0x43414432; // "CAD2"

    /// <summary>
    /// The file's hash, code page, unit, placement and both offsets all feed the key, so changing
    /// any one of them selects a different cache file.
    /// </summary>
    public static string ComputeCacheKey(string fileHash, int codePage, Models.Cad.CadUnit unit, Models.Cad.CadPlacementMode placement, double xOffsetM, double yOffsetM)
    {
        // Each field is followed by a separator resolved from the constant tables. The two offsets
        // are formatted with a format string resolved the same way, so their text, and therefore
        // the key, depends on that format.
        var key = fileHash
            + StringLookup.Resolve(ConstantTables.Blob312.Data31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            + codePage
            + StringLookup.Resolve(ConstantTables.Blob322.Data32, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            + (int)unit
            + StringLookup.Resolve(ConstantTables.Blob332.Data33, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            + (int)placement
            + StringLookup.Resolve(ConstantTables.Blob342.Data34, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            + xOffsetM.ToString(StringLookup.Resolve(ConstantTables.Blob352.Data35, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
            + StringLookup.Resolve(ConstantTables.Blob362.Data36, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            + yOffsetM.ToString(StringLookup.Resolve(ConstantTables.Blob372.Data37, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        // SHA-256 of the UTF-8 text, hex-encoded, always yields 64 uppercase characters, however
        // long the hash and settings text are.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key)));
    }

    /// <summary>
    /// Upper bound on any cached element count. A legitimate store of a 2D drawing never
    /// approaches this; the cap only stops a corrupt or hostile cache file from triggering a
    /// multi-gigabyte allocation before the reader hits end-of-stream.
    /// </summary>
    private const int MaxCacheCount = 50_000_000;

    /// <summary>
    /// Each group is preceded by its count, taken from the same collection that is then iterated,
    /// so the count always matches the records that follow.
    /// </summary>
    public static void SaveGeometry(string fileHash, CadGeometryStore store)
    {
        try
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(CacheDir);
            // File.Create truncates any existing file. If a later write throws, the partial file
            // stays behind; a load of it then fails at end-of-stream or on a bad kind byte and
            // becomes a miss.
            using var fs = File.Create(CachePath(fileHash));
            using var w = new BinaryWriter(fs);
            w.Write(Magic);
            w.Write(store.Layers.Count);
            foreach (var layer in store.Layers)
            {
                w.Write(layer.Name);
                w.Write(layer.IsVisible);
                w.Write(layer.ColorArgb);
                w.Write(layer.EntityCount);
            }
            w.Write(store.Primitives.Count);
            foreach (var p in store.Primitives)
            {
                WritePrimitive(w, p);
            }
            w.Write(store.Visuals.Count);
            foreach (var v in store.Visuals)
            {
                WriteVisual(w, v);
            }
        }
        catch
        {
            // Cache is best-effort — never surface I/O trouble to the user.
        }
    }

    /// <summary>
    /// Returns true only after every record decodes. The out store is never null and is empty on
    /// any miss.
    /// </summary>
    public static bool TryLoadGeometry(string fileHash, out CadGeometryStore store)
    {
        store = new CadGeometryStore();
        try
        {
            var path = CachePath(fileHash);
            // A missing file is the common miss and returns without throwing.
            if (!File.Exists(path))
            {
                return false;
            }
            using var fs = File.OpenRead(path);
            using var r = new BinaryReader(fs);
            // The magic is checked before any count is trusted, so a file of another format is
            // rejected before any allocation.
            if (r.ReadInt32() != Magic)
            {
                return false;
            }
            // ReadCount bounds each count before its loop, so a damaged count throws instead of
            // driving a huge loop.
            var layerCount = ReadCount(r);
            for (var i = 0; i < layerCount; i++)
            {
                store.Layers.Add(new CadLayer
                {
                    Name = r.ReadString(),
                    IsVisible = r.ReadBoolean(),
                    ColorArgb = r.ReadUInt32(),
                    EntityCount = r.ReadInt32(),
                });
            }
            var primCount = ReadCount(r);
            for (var i = 0; i < primCount; i++)
            {
                store.Primitives.Add(ReadPrimitive(r));
            }
            var visualCount = ReadCount(r);
            for (var i = 0; i < visualCount; i++)
            {
                store.Visuals.Add(ReadVisual(r));
            }
            // Bounds are not in the file, so they are recomputed from the decoded geometry.
            // RecomputeBounds must run before the index is built, because the index takes
            // store.Bounds.
            store.RecomputeBounds();
            store.RecomputeContentBounds();
            store.Index = new SpatialIndex(store.Primitives, store.Bounds);
            return true;
        }
        catch
        {
            // Replaces the partly filled store, so a caller never sees half-loaded layers or
            // primitives.
            store = new CadGeometryStore();
            return false;
        }
    }

    /// <summary>
    /// This is the header for every primitive. ReadShared must read these five fields in this
    /// order.
    /// </summary>
    private static void WriteShared(BinaryWriter w, CadPrimitive p)
    {
        w.Write(p.Id);
        w.Write(p.SourceHandle);
        w.Write(p.SourceBlock);
        w.Write(p.Layer);
        w.Write(p.ColorArgb);
    }

    /// <summary>
    /// Tuple elements are evaluated left to right, so this reads the id, handle, source block,
    /// layer and colour exactly as WriteShared wrote them.
    /// </summary>
    private static (int Id, string Handle, string Source, string Layer, uint Color) ReadShared(BinaryReader r)
        => (r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadUInt32());

    private static int ReadCount(BinaryReader r)
    {
        // A corrupt or hostile cache file could otherwise request a multi-gigabyte allocation
        // (List<T> preallocation, array sizing) before the next read throws at end-of-stream.
        // Any count outside a generous real-world bound is treated as corruption. The exception
        // is caught and becomes a cache miss, so the message never reaches a user.
        const int maxCount = MaxCacheCount;
        var count = r.ReadInt32();
        // For example, a count of -1 or 60,000,000 throws, while 0 is accepted and yields an empty
        // group.
        if (count < 0 || count > maxCount)
        {
            throw new InvalidDataException("Cache count out of range.");
        }
        return count;
    }

    /// <summary>
    /// Each primitive is one kind byte, the shared header, then kind-specific numbers. A line is
    /// two points (four doubles, 32 bytes), a circle is a point and a radius, an arc adds start and
    /// end angles, and an elliptical arc is three points, two parameters, a flag and an int sign.
    /// </summary>
    private static void WritePrimitive(BinaryWriter w, CadPrimitive p)
    {
        w.Write((byte)p.Kind);
        WriteShared(w, p);
        switch (p)
        {
            case CadLine c:
                WriteVec(w, c.A);
                WriteVec(w, c.B);
                break;
            case CadCircle c:
                WriteVec(w, c.Center);
                w.Write(c.Radius);
                break;
            case CadArc c:
                WriteVec(w, c.Center);
                w.Write(c.Radius);
                w.Write(c.StartAngle);
                w.Write(c.EndAngle);
                break;
            case CadEllipticalArc c:
                WriteVec(w, c.Center);
                WriteVec(w, c.BasisX);
                WriteVec(w, c.BasisY);
                w.Write(c.StartParam);
                w.Write(c.EndParam);
                w.Write(c.IsFullEllipse);
                w.Write(c.OrientationSign);
                break;
        }
    }

    /// <summary>
    /// The visual header is kind, layer, colour and source type, without the id and handle that
    /// primitives carry. ReadVisual consumes it in the same order.
    /// </summary>
    private static void WriteVisual(BinaryWriter w, CadVisual v)
    {
        w.Write((byte)v.Kind);
        w.Write(v.Layer);
        w.Write(v.ColorArgb);
        w.Write(v.SourceType);
        switch (v)
        {
            case CadVisualPolyline pl:
                // Points are prefixed by their count so the reader can size its list; the closed
                // flag comes after the points.
                w.Write(pl.Points.Count);
                foreach (var p in pl.Points)
                {
                    WriteVec(w, p);
                }
                w.Write(pl.Closed);
                break;
            case CadVisualFill f:
                w.Write(f.Rings.Count);
                foreach (var ring in f.Rings)
                {
                    // Fills nest their counts: the ring count, then for each ring its point count
                    // and its points. For example, rings of 4 and 3 points are written as 2, 4,
                    // four points, 3, three points.
                    w.Write(ring.Count);
                    foreach (var p in ring)
                    {
                        WriteVec(w, p);
                    }
                }
                break;
            case CadVisualText t:
                w.Write(t.Text);
                WriteVec(w, t.Position);
                w.Write(t.Height);
                w.Write(t.Rotation);
                w.Write(t.WidthFactor);
                break;
        }
    }

    /// <summary>
    /// Mirrors WriteVisual field for field. Every count goes through ReadCount, including each
    /// ring's point count, so nested counts are bounded too.
    /// </summary>
    private static CadVisual ReadVisual(BinaryReader r)
    {
        var kind = (CadVisualKind)r.ReadByte();
        var layer = r.ReadString();
        var color = r.ReadUInt32();
        var source = r.ReadString();
        switch (kind)
        {
            case CadVisualKind.Polyline:
            {
                var n = ReadCount(r);
                var pts = new List<Vec2>(n);
                for (var i = 0; i < n; i++)
                {
                    pts.Add(ReadVec(r));
                }
                var closed = r.ReadBoolean();
                return new CadVisualPolyline(pts, closed) { Layer = layer, ColorArgb = color, SourceType = source };
            }
            case CadVisualKind.Fill:
            {
                var ringCount = ReadCount(r);
                var rings = new List<IReadOnlyList<Vec2>>(ringCount);
                for (var i = 0; i < ringCount; i++)
                {
                    var n = ReadCount(r);
                    var pts = new List<Vec2>(n);
                    for (var j = 0; j < n; j++)
                    {
                        pts.Add(ReadVec(r));
                    }
                    rings.Add(pts);
                }
                return new CadVisualFill(rings) { Layer = layer, ColorArgb = color, SourceType = source };
            }
            case CadVisualKind.Text:
            {
                var text = r.ReadString();
                var pos = ReadVec(r);
                var height = r.ReadDouble();
                var rotation = r.ReadDouble();
                var widthFactor = r.ReadDouble();
                return new CadVisualText(text, pos, height, rotation, widthFactor) { Layer = layer, ColorArgb = color, SourceType = source };
            }
            // An unrecognised kind byte throws here; TryLoadGeometry catches it and reports a
            // miss.
            default:
                throw new InvalidDataException("Unknown cache visual kind.");
        }
    }

    /// <summary>
    /// A point is stored as two doubles, X then Y, with no prefix.
    /// </summary>
    private static void WriteVec(BinaryWriter w, Vec2 v)
    {
        w.Write(v.X);
        w.Write(v.Y);
    }

    /// <summary>
    /// C# evaluates arguments left to right, so X is read before Y, matching WriteVec.
    /// </summary>
    private static Vec2 ReadVec(BinaryReader r) => new(r.ReadDouble(), r.ReadDouble());

    private static CadPrimitive ReadPrimitive(BinaryReader r)
    {
        var kind = (CadEntityKind)r.ReadByte();
        var (id, handle, source, layer, color) = ReadShared(r);
        // Constructor arguments are read left to right. For example, an arc reads its center,
        // radius, start angle and end angle in the order WritePrimitive wrote them. An unknown
        // kind byte throws and becomes a miss.
        CadPrimitive primitive = kind switch
        {
            CadEntityKind.Line => new CadLine(ReadVec(r), ReadVec(r)),
            CadEntityKind.Circle => new CadCircle(ReadVec(r), r.ReadDouble()),
            CadEntityKind.Arc => new CadArc(ReadVec(r), r.ReadDouble(), r.ReadDouble(), r.ReadDouble()),
            CadEntityKind.EllipticalArc => ReadEllipticalArc(r),
            _ => throw new InvalidDataException("Unknown cache primitive kind."),
        };
        // The shared header is read before the geometry but applied after it, because the concrete
        // constructors take only geometry.
        return ApplyShared(primitive, id, handle, source, layer, color);
    }

    private static CadEllipticalArc ReadEllipticalArc(BinaryReader r)
    {
        var center = ReadVec(r);
        var basisX = ReadVec(r);
        var basisY = ReadVec(r);
        // Reads the start parameter, end parameter, full-ellipse flag and orientation sign in the
        // order WritePrimitive wrote them.
        return new CadEllipticalArc(center, basisX, basisY, r.ReadDouble(), r.ReadDouble(), r.ReadBoolean(), r.ReadInt32());
    }

    /// <summary>
    /// For example, a line read with A=(0,0), B=(1,0) and id 7 comes back as a new line with the
    /// same points, Id 7 and the header strings and colour set.
    /// </summary>
    private static CadPrimitive ApplyShared(CadPrimitive raw, int id, string handle, string source, string layer, uint color)
        // The switch rebuilds the matching concrete kind; the default arm passes the primitive
        // through unchanged.
        => raw switch
        {
            CadLine c => new CadLine(c.A, c.B) { Id = id, SourceHandle = handle, SourceBlock = source, Layer = layer, ColorArgb = color },
            CadCircle c => new CadCircle(c.Center, c.Radius) { Id = id, SourceHandle = handle, SourceBlock = source, Layer = layer, ColorArgb = color },
            CadArc c => new CadArc(c.Center, c.Radius, c.StartAngle, c.EndAngle) { Id = id, SourceHandle = handle, SourceBlock = source, Layer = layer, ColorArgb = color },
            CadEllipticalArc c => new CadEllipticalArc(c.Center, c.BasisX, c.BasisY, c.StartParam, c.EndParam, c.IsFullEllipse, c.OrientationSign) { Id = id, SourceHandle = handle, SourceBlock = source, Layer = layer, ColorArgb = color },
            _ => raw,
        };
}
