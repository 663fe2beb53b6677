using System;
using System.Collections.Generic;
using System.Globalization;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Canonical seismic/wind workbook dropdown + default vocabulary (BUILDER2.md +
    /// Docs/SeismicandWindLoad.txt). Single source of truth for Validation-sheet
    /// options exports, validation, Excel DataValidation bindings, and default-fill.
    /// </summary>
    public static class SeismicWindOptions
    {
        // ─── Workbook-facing option streams ───

        /// <summary>ASCE Standard dropdown: allowed, in order.</summary>
        public const string Asce710 = "ASCE 7-10";
        public const string Asce716 = "ASCE 7-16";
        public const string Asce722 = "ASCE 7-22";
        public const string DefaultAsceCode = Asce716;

        // Seismic direction controls — workbook-aligned canonical forms (no trailing spaces).
        public const string DirXDir = "X Dir";
        public const string DirXDirPlus = "X Dir + Eccentricity";
        public const string DirXDirMinus = "X Dir - Eccentricity";
        public const string DirYDir = "Y Dir";
        public const string DirYDirPlus = "Y Dir + Eccentricity";
        public const string DirYDirMinus = "Y Dir - Eccentricity";
        /// <summary>Legacy flat workbook value; migration/read compatibility only (not stored in six-flag UI).</summary>
        public const string DefaultSeismicDirection = DirXDir;

        // Output / matrix column names.
        public const string ColXDir        = "X Dir?";
        public const string ColXDirPlusEcc = "X Dir Plus Ecc?";
        public const string ColXDirMinusEcc = "X Dir Minus Ecc?";
        public const string ColYDir        = "Y Dir?";
        public const string ColYDirPlusEcc = "Y Dir Plus Ecc?";
        public const string ColYDirMinusEcc = "Y Dir Minus Ecc?";

        // Time period dropdown.
        public const string PeriodApproximate         = "Approximate";
        public const string PeriodProgramCalculated   = "Program Calculated";
        public const string PeriodUserDefined         = "User Defined";
        public const string DefaultTimePeriod         = PeriodApproximate;

        // Ct&x concatenated workbook label.
        public const string CtX028_08 = "0.028, 0.8";
        public const string CtX016_09 = "0.016, 0.9";
        public const string CtX03_075 = "0.03, 0.75";
        public const string CtX02_075 = "0.02, 0.75";
        /// <summary>
        /// This is the last option in the stream, and TryParseCtX reads it as ct 0.02, x 0.75.
        /// </summary>
        public const string DefaultCtX = CtX02_075;

        // Site Class dropdown/default-fill (BUILDER2.md ~49-55): allowed {A,B,C,D,E,F}; blank default = D.
        public const string DefaultSiteClass = "D";
        // Wind exposure dropdown/default-fill (BUILDER2.md ~56-63): allowed {B,C,D}; blank default = C.
        public const string DefaultWindExposureType = "C";
        // Wind MWFRS constant row defaults (Docs/SeismicandWindLoad.txt:22).
        public const string WindExposureSource = "Diaphragms";
        public const string WindAsceCase       = "Create All";
        public const string WindWidthType      = "Auto";
        public const double WindE1Ratio        = 0.15;
        public const double WindE2Ratio        = 0.15;

        // ─── Byte-exact Validation-sheet writes ───
        // Literal case-sensitive No. Required for the native Excel master default to
        // not flip to Yes; normalization would collapse "No" toward workbook "Yes".
        public const string IsAutoLoadLiteral = "No";
        public const string WindUserCpLiteral = "No";

        // ─── New-project session seed (NOT workbook-default precedence) ───
        // "Program Calculated" = select() option #2. Only seeds the Modify tab's
        // fallback EFFECTIVE $SEISMIC_Time_Period when M20!=D58 (sparse writer would
        // touch that cell and prepareBudi requires it when Seismic=Yes). When M20==D58,
        // EFFECTIVE remains sparse-omitted (TIME PERIOD passthrough; EFFECTIVE LOAD is
        // informational/ignored after seismic bake). Seeded site inputs still clear every
        // CHANGE_ flag, so readiness matches a fresh-project picture.
        public const string NewProjectTimePeriod = PeriodProgramCalculated;
        // Initial session-only linked-site fallbacks while the site auto-fetch/skip
        // waits for valid lat/lon on New Project; not workbook defaults.
        public const double NewProjectSs = 0.85;
        /// <summary>
        /// With a site coefficient of 1.0, ComputeSds gives 2/3 · 0.85 ≈ 0.567 and ComputeSd1 gives
        /// 2/3 · 0.25 ≈ 0.167.
        /// </summary>
        public const double NewProjectS1 = 0.25;
        // Initial New Project session-only linked seed before the site card loads.
        public const double NewProjectWindSpeedMph = 85.0;

        // Legacy workbook compatibility value: wind speed=0 mph means the effective input
        // is derived from the Structural Risk + PHV pair by ASCE 7 interpolation.
        public const double LegacyWindSpeedMph = 0.0;

        // Seismic layer defaults carried for P5-D/Validation semantics (float literals as doubles).
        public const double DefaultEccentricityRatio        = 0.05;
        public const double DefaultLongPeriodTransitionPeriod = 8.0;
        public const double DefaultSiteCoefficient          = 1.0;
        public const double DefaultSystemOverstrength       = 3.0;
        public const double DefaultDeflectionAmplification  = 5.5;
        public const double DefaultGroundElevationFactor    = 1.0;
        public const double DefaultGustFactor               = 0.85;

        /// <summary>Ordered ASCE dropdown (stream {1}).</summary>
        public static readonly IReadOnlyList<string> AsceCodes = new[] { Asce710, Asce716, Asce722 };

        /// <summary>Seismic direction dropdown (stream {2}).</summary>
        public static readonly IReadOnlyList<string> SeismicDirections = new[]
        {
            DirXDir, DirXDirPlus, DirXDirMinus, DirYDir, DirYDirPlus, DirYDirMinus,
        };

        /// <summary>Wizard-facing six-flag selection; maps into the ordered output matrix.</summary>
        public static readonly SeismicDirectionSelection DefaultSeismicDirectionSelection =
            MigrateLegacyDirection(DefaultSeismicDirection);

        /// <summary>Six seismic-direction output/matrix columns in BUILDER2 order.</summary>
        public static readonly IReadOnlyList<string> SeismicDirectionColumns = new[]
        {
            ColXDir, ColXDirPlusEcc, ColXDirMinusEcc, ColYDir, ColYDirPlusEcc, ColYDirMinusEcc,
        };

        /// <summary>Legacy flat selection → six-flag form ("X Dir" is the only Auto-Gen-selected value).</summary>
        public static SeismicDirectionSelection MigrateLegacyDirection(string legacyLiteral)
        {
            // Normalize walks SeismicDirections, and this method already runs during type
            // initialization for DefaultSeismicDirectionSelection. That list must be declared
            // above that field, or it is still null here. Blank or unknown input falls back to "X
            // Dir".
            var normalized = Normalize(legacyLiteral, SeismicDirections, DefaultSeismicDirection);
            var xSelected = DirectionForAxis(SeismicAxis.X, normalized);
            var ySelected = DirectionForAxis(SeismicAxis.Y, normalized);
            // One flag per axis is set, and both carry the same eccentricity sign. "y dir -
            // eccentricity" gives XDirMinusEcc and YDirMinusEcc, and "X Dir" gives XDir and YDir.
            return new SeismicDirectionSelection(
                XDir: xSelected == DirXDir,
                XDirPlusEcc: xSelected == DirXDirPlus,
                XDirMinusEcc: xSelected == DirXDirMinus,
                YDir: ySelected == DirYDir,
                YDirPlusEcc: ySelected == DirYDirPlus,
                YDirMinusEcc: ySelected == DirYDirMinus);
        }

        public static bool IsWindModelDerivedField(string fieldKey, string fieldName)
        {
            foreach (var field in WindModelDerivedFields)
            {
                // A match on either the key or the display name is enough. Null is treated as "",
                // and both values are trimmed and compared without regard to case.
                if (string.Equals((fieldKey ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((fieldName ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool IsDeliberatelyBlankField(string fieldKey, string fieldName)
        {
            foreach (var field in DeliberatelyBlankFields)
            {
                if (string.Equals((fieldKey ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((fieldName ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool IsEtabsCalculatedField(string fieldKey, string fieldName)
        {
            foreach (var field in EtabsCalculatedFields)
            {
                if (string.Equals((fieldKey ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals((fieldName ?? "").Trim(), field, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive match of a trimmed value against the allowed options; returns the
        /// allowed option's own spelling, or <paramref name="fallback"/> when blank or unknown.
        /// </summary>
        public static string Normalize(string? value, IReadOnlyList<string> allowed, string fallback)
        {
            var trimmed = (value ?? "").Trim();
            // The fallback is returned as given and is not checked against allowed. Callers pass
            // "" to detect a miss.
            if (trimmed.Length == 0) return fallback;
            foreach (var option in allowed)
            {
                // Returns the option's own spelling, so results can be compared ordinally against
                // the constants.
                if (string.Equals(option, trimmed, StringComparison.OrdinalIgnoreCase))
                    return option;
            }
            return fallback;
        }

        /// <summary>Exact (case-sensitive) membership of the trimmed value in the allowed options.</summary>
        public static bool IsAllowed(string? value, IReadOnlyList<string> allowed)
        {
            // Unlike Normalize, this check is case-sensitive: " X Dir " passes after trimming, but
            // "x dir" does not. Null is treated as "".
            var trimmed = (value ?? "").Trim();
            foreach (var option in allowed)
            {
                if (string.Equals(option, trimmed, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>SDS = 2/3 · Fa · Ss.</summary>
        public static double ComputeSds(double fa, double ss) => 2.0 / 3.0 * fa * ss;

        /// <summary>SD1 = 2/3 · Fv · S1.</summary>
        public static double ComputeSd1(double fv, double s1) => 2.0 / 3.0 * fv * s1;

        /// <summary>Six-flag basic New Project / post-bake global-default selection (all enabled).</summary>
        public static readonly SeismicDirectionSelection NewProjectSeismicDirectionSelection =
            new SeismicDirectionSelection(
                XDir: true, XDirPlusEcc: true, XDirMinusEcc: true,
                YDir: true, YDirPlusEcc: true, YDirMinusEcc: true);

        /// <summary>Named selection of the six seismic-direction flags (order matches BUILDER2 / validator claim 15).</summary>
        public readonly record struct SeismicDirectionSelection(
            bool XDir,
            bool XDirPlusEcc,
            bool XDirMinusEcc,
            bool YDir,
            bool YDirPlusEcc,
            bool YDirMinusEcc)
        {
            /// <summary>
            /// False means no direction is selected at all.
            /// </summary>
            public bool Any => XDir || XDirPlusEcc || XDirMinusEcc || YDir || YDirPlusEcc || YDirMinusEcc;

            /// <summary>
            /// Builds a new array on each read. Index i pairs with SeismicDirectionColumns[i], so
            /// the two orders must change together.
            /// </summary>
            public IReadOnlyList<bool> InColumnOrder => new[]
            {
                XDir, XDirPlusEcc, XDirMinusEcc, YDir, YDirPlusEcc, YDirMinusEcc,
            };
        }

        /// <summary>Time period dropdown (stream {3}).</summary>
        public static readonly IReadOnlyList<string> TimePeriodOptions = new[]
        {
            PeriodApproximate, PeriodProgramCalculated, PeriodUserDefined,
        };

        /// <summary>Ct&amp;x concatenated options (stream {4}).</summary>
        public static readonly IReadOnlyList<string> CtXOptions = new[]
        {
            CtX028_08, CtX016_09, CtX03_075, CtX02_075,
        };

        /// <summary>Site class dropdown: allowed {A,B,C,D,E,F}.</summary>
        public static readonly IReadOnlyList<string> SiteClasses = new[] { "A", "B", "C", "D", "E", "F" };

        /// <summary>Wind exposure-type dropdown: allowed {B,C,D}.</summary>
        public static readonly IReadOnlyList<string> WindExposureTypes = new[] { "B", "C", "D" };

        /// <summary>Model/visibility/dependency-derived editable fields scrubbed by incoming preserved non-default imports.</summary>
        public static readonly IReadOnlyList<string> WindModelDerivedFields = new[]
        {
            "Story", "Diaphragm", "Width", "Depth", "X", "Y",
        };

        /// <summary>Editable fields allowed to be deliberately blank; DataValidation still rejects non-blank invalid VALUES.</summary>
        public static readonly IReadOnlyList<string> DeliberatelyBlankFields = new[]
        {
            "User Cpw", "UserCpw", "User Cpl", "UserCpl", "Solid Ratio", "SolidRatio",
            "Exposure Set", "ExposureSet", "Parapet Height", "ParapetHeight", "ParapetHt",
            "Ecc Overwrite Story", "EccOverwriteStory", "Ecc Overwrite Diaphragm",
            "EccOverwriteDiaphragm", "Ecc Overwrite Length", "EccOverwriteLength",
            "User T", "UserT",
        };

        /// <summary>Fields explicitly calculated by ETABS during bake only; editor values are ignored.</summary>
        public static readonly IReadOnlyList<string> EtabsCalculatedFields = new[] { "Fa", "Fv" };

        // ─── Modify-tab footer sync helpers (P5-D) ────────────────────────────

        /// <summary>
        /// Resolve pattern axis per parser contract (Parsers.cs P3:1220-1250 session twin):
        /// trailing X/Y first; then contains X or Y excluding both-contain; else unresolved.
        /// </summary>
        public static SeismicAxis? ResolvePatternAxis(string? patternName)
        {
            // Upper-casing with the invariant culture lets "eqx" resolve like "EQX". The length
            // check below keeps u[^1] in range.
            var u = (patternName ?? "").Trim().ToUpperInvariant();
            if (u.Length == 0) return null;
            var hasX = u.IndexOf('X') >= 0;
            var hasY = u.IndexOf('Y') >= 0;
            // A name holding both letters stays unresolved even when it ends in one of them, so
            // "EQXY" yields null.
            if (hasX && hasY) return null;
            if (!hasX && !hasY) return null;
            char last = u[^1];
            if (last == 'X') return SeismicAxis.X;
            if (last == 'Y') return SeismicAxis.Y;
            // Exactly one of the letters is present here, and it may sit anywhere in the name:
            // "X-SEISMIC" resolves to X and "DYNAMIC" resolves to Y.
            return hasX ? SeismicAxis.X : SeismicAxis.Y;
        }

        /// <summary>
        /// Axis-local derived load-case direction (BUILDER2.md:78-92).
        /// Source plus is X Dir + Eccentricity or Y Dir + Eccentricity;
        /// source minus is X/Y Dir - Eccentricity; otherwise base X/Y Dir.
        /// </summary>
        public static string DirectionForAxis(SeismicAxis axis, string? selectedDirection)
        {
            // Blank or unknown input returns "" rather than a default. Only the eccentricity sign
            // of the source carries over and its axis is ignored, so "X Dir + Eccentricity" for
            // axis Y yields "Y Dir + Eccentricity".
            string selected = Normalize(selectedDirection, SeismicDirections, "");
            if (selected.Length == 0) return "";
            // Ordinal equality against the constants holds because Normalize returned the
            // canonical spelling.
            bool plus = selected == DirXDirPlus || selected == DirYDirPlus;
            bool minus = selected == DirXDirMinus || selected == DirYDirMinus;
            return axis == SeismicAxis.X
                ? plus ? DirXDirPlus : minus ? DirXDirMinus : DirXDir
                : plus ? DirYDirPlus : minus ? DirYDirMinus : DirYDir;
        }

        // ─── Workbook-literal translation ───────

        /// <summary>
        /// Ct&amp;x workbook label → (ct, x), parsed from the concatenated "ct, x" string.
        /// Returns false when the label is empty or not in the four-option stream.
        /// </summary>
        public static bool TryParseCtX(string option, out double ct, out double x)
        {
            // Out values must be assigned before the early returns, and 0.0 is what those returns
            // leave behind.
            ct = 0.0;
            x = 0.0;
            var normalized = Normalize(option, CtXOptions, "");
            if (normalized.Length == 0) return false;
            var parts = normalized.Split(',');
            if (parts.Length != 2) return false;
            // The invariant culture keeps '.' as the decimal mark whatever the UI culture is.
            // "0.02, 0.75" gives ct 0.02 and x 0.75.
            return double.TryParse(parts[0].Trim(), NumberStyles.Any,
                       CultureInfo.InvariantCulture, out ct)
                && double.TryParse(parts[1].Trim(), NumberStyles.Any,
                       CultureInfo.InvariantCulture, out x);
        }

        /// <summary>ETABS token ("0.028; 0.8") from the workbook Ct&amp;x label. Returns ""
        /// when the label cannot be parsed against the four-option stream.</summary>
        public static string ToEtabsCtXToken(string option)
        {
            // Parsing first makes labels outside the four options return "" before parts is
            // indexed.
            if (!TryParseCtX(option, out _, out _)) return "";
            var parts = Normalize(option, CtXOptions, "").Split(',');
            // This reuses the label's own digit text instead of formatting the parsed doubles, so
            // "0.028, 0.8" becomes "0.028; 0.8" with no rounding or culture change.
            return $"{parts[0].Trim()}; {parts[1].Trim()}";
        }

        /// <summary>
        /// Resolve the story label to scope an axis's load case to: exact case-insensitive
        /// match of the per-load field among the ordered story names, else default to the
        /// bottom story (or the top story when <paramref name="wantTop"/>). NON-BLANK so
        /// the sparse writer never leaves an empty scoped cell behind.
        /// </summary>
        public static string ResolveStory(string? stored, IReadOnlyList<string>? orderedLevelNames, bool wantTop)
        {
            // With no stories to pick from, the result is "". A null or whitespace entry at the
            // chosen end also yields "".
            if (orderedLevelNames == null || orderedLevelNames.Count == 0) return "";
            var name = (stored ?? "").Trim();
            if (name.Length > 0)
            {
                foreach (var levelName in orderedLevelNames)
                {
                    var normalized = (levelName ?? "").Trim();
                    // Returns the list's own trimmed spelling, not the caller's casing.
                    if (string.Equals(normalized, name, StringComparison.OrdinalIgnoreCase))
                        return normalized;
                }
            }
            // Index 0 is taken as the bottom story and the last index as the top, so the list must
            // be ordered bottom-first. Blank or unmatched stored names land here.
            var fallback = wantTop
                ? orderedLevelNames[orderedLevelNames.Count - 1]
                : orderedLevelNames[0];
            return (fallback ?? "").Trim();
        }
    }
}
