/*
 * Builds a section label for a column from a prefix and its reinforcement design, and falls back
 * to the bare prefix when the design is missing or invalid. A label that needed character
 * replacement or is too long is cut and given an eight-hex-digit suffix. That suffix is hashed
 * from a pipe-joined description of the design, which keeps different designs apart after cutting.
 */
using DorleVan.Builder.Services.ColumnReinforcement;

namespace DorleVan.Builder.Services.EtabsDirect;

public static class ColumnLabels
{
    public const int MaxLength = 60;

    public static string BuildColumnLabel(string prefix, ReinforcementDesign reinforcement)
    {
        if (reinforcement is null || !reinforcement.IsValid)
        {
            return prefix;
        }

        var dimensions = reinforcement.IsCircular
            ? $"{reinforcement.MainBarId}D{reinforcement.TotalBarCount}TIE{reinforcement.TieBarId}"
            : $"{reinforcement.MainBarId}D{reinforcement.BarsAlongWidth}X{reinforcement.BarsAlongDepth}TIE{reinforcement.TieBarId}";
        var unroundedName = prefix + dimensions;
        var roundedName = Sanitize(unroundedName);
        // The label is returned unchanged only if it already uses just letters, digits and
        // underscores and fits within 60 characters.
        if (roundedName == unroundedName && roundedName.Length <= MaxLength)
        {
            return roundedName;
        }

        var hashSuffix = ComputeStableHashSuffix(
            BuildLabelSource(prefix, reinforcement));
        // Example: with the 8-character suffix the base keeps at most 51 characters, so 51 + "_" +
        // 8 = 60.
        var maxBaseLength = Math.Max(1, MaxLength - hashSuffix.Length - 1);
        return $"{roundedName[..Math.Min(roundedName.Length, maxBaseLength)]}_{hashSuffix}";
    }

    public static string BuildLabelSource(
        string prefix,
        ReinforcementDesign reinforcement)
    {
        // This includes the diameter and the shape, which the visible label omits. The "R" format
        // with the invariant culture keeps the diameter text the same on every machine.
        string[] values =
        [
            prefix,
            reinforcement.IsCircular ? "circular" : "rectangular",
            reinforcement.MainBarId,
            reinforcement.MainBarDiameterMm.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            reinforcement.TotalBarCount.ToString(),
            reinforcement.BarsAlongWidth.ToString(),
            reinforcement.BarsAlongDepth.ToString(),
            reinforcement.TieBarId ?? string.Empty
        ];

        return string.Join("|", values);
    }

    private static string ComputeStableHashSuffix(string text)
    {
        var bytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(text));
        var suffixBuilder = new System.Text.StringBuilder(8);
        // The suffix is the first four hash bytes, written as two uppercase hex digits each.
        for (var index = 0; index < 4; index++)
        {
            suffixBuilder.Append(bytes[index].ToString("X2"));
        }

        return suffixBuilder.ToString();
    }

    private static string Sanitize(string text)
    {
        var builder = new System.Text.StringBuilder(text.Length);
        foreach (var ch in text)
        {
            builder.Append(char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_');
        }

        return builder.ToString();
    }
}

public record EtabsOpenResult(
    bool Success,
    string Version,
    string ModelPath,
    string Units,
    string Message,
    string? ErrorDetail = null);
