/*
 * Fills label templates by replacing named tokens with caller values, matching tokens without
 * regard to case. BuildSanitized, BuildRaw and BuildNumbered all go through Build, which runs one
 * ReplaceToken pass per token name. Only the sanitized path passes the name value through
 * SanitizeToken first. Token names, delimiters and fallback texts come from StringLookup.Resolve
 * at call time.
 */
using System;
using System.Text;

namespace DorleVan.Builder.Services.EtabsDirect;

internal static class LabelBuilder
{
    internal const string BarsShortToken = "{NB}";

    /// <summary>
    /// Only the name argument is sanitized; the other values are inserted as given.
    /// </summary>
    internal static string BuildSanitized(string template, string? first = null, string? second = null, string? third = null, string? fourth = null, string? name = null, string? suffix = null)
        => Build(template, first, second, third, fourth, name, suffix, true);

    internal static string BuildRaw(string template, string? first = null, string? second = null, string? third = null, string? fourth = null, string? name = null, string? suffix = null)
        => Build(template, first, second, third, fourth, name, suffix, false);

    private static string Build(string template, string? first, string? second, string? third, string? fourth, string? name, string? suffix, bool sanitizeName)
    {
        // A null or empty template returns a resolved default label, so no token passes run.
        if (string.IsNullOrEmpty(template))
            return StringLookup.Resolve(ConstantTables.ByteBlock1310.Bytes13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        // Null stays null here so that ReplaceToken can substitute its own fallback, and
        // SanitizeToken only ever sees a non-null name.
        string? nameValue = name == null ? null : sanitizeName ? SanitizeToken(name) : name;

        // Twelve passes run in fixed order, each value filling two different token names. Every
        // pass scans the output of the one before, so a value that itself contains a token matched
        // by a later pass is substituted as well.
        string label = template;
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1410.Bytes14, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), first);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1510.Bytes15, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), second);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1610.Bytes16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), third);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1710.Bytes17, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), fourth);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1810.Bytes18, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), nameValue);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock1910.Bytes19, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), suffix);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2010.Bytes20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), third);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2110.Bytes21, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), nameValue);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2210.Bytes22, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), suffix);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2310.Bytes23, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), first);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2410.Bytes24, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), second);
        label = ReplaceToken(label, StringLookup.Resolve(ConstantTables.ByteBlock2510.Bytes25, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), fourth);
        return label;
    }

    /// <summary>
    /// Numbers become text through int.ToString() before the sanitized path, so 7 fills its slots
    /// as "7", and a null number gets ReplaceToken's fallback text.
    /// </summary>
    internal static string BuildNumbered(string template, int? first = null, int? second = null, int? third = null, int? fourth = null, string? name = null, string? suffix = null)
    {
        return BuildSanitized(
            template,
            first.HasValue ? first.GetValueOrDefault().ToString() : null,
            second.HasValue ? second.GetValueOrDefault().ToString() : null,
            third.HasValue ? third.GetValueOrDefault().ToString() : null,
            fourth.HasValue ? fourth.GetValueOrDefault().ToString() : null,
            name,
            suffix);
    }

    /// <summary>
    /// Wraps tokenName in resolved opening and closing texts, then replaces every non-overlapping,
    /// case-insensitive match from left to right.
    /// </summary>
    private static string ReplaceToken(string text, string tokenName, string? value)
    {
        string token = StringLookup.Resolve(ConstantTables.ByteBlock2610.Bytes26, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
            + tokenName
            + StringLookup.Resolve(ConstantTables.ByteBlock2710.Bytes27, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        int index = text.IndexOf(token, StringComparison.OrdinalIgnoreCase);
        // With no match the input string itself is returned and no builder is allocated.
        if (index < 0)
            return text;

        // A null value is still substituted, by a resolved fallback, so a matched token never
        // survives in the output.
        string replacement = value ?? StringLookup.Resolve(ConstantTables.ByteBlock2810.Bytes28, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        var builder = new StringBuilder(text.Length);
        int start = 0;
        // Copies the text between matches, then the replacement. For a 4-character token found at
        // 2 and 8 in 12 characters: append characters 0–1 and the replacement, resume at 6, append
        // 6–7 and the replacement, resume at 12, then append the empty tail.
        while (index >= 0)
        {
            builder.Append(text, start, index - start).Append(replacement);
            start = index + token.Length;
            index = text.IndexOf(token, start, StringComparison.OrdinalIgnoreCase);
        }
        builder.Append(text, start, text.Length - start);
        return builder.ToString();
    }

    internal static string SanitizeToken(string value)
    {
        // Null or empty input returns a resolved default rather than an empty string.
        if (string.IsNullOrEmpty(value))
            return StringLookup.Resolve(ConstantTables.ByteBlock2910.Bytes29, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        var builder = new StringBuilder(value.Length);
        // Keeps Unicode letters and digits and turns every other character into an underscore,
        // then trims underscores at both ends. " Beam-1 " becomes "_Beam_1_" and then "Beam_1".
        // Inner runs stay, so "a  b" gives "a__b", and "--" ends as an empty string.
        foreach (char ch in value)
            builder.Append(char.IsLetterOrDigit(ch) ? ch : '_');
        return builder.ToString().Trim('_');
    }
}
