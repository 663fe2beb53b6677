/*
 * Writes auto seismic and auto wind load parameters into an ETABS model through the DatabaseTables
 * editing API, then reads the table back to confirm what was stored. ApplyAutoLateralLoads picks
 * the written load patterns of each type. TryApplyAutoSeismic and TryApplyAutoWind check the
 * settings and build lists of field specs. TryWriteAutoLateralTable finds the code's table, maps
 * each spec to a column by name matching, rewrites one row per pattern, applies the edit, re-reads
 * the table to compare every written cell, and finally asks ETABS which code each pattern carries.
 * No state is kept between calls: results flow into the BuildResult's LogEntries, Warnings and
 * Errors and into out error strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;
using static ConstantTables;

namespace DorleVan.Builder.Services.EtabsDirect
{
    /// <summary>
    /// A static class whose only static data are the public constants and the
    /// WindFallbackCandidates array, so each method can be called on its own. Almost all
    /// user-facing text and match tokens come from StringLookup.Resolve calls rather than literals,
    /// and the same call pattern repeats for every string.
    /// </summary>
    public static class LateralLoadTables
    {
        /// <summary>
        /// Concept labels exposed as compile-time constants. Because they are const, their values
        /// are copied into any assembly that reads them at compile time, so changing one means
        /// rebuilding those callers as well.
        /// </summary>
        public const string ConceptCtXCombined = "Ct (ft), x";
        public const string ConceptCt = "Ct";
        public const string ConceptXExponent = "x";
        public const string ConceptSs = "0.2 Sec Spectral Accel., Ss";
        public const string ConceptS1 = "1 Sec Spectral Accel., S1";
        public const string ConceptWindSpeed = "Wind Speed (mph)";

        /// <summary>
        /// Returns one of two labels. Seismic gets its own string, and any other value (Wind is the
        /// only other member of AutoLateralLoadType) gets the other. The label is used inside
        /// DescribeCodeTable, as the prefix of many log lines, and as the substring
        /// TryWriteAutoLateralTable searches for in table keys and names when the exact table is
        /// missing.
        /// </summary>
        public static string GetLoadTableName(AutoLateralLoadType loadType)
        {
            if (loadType != AutoLateralLoadType.Seismic)
            {
                return StringLookup.Resolve(ByteTable123.Bytes12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            return StringLookup.Resolve(ByteTable133.tab, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
        }

        /// <summary>
        /// Builds the ETABS table name for a load type and code. The code is first normalized
        /// against SeismicWindOptions.AsceCodes. When Normalize gives an empty result, a separate
        /// fallback string is returned instead of a built name, and TryWriteAutoLateralTable treats
        /// a zero-length name as an unsupported code. Otherwise the name is a prefix, then
        /// GetLoadTableName(loadType), then a separator, then the normalized code.
        /// </summary>
        public static string DescribeCodeTable(AutoLateralLoadType loadType, string? code)
        {
            string normalized = SeismicWindOptions.Normalize(code, SeismicWindOptions.AsceCodes, StringLookup.Resolve(ByteTable143.Bytes14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            if (normalized.Length == 0)
            {
                return StringLookup.Resolve(ByteTable153.Bytes15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            return StringLookup.Resolve(ByteTable163.Bytes16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + GetLoadTableName(loadType) +
                StringLookup.Resolve(ByteTable173.Bytes17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + normalized;
        }

        /// <summary>
        /// True when the trimmed value is empty or equals one sentinel token, compared
        /// case-insensitively. A null input is replaced by a StringLookup fallback before trimming.
        /// Callers use it to refuse a wind exposure, to skip blank names in ValueContainsToken, to
        /// flag blank direction cells during checking, and to flag a blank code reported by ETABS.
        /// </summary>
        public static bool IsBlankOrNone(string? value)
        {
            var trimmed = (value ?? StringLookup.Resolve(ByteTable183.Bytes18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
            return trimmed.Length == 0 ||
                string.Equals(trimmed, StringLookup.Resolve(ByteTable193.Bytes19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a load-pattern type string to Wind, Seismic or null. The input is trimmed and
        /// lower-cased with the invariant culture, then compared ordinally against one token for
        /// Wind and four tokens for Seismic. Anything else, including a blank or null type, gives
        /// null, so GetWrittenPatternsOfType ignores that definition.
        /// </summary>
        public static AutoLateralLoadType? ParseLateralLoadType(string? type)
        {
            var t = (type ?? StringLookup.Resolve(ByteTable203.Bytes20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim().ToLowerInvariant();
            if (t == StringLookup.Resolve(ByteTable213.Bytes21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) return AutoLateralLoadType.Wind;
            if (t == StringLookup.Resolve(ByteTable223.Bytes22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                t == StringLookup.Resolve(ByteTable233.Bytes23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                t == StringLookup.Resolve(ByteTable243.Bytes24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                t == StringLookup.Resolve(ByteTable253.Bytes25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) return AutoLateralLoadType.Seismic;
            return null;
        }

        /// <summary>
        /// Returns the names of pattern definitions that both parse to loadType and appear in
        /// writtenSet. Names are trimmed and compared case-insensitively. Each name is returned
        /// once, in the order the definitions are enumerated. A null definitions sequence or a null
        /// writtenSet acts as empty, which gives an empty result, and ApplyAutoLateralLoads then
        /// logs that the load type is skipped.
        /// </summary>
        public static IReadOnlyList<string> GetWrittenPatternsOfType(
            IEnumerable<LoadPatternDefinition> definitions,
            IReadOnlyList<string>? writtenSet,
            AutoLateralLoadType loadType)
        {
            // The case-insensitive comparer lets a written name 'eqx' match a definition named
            // 'EQX'.
            var written = new HashSet<string>(writtenSet ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            // Tracks names already returned. seen.Add runs last in the condition below, so a name
            // is only recorded after it passes the type and written checks, and a second
            // definition with the same name in any case is dropped.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            foreach (var d in definitions ?? Enumerable.Empty<LoadPatternDefinition>())
            {
                var name = (d?.Name ?? StringLookup.Resolve(ByteTable263.Bytes26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                // A definition whose trimmed name is empty is skipped before its type is parsed.
                if (name.Length == 0) continue;
                var t = ParseLateralLoadType(d!.Type);
                if (t == loadType && written.Contains(name) && seen.Add(name))
                {
                    result.Add(name);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the one column whose name matches one of the candidate names, trying looser rules
        /// in turn and stopping at the first rule that yields exactly one column. Phase one tests
        /// exact case-insensitive equality after trimming. Phase two tests case-insensitive
        /// substring containment for candidates of three or more characters, longest first. Each
        /// phase checks field names first (pass 0) and display names second (pass 1). On success
        /// match.Index is the column position; on failure error lists the candidates and any
        /// ambiguity notes.
        /// </summary>
        public static bool FindColumnMatch(
            IReadOnlyList<string> fieldNames,
            IReadOnlyList<string> displayNames,
            IReadOnlyList<string> candidates,
            out ColumnMatch match,
            out string error)
        {
            // Both out values are assigned first so every return path leaves them set; error keeps
            // this StringLookup default when a match is found.
            match = default;
            error = StringLookup.Resolve(ByteTable273.Bytes27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            // With no field names nothing can match, so the method fails at once with its own
            // message and without notes.
            if (fieldNames == null || fieldNames.Count == 0)
            {
                error = StringLookup.Resolve(ByteTable283.Bytes28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return false;
            }

            // Collects one note per candidate that matched more than one column, so the final
            // error can explain why a name that is present was still rejected as ambiguous.
            var notes = new List<string>();
            // The pass loop wraps the candidate loop, so every candidate is tried against field
            // names before any is tried against display names. A later candidate that equals a
            // field name therefore wins over an earlier candidate that equals only a display name.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var candidateRaw in candidates)
                {
                    var candidate = TrimOrEmpty(candidateRaw);
                    // Blank candidates are skipped. They could never hit anyway, because empty
                    // cells are excluded in the comparison below.
                    if (candidate.Length == 0) continue;

                    var exactHits = new List<int>();
                    for (int i = 0; i < fieldNames.Count; i++)
                    {
                        // Pass 0 reads the trimmed field name. Pass 1 reads the trimmed display
                        // name through DisplayCell, which copes with a null or shorter
                        // displayNames list.
                        var cell = pass == 0 ? TrimOrEmpty(fieldNames[i]) : DisplayCell(i);
                        // Empty cells never match. A column with no display name therefore cannot
                        // be hit in pass 1, only in pass 0 by its field name.
                        if (cell.Length > 0 && string.Equals(cell, candidate, StringComparison.OrdinalIgnoreCase))
                        {
                            exactHits.Add(i);
                        }
                    }

                    // Exactly one hit is required. With fields ['Name','Dir'] and candidate 'dir',
                    // only index 1 equals it, so the method returns at once without trying later
                    // candidates or passes.
                    if (exactHits.Count == 1)
                    {
                        var hit = exactHits[0];
                        // Field is always taken from fieldNames, even when the hit came from a
                        // display name on pass 1. Callers therefore get the field key that ETABS
                        // uses as the column name, not the display text.
                        var column = TrimOrEmpty(fieldNames[exactHits[0]]);
                        // How is readable text built from StringLookup pieces. It names the pass
                        // (field or display) and the candidate, and only feeds log lines.
                        match = new ColumnMatch(hit, column,
                            StringLookup.Resolve(ByteTable293.Bytes29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (pass == 0
                                ? StringLookup.Resolve(ByteTable313.Bytes31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(ByteTable303.Bytes30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(ByteTable323.Bytes32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            candidate +
                            StringLookup.Resolve(ByteTable333.Bytes33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        return true;
                    }

                    // Two or more equal cells make the candidate ambiguous. A note is added and
                    // the search goes on with the next candidate instead of picking one of the
                    // hits.
                    if (exactHits.Count > 1)
                    {
                        notes.Add(
                            StringLookup.Resolve(ByteTable343.Bytes34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (pass == 0
                                ? StringLookup.Resolve(ByteTable363.Bytes36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(ByteTable353.Bytes35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(ByteTable373.Bytes37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            candidate +
                            StringLookup.Resolve(ByteTable383.Bytes38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            exactHits.Count +
                            StringLookup.Resolve(ByteTable393.Bytes39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                }
            }

            // Candidates shorter than three trimmed characters are left out of substring matching.
            // OrderByDescending is a stable sort, so candidates of equal length keep their given
            // order while longer ones are tried first. Example: with ['Dir','Direction'],
            // 'Direction' is tested before 'Dir'.
            var partials = candidates.Where(c => TrimOrEmpty(c).Length >= 3)
                .OrderByDescending(c => TrimOrEmpty(c).Length)
                .ToList();
            // The pass order is the same as in the exact phase: field names first, then display
            // names, for every partial candidate.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var partial in partials)
                {
                    var candidate = TrimOrEmpty(partial);
                    var partialHits = new List<int>();
                    for (int i = 0; i < fieldNames.Count; i++)
                    {
                        var cell = pass == 0 ? TrimOrEmpty(fieldNames[i]) : DisplayCell(i);
                        // A case-insensitive substring test. Candidate 'Ecc' would hit both
                        // 'XDirPlusEcc' and 'XDirMinusEcc', giving two hits, which is noted as
                        // ambiguous rather than chosen.
                        if (cell.Length > 0 && cell.IndexOf(candidate, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            partialHits.Add(i);
                        }
                    }

                    // As in the exact phase, a single column containing the candidate is accepted
                    // immediately.
                    if (partialHits.Count == 1)
                    {
                        var hit = partialHits[0];
                        var column = TrimOrEmpty(fieldNames[partialHits[0]]);
                        match = new ColumnMatch(hit, column,
                            StringLookup.Resolve(ByteTable403.Bytes40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (pass == 0
                                ? StringLookup.Resolve(ByteTable423.Bytes42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(ByteTable413.Bytes41, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(ByteTable433.Bytes43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            candidate +
                            StringLookup.Resolve(ByteTable443.Bytes44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        return true;
                    }

                    if (partialHits.Count > 1)
                    {
                        notes.Add(
                            StringLookup.Resolve(ByteTable453.Bytes45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            candidate +
                            StringLookup.Resolve(ByteTable463.Bytes46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            partialHits.Count +
                            StringLookup.Resolve(ByteTable473.Bytes47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (pass == 0
                                ? StringLookup.Resolve(ByteTable493.Bytes49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(ByteTable483.Bytes48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(ByteTable503.Bytes50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                }
            }

            // Reached only when neither phase found a unique column. The error joins the raw,
            // untrimmed candidate list. It then adds the ambiguity notes if any were collected, or
            // a different StringLookup ending if none were, so a reader can tell "not present"
            // from "present more than once".
            error = StringLookup.Resolve(ByteTable513.Bytes51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                string.Join(StringLookup.Resolve(ByteTable523.Bytes52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), candidates) +
                StringLookup.Resolve(ByteTable533.Bytes53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                (notes.Count > 0
                    ? StringLookup.Resolve(ByteTable553.Bytes55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                      string.Join(StringLookup.Resolve(ByteTable563.Bytes56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), notes) +
                      StringLookup.Resolve(ByteTable573.Bytes57, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ByteTable543.Bytes54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            return false;

            // A local helper that reads displayNames. A null list or an index past its end yields
            // a StringLookup fallback instead of throwing, so callers may pass a display list
            // shorter than fieldNames.
            string DisplayCell(int i)
            {
                if (displayNames == null || i >= displayNames.Count)
                {
                    return StringLookup.Resolve(ByteBlock556.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                }

                return TrimOrEmpty(displayNames[i]);
            }
        }

        /// <summary>
        /// Formats with InvariantCulture and a fixed StringLookup format string, so the decimal
        /// separator is '.' whatever the machine's culture. Every numeric spec value and every
        /// converted length passes through here, and ValuesMatch later parses the values back with
        /// the same culture.
        /// </summary>
        public static string FormatInvariant(double value) =>
            value.ToString(StringLookup.Resolve(ByteTable583.Bytes58, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds a comparison key by trimming, removing every whitespace character (not only at
        /// the ends) and lower-casing with the invariant culture. Example: '  Ab C\td ' becomes
        /// 'abcd'. The char buffer is sized to the input and n counts the filled slots, so new
        /// string(chars, 0, n) keeps only the kept characters.
        /// </summary>
        public static string CollapseKey(string? name)
        {
            var raw = (name ?? StringLookup.Resolve(ByteTable593.Bytes59, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
            var chars = new char[raw.Length];
            int n = 0;
            foreach (var ch in raw)
            {
                if (!char.IsWhiteSpace(ch))
                {
                    chars[n++] = char.ToLowerInvariant(ch);
                }
            }

            return new string(chars, 0, n);
        }

        /// <summary>
        /// True when the collapsed form of wanted occurs inside the collapsed form of actualName;
        /// the comparison is ordinal because both keys are already lower-case. Example: wanted 'X
        /// 7' and actual 'Code x7 extra' collapse to 'x7' and 'codex7extra', which matches. A blank
        /// or sentinel actualName always fails, and so does a wanted value that collapses to
        /// nothing.
        /// </summary>
        public static bool ValueContainsToken(string? wanted, string? actualName)
        {
            if (IsBlankOrNone(actualName))
            {
                return false;
            }

            var normalizedWanted = CollapseKey(wanted);
            var normalizedActual = CollapseKey(actualName);
            return normalizedWanted.Length > 0 &&
                normalizedActual.Contains(normalizedWanted, StringComparison.Ordinal);
        }

        /// <summary>
        /// Renders a bool as one of two fixed StringLookup tokens. It is used to write the six
        /// seismic direction flags and the parapet flag, and in the direction summary log line.
        /// </summary>
        public static string FormatFlag(bool value) =>
            value
                ? StringLookup.Resolve(ByteTable613.Bytes61, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                : StringLookup.Resolve(ByteTable603.Bytes60, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);

        /// <summary>
        /// Decides whether a value read back from ETABS equals what was written. Both sides are
        /// trimmed (null uses a StringLookup fallback), and a case-insensitive text match wins
        /// first. If both parse as numbers they must agree within 1e-9 plus 1e-6 times the larger
        /// magnitude. Example: 100 and 100.00005 differ by 5e-5, below the tolerance of about
        /// 1.0000105e-4, so they match. 0 and 1e-8 differ by more than about 1e-9, so they do not
        /// match.
        /// </summary>
        public static bool ValuesMatch(string? stored, string? generated)
        {
            var a = (stored ?? StringLookup.Resolve(ByteTable623.Bytes62, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
            var b = (generated ?? StringLookup.Resolve(ByteTable632.Bytes63, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
            if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;

            var inv = CultureInfo.InvariantCulture;
            // NumberStyles.Any accepts signs, exponents, thousands separators and currency
            // symbols. So '1,000' and '1000' both parse to 1000 under the invariant culture and
            // count as equal here.
            bool aNum = double.TryParse(a, NumberStyles.Any, inv, out double da);
            bool bNum = double.TryParse(b, NumberStyles.Any, inv, out double db);
            if (aNum && bNum)
            {
                return Math.Abs(da - db) <= 1e-9 + 1e-6 * Math.Max(Math.Abs(da), Math.Abs(db));
            }
            // Only a numeric stored side stops here. When only the generated side is numeric, the
            // code still falls through to the canonical text comparison below.
            if (aNum) return false;

            return CanonicalizeValue(a) == CanonicalizeValue(b);
        }

        /// <summary>
        /// Chooses the direction value to write for a pattern's axis, based on the units ETABS
        /// reports for the direction column. The units are trimmed, lower-cased and checked against
        /// two groups of tokens. The first group (four tokens) gives one StringLookup value for X
        /// and another for Y. The second group (three tokens) gives a StringLookup value for X, and
        /// π/2 formatted through FormatInvariant for Y. Any other units give false and a fallback
        /// value, and the caller then stops writing directions for all patterns.
        /// </summary>
        public static bool TryResolveDirectionValue(string? units, SeismicAxis axis, out string value)
        {
            var u = (units ?? StringLookup.Resolve(ByteTable642.Bytes64, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim().ToLowerInvariant();
            if (u == StringLookup.Resolve(ByteTable652.Bytes65, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                u == StringLookup.Resolve(ByteTable672.Bytes67, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                u == StringLookup.Resolve(ByteTable692.Bytes69, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                u == StringLookup.Resolve(ByteTable71.Bytes71, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                value = axis == SeismicAxis.X
                    ? StringLookup.Resolve(ByteTable73.Bytes73, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ByteTable72.Bytes72, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return true;
            }

            if (u == StringLookup.Resolve(ByteTable662.Bytes66, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                u == StringLookup.Resolve(ByteTable682.Bytes68, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                u == StringLookup.Resolve(ByteTable70.Bytes70, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                value = axis == SeismicAxis.X
                    ? StringLookup.Resolve(ByteBlock015.BlockData01, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    : FormatInvariant(Math.PI / 2);
                return true;
            }

            value = StringLookup.Resolve(ByteBlock025.BlockData02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            return false;
        }

        /// <summary>
        /// Returns the multiplier that converts a metre value into a given unit. The unit name is
        /// trimmed, lower-cased and matched against five StringLookup tokens, with factors 1, 1000,
        /// 100, 39.37007874015748 and 3.280839895013123. Example: 1.2 metres with factor
        /// 3.280839895013123 becomes about 3.937 through metres * factor in MapSpecColumns. An
        /// unknown or blank unit gives factor 0 and false, which makes MapSpecColumns refuse the
        /// spec instead of writing an unconverted number.
        /// </summary>
        public static bool TryGetUnitFactor(string? unit, out double factor)
        {
            var u = (unit ?? StringLookup.Resolve(ByteBlock035.BlockData03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim().ToLowerInvariant();
            if (u == StringLookup.Resolve(ByteBlock045.BlockData04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                factor = 1.0;
                return true;
            }
            if (u == StringLookup.Resolve(ByteBlock055.BlockData05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                factor = 1000.0;
                return true;
            }
            if (u == StringLookup.Resolve(ByteBlock065.BlockData06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                factor = 100.0;
                return true;
            }
            if (u == StringLookup.Resolve(ByteBlock075.BlockData07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                factor = 39.37007874015748;
                return true;
            }
            if (u == StringLookup.Resolve(ByteBlock085.BlockData08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                factor = 3.280839895013123;
                return true;
            }

            factor = 0.0;
            return false;
        }

        /// <summary>
        /// True when concept equals one of three StringLookup concept names, compared ordinally and
        /// case-sensitively. Checking uses it to raise a warning, rather than only a log line, when
        /// such a field reads back as exactly 0. The names must equal the Concept strings built in
        /// the spec lists for the warning to fire.
        /// </summary>
        public static bool IsZeroSensitiveField(string concept) =>
            string.Equals(concept, StringLookup.Resolve(ByteBlock095.BlockData09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.Ordinal) ||
            string.Equals(concept, StringLookup.Resolve(ByteBlock105.BlockData10, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.Ordinal) ||
            string.Equals(concept, StringLookup.Resolve(ByteBlock115.BlockData11, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.Ordinal);

        /// <summary>
        /// The seismic check that runs after mapping and before any row changes;
        /// TryWriteAutoLateralTable aborts the write when the returned text has any length. When
        /// the period option does not use Ct/x, a StringLookup constant is returned. Otherwise
        /// resolvedConcepts must hold either the combined Ct/x concept or both of the separate
        /// concepts. A table with one combined column passes, a table with two separate columns
        /// passes, and a table where only one separate concept resolved gets a message naming the
        /// period option.
        /// </summary>
        public static string BuildTableRequirementError(
            bool usesCtX, IReadOnlyCollection<string>? resolvedConcepts, string periodOption)
        {
            if (!usesCtX)
            {
                return StringLookup.Resolve(ByteBlock125.BlockData12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            // A null resolvedConcepts counts as empty, so under a Ct/x option it always produces
            // the error message.
            IReadOnlyCollection<string> accepted = resolvedConcepts ?? Array.Empty<string>();
            // Contains here is the LINQ extension. With the HashSet passed by
            // TryWriteAutoLateralTable it calls that set's own ordinal Contains, so concept names
            // must match exactly, case included.
            bool ctXResolved = accepted.Contains(StringLookup.Resolve(ByteBlock135.BlockData13, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            bool pairResolved = accepted.Contains(StringLookup.Resolve(ByteBlock145.BlockData14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) &&
                accepted.Contains(StringLookup.Resolve(ByteBlock155.BlockData15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

            if (!ctXResolved && !pairResolved)
            {
                return StringLookup.Resolve(ByteBlock165.BlockData16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    periodOption +
                    StringLookup.Resolve(ByteBlock175.BlockData17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock185.BlockData18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock195.BlockData19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock205.BlockData20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock215.BlockData21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock225.BlockData22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock235.BlockData23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            return StringLookup.Resolve(ByteBlock245.BlockData24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
        }

        /// <summary>
        /// Assigns each field spec to its own column and works out the text to write. Specs are
        /// handled in list order and a column can be claimed only once: when two specs match the
        /// same column the earlier one keeps it and the later one fails with a message naming the
        /// owner. Reserved columns are claimed before any spec. The returned map holds the column
        /// and value per concept, the resolved concepts, a log, failures of required specs, and
        /// unmapped notes for optional specs flagged WarnIfUnmapped.
        /// </summary>
        public static SpecColumnMap MapSpecColumns(
            IReadOnlyList<string> fieldNames,
            IReadOnlyList<string> displayNames,
            IReadOnlyList<AutoLateralFieldSpec> specs,
            IReadOnlyCollection<int> reservedColumns,
            IReadOnlyDictionary<string, string>? unitsByField)
        {
            var map = new SpecColumnMap();
            // Maps a column index to a readable owner label, which is quoted in the 'already
            // claimed' message.
            var claimed = new Dictionary<int, string>();
            foreach (int reserved in reservedColumns ?? Array.Empty<int>())
            {
                // Negative indexes are skipped, so a caller can pass -1 for a direction column
                // that was not found without reserving anything.
                if (reserved >= 0)
                {
                    claimed[reserved] = StringLookup.Resolve(ByteBlock255.BlockData25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                }
            }

            foreach (var spec in specs ?? Array.Empty<AutoLateralFieldSpec>())
            {
                // A spec's candidates go through the same two-phase FindColumnMatch rules as the
                // pattern column. Any failure, ambiguity included, is routed through FailSpec with
                // the match error as the reason.
                if (!FindColumnMatch(fieldNames, displayNames, spec.Candidates, out ColumnMatch match, out string matchError))
                {
                    FailSpec(matchError);
                    continue;
                }

                // A column already held by a reserved column or an earlier spec is not reused. The
                // spec fails instead of overwriting the other value.
                if (claimed.TryGetValue(match.Index, out string? owner))
                {
                    FailSpec(
                        StringLookup.Resolve(ByteBlock265.BlockData26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        match.Index +
                        StringLookup.Resolve(ByteBlock275.BlockData27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        match.Field +
                        StringLookup.Resolve(ByteBlock285.BlockData28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        owner);
                    continue;
                }

                string value = spec.Value;
                // Length specs carry their value in metres and are converted to the units ETABS
                // reports for the matched field. Units are looked up by match.Field, which is the
                // field key, so unitsByField must be keyed by field key.
                if (spec.LengthFromMetres)
                {
                    // With no units dictionary, or no entry for this field, a StringLookup
                    // fallback unit is passed to TryGetUnitFactor.
                    string unit = unitsByField != null && unitsByField.TryGetValue(match.Field, out string? fieldUnit)
                        ? fieldUnit
                        : StringLookup.Resolve(ByteBlock295.BlockData29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    if (!TryGetUnitFactor(unit, out double factor))
                    {
                        FailSpec(
                            StringLookup.Resolve(ByteBlock305.BlockData30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            match.Field +
                            StringLookup.Resolve(ByteBlock315.BlockData31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            unit +
                            StringLookup.Resolve(ByteBlock325.BlockData32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        continue;
                    }

                    // Only a value that parses as a number is scaled. Example: '1.5' with factor
                    // 1000 is written as FormatInvariant(1500). A non-numeric value is written
                    // unchanged, and the unit line is still logged.
                    if (double.TryParse(spec.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double metres))
                    {
                        value = FormatInvariant(metres * factor);
                    }

                    // Records the concept, the unit and the factor used, whether or not the value
                    // was numeric.
                    map.Log.Add(
                        StringLookup.Resolve(ByteBlock335.BlockData33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        spec.Concept +
                        StringLookup.Resolve(ByteBlock345.BlockData34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        unit +
                        StringLookup.Resolve(ByteBlock355.BlockData35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        factor.ToString(StringLookup.Resolve(ByteBlock365.BlockData36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                        StringLookup.Resolve(ByteBlock375.BlockData37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }

                // The column is claimed only after every check has passed, so a failed spec leaves
                // its column free for later specs.
                claimed[match.Index] = StringLookup.Resolve(ByteBlock385.BlockData38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    spec.Concept +
                    StringLookup.Resolve(ByteBlock395.BlockData39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                // These maps are keyed by Concept with an ordinal comparer; a second spec with the
                // same Concept would replace the first one's column and value.
                map.ColumnBySpec[spec.Concept] = match.Index;
                map.ValueBySpec[spec.Concept] = value;
                map.Resolved.Add(spec.Concept);
                map.Log.Add(
                    StringLookup.Resolve(ByteBlock405.BlockData40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    spec.Concept +
                    StringLookup.Resolve(ByteBlock415.BlockData41, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    match.Index +
                    StringLookup.Resolve(ByteBlock425.BlockData42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    match.Field +
                    StringLookup.Resolve(ByteBlock435.BlockData43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    match.How +
                    StringLookup.Resolve(ByteBlock445.BlockData44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    value +
                    StringLookup.Resolve(ByteBlock455.BlockData45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                // A local function that uses spec and map from the current loop pass. A required
                // spec adds only a Failures entry and returns before logging. An optional spec
                // adds to Unmapped when WarnIfUnmapped is set, and always adds a log line, so
                // optional misses never block the write.
                void FailSpec(string why)
                {
                    if (spec.Required)
                    {
                        map.Failures.Add(
                            StringLookup.Resolve(DataBlock016.Payload01, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            spec.Concept +
                            StringLookup.Resolve(DataBlock0210.Payload02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            why +
                            StringLookup.Resolve(DataBlock0310.Payload03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        return;
                    }

                    if (spec.WarnIfUnmapped)
                    {
                        map.Unmapped.Add(
                            StringLookup.Resolve(DataBlock0410.Payload04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            spec.Concept +
                            StringLookup.Resolve(DataBlock0510.Payload05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            why +
                            StringLookup.Resolve(DataBlock0610.Payload06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    map.Log.Add(
                        StringLookup.Resolve(DataBlock0710.Payload07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        spec.Concept +
                        StringLookup.Resolve(DataBlock0810.Payload08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        why +
                        StringLookup.Resolve(DataBlock0910.Payload09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }
            }

            return map;
        }

        /// <summary>
        /// Entry point for both load types; seismic runs first and wind second. The model arrives
        /// as object and is cast to ETABSv1.cSapModel inside. NoInlining keeps this body from being
        /// inlined into callers, so the ETABS interop types are only needed when this method itself
        /// is compiled. A failure of either type becomes one entry in report.Errors that quotes the
        /// table name and the affected patterns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyAutoLateralLoads(
            object sapModel,
            SeismicWindSettings settings,
            IEnumerable<LoadPatternDefinition> loadPatterns,
            IReadOnlyList<string> writtenPatterns,
            IReadOnlyList<string> orderedLevelNames,
            BuildResult report)
        {
            // A null settings object means nothing is configured, so the method returns without
            // any log line or error.
            if (settings == null)
            {
                return;
            }

            var model = (ETABSv1.cSapModel)sapModel;
            // Only patterns that exist in loadPatterns with the matching type and that were also
            // written to the model are targeted, each listed once.
            IReadOnlyList<string> seismicPatterns = GetWrittenPatternsOfType(loadPatterns, writtenPatterns, AutoLateralLoadType.Seismic);
            IReadOnlyList<string> windPatterns = GetWrittenPatternsOfType(loadPatterns, writtenPatterns, AutoLateralLoadType.Wind);

            // With no seismic patterns only a log line is added, and control still reaches the
            // wind step. A seismic failure is likewise recorded as an error without stopping the
            // wind step.
            if (seismicPatterns.Count == 0)
            {
                report.LogEntries.Add("  Auto Lateral Load: no Seismic-typed load pattern exists in the ETABS model — Auto Seismic skipped (nothing to assign).");
            }
            else if (!TryApplyAutoSeismic(model, settings, seismicPatterns, orderedLevelNames, report, out string seismicError))
            {
                report.Errors.Add(
                    $"Auto Seismic: the '{DescribeCodeTable(AutoLateralLoadType.Seismic, settings.SeismicCode)}' table could not be " +
                    $"written/confirmed via the ETABS DatabaseTables API ({seismicError}). The Seismic load patterns " +
                    "[" + string.Join(", ", seismicPatterns) +
                    "] therefore still carry NO auto lateral load — Task 16 is NOT complete/PASS. See the Auto Lateral Load diagnostic lines above for the runtime table/field evidence.");
            }

            // The empty wind case returns directly, because nothing follows it.
            if (windPatterns.Count == 0)
            {
                report.LogEntries.Add("  Auto Lateral Load: no Wind-typed load pattern exists in the ETABS model — Auto Wind skipped (nothing to assign).");
                return;
            }

            if (!TryApplyAutoWind(model, settings, windPatterns, orderedLevelNames, report, out string windError))
            {
                report.Errors.Add(
                    $"Auto Wind: the '{DescribeCodeTable(AutoLateralLoadType.Wind, settings.WindCode)}' table could not be " +
                    $"written/confirmed via the ETABS DatabaseTables API ({windError}). The Wind load patterns " +
                    "[" + string.Join(", ", windPatterns) +
                    "] therefore still carry NO auto lateral load — Task 15 is NOT complete/PASS. See the Auto Lateral Load diagnostic lines above for the runtime table/field evidence.");
            }
        }

        /// <summary>
        /// Checks the seismic settings in a fixed order and returns false with the first problem
        /// before touching ETABS. At least one direction must be selected, both stories must
        /// resolve, and the site class and period option must be known. When the option uses Ct/x,
        /// the Ct/x choice must also be known and convert to an ETABS token. The method then logs
        /// the choices, builds the spec list and hands off to TryWriteAutoLateralTable without a
        /// direction column, so seismic directions travel only as the six flag specs.
        /// </summary>
        private static bool TryApplyAutoSeismic(
            ETABSv1.cSapModel sapModel,
            SeismicWindSettings settings,
            IReadOnlyList<string> patterns,
            IReadOnlyList<string> orderedLevelNames,
            BuildResult report,
            out string error)
        {
            error = StringLookup.Resolve(ByteBlock465.BlockData46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            var directions = settings.SeismicDirectionSelection;
            // A selection with no direction set is refused before any table is read.
            if (!directions.Any)
            {
                error = StringLookup.Resolve(ByteBlock475.BlockData47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return false;
            }

            // Zips the direction column labels with the selection's flags in column order. Zip
            // stops at the shorter sequence, so if the lengths differ the extra entries are simply
            // left out of this log line.
            report.LogEntries.Add(
                StringLookup.Resolve(ByteBlock485.BlockData48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                string.Join(
                    StringLookup.Resolve(ByteBlock495.BlockData49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    SeismicWindOptions.SeismicDirectionColumns.Zip(directions.InColumnOrder, (column, on) => column + "=" + FormatFlag(on))) +
                StringLookup.Resolve(ByteBlock505.BlockData50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

            // Each pattern's axis is only logged here; the seismic path passes no axes to the
            // writer.
            foreach (string pattern in patterns)
            {
                SeismicAxis? axis = SeismicWindOptions.ResolvePatternAxis(pattern);
                report.LogEntries.Add(
                    StringLookup.Resolve(ByteBlock515.BlockData51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    pattern +
                    StringLookup.Resolve(ByteBlock525.BlockData52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    (axis?.ToString() ?? StringLookup.Resolve(ByteBlock535.BlockData53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                    StringLookup.Resolve(ByteBlock545.BlockData54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    StringLookup.Resolve(ByteBlock555.BlockData55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            }

            // ResolveStory gets the ordered level names and a flag that is true for the top story
            // and false for the bottom one. An empty result for either story stops the method.
            string topStory = SeismicWindOptions.ResolveStory(settings.TopStoryForSeismic, orderedLevelNames, true);
            string bottomStory = SeismicWindOptions.ResolveStory(settings.BottomStoryForSeismic, orderedLevelNames, false);
            if (topStory.Length == 0 || bottomStory.Length == 0)
            {
                error = StringLookup.Resolve(ByteBlock565.BlockData56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return false;
            }

            report.LogEntries.Add(
                StringLookup.Resolve(ByteBlock575.BlockData57, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                topStory +
                StringLookup.Resolve(ByteBlock585.BlockData58, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                bottomStory +
                StringLookup.Resolve(ByteBlock595.BlockData59, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

            // An empty result from Normalize counts as an unknown site class. The error quotes the
            // raw setting and lists SeismicWindOptions.SiteClasses.
            string siteClass = SeismicWindOptions.Normalize(settings.SiteClass, SeismicWindOptions.SiteClasses, StringLookup.Resolve(ByteBlock605.BlockData60, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            if (siteClass.Length == 0)
            {
                error = StringLookup.Resolve(ByteBlock615.BlockData61, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    settings.SiteClass +
                    StringLookup.Resolve(ByteBlob01.BlockData62, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    string.Join(StringLookup.Resolve(ByteBlob02.Payload02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), SeismicWindOptions.SiteClasses);
                return false;
            }

            // The period option is validated the same way as the site class, with
            // SeismicWindOptions.TimePeriodOptions as the allowed list quoted in the error.
            string period = SeismicWindOptions.Normalize(settings.TimePeriodOption, SeismicWindOptions.TimePeriodOptions, StringLookup.Resolve(ByteBlob03.Payload03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            if (period.Length == 0)
            {
                error = StringLookup.Resolve(ByteBlob04.Payload04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    settings.TimePeriodOption +
                    StringLookup.Resolve(ByteBlob05.Payload05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    string.Join(StringLookup.Resolve(ByteBlob06.Payload06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), SeismicWindOptions.TimePeriodOptions);
                return false;
            }

            // Two period options use Ct/x coefficients and one is the user-defined period. These
            // flags decide which extra specs BuildSeismicFieldSpecs adds and which requirement the
            // table must meet. BuildSeismicFieldSpecs recomputes the same flags from period with
            // its own StringLookup tokens, so the two tests have to stay in agreement.
            bool usesCtX = period == StringLookup.Resolve(ByteBlob07.Payload07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                period == StringLookup.Resolve(ByteBlob08.Payload08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            bool userPeriod = period == StringLookup.Resolve(ByteBlob09.Payload09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            report.LogEntries.Add(StringLookup.Resolve(ByteBlob10.Payload10, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

            string ctXOption = SeismicWindOptions.Normalize(settings.CtXOption, SeismicWindOptions.CtXOptions, StringLookup.Resolve(ByteBlob11.Payload11, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            // Holds a StringLookup default unless the period uses Ct/x; then it is replaced by the
            // ETABS token. Only the Ct/x branch of BuildSeismicFieldSpecs writes this value.
            string ctXToken = StringLookup.Resolve(ByteBlob12.Payload12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            if (usesCtX)
            {
                if (ctXOption.Length == 0)
                {
                    error = StringLookup.Resolve(ByteBlob13.Payload13, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        settings.CtXOption +
                        StringLookup.Resolve(ByteBlob14.Payload14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                // Maps the normalized option to the token written to ETABS. An empty token means
                // there is no mapping, and the write is refused.
                ctXToken = SeismicWindOptions.ToEtabsCtXToken(ctXOption);
                if (ctXToken.Length == 0)
                {
                    error = StringLookup.Resolve(ByteBlob15.Payload15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        ctXOption +
                        StringLookup.Resolve(ByteBlob16.Payload16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                report.LogEntries.Add(
                    StringLookup.Resolve(ByteBlob17.Payload17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    ctXToken +
                    StringLookup.Resolve(ByteBlob18.Payload18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    ctXOption +
                    StringLookup.Resolve(ByteBlob19.Payload19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            }

            // For a computed period, logs which period option ETABS will use.
            if (!userPeriod)
            {
                report.LogEntries.Add(
                    StringLookup.Resolve(ByteBlob20.Payload20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    period +
                    StringLookup.Resolve(ByteBlob21.Payload21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            }

            // The requirement lambda captures usesCtX and period from this method, so the table's
            // Ct/x columns are checked against the decision made here. directionValues and
            // directionCandidates are null, so TryWriteAutoLateralTable never searches for a
            // direction column on this path.
            List<AutoLateralFieldSpec> specs = BuildSeismicFieldSpecs(settings, directions, topStory, bottomStory, siteClass, period, ctXToken);
            return TryWriteAutoLateralTable(
                sapModel, AutoLateralLoadType.Seismic, settings.SeismicCode, patterns, specs, null, null, report, out error,
                resolved => BuildTableRequirementError(usesCtX, resolved, period), true, null);
        }

        /// <summary>
        /// Builds the seismic specs in the order MapSpecColumns claims columns. First come six
        /// direction flags, then eccentricity, period option, top and bottom stories, Ss, S1, the
        /// long-period transition value, site class and four coefficient fields. All of these are
        /// required, followed by one optional fixed-value field. Ct/x options add three optional
        /// specs, and the user-period option adds one required spec. Numbers go through
        /// FormatInvariant so checking can parse them back.
        /// </summary>
        public static List<AutoLateralFieldSpec> BuildSeismicFieldSpecs(
            SeismicWindSettings settings,
            SeismicWindOptions.SeismicDirectionSelection directions,
            string topStory,
            string bottomStory,
            string siteClass,
            string period,
            string ctXToken)
        {
            // Recomputes the same period tests as TryApplyAutoSeismic, because this public method
            // receives only the period string.
            bool usesCtX = period == StringLookup.Resolve(ByteBlob22.Payload22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                period == StringLookup.Resolve(ByteBlob23.Payload23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            bool userPeriod = period == StringLookup.Resolve(ByteBlob24.Payload24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);

            // Each spec pairs a concept name, alternative column names tried in order by
            // FindColumnMatch, and the text to write. Specs without explicit flags default to
            // Required, so any of them missing from the table blocks the write.
            var specs = new List<AutoLateralFieldSpec>
            {
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob25.Payload25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob26.Payload26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob27.Payload27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob28.Payload28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.XDir)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob29.Payload29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob30.Payload30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob31.Payload31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob32.Payload32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.XDirPlusEcc)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob33.Payload33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob34.Payload34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob35.Payload35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob36.Payload36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.XDirMinusEcc)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob37.Payload37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob38.Payload38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob39.Payload39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob40.Payload40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.YDir)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob41.tmp, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob42.Payload42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob43.Payload43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob44.Payload44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.YDirPlusEcc)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob45.Payload45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob46.Payload46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob47.Payload47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob48.Payload48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(directions.YDirMinusEcc)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob49.Payload49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob50.Payload50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob51.Payload51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob52.Payload52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob53.Payload53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob54.Payload54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob55.Payload55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.EccentricityRatio)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob56.Payload56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob57.Payload57, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob58.Payload58, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob59.Payload59, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob60.Payload60, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob61.Payload61, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    period),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob62.Payload62, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob63.Payload63, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable024.Table02Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable034.Table03Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    topStory),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable044.Table04Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable054.Table05Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable064.Table06Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable074.Table07Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable084.Table08Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    bottomStory),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable094.Table09Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable104.Table10Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable114.Table11Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.Ss)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable124.Table12Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable134.Table13Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable144.Table14Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.S1)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable154.Table15Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable164.Table16Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable174.Table17Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable184.Table18Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.LongPeriodTransitionPeriod)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable194.Table19Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable204.Table20Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable214.Table21Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    siteClass),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable224.Table22Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable234.Table23Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable244.Table24Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable254.Table25Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.R)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable264.Table26Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable274.Table27Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable284.Table28Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable294.Table29Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.SystemOverstrength)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable304.Table30Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable314.Table31Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable324.Table32Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.DeflectionAmplification)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable334.Table33Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable344.Table34Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable354.Table35Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable364.Table36Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.SeismicImportanceFactor)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable374.Table37Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable384.Table38Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable394.Table39Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteTable404.Table40Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    false)
            };

            // Ct and x come from parsing the normalized option again. The three Ct/x specs are
            // optional, so a table holding either the combined token column or the separate Ct and
            // x columns can satisfy BuildTableRequirementError.
            if (usesCtX)
            {
                SeismicWindOptions.TryParseCtX(
                    SeismicWindOptions.Normalize(settings.CtXOption, SeismicWindOptions.CtXOptions, StringLookup.Resolve(ByteTable414.Table41Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)),
                    out double ct,
                    out double x);
                // BuildTableRequirementError looks up resolved concept names. Renaming the Concept
                // of any of these three specs therefore changes whether the requirement passes.
                specs.Add(new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable424.Table42Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable434.Table43Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable444.Table44Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable454.Table45Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable464.Table46Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable474.Table47Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    ctXToken,
                    false));
                specs.Add(new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable484.Table48Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable494.Table49Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(ct),
                    false));
                specs.Add(new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable504.Table50Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable514.Table51Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable524.Table52Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable534.Table53Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(x),
                    false));
            }

            // Only the user-defined period option adds this spec. It is required, so a table
            // without a matching column fails the mapping.
            if (userPeriod)
            {
                specs.Add(new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable544.Table54Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable554.Table55Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable564.Table56Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable574.Table57Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable584.Table58Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.UserDefinedPeriod)));
            }

            return specs;
        }

        /// <summary>
        /// Checks the wind settings (exposure, stories and pattern axes), builds the wind specs,
        /// and writes them with WindFallbackCandidates as the direction-column names. On this path
        /// the direction column is optional, and each pattern's direction value is derived from its
        /// axis and the column's units. With several wind patterns, an unresolved axis fails the
        /// method. A single pattern without an axis is only logged and gets no axis entry.
        /// </summary>
        private static bool TryApplyAutoWind(
            ETABSv1.cSapModel sapModel,
            SeismicWindSettings settings,
            IReadOnlyList<string> patterns,
            IReadOnlyList<string> orderedLevelNames,
            BuildResult report,
            out string error)
        {
            error = StringLookup.Resolve(ByteTable594.Table59Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            // An empty Normalize result means an unknown exposure; the error lists
            // SeismicWindOptions.WindExposureTypes.
            string exposure = SeismicWindOptions.Normalize(settings.WindExposureCategory, SeismicWindOptions.WindExposureTypes, StringLookup.Resolve(ByteTable604.Table60Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            if (exposure.Length == 0)
            {
                error = StringLookup.Resolve(ByteTable614.Table61Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    settings.WindExposureCategory +
                    StringLookup.Resolve(ByteTable624.Table62Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    string.Join(StringLookup.Resolve(ByteTable633.Table63Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), SeismicWindOptions.WindExposureTypes);
                return false;
            }

            // An exposure that normalizes to a blank or sentinel value is refused with its own
            // message, apart from the unknown-exposure case.
            if (IsBlankOrNone(exposure))
            {
                error = StringLookup.Resolve(ByteTable643.Table64Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    exposure +
                    StringLookup.Resolve(ByteTable653.Table65Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return false;
            }

            string topStory = SeismicWindOptions.ResolveStory(settings.WindTopStory, orderedLevelNames, true);
            string bottomStory = SeismicWindOptions.ResolveStory(settings.WindBottomStory, orderedLevelNames, false);
            if (topStory.Length == 0 || bottomStory.Length == 0)
            {
                error = StringLookup.Resolve(ByteTable663.Table66Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                return false;
            }

            report.LogEntries.Add(
                StringLookup.Resolve(ByteBlob012.ttl, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                topStory +
                StringLookup.Resolve(ByteBlob022.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                bottomStory +
                StringLookup.Resolve(ByteBlob032.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

            // The pattern-to-axis map is case-insensitive, like directionByPattern in
            // TryWriteAutoLateralTable, which is filled from it by pattern name.
            var axes = new Dictionary<string, SeismicAxis>(StringComparer.OrdinalIgnoreCase);
            foreach (string pattern in patterns)
            {
                SeismicAxis? axis = SeismicWindOptions.ResolvePatternAxis(pattern);
                if (axis.HasValue)
                {
                    axes[pattern] = axis.Value;
                }
                else if (patterns.Count == 1)
                {
                    // With a single pattern that has no axis, nothing is added to axes.
                    // TryWriteAutoLateralTable then sees an empty map, turns off direction writing
                    // and leaves the direction cell as read.
                    report.LogEntries.Add(
                        StringLookup.Resolve(ByteBlob042.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        pattern +
                        StringLookup.Resolve(ByteBlob052.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }
                else
                {
                    error = StringLookup.Resolve(ByteBlob062.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        pattern +
                        StringLookup.Resolve(ByteBlob072.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        patterns.Count +
                        StringLookup.Resolve(ByteBlob082.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }
            }

            List<AutoLateralFieldSpec> specs = BuildWindFieldSpecs(settings, exposure, topStory, bottomStory);
            // When the parapet is excluded, only a log line notes it. BuildWindFieldSpecs has
            // already made the parapet flag optional and left out the height spec.
            if (!settings.IncludeParapet)
            {
                report.LogEntries.Add(StringLookup.Resolve(ByteBlob092.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
            }

            // requirementCheck is null and directionColumnRequired is false. A table with no
            // direction column is therefore still written, with directions left untouched.
            return TryWriteAutoLateralTable(
                sapModel, AutoLateralLoadType.Wind, settings.WindCode, patterns, specs, null, WindFallbackCandidates, report, out error,
                null, false, axes);
        }

        /// <summary>
        /// Builds the wind specs in claim order. First come two fixed StringLookup values, two
        /// fields fixed at 0.15 and another fixed value. Then wind speed, exposure, ground
        /// elevation factor (optional, warned if unmapped), topographic, gust and directionality
        /// factors, and the top and bottom stories. Last come the parapet flag (required only when
        /// the parapet is included), one optional warned fixed field and one optional fixed field.
        /// Including the parapet adds a required height spec in metres.
        /// </summary>
        public static List<AutoLateralFieldSpec> BuildWindFieldSpecs(
            SeismicWindSettings settings,
            string exposure,
            string topStory,
            string bottomStory)
        {
            var specs = new List<AutoLateralFieldSpec>
            {
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob102.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob112.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob122.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob132.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob142.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteBlob152.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob162.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob172.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob182.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob192.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteBlob202.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob212.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob222.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob232.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(0.15)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob242.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob252.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob262.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(0.15)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob272.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob282.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob292.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteBlob302.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob312.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob322.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob332.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob342.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.WindSpeedMph)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob352.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob362.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob372.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob382.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    exposure),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob392.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob402.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob412.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob422.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob432.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.GroundElevationFactor),
                    false, false, true),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob442.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob452.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob462.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob472.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.TopographicFactor)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob482.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob492.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob502.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob512.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.GustFactor)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob522.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob532.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob542.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob552.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.DirectionalityFactor)),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob562.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob572.txt, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob582.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    topStory),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob592.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob602.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob612.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob622.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    bottomStory),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteBlob632.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteBlob64.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob65.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteBlob66.Data, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatFlag(settings.IncludeParapet),
                    settings.IncludeParapet),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable1601.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable1602.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable1603.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable1604.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteTable1605.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    false, false, true),
                new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable1606.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable1607.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable1608.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    StringLookup.Resolve(ByteTable1609.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    false)
            };

            // The height spec is added only when the parapet is included, so an excluded parapet
            // never requires or writes a height column.
            if (settings.IncludeParapet)
            {
                // Required and LengthFromMetres. ParapetHeightM is formatted in metres here and
                // scaled in MapSpecColumns; for example 1.0 m into a field whose units give factor
                // 1000 is written as FormatInvariant(1000).
                specs.Add(new AutoLateralFieldSpec(
                    StringLookup.Resolve(ByteTable1610.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                    new[]
                    {
                        StringLookup.Resolve(ByteTable1611.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable1612.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                        StringLookup.Resolve(ByteTable1613.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    },
                    FormatInvariant(settings.ParapetHeightM),
                    true, true));
            }

            return specs;
        }

        /// <summary>
        /// Performs the ETABS table edit and its confirmation, returning false with a message at
        /// the first blocking problem. It finds the table for the code, reads its fields and
        /// current rows, locates the pattern column and, when asked, the direction column, and maps
        /// the specs. It then rewrites or appends one row per pattern, writes and applies the
        /// table, re-reads it to compare every written cell, and finally asks ETABS which code each
        /// pattern carries. Any exception is caught and reported in error.
        /// </summary>
        private static bool TryWriteAutoLateralTable(
            ETABSv1.cSapModel sapModel,
            AutoLateralLoadType loadType,
            string code,
            IReadOnlyList<string> patterns,
            List<AutoLateralFieldSpec> specs,
            IReadOnlyDictionary<string, string>? directionValues,
            IReadOnlyList<string>? directionCandidates,
            BuildResult report,
            out string error,
            Func<HashSet<string>, string>? requirementCheck,
            bool directionColumnRequired = true,
            IReadOnlyDictionary<string, SeismicAxis>? patternAxes = null)
        {
            error = StringLookup.Resolve(ByteTable1614.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            // loadLabel prefixes log lines and is the search text for similar tables when the
            // exact table is missing.
            string loadLabel = GetLoadTableName(loadType);
            try
            {
                string tableName = DescribeCodeTable(loadType, code);
                // A zero-length name from DescribeCodeTable means the code was not accepted; the
                // error lists SeismicWindOptions.AsceCodes.
                if (tableName.Length == 0)
                {
                    error = StringLookup.Resolve(ByteTable3201.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        code +
                        StringLookup.Resolve(ByteTable3202.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(ByteTable1615.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), SeismicWindOptions.AsceCodes) +
                        StringLookup.Resolve(ByteTable4801.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                report.LogEntries.Add(
                    StringLookup.Resolve(ByteTable1616.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(ByteTable3203.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    tableName +
                    StringLookup.Resolve(ByteTable4802.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                int tableCount = 0;
                string[] tableKeys = Array.Empty<string>();
                string[] tableNames = Array.Empty<string>();
                int[] importTypes = Array.Empty<int>();
                bool[] isEmpty = Array.Empty<bool>();
                // GetAllTables fills parallel arrays, one entry per table. A non-zero return code
                // or a null key array stops here. The other arrays are bounds-checked below, since
                // the code does not assume they are as long as tableKeys.
                int tablesRet = sapModel.DatabaseTables.GetAllTables(ref tableCount, ref tableKeys, ref tableNames, ref importTypes, ref isEmpty);
                if (tablesRet != 0 || tableKeys == null)
                {
                    error = StringLookup.Resolve(ByteTable3204.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + tablesRet;
                    return false;
                }

                int tableIndex = -1;
                // The first table whose trimmed key, or trimmed display name, equals tableName
                // case-insensitively is used.
                for (int t = 0; t < tableKeys.Length; t++)
                {
                    if (string.Equals((tableKeys[t] ?? StringLookup.Resolve(ByteTable1617.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim(), tableName, StringComparison.OrdinalIgnoreCase) ||
                        (t < tableNames.Length && string.Equals((tableNames[t] ?? StringLookup.Resolve(ByteTable1618.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim(), tableName, StringComparison.OrdinalIgnoreCase)))
                    {
                        tableIndex = t;
                        break;
                    }
                }

                // No exact table: every table whose key or name contains loadLabel is listed with
                // its import type (-1 when absent), so the log shows the tables that do exist
                // before the method fails.
                if (tableIndex < 0)
                {
                    var similar = new List<string>();
                    for (int t = 0; t < tableKeys.Length; t++)
                    {
                        string key = tableKeys[t] ?? StringLookup.Resolve(ByteTable1619.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        string name = t >= tableNames.Length
                            ? StringLookup.Resolve(ByteTable1620.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : tableNames[t] ?? StringLookup.Resolve(ByteTable1621.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        if (key.IndexOf(loadLabel, StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf(loadLabel, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            similar.Add(
                                StringLookup.Resolve(ByteTable1622.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                key +
                                StringLookup.Resolve(ByteTable1623.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                name +
                                StringLookup.Resolve(ByteTable1624.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                (importTypes != null && t < importTypes.Length ? importTypes[t] : -1));
                        }
                    }

                    foreach (string line in similar)
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(ByteTable1625.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(ByteTable3205.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            line +
                            StringLookup.Resolve(ByteTable1626.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    // The error wording differs between no similar tables and some similar tables,
                    // and the count is included in the latter case.
                    error = StringLookup.Resolve(ByteTable3206.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableName +
                        StringLookup.Resolve(ByteTable3207.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (similar.Count <= 0
                            ? StringLookup.Resolve(ByteTable4803.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + loadLabel +
                              StringLookup.Resolve(ByteTable3208.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : StringLookup.Resolve(ByteTable3209.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + similar.Count +
                              StringLookup.Resolve(ByteTable1627.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + loadLabel +
                              StringLookup.Resolve(ByteTable4804.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    return false;
                }

                string tableKey = (tableKeys[tableIndex] ?? StringLookup.Resolve(ByteTable1628.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                // A missing import type is recorded as -1 and missing emptiness as false, so short
                // arrays do not throw.
                int importType = importTypes != null && tableIndex < importTypes.Length ? importTypes[tableIndex] : -1;
                bool tableEmpty = isEmpty != null && tableIndex < isEmpty.Length && isEmpty[tableIndex];
                report.LogEntries.Add(
                    StringLookup.Resolve(ByteTable1629.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(ByteTable3210.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    tableKey +
                    StringLookup.Resolve(ByteTable1630.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    (tableIndex < tableNames.Length ? tableNames[tableIndex] : StringLookup.Resolve(ByteTable1631.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                    StringLookup.Resolve(ByteTable1632.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    importType +
                    StringLookup.Resolve(ByteTable1633.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    tableEmpty +
                    StringLookup.Resolve(ByteTable1634.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                // Only import types 2 and 3 are accepted for editing. Any other value, including
                // -1 for a missing entry, stops the method before the fields are read.
                if (importType != 2 && importType != 3)
                {
                    error = StringLookup.Resolve(ByteTable1635.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ByteTable4805.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        importType +
                        StringLookup.Resolve(ByteTable1636.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                int tableVersion = 0;
                int fieldCount = 0;
                string[] fieldKeys = Array.Empty<string>();
                string[] fieldNames = Array.Empty<string>();
                string[] descriptions = Array.Empty<string>();
                string[] fieldUnits = Array.Empty<string>();
                bool[] isImportable = Array.Empty<bool>();
                // GetAllFieldsInTable returns the field keys with parallel display names, units
                // and importable flags. tableVersion is kept as the fallback edit version for when
                // no rows can be read.
                int fieldsRet = sapModel.DatabaseTables.GetAllFieldsInTable(tableKey, ref tableVersion, ref fieldCount, ref fieldKeys, ref fieldNames, ref descriptions, ref fieldUnits, ref isImportable);
                // A zero field count is treated as failure, because without field keys no column
                // can be matched.
                if (fieldsRet != 0 || fieldCount == 0 || fieldKeys == null)
                {
                    error = StringLookup.Resolve(ByteTable3211.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ByteTable1637.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        fieldsRet +
                        StringLookup.Resolve(ByteTable1638.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        fieldCount +
                        StringLookup.Resolve(ByteTable4806.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                // Logs each field's key, display name, units and importable flag. The error texts
                // in ApplyAutoLateralLoads point to these lines.
                for (int fieldIndex = 0; fieldIndex < fieldCount && fieldIndex < fieldKeys.Length; fieldIndex++)
                {
                    report.LogEntries.Add(
                        StringLookup.Resolve(ByteTable1639.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        loadLabel +
                        StringLookup.Resolve(ByteTable3212.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        fieldKeys[fieldIndex] +
                        StringLookup.Resolve(ByteTable1640.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (fieldIndex < fieldNames.Length ? fieldNames[fieldIndex] : StringLookup.Resolve(ByteTable1641.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                        StringLookup.Resolve(ByteTable1642.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (fieldIndex < fieldUnits.Length ? fieldUnits[fieldIndex] : StringLookup.Resolve(ByteTable1643.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                        StringLookup.Resolve(ByteTable1644.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (isImportable != null && fieldIndex < isImportable.Length && isImportable[fieldIndex]) +
                        StringLookup.Resolve(ByteTable1645.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }

                // Per-field-key lookups, case-insensitive. Units feed length conversion and
                // direction units, names become the display names used in column matching, and
                // importable flags decide which blank columns checking reports. A duplicate key
                // keeps the values of its last occurrence.
                var unitsByKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var nameByKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var importableByKey = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                for (int fieldIndex = 0; fieldIndex < fieldCount && fieldIndex < fieldKeys.Length; fieldIndex++)
                {
                    string key = (fieldKeys[fieldIndex] ?? StringLookup.Resolve(ByteTable1646.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                    // Blank keys cannot be column names, so they are skipped.
                    if (key.Length == 0) continue;

                    unitsByKey[key] = fieldIndex >= fieldUnits.Length
                        ? StringLookup.Resolve(ByteTable1647.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                        : fieldUnits[fieldIndex] ?? StringLookup.Resolve(ByteTable1648.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    nameByKey[key] = fieldIndex >= fieldNames.Length
                        ? StringLookup.Resolve(ByteTable1649.udp, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                        : fieldNames[fieldIndex] ?? StringLookup.Resolve(ByteTable1650.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    importableByKey[key] = isImportable != null && fieldIndex < isImportable.Length && isImportable[fieldIndex];
                }

                int editVersion = 0;
                int rowCount = 0;
                string[] columns = Array.Empty<string>();
                string[] data = Array.Empty<string>();
                // Reads the current table contents as a flat row-major array, passing one
                // StringLookup group argument. The editVersion from this read is passed back when
                // writing. readRet itself is only logged; it is an empty column list that triggers
                // the fallback below.
                int readRet = sapModel.DatabaseTables.GetTableForEditingArray(tableKey, StringLookup.Resolve(ByteTable1651.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), ref editVersion, ref columns, ref rowCount, ref data);
                report.LogEntries.Add(
                    StringLookup.Resolve(ByteTable1652.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(DataBlock027.Values02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    readRet +
                    StringLookup.Resolve(DataBlock037.Values03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    rowCount +
                    StringLookup.Resolve(DataBlock047.Values04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    (columns != null ? columns.Length : 0) +
                    StringLookup.Resolve(DataBlock057.Values05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                // When ETABS returns no columns, the column list is rebuilt from the importable
                // field keys in field order, there are no existing rows, and the edit version
                // falls back to tableVersion.
                if (columns == null || columns.Length == 0)
                {
                    columns = Enumerable.Range(0, Math.Min(fieldCount, fieldKeys.Length))
                        .Where(index => isImportable != null && index < isImportable.Length && isImportable[index])
                        .Select(index => (fieldKeys[index] ?? "").Trim())
                        .Where(key => key.Length > 0)
                        .ToArray();
                    rowCount = 0;
                    data = Array.Empty<string>();
                    editVersion = tableVersion;
                    report.LogEntries.Add(
                        StringLookup.Resolve(DataBlock067.Values06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        loadLabel +
                        StringLookup.Resolve(DataBlock077.Values07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        columns.Length +
                        StringLookup.Resolve(DataBlock087.Values08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }

                // If no field is importable either, there is nothing to write into.
                if (columns.Length == 0)
                {
                    error = StringLookup.Resolve(DataBlock097.Values09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(DataBlock107.Values10, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                int columnCount = columns.Length;
                // Display names follow the column order. A column key missing from nameByKey gets
                // an empty display name, which FindColumnMatch never matches.
                List<string> columnDisplayNames = columns
                    .Select(column => nameByKey.TryGetValue(column, out string? displayName) ? displayName : "")
                    .ToList();

                // The pattern column is mandatory. Four candidate names are tried with the usual
                // exact-then-partial rules, and a failure stops the write with the list of columns
                // found.
                if (!FindColumnMatch(columns, columnDisplayNames,
                        [
                            StringLookup.Resolve(DataBlock117.Values11, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(DataBlock127.Values12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(DataBlock137.Values13, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(DataBlock147.Values14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                        ],
                        out ColumnMatch patternMatch, out string patternError))
                {
                    error = StringLookup.Resolve(DataBlock157.Values15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(DataBlock167.Values16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        patternError +
                        StringLookup.Resolve(DataBlock177.Values17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(DataBlock187.Values18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), columns) +
                        StringLookup.Resolve(DataBlock197.Values19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                int patternColumn = patternMatch.Index;
                report.LogEntries.Add(
                    StringLookup.Resolve(DataBlock207.Values20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(DataBlock217.Values21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    patternColumn +
                    StringLookup.Resolve(DataBlock227.Values22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    patternMatch.Field +
                    StringLookup.Resolve(DataBlock237.Values23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    patternMatch.How +
                    StringLookup.Resolve(DataBlock247.Values24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                // directionColumn is where direction values are written, and it may be reset to -1
                // later. reservedDirectionColumn keeps the matched index regardless, so
                // MapSpecColumns still treats that column as taken even when no direction is
                // written.
                int directionColumn = -1;
                int reservedDirectionColumn = -1;
                var directionByPattern = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The direction column is searched only when candidates exist and there is
                // something to put in it, either explicit values or per-pattern axes. The seismic
                // path supplies neither.
                if (directionCandidates != null && (directionValues != null || patternAxes != null))
                {
                    if (!FindColumnMatch(columns, columnDisplayNames, directionCandidates, out ColumnMatch directionMatch, out string directionError))
                    {
                        // When the direction column is optional, a failed match is only logged,
                        // and writing goes on without directions.
                        if (directionColumnRequired)
                        {
                            error = StringLookup.Resolve(DataBlock257.Values25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                tableKey +
                                StringLookup.Resolve(DataBlock267.Values26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                directionError +
                                StringLookup.Resolve(DataBlock277.Values27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                string.Join(StringLookup.Resolve(DataBlock287.Values28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), columns) +
                                StringLookup.Resolve(DataBlock297.Values29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                            return false;
                        }

                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock307.Values30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock317.Values31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            directionError +
                            StringLookup.Resolve(DataBlock327.Values32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            string.Join(StringLookup.Resolve(DataBlock337.Values33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), directionCandidates) +
                            StringLookup.Resolve(DataBlock347.Values34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                    else
                    {
                        directionColumn = directionMatch.Index;
                        reservedDirectionColumn = directionMatch.Index;
                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock357.Values35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock367.Values36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            directionColumn +
                            StringLookup.Resolve(DataBlock377.Values37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            directionMatch.Field +
                            StringLookup.Resolve(DataBlock387.Values38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            directionMatch.How +
                            StringLookup.Resolve(DataBlock397.Values39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                        // Explicit directionValues take precedence over axes; they are copied as
                        // given, keyed case-insensitively by pattern name.
                        if (directionValues != null)
                        {
                            foreach (var pair in directionValues)
                            {
                                directionByPattern[pair.Key] = pair.Value;
                            }
                        }
                        else if (patternAxes != null)
                        {
                            // The units of the matched direction field decide the value format
                            // through TryResolveDirectionValue. A field with no units entry uses a
                            // StringLookup fallback.
                            string directionUnits = unitsByKey.TryGetValue(directionMatch.Field, out string? unitName)
                                ? unitName
                                : StringLookup.Resolve(DataBlock407.Values40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                            var resolvedLines = new List<string>();
                            // Every pattern must resolve. A single failure turns off direction
                            // writing for all patterns rather than writing a mixed set.
                            bool allResolved = true;
                            foreach (var pair in patternAxes)
                            {
                                if (TryResolveDirectionValue(directionUnits, pair.Value, out string direction))
                                {
                                    directionByPattern[pair.Key] = direction;
                                    resolvedLines.Add(
                                        pair.Key +
                                        StringLookup.Resolve(DataBlock417.Values41, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                        pair.Value +
                                        StringLookup.Resolve(DataBlock427.Values42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                        direction);
                                }
                                else
                                {
                                    allResolved = false;
                                }
                            }

                            // An empty axis map also turns off direction writing. This happens
                            // when the only wind pattern had no recognizable axis.
                            if (patternAxes.Count == 0)
                            {
                                directionByPattern.Clear();
                                directionColumn = -1;
                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock437.Values43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock447.Values44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionMatch.Field +
                                    StringLookup.Resolve(DataBlock457.Values45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionUnits +
                                    StringLookup.Resolve(DataBlock467.Values46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                            else if (allResolved)
                            {
                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock477.Values47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock487.Values48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionMatch.Field +
                                    StringLookup.Resolve(DataBlock497.Values49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionUnits +
                                    StringLookup.Resolve(DataBlock507.Values50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    string.Join(StringLookup.Resolve(DataBlock517.Values51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), resolvedLines) +
                                    StringLookup.Resolve(DataBlock527.Values52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                            else
                            {
                                directionByPattern.Clear();
                                directionColumn = -1;
                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock537.Values53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock547.Values54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionMatch.Field +
                                    StringLookup.Resolve(DataBlock557.Values55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    directionUnits +
                                    StringLookup.Resolve(DataBlock567.Values56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    string.Join(
                                        StringLookup.Resolve(DataBlock577.uid, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                                        patternAxes.Select(kv => $"{kv.Key}→{kv.Value}")) +
                                    StringLookup.Resolve(ConstantTable01.Values01, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                        }
                    }
                }

                // Reserves the pattern and direction columns so no spec can claim them. The
                // direction index may be -1, which MapSpecColumns ignores.
                SpecColumnMap specMap = MapSpecColumns(columns, columnDisplayNames, specs, [patternColumn, reservedDirectionColumn], unitsByKey);
                foreach (string line in specMap.Log)
                {
                    report.LogEntries.Add(
                        StringLookup.Resolve(ConstantTable02.Values02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        loadLabel +
                        StringLookup.Resolve(ConstantTable03.Values03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        line);
                }

                Dictionary<string, int> columnBySpec = specMap.ColumnBySpec;
                Dictionary<string, string> valueBySpec = specMap.ValueBySpec;
                // Required specs that failed to map abort the method before any data is written.
                // The error counts and lists each failure and the table's columns.
                if (specMap.Failures.Count > 0)
                {
                    error = StringLookup.Resolve(ConstantTable04.Values04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable05.Values05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        specMap.Failures.Count +
                        StringLookup.Resolve(ConstantTable06.Values06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(ConstantTable07.Values07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), specMap.Failures) +
                        StringLookup.Resolve(ConstantTable08.Values08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(ConstantTable09.Values09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), columns) +
                        StringLookup.Resolve(ConstantTable10.Values10, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                // Optional specs flagged WarnIfUnmapped produce a single warning that lists them
                // all, and the write continues.
                if (specMap.Unmapped.Count > 0)
                {
                    report.Warnings.Add(
                        loadLabel +
                        StringLookup.Resolve(ConstantTable11.Values11, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        code +
                        StringLookup.Resolve(ConstantTable12.Values12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        specMap.Unmapped.Count +
                        StringLookup.Resolve(ConstantTable13.Values13, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        StringLookup.Resolve(ConstantTable14.Values14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable15.Values15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(ConstantTable16.Values16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), specMap.Unmapped) +
                        StringLookup.Resolve(ConstantTable17.Values17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        StringLookup.Resolve(ConstantTable18.Values18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                }

                // The load-specific check receives the set of resolved concepts, and any returned
                // text with length aborts the write. With no check supplied, the StringLookup
                // fallback is tested the same way.
                string requirementError = requirementCheck?.Invoke(specMap.Resolved)
                    ?? StringLookup.Resolve(ConstantTable19.Values19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                if (requirementError.Length > 0)
                {
                    error = StringLookup.Resolve(ConstantTable20.Values20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable21.Values21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        requirementError;
                    return false;
                }

                var rows = new List<string[]>();
                // Unflattens the row-major data: cell (row, col) is data[row * columnCount + col],
                // so with 3 columns row 2 column 1 is data[7]. Indexes past the end and null cells
                // become a StringLookup default, so a short array does not throw.
                for (int row = 0; row < rowCount; row++)
                {
                    var cells = new string[columnCount];
                    for (int col = 0; col < columnCount; col++)
                    {
                        int cellIndex = row * columnCount + col;
                        cells[col] = cellIndex >= data.Length
                            ? StringLookup.Resolve(ConstantTable22.Values22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : data[cellIndex] ?? StringLookup.Resolve(ConstantTable23.Values23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    }

                    rows.Add(cells);
                }

                var targetRows = new List<(string Pattern, string[] Row)>();
                // For each pattern, the first existing row with that name in the pattern column
                // (trimmed, case-insensitive) is updated in place, and its other cells keep their
                // current values. If there is none, a new row filled with the default cell value
                // and the pattern name is appended. The same array is held by rows and targetRows,
                // so the edits below reach the flattened write.
                foreach (string pattern in patterns)
                {
                    string[]? target = rows.FirstOrDefault(r => string.Equals((r[patternColumn] ?? "").Trim(), pattern, StringComparison.OrdinalIgnoreCase));
                    if (target == null)
                    {
                        target = new string[columnCount];
                        for (int col = 0; col < columnCount; col++)
                        {
                            target[col] = StringLookup.Resolve(ConstantTable24.Values24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        }

                        // The pattern name is stored as passed, without trimming.
                        target[patternColumn] = pattern;
                        rows.Add(target);
                    }

                    // Writes every mapped spec value into its column. Every target row gets the
                    // same values, because specs do not vary by pattern.
                    foreach (var pair in columnBySpec)
                    {
                        target[pair.Value] = valueBySpec[pair.Key];
                    }

                    // Only patterns with a resolved direction get their direction cell changed.
                    // With directionColumn at -1, the cell keeps the value that was read.
                    if (directionColumn >= 0 && directionByPattern.TryGetValue(pattern, out string? patternDirection))
                    {
                        target[directionColumn] = patternDirection;
                    }

                    targetRows.Add((pattern, target));
                }

                // Flattens back to row-major order with all rows, including untouched rows of
                // other patterns. The write therefore sends back the table's existing rows plus
                // any appended ones.
                var flat = new string[rows.Count * columnCount];
                for (int row = 0; row < rows.Count; row++)
                {
                    for (int col = 0; col < columnCount; col++)
                    {
                        flat[row * columnCount + col] = rows[row][col] ?? StringLookup.Resolve(ConstantTable25.Values25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    }
                }

                int writeVersion = editVersion;
                // Writes with the version from the read, or tableVersion on the fallback path. On
                // a non-zero return, CancelTableEditing is attempted and any exception from it is
                // ignored, so the error reports the original return code.
                int setRet = sapModel.DatabaseTables.SetTableForEditingArray(tableKey, ref writeVersion, ref columns, rows.Count, ref flat);
                if (setRet != 0)
                {
                    try
                    {
                        sapModel.DatabaseTables.CancelTableEditing();
                    }
                    catch
                    {
                    }

                    error = StringLookup.Resolve(ConstantTable26.Values26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable27.Values27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        setRet;
                    return false;
                }

                int fatalErrors = 0;
                int errorMessages = 0;
                int warningMessages = 0;
                int infoMessages = 0;
                string importLog = StringLookup.Resolve(ConstantTable28.Values28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                // ApplyEditedTables commits the staged edit and reports counts of fatal errors,
                // errors, warnings and info messages, plus a text log. Only the first 500
                // characters of that log go into the log line, followed by a StringLookup suffix
                // that marks the cut.
                int applyRet = sapModel.DatabaseTables.ApplyEditedTables(true, ref fatalErrors, ref errorMessages, ref warningMessages, ref infoMessages, ref importLog);
                string logExcerpt = importLog != null && importLog.Length > 500
                    ? importLog.Substring(0, 500) + StringLookup.Resolve(ConstantTable29.Values29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                    : importLog;
                report.LogEntries.Add(
                    StringLookup.Resolve(ConstantTable30.Values30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(ConstantTable31.Values31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    tableKey +
                    StringLookup.Resolve(ConstantTable32.Values32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    applyRet +
                    StringLookup.Resolve(ConstantTable33.Values33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    fatalErrors +
                    StringLookup.Resolve(ConstantTable34.Values34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    errorMessages +
                    StringLookup.Resolve(ConstantTable35.Values35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    warningMessages +
                    StringLookup.Resolve(ConstantTable36.Values36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    rows.Count +
                    StringLookup.Resolve(ConstantTable37.Values37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    targetRows.Count +
                    StringLookup.Resolve(ConstantTable38.Values38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    logExcerpt);

                // A non-zero return, any fatal error or any error message counts as failure, and
                // editing is cancelled. Warning and info messages alone do not fail. The full
                // trimmed import log is added to the error when it is not blank.
                if (applyRet != 0 || fatalErrors > 0 || errorMessages > 0)
                {
                    try
                    {
                        sapModel.DatabaseTables.CancelTableEditing();
                    }
                    catch
                    {
                    }

                    error = StringLookup.Resolve(ConstantTable39.Values39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable40.Values40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        applyRet +
                        StringLookup.Resolve(ConstantTable41.Values41, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        fatalErrors +
                        StringLookup.Resolve(ConstantTable42.Values42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        errorMessages +
                        (string.IsNullOrWhiteSpace(importLog)
                            ? StringLookup.Resolve(ConstantTable44.Values44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : StringLookup.Resolve(ConstantTable43.Values43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + importLog.Trim());
                    return false;
                }

                int verifyVersion = 0;
                int verifyRowCount = 0;
                string[] verifyColumns = Array.Empty<string>();
                string[] verifyData = Array.Empty<string>();
                // Re-reads the table after the apply. Columns are matched again on the re-read
                // column list, instead of reusing the indexes that were used for writing.
                int verifyRet = sapModel.DatabaseTables.GetTableForEditingArray(tableKey, StringLookup.Resolve(ConstantTable45.Values45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), ref verifyVersion, ref verifyColumns, ref verifyRowCount, ref verifyData);
                // A failed read, or missing columns or data after the apply, is a failure, since
                // nothing can be compared.
                if (verifyRet != 0 || verifyColumns == null || verifyColumns.Length == 0 || verifyData == null)
                {
                    error = StringLookup.Resolve(ConstantTable46.Values46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ConstantTable47.Values47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        verifyRet +
                        StringLookup.Resolve(ConstantTable48.Values48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        verifyRowCount +
                        StringLookup.Resolve(ConstantTable49.Values49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (verifyColumns != null ? verifyColumns.Length : 0) +
                        StringLookup.Resolve(ConstantTable50.Values50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                int verifyColumnCount = verifyColumns.Length;
                // Display names for the re-read columns come from the nameByKey built before the
                // write; keys are trimmed before the lookup.
                List<string> verifyDisplayNames = verifyColumns
                    .Select(column => nameByKey.TryGetValue((column ?? "").Trim(), out string? displayName) ? displayName : "")
                    .ToList();

                // The pattern column must be found again in the re-read columns, using the same
                // four candidates as before the write.
                if (!FindColumnMatch(verifyColumns, verifyDisplayNames,
                        [
                            StringLookup.Resolve(ConstantTable51.Values51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(ConstantTable52.Values52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(ConstantTable53.Values53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
                            StringLookup.Resolve(ConstantTable54.Values54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                        ],
                        out ColumnMatch verifyPatternMatch, out string verifyPatternError))
                {
                    error = StringLookup.Resolve(ConstantTable55.Values55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        verifyPatternError +
                        StringLookup.Resolve(ConstantTable56.Values56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                // The direction column is re-located only when directions were actually written,
                // and then failing to find it is a hard error.
                int verifyDirectionColumn = -1;
                if (directionColumn >= 0 && directionCandidates != null)
                {
                    if (!FindColumnMatch(verifyColumns, verifyDisplayNames, directionCandidates, out ColumnMatch verifyDirectionMatch, out string verifyDirectionError))
                    {
                        error = StringLookup.Resolve(ConstantTable57.Values57, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            verifyDirectionError +
                            StringLookup.Resolve(ConstantTable58.Values58, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        return false;
                    }

                    verifyDirectionColumn = verifyDirectionMatch.Index;
                }

                var mismatches = new List<string>();
                var verifyColumnBySpec = new Dictionary<string, int>(StringComparer.Ordinal);
                // Each mapped concept is matched again using its spec's candidates; specs.First
                // takes the first spec with that Concept. A concept that can no longer be found is
                // logged and recorded as a mismatch, which later fails the whole call.
                foreach (string concept in columnBySpec.Keys)
                {
                    AutoLateralFieldSpec spec = specs.First(candidate => candidate.Concept == concept);
                    if (FindColumnMatch(verifyColumns, verifyDisplayNames, spec.Candidates, out ColumnMatch conceptMatch, out string reason))
                    {
                        verifyColumnBySpec[concept] = conceptMatch.Index;
                    }
                    else
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(ConstantTable59.Values59, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(ConstantTable60.Values60, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            concept +
                            StringLookup.Resolve(ConstantTable61.Values61, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            columnBySpec[concept] +
                            StringLookup.Resolve(ConstantTable62.Values62, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            reason +
                            StringLookup.Resolve(ConstantTable63.Values63, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        mismatches.Add(
                            StringLookup.Resolve(ConstantTable64.Values64, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            concept +
                            StringLookup.Resolve(DataBlock014.Bytes01, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            reason +
                            StringLookup.Resolve(DataBlock028.Bytes02, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                }

                // Checks each targeted pattern separately. Rows are matched on the re-read pattern
                // column with the same trimmed, case-insensitive rule, and finding none is a
                // mismatch. When several rows match, the count is logged, and the first of them is
                // the one whose values are compared.
                foreach (var written in targetRows)
                {
                    string pattern = written.Pattern;
                    var matchingRows = new List<int>();
                    for (int row = 0; row < verifyRowCount; row++)
                    {
                        // Row-major index into the re-read data: row * verifyColumnCount + pattern
                        // column. An index past the end reads as a StringLookup default.
                        int cellIndex = row * verifyColumnCount + verifyPatternMatch.Index;
                        string cellValue = cellIndex < verifyData.Length
                            ? (verifyData[cellIndex] ?? StringLookup.Resolve(DataBlock048.Bytes04, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim()
                            : StringLookup.Resolve(DataBlock038.Bytes03, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        if (string.Equals(cellValue, pattern, StringComparison.OrdinalIgnoreCase))
                        {
                            matchingRows.Add(row);
                        }
                    }

                    if (matchingRows.Count == 0)
                    {
                        mismatches.Add(pattern + StringLookup.Resolve(DataBlock058.Bytes05, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        continue;
                    }

                    int rowIndex = matchingRows[0];
                    report.LogEntries.Add(
                        StringLookup.Resolve(DataBlock068.Bytes06, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        loadLabel +
                        StringLookup.Resolve(DataBlock078.Bytes07, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        pattern +
                        StringLookup.Resolve(DataBlock088.Bytes08, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        StringLookup.Resolve(DataBlock098.Bytes09, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        matchingRows.Count +
                        StringLookup.Resolve(DataBlock108.Bytes10, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(DataBlock118.Bytes11, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), matchingRows) +
                        StringLookup.Resolve(DataBlock128.Bytes12, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (matchingRows.Count > 1
                            ? StringLookup.Resolve(DataBlock148.Bytes14, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : StringLookup.Resolve(DataBlock138.Bytes13, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)));

                    // Direction is checked only when it was written and re-located; patterns with
                    // no entry in directionByPattern are not checked.
                    if (verifyDirectionColumn >= 0 && directionByPattern.TryGetValue(pattern, out string? expectedDirection))
                    {
                        int cellIndex = rowIndex * verifyColumnCount + verifyDirectionColumn;
                        string stored = cellIndex >= verifyData.Length
                            ? StringLookup.Resolve(DataBlock158.Bytes15, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : verifyData[cellIndex] ?? StringLookup.Resolve(DataBlock168.Bytes16, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        // Explicit direction values must not read back blank or as the sentinel.
                        // Axis-derived values are only compared with ValuesMatch, so a numeric
                        // value such as a formatted π/2 can match a stored number within
                        // tolerance.
                        if (directionValues != null && IsBlankOrNone(stored))
                        {
                            mismatches.Add(
                                pattern +
                                StringLookup.Resolve(DataBlock178.Bytes17, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                stored +
                                StringLookup.Resolve(DataBlock188.Bytes18, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                        else if (!ValuesMatch(expectedDirection, stored))
                        {
                            mismatches.Add(
                                pattern +
                                StringLookup.Resolve(DataBlock198.Bytes19, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                stored +
                                StringLookup.Resolve(DataBlock208.Bytes20, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                expectedDirection +
                                StringLookup.Resolve(DataBlock218.Bytes21, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                    }

                    // zeroValues collects every spec whose stored value matched and is exactly 0.
                    // zeroSensitive is the subset named by IsZeroSensitiveField, which later
                    // raises a warning instead of a log line.
                    var zeroValues = new List<string>();
                    var zeroSensitive = new List<string>();
                    foreach (var pair in verifyColumnBySpec)
                    {
                        int cellIndex = rowIndex * verifyColumnCount + pair.Value;
                        string stored = cellIndex >= verifyData.Length
                            ? StringLookup.Resolve(DataBlock228.Bytes22, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : verifyData[cellIndex] ?? StringLookup.Resolve(DataBlock238.Bytes23, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        // A cell that fails ValuesMatch becomes a mismatch quoting the stored and
                        // expected text. A zero is noted only when the value also matched, so
                        // writing 0 and reading 0 back still produces the note.
                        if (!ValuesMatch(valueBySpec[pair.Key], stored))
                        {
                            mismatches.Add(
                                pattern +
                                StringLookup.Resolve(DataBlock248.Bytes24, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                pair.Key +
                                StringLookup.Resolve(DataBlock258.Bytes25, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                stored +
                                StringLookup.Resolve(DataBlock268.Bytes26, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                valueBySpec[pair.Key] +
                                StringLookup.Resolve(DataBlock278.Bytes27, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                        else if (double.TryParse(stored, NumberStyles.Any, CultureInfo.InvariantCulture, out double number) && number == 0d)
                        {
                            zeroValues.Add(pair.Key + StringLookup.Resolve(DataBlock288.Bytes28, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            if (IsZeroSensitiveField(pair.Key))
                            {
                                zeroSensitive.Add(pair.Key);
                            }
                        }
                    }

                    // Sorts blank importable columns that this code did not write into four
                    // buckets: wind model-derived, seismic ETABS-calculated, deliberately blank,
                    // and unexpected. The buckets only shape the log; none of them fails the
                    // check.
                    var deliberatelyBlank = new List<string>();
                    var unexpectedBlank = new List<string>();
                    var modelDerivedBlank = new List<string>();
                    var calculatedBlank = new List<string>();
                    for (int col = 0; col < verifyColumnCount; col++)
                    {
                        string key = (verifyColumns[col] ?? StringLookup.Resolve(DataBlock298.Bytes29, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                        // Skips the pattern column, the direction column, every spec column, and
                        // any column whose key is not importable in the field list.
                        if (key.Length != 0 && col != verifyPatternMatch.Index && col != verifyDirectionColumn &&
                            !verifyColumnBySpec.ContainsValue(col) && importableByKey.TryGetValue(key, out bool importable) && importable)
                        {
                            int cellIndex = rowIndex * verifyColumnCount + col;
                            string cellValue = cellIndex < verifyData.Length
                                ? (verifyData[cellIndex] ?? StringLookup.Resolve(DataBlock318.Bytes31, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim()
                                : StringLookup.Resolve(DataBlock308.Bytes30, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                            if (cellValue.Length == 0)
                            {
                                string displayName = col < verifyDisplayNames.Count
                                    ? verifyDisplayNames[col]
                                    : StringLookup.Resolve(DataBlock328.Bytes32, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                                // The wind-only and seismic-only tests run before the general
                                // deliberately-blank test. A column that is both model-derived and
                                // deliberately blank therefore lands in the model-derived bucket.
                                if (loadType == AutoLateralLoadType.Wind && SeismicWindOptions.IsWindModelDerivedField(key, displayName))
                                {
                                    modelDerivedBlank.Add(key);
                                }
                                else if (loadType == AutoLateralLoadType.Seismic && SeismicWindOptions.IsEtabsCalculatedField(key, displayName))
                                {
                                    calculatedBlank.Add(key);
                                }
                                else if (SeismicWindOptions.IsDeliberatelyBlankField(key, displayName))
                                {
                                    deliberatelyBlank.Add(key);
                                }
                                else
                                {
                                    unexpectedBlank.Add(key);
                                }
                            }
                        }
                    }

                    if (deliberatelyBlank.Count > 0)
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock338.Bytes33, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock348.Bytes34, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            pattern +
                            StringLookup.Resolve(DataBlock358.Bytes35, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            deliberatelyBlank.Count +
                            StringLookup.Resolve(DataBlock368.Bytes36, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            string.Join(StringLookup.Resolve(DataBlock378.Bytes37, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), deliberatelyBlank) +
                            StringLookup.Resolve(DataBlock388.Bytes38, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    // Unexpected blanks are logged, not warned, so they do not change the result.
                    if (unexpectedBlank.Count > 0)
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock398.Bytes39, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock408.Bytes40, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            pattern +
                            StringLookup.Resolve(DataBlock418.Bytes41, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            unexpectedBlank.Count +
                            StringLookup.Resolve(DataBlock428.Bytes42, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            string.Join(StringLookup.Resolve(DataBlock438.Bytes43, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), unexpectedBlank) +
                            StringLookup.Resolve(DataBlock448.Bytes44, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    // When no blanks of any kind were found, one clean line is logged for the
                    // pattern.
                    if (deliberatelyBlank.Count == 0 && unexpectedBlank.Count == 0 && modelDerivedBlank.Count == 0 && calculatedBlank.Count == 0)
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock458.Bytes45, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock468.Bytes46, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            pattern +
                            StringLookup.Resolve(DataBlock478.Bytes47, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    // Seismic only: reports the ETABS-calculated columns for the pattern's row. A
                    // blank or exactly-zero calculated cell is collected as missing and raises a
                    // warning. That warning includes the period value written under one
                    // StringLookup concept key, or a fallback text when that concept was not
                    // mapped.
                    if (loadType == AutoLateralLoadType.Seismic)
                    {
                        var calculatedColumns = new List<(int Index, string Key)>();
                        for (int col = 0; col < verifyColumnCount; col++)
                        {
                            string key = (verifyColumns[col] ?? StringLookup.Resolve(DataBlock488.Bytes48, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                            if (key.Length != 0 && !verifyColumnBySpec.ContainsValue(col) && col != verifyPatternMatch.Index && col != verifyDirectionColumn &&
                                SeismicWindOptions.IsEtabsCalculatedField(key, col < verifyDisplayNames.Count
                                    ? verifyDisplayNames[col]
                                    : StringLookup.Resolve(DataBlock498.Bytes49, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)))
                            {
                                calculatedColumns.Add((col, key));
                            }
                        }

                        if (calculatedColumns.Count == 0)
                        {
                            report.LogEntries.Add(
                                StringLookup.Resolve(DataBlock508.Bytes50, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                loadLabel +
                                StringLookup.Resolve(DataBlock518.Bytes51, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                pattern +
                                StringLookup.Resolve(DataBlock528.Bytes52, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                        else
                        {
                            var calculatedValues = new List<string>();
                            var calculatedMissing = new List<string>();
                            foreach (var calculated in calculatedColumns)
                            {
                                int cellIndex = rowIndex * verifyColumnCount + calculated.Index;
                                string cellValue = cellIndex < verifyData.Length
                                    ? (verifyData[cellIndex] ?? StringLookup.Resolve(DataBlock548.Bytes54, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim()
                                    : StringLookup.Resolve(DataBlock538.Bytes53, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                                calculatedValues.Add(
                                    calculated.Key +
                                    StringLookup.Resolve(DataBlock558.Bytes55, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    cellValue +
                                    StringLookup.Resolve(DataBlock568.Bytes56, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                                // Example: a cell of '0.000' parses to 0 and counts as missing,
                                // while '0.0123' counts as a value.
                                bool isZero = double.TryParse(cellValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed) && parsed == 0d;
                                if (cellValue.Length == 0 || isZero)
                                {
                                    calculatedMissing.Add(
                                        calculated.Key +
                                        StringLookup.Resolve(DataBlock015.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                        (cellValue.Length == 0
                                            ? StringLookup.Resolve(DataBlock029.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                            : cellValue));
                                }
                            }

                            report.LogEntries.Add(
                                StringLookup.Resolve(DataBlock039.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                loadLabel +
                                StringLookup.Resolve(DataBlock049.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                pattern +
                                StringLookup.Resolve(DataBlock059.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                string.Join(StringLookup.Resolve(DataBlock069.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), calculatedValues) +
                                StringLookup.Resolve(DataBlock079.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                            if (calculatedMissing.Count > 0)
                            {
                                report.Warnings.Add(
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock089.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    pattern +
                                    StringLookup.Resolve(DataBlock099.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    string.Join(StringLookup.Resolve(DataBlock109.use, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), calculatedMissing) +
                                    StringLookup.Resolve(DataBlock119.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    StringLookup.Resolve(DataBlock129.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    StringLookup.Resolve(DataBlock139.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    (valueBySpec.TryGetValue(StringLookup.Resolve(DataBlock149.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), out string? periodValue)
                                        ? periodValue
                                        : StringLookup.Resolve(DataBlock159.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                                    StringLookup.Resolve(DataBlock169.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                            else
                            {
                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock179.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock189.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    pattern +
                                    StringLookup.Resolve(DataBlock199.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                        }
                    }

                    // Wind only: looks at model-derived columns across every row that matches the
                    // pattern, not just the first. A row counts as populated when any derived cell
                    // is non-blank. Each cell is rendered as key='value', so a blank cell is text
                    // ending in =''. When no row is populated a warning is raised; otherwise the
                    // populated count is logged.
                    if (loadType == AutoLateralLoadType.Wind)
                    {
                        var derivedColumns = new List<(int Index, string Key)>();
                        for (int col = 0; col < verifyColumnCount; col++)
                        {
                            string key = (verifyColumns[col] ?? StringLookup.Resolve(DataBlock209.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                            if (key.Length != 0 && !verifyColumnBySpec.ContainsValue(col) && col != verifyPatternMatch.Index && col != verifyDirectionColumn &&
                                SeismicWindOptions.IsWindModelDerivedField(key, col < verifyDisplayNames.Count
                                    ? verifyDisplayNames[col]
                                    : StringLookup.Resolve(DataBlock219.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)))
                            {
                                derivedColumns.Add((col, key));
                            }
                        }

                        if (derivedColumns.Count == 0)
                        {
                            report.LogEntries.Add(
                                StringLookup.Resolve(DataBlock229.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                loadLabel +
                                StringLookup.Resolve(DataBlock239.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                pattern +
                                StringLookup.Resolve(DataBlock249.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                        else
                        {
                            int populatedRows = 0;
                            foreach (int matchedRow in matchingRows)
                            {
                                List<string> derivedCells = derivedColumns.Select(derived =>
                                {
                                    int offset = matchedRow * verifyColumnCount + derived.Index;
                                    return derived.Key + "='" + (offset < verifyData.Length ? (verifyData[offset] ?? "").Trim() : "") + "'";
                                }).ToList();
                                if (derivedCells.Any(text => !text.EndsWith("=''", StringComparison.Ordinal)))
                                {
                                    populatedRows++;
                                }

                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock259.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock269.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    pattern +
                                    StringLookup.Resolve(DataBlock279.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    matchedRow +
                                    StringLookup.Resolve(DataBlock289.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    string.Join(StringLookup.Resolve(DataBlock299.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), derivedCells) +
                                    StringLookup.Resolve(DataBlock309.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }

                            if (populatedRows == 0)
                            {
                                report.Warnings.Add(
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock319.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    pattern +
                                    StringLookup.Resolve(DataBlock329.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    StringLookup.Resolve(DataBlock339.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    matchingRows.Count +
                                    StringLookup.Resolve(DataBlock349.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    StringLookup.Resolve(DataBlock359.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                            else
                            {
                                report.LogEntries.Add(
                                    StringLookup.Resolve(DataBlock369.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    loadLabel +
                                    StringLookup.Resolve(DataBlock379.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    pattern +
                                    StringLookup.Resolve(DataBlock389.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    populatedRows +
                                    StringLookup.Resolve(DataBlock399.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                    matchingRows.Count +
                                    StringLookup.Resolve(DataBlock409.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                            }
                        }
                    }

                    // Zero-sensitive fields raise a warning whose wording differs for seismic and
                    // wind; other zeros are only logged.
                    if (zeroSensitive.Count > 0)
                    {
                        report.Warnings.Add(
                            loadLabel +
                            StringLookup.Resolve(DataBlock419.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            pattern +
                            StringLookup.Resolve(DataBlock429.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            string.Join(StringLookup.Resolve(DataBlock439.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), zeroSensitive) +
                            StringLookup.Resolve(DataBlock449.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (loadType == AutoLateralLoadType.Seismic
                                ? StringLookup.Resolve(DataBlock469.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(DataBlock459.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(DataBlock479.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }

                    if (zeroValues.Count > 0)
                    {
                        report.LogEntries.Add(
                            StringLookup.Resolve(DataBlock489.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            loadLabel +
                            StringLookup.Resolve(DataBlock499.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            pattern +
                            StringLookup.Resolve(DataBlock509.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            string.Join(StringLookup.Resolve(DataBlock519.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), zeroValues) +
                            StringLookup.Resolve(DataBlock529.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                }

                // Mismatches from all patterns are joined into one error. This check and the code
                // check below run after ApplyEditedTables, so a false result here describes data
                // already applied to the model.
                if (mismatches.Count > 0)
                {
                    error = StringLookup.Resolve(DataBlock539.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(DataBlock549.Table, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), mismatches);
                    return false;
                }

                // The code check asks ETABS, for each pattern, which auto seismic or auto wind
                // code it now carries. A problem is a non-zero return, a blank or sentinel code,
                // or a code whose collapsed form does not contain the collapsed normalized code.
                // Example: normalized 'A 1' and assigned 'xa1' collapse to 'a1' and 'xa1', which
                // passes.
                string normalizedCode = SeismicWindOptions.Normalize(code, SeismicWindOptions.AsceCodes, StringLookup.Resolve(ByteBlock016.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                var codeProblems = new List<string>();
                foreach (var written in targetRows)
                {
                    string pattern = written.Pattern;
                    string assignedCode = StringLookup.Resolve(ByteBlock026.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    // The query follows loadType: seismic patterns use GetAutoSeismicCode and wind
                    // patterns use GetAutoWindCode. assignedCode starts as a StringLookup default
                    // and is filled by the API.
                    int codeRet = loadType == AutoLateralLoadType.Seismic
                        ? sapModel.LoadPatterns.GetAutoSeismicCode(pattern, ref assignedCode)
                        : sapModel.LoadPatterns.GetAutoWindCode(pattern, ref assignedCode);
                    string assigned = (assignedCode ?? StringLookup.Resolve(ByteBlock036.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
                    report.LogEntries.Add(
                        StringLookup.Resolve(ByteBlock046.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        loadLabel +
                        StringLookup.Resolve(ByteBlock056.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        pattern +
                        StringLookup.Resolve(ByteBlock066.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        (loadType == AutoLateralLoadType.Seismic
                            ? StringLookup.Resolve(ByteBlock086.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : StringLookup.Resolve(ByteBlock076.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                        StringLookup.Resolve(ByteBlock096.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        codeRet +
                        StringLookup.Resolve(ByteBlock106.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        assigned +
                        StringLookup.Resolve(ByteBlock116.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        normalizedCode +
                        StringLookup.Resolve(ByteBlock126.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));

                    if (codeRet != 0)
                    {
                        codeProblems.Add(
                            pattern +
                            StringLookup.Resolve(ByteBlock136.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (loadType == AutoLateralLoadType.Seismic
                                ? StringLookup.Resolve(ByteBlock156.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : StringLookup.Resolve(ByteBlock146.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)) +
                            StringLookup.Resolve(ByteBlock166.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            codeRet +
                            StringLookup.Resolve(ByteBlock176.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                    else if (IsBlankOrNone(assigned))
                    {
                        codeProblems.Add(
                            pattern +
                            StringLookup.Resolve(ByteBlock186.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            (assigned.Length == 0
                                ? StringLookup.Resolve(ByteBlock196.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                                : assigned) +
                            StringLookup.Resolve(ByteBlock206.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                    else if (!ValueContainsToken(normalizedCode, assigned))
                    {
                        codeProblems.Add(
                            pattern +
                            StringLookup.Resolve(ByteBlock216.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            assigned +
                            StringLookup.Resolve(ByteBlock226.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                            normalizedCode +
                            StringLookup.Resolve(ByteBlock236.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                    }
                }

                // On any code problem, every table whose key or name starts with a fixed
                // StringLookup prefix is logged with its import type and emptiness before the
                // method fails.
                if (codeProblems.Count > 0)
                {
                    for (int t = 0; t < tableKeys.Length; t++)
                    {
                        string key = tableKeys[t] ?? StringLookup.Resolve(ByteBlock246.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        string name = t >= tableNames.Length
                            ? StringLookup.Resolve(ByteBlock256.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
                            : tableNames[t] ?? StringLookup.Resolve(ByteBlock266.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                        if (key.StartsWith(StringLookup.Resolve(ByteBlock276.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.OrdinalIgnoreCase) ||
                            name.StartsWith(StringLookup.Resolve(ByteBlock286.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), StringComparison.OrdinalIgnoreCase))
                        {
                            report.LogEntries.Add(
                                StringLookup.Resolve(ByteBlock296.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                loadLabel +
                                StringLookup.Resolve(ByteBlock306.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                key +
                                StringLookup.Resolve(ByteBlock316.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                name +
                                StringLookup.Resolve(ByteBlock326.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                (importTypes != null && t < importTypes.Length ? importTypes[t] : -1) +
                                StringLookup.Resolve(ByteBlock336.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                                (isEmpty != null && t < isEmpty.Length && isEmpty[t]) +
                                StringLookup.Resolve(ByteBlock346.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                        }
                    }

                    error = StringLookup.Resolve(ByteBlock356.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        tableKey +
                        StringLookup.Resolve(ByteBlock366.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                        string.Join(StringLookup.Resolve(ByteBlock376.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), codeProblems) +
                        StringLookup.Resolve(ByteBlock386.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
                    return false;
                }

                // The success line names the table, every targeted pattern and the normalized
                // code. This is the only path that returns true.
                report.LogEntries.Add(
                    StringLookup.Resolve(ByteBlock396.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    loadLabel +
                    StringLookup.Resolve(ByteBlock406.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    tableKey +
                    StringLookup.Resolve(ByteBlock416.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    string.Join(StringLookup.Resolve(ByteBlock426.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix), targetRows.Select(entry => entry.Pattern)) +
                    StringLookup.Resolve(ByteBlock436.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) +
                    normalizedCode +
                    StringLookup.Resolve(ByteBlock446.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the ETABS calls or the helpers ends up here, and error
                // reports its type name and message.
                error = ex.GetType().Name + StringLookup.Resolve(ByteBlock456.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Eight candidate names for the wind direction column, passed by TryApplyAutoWind as
        /// directionCandidates. The same list is used to find the column before writing and to
        /// re-locate it during checking. In the exact-match phase, an earlier name wins when
        /// several names each give a unique match.
        /// </summary>
        public static readonly string[] WindFallbackCandidates = new[]
        {
            StringLookup.Resolve(ByteBlock466.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock476.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock486.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock496.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock506.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock516.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock526.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix),
            StringLookup.Resolve(ByteBlock536.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)
        };

        /// <summary>
        /// Null becomes a StringLookup fallback before trimming. FindColumnMatch uses this for
        /// candidates, field names and display names alike.
        /// </summary>
        internal static string TrimOrEmpty(string? s)
        {
            return (s ?? StringLookup.Resolve(ByteBlock546.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix)).Trim();
        }

        /// <summary>
        /// Lower-cases with the invariant culture and folds two groups of three spellings onto one
        /// canonical string each. ValuesMatch therefore treats any two spellings from the same
        /// group as equal. Other text is compared in lower case, so 'Abc' and 'ABC' are equal.
        /// </summary>
        internal static string CanonicalizeValue(string s)
        {
            var lower = s.ToLowerInvariant();
            if (lower == StringLookup.Resolve(ByteBlock566.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                lower == StringLookup.Resolve(ByteBlock576.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                lower == StringLookup.Resolve(ByteBlock586.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                return StringLookup.Resolve(ByteBlock625.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            if (lower == StringLookup.Resolve(ByteBlock596.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                lower == StringLookup.Resolve(ByteBlock606.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix) ||
                lower == StringLookup.Resolve(ByteBlock616.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix))
            {
                return StringLookup.Resolve(ByteBlock635.Bytes, Block8_02.PrimarySeparator, Block8_01.DefaultSuffix);
            }

            return s.ToLowerInvariant();
        }

        /// <summary>
        /// Result of FindColumnMatch. Index is the position in the searched list, Field is the
        /// trimmed field name at that position even when a display name matched, and How is text
        /// used only in logs.
        /// </summary>
        public readonly record struct ColumnMatch(int Index, string Field, string How);

        /// <summary>
        /// One value to write. Concept keys SpecColumnMap and the requirement and zero checks,
        /// Candidates are the column names FindColumnMatch tries, and Value is the text written. A
        /// failed Required spec blocks the write; an optional one only logs, unless WarnIfUnmapped
        /// also adds a warning. LengthFromMetres scales Value from metres to the field's units.
        /// Candidates is an array, so record equality compares it by reference.
        /// </summary>
        public sealed record AutoLateralFieldSpec(string Concept, string[] Candidates, string Value, bool Required = true, bool LengthFromMetres = false, bool WarnIfUnmapped = false);

        /// <summary>
        /// Output of MapSpecColumns. ColumnBySpec and ValueBySpec share Concept keys with ordinal
        /// comparison, and Resolved holds the same keys for the requirement check. Log, Failures
        /// and Unmapped collect text lines in processing order.
        /// </summary>
        public sealed class SpecColumnMap
        {
            public Dictionary<string, int> ColumnBySpec { get; } = new(StringComparer.Ordinal);
            public Dictionary<string, string> ValueBySpec { get; } = new(StringComparer.Ordinal);
            public HashSet<string> Resolved { get; } = new(StringComparer.Ordinal);
            public List<string> Log { get; } = new();
            public List<string> Failures { get; } = new();
            public List<string> Unmapped { get; } = new();
        }

        /// <summary>
        /// Seismic is declared first and so has value 0, which means a default AutoLateralLoadType
        /// is Seismic.
        /// </summary>
        public enum AutoLateralLoadType { Seismic, Wind }
    }
}
