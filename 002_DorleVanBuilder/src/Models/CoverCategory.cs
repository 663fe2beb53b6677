/*
 * Defines twelve concrete cover categories, each with a key, a display label and a default cover
 * in millimetres, and looks them up by key without regard to case. ResolveLegacy turns an older
 * element name, a label or a key into category keys. One legacy name such as "slab" can expand to
 * several categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Element classes for per-category concrete cover, each with a display label
    /// and a default cover in millimetres.
    /// </summary>
    public static class CoverCategory
    {
        /// <summary>
        /// Key is the lookup identity, Label is the text shown to users, and DefaultMm is the cover
        /// in millimetres.
        /// </summary>
        public sealed record Def(string Key, string Label, double DefaultMm);

        public const string Columns = "Columns";
        public const string Beams = "Beams";
        public const string RcSlabs = "RcSlabs";
        public const string PtSlabs = "PtSlabs";
        public const string ShearWalls = "ShearWalls";
        public const string CoreWalls = "CoreWalls";
        public const string RetainingWalls = "RetainingWalls";
        public const string Raft = "Raft";
        public const string IsolatedFooting = "IsolatedFooting";
        public const string StripFootings = "StripFootings";
        public const string PileCaps = "PileCaps";
        public const string Piles = "Piles";

        public static readonly IReadOnlyList<Def> All = new[]
        {
            new Def(Columns, "Columns", 40),
            new Def(Beams, "Beams", 40),
            new Def(RcSlabs, "R.C. Slabs", 30),
            new Def(PtSlabs, "P.T. Slabs", 30),
            new Def(ShearWalls, "Shear Walls", 40),
            new Def(CoreWalls, "Core Walls", 40),
            new Def(RetainingWalls, "Retaining Walls", 50),
            new Def(Raft, "Raft", 50),
            new Def(IsolatedFooting, "Isolated Footing", 50),
            new Def(StripFootings, "Strip Footings", 50),
            new Def(PileCaps, "Pile Caps", 50),
            new Def(Piles, "Piles", 50)
        };

        /// <summary>
        /// ToDictionary throws on a duplicate key, so keys in All must differ even when case is
        /// ignored.
        /// </summary>
        private static readonly Dictionary<string, Def> ByKey = All.ToDictionary(d => d.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An unknown key comes back unchanged as its own label.
        /// </summary>
        public static string LabelFor(string key) =>
            ByKey.TryGetValue(key, out var d) ? d.Label : key;

        /// <summary>
        /// An unknown key falls back to 40 mm, the same default as Columns and Beams.
        /// </summary>
        public static double DefaultFor(string key) =>
            ByKey.TryGetValue(key, out var d) ? d.DefaultMm : 40;

        /// <summary>
        /// Trims before lookup, so " Beams " counts as known. LabelFor and DefaultFor do not trim,
        /// so that same input misses there.
        /// </summary>
        public static bool IsKnownKey(string? key) =>
            !string.IsNullOrWhiteSpace(key) && ByKey.ContainsKey(key.Trim());

        /// <summary>
        /// Map an old element name, a label or a key into category keys. Unrecognized
        /// names return an empty list.
        /// </summary>
        public static IReadOnlyList<string> ResolveLegacy(string? oldElementNameOrKey)
        {
            string s = (oldElementNameOrKey ?? "").Trim();
            if (s.Length == 0) return Array.Empty<string>();
            // Returns the canonical key casing, so "rcslabs" becomes "RcSlabs".
            if (IsKnownKey(s)) return new[] { ByKey[s].Key };

            // Labels are tried only after keys. "R.C. Slabs" maps to RcSlabs here, while "Columns"
            // already matched as a key.
            var label = All.FirstOrDefault(d => string.Equals(d.Label, s, StringComparison.OrdinalIgnoreCase));
            if (label != null) return new[] { label.Key };

            // Lowercased singular names fan out. "Wall" gives ShearWalls and CoreWalls,
            // "foundation" gives all five foundation keys, and retaining wall is accepted with or
            // without the space.
            switch (s.ToLowerInvariant())
            {
                case "column": return new[] { Columns };
                case "beam": return new[] { Beams };
                case "slab": return new[] { RcSlabs, PtSlabs };
                case "wall": return new[] { ShearWalls, CoreWalls };
                case "retaining wall": return new[] { RetainingWalls };
                case "retainingwall": return new[] { RetainingWalls };
                case "foundation": return new[] { Raft, IsolatedFooting, StripFootings, PileCaps, Piles };
                // Any other name, such as "stair", yields an empty list rather than a fallback
                // category.
                default: return Array.Empty<string>();
            }
        }
    }
}
