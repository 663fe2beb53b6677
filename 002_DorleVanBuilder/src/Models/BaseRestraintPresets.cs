/*
 * Maps named support presets to six fixity flags and back, and converts a fixity to and from a
 * six-element bool array in UX, UY, UZ, RX, RY, RZ order or to one line of text. TryResolve goes
 * from a name to flags, and MatchOrCustom goes from flags back to the first preset that matches.
 */
using System;
using System.Collections.Generic;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Named fixity presets for base supports.
    /// </summary>
    public static class BaseRestraintPresets
    {
        public const string Custom = "Custom";

        /// <summary>
        /// MatchOrCustom scans presets in this order. Each name must also be a key in _table, or
        /// the _table[n] indexer there throws.
        /// </summary>
        private static readonly IReadOnlyList<string> _names = new[]
        {
            "Fixed", "Pinned", "Roller X", "Roller Y", "Free"
        };

        /// <summary>
        /// Lookup ignores case, so "pinned" resolves the same as "Pinned".
        /// </summary>
        private static readonly Dictionary<string, BaseRestraintDof> _table = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Fixed"]    = new BaseRestraintDof(true,  true,  true,  true,  true,  true),
            ["Pinned"]   = new BaseRestraintDof(true,  true,  true,  false, false, false),
            ["Roller X"] = new BaseRestraintDof(false, true,  true,  false, false, false),
            ["Roller Y"] = new BaseRestraintDof(true,  false, true,  false, false, false),
            ["Free"]     = new BaseRestraintDof(false, false, false, false, false, false)
        };

        public static IReadOnlyList<string> Names => _names;

        public static bool TryResolve(string? preset, out BaseRestraintDof dof)
        {
            // On a blank or null name, dof stays all-false, which equals "Free". Callers must
            // check the return value.
            dof = default;
            if (string.IsNullOrWhiteSpace(preset)) return false;
            return _table.TryGetValue(preset, out dof);
        }

        /// <summary>
        /// Returns the name of the preset whose DOF matches <paramref name="dof"/>, or "Custom".
        /// </summary>
        public static string MatchOrCustom(BaseRestraintDof dof)
        {
            // Any all-false fixity, such as default, returns "Free".
            // (true,true,true,false,false,false) returns "Pinned".
            foreach (var n in _names)
                if (_table[n].Equals(dof)) return n;
            return Custom;
        }

        public static bool[] ToDofArray(BaseRestraintDof dof) =>
            new[] { dof.UX, dof.UY, dof.UZ, dof.RX, dof.RY, dof.RZ };

        public static BaseRestraintDof FromDofArray(bool[]? v)
        {
            // A null array or one of the wrong length gives all six flags false, not an error.
            if (v is null || v.Length != 6) return default;
            return new BaseRestraintDof(v[0], v[1], v[2], v[3], v[4], v[5]);
        }

        public static string Format(BaseRestraintDof d) =>
            $"UX={d.UX},UY={d.UY},UZ={d.UZ},RX={d.RX},RY={d.RY},RZ={d.RZ}";
    }
}
