/*
 * Gathers version facts about the ETABS API for a startup summary: what ETABS reports as running,
 * which ETABSv1-style interop assembly is loaded, the file versions found beside it, and the
 * registered COM server. EtabsApiResolver runs each probe through Safe, so a failed lookup becomes
 * null and never an exception. The results are stored in an EtabsVersionInfo record.
 * BuildSummaryLines then turns that record into padded label rows and adds a warning row when the
 * running major version is below the API's major version. All label and filler text comes from
 * StringLookup.Resolve.
 */
using System.Globalization;
using System.IO;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// What this add-in is built against versus what is actually installed. <see cref="ApiDllPath"/> is the
/// interop assembly that actually got loaded; the related values stay null when they could not be read.
/// </summary>
public sealed record EtabsVersionInfo(
    string RunningVersion,
    string? ApiDllPath, string? ApiDllFileVersion,
    string? ApiEtabsVersion, string ComServer)
{
    /// <summary>
    /// Both majors are recomputed on every access. For example, RunningVersion "21.0" with
    /// ApiEtabsVersion "22.1.0" gives 21 and 22, so RunningOlderThanApi is true. If either side
    /// fails to parse, the comparison is false.
    /// </summary>
    public int? RunningMajor => EtabsApiResolver.ParseMajorVersion(RunningVersion);
    public int? ApiMajor => EtabsApiResolver.ParseMajorVersion(ApiEtabsVersion);

    /// <summary>True when the running ETABS is older than the one the add-in API was taken from.</summary>
    public bool RunningOlderThanApi => RunningMajor is int r && ApiMajor is int a && r < a;

    /// <summary>
    /// Returns three fixed rows (DLL, API version, COM server) and up to two optional ones. The
    /// running row is added only when includeRunning is set, and the warning row only when
    /// RunningOlderThanApi holds. That gives between three and five lines.
    /// </summary>
    public IReadOnlyList<string> BuildSummaryLines(int labelWidth, bool includeRunning)
    {
        var lines = new List<string>();
        if (includeRunning)
            lines.Add(Row(StringLookup.Resolve(ConstantTables.DataTable46.Values46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                + (Clean(RunningVersion) ?? StringLookup.Resolve(ConstantTables.DataTable47.Values47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));

        // A null or blank path takes the fallback text branch. In that case the file version is
        // not shown at all, even if it was read.
        var dll = Clean(ApiDllPath);
        lines.Add(Row(StringLookup.Resolve(ConstantTables.DataTable48.Values48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            + (dll != null
                ? dll + StringLookup.Resolve(ConstantTables.DataTable50.Values50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + (Clean(ApiDllFileVersion) ?? StringLookup.Resolve(ConstantTables.DataTable51.Values51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.DataTable52.Values52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : StringLookup.Resolve(ConstantTables.DataTable49.Values49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));

        var api = Clean(ApiEtabsVersion);
        lines.Add(Row(StringLookup.Resolve(ConstantTables.DataTable53.Values53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            + (api != null
                ? api + StringLookup.Resolve(ConstantTables.DataTable55.Values55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : StringLookup.Resolve(ConstantTables.DataTable54.Values54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));

        lines.Add(Row(StringLookup.Resolve(ConstantTables.DataTable56.Values56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            + (Clean(ComServer) ?? StringLookup.Resolve(ConstantTables.DataTable57.Values57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            + StringLookup.Resolve(ConstantTables.DataBlock018.Payload01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));

        // The warning is built from the parsed majors, not the raw strings. RunningMajor and
        // ApiMajor are both non-null here, because RunningOlderThanApi requires both to parse.
        if (RunningOlderThanApi)
            lines.Add($"{StringLookup.Resolve(ConstantTables.DataBlock0213.Payload02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{RunningMajor}"
                + $"{StringLookup.Resolve(ConstantTables.DataBlock0313.Payload03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}"
                + $"{StringLookup.Resolve(ConstantTables.DataBlock0413.Payload04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}{ApiMajor}"
                + $"{StringLookup.Resolve(ConstantTables.DataBlock0513.Payload05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)}");

        return lines;

        // Each label is padded to labelWidth so the values line up in a column. A label already
        // longer than labelWidth is left as is, not cut.
        string Row(string name) =>
            StringLookup.Resolve(ConstantTables.DataBlock1613.Payload16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
            + name.PadRight(labelWidth)
            + StringLookup.Resolve(ConstantTables.DataBlock1713.Payload17, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    }

    /// <summary>
    /// Whitespace-only text counts as missing, so a blank registry value or file version falls
    /// through to the fallback text.
    /// </summary>
    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

internal static class EtabsApiResolver
{
    public const string EtabsApiAssemblyName = "ETABSv1";
    public const string EtabsObjectClsid = "{e4f6d00f-51a5-4d65-a09a-ba00fcbf1f82}";

    public static EtabsVersionInfo Create(string runningVersion) =>
        CreateWithProbes(runningVersion, null, null, null);

    /// <summary>
    /// A null delegate is replaced by the matching default probe, so Create uses the real assembly,
    /// file and registry lookups. Callers may supply their own delegates instead.
    /// </summary>
    internal static EtabsVersionInfo CreateWithProbes(
        string runningVersion,
        Func<string?>? findApiDllPath,
        Func<string, string?>? readVersion,
        Func<string?>? lookupCom)
    {
        findApiDllPath ??= FindApiDllPath;
        readVersion ??= ReadFileVersion;
        lookupCom ??= RegisteredComServerPath;
        // Both file versions depend on the DLL path. If no interop assembly is found, dllVersion
        // and apiVersion stay null and no file is touched.
        var dllPath = Safe(findApiDllPath);
        string? dllVersion = null, apiVersion = null;
        if (dllPath != null)
        {
            dllVersion = Safe(() => readVersion(dllPath));
            var directory = Safe(() => Path.GetDirectoryName(dllPath));
            if (directory != null)
            {
                // The API version is read from a file next to the loaded DLL, not from the running
                // ETABS. A missing file makes ReadFileVersion return null.
                var exe = Path.Combine(directory, StringLookup.Resolve(ConstantTables.DataBlock1813.Payload18, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                apiVersion = Safe(() => readVersion(exe));
            }
        }
        return new EtabsVersionInfo(runningVersion, dllPath, dllVersion, apiVersion, Safe(lookupCom)!);
    }

    /// <summary>
    /// Reads the leading number (at most four digits) out of a version string such as "2016" or "22.1.0".
    /// </summary>
    public static int? ParseMajorVersion(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var text = value.Trim();
        var i = 0;
        while (i < text.Length && char.IsAsciiDigit(text[i])) i++;
        if (i is > 4 or 0) return null;                 // no leading digits at all, or too many
        if (i < text.Length && text[i] != '.') return null; // the digits must end the text or be followed by a dot
        // At this point text[..i] is one to four ASCII digits, so int.Parse cannot overflow. For
        // example, "22.1.0" stops at i=2 and yields 22, and "2016" yields 2016. "12345", "v22" and
        // "22a" were already rejected above, and "0.5" parses to 0, which is returned as null.
        var number = int.Parse(text.AsSpan(0, i), NumberStyles.None, CultureInfo.InvariantCulture);
        return number > 0 ? number : null;
    }

    private static string? FindApiDllPath()
    {
        // The first non-dynamic loaded assembly whose name matches, ignoring case, decides the
        // result. Later matches are never looked at.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Reading Location on a dynamic assembly throws NotSupportedException, so those are
            // skipped before the name check.
            if (assembly.IsDynamic) continue;
            if (!string.Equals(assembly.GetName().Name, StringLookup.Resolve(ConstantTables.DataBlock1913.Payload19, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), StringComparison.OrdinalIgnoreCase)) continue;
            // Location is empty for an assembly loaded from bytes. That case is reported as null
            // rather than as an empty path.
            return string.IsNullOrEmpty(assembly.Location) ? null : assembly.Location;
        }
        return null;
    }

    /// <summary>
    /// FileVersion can itself be null when the file has no version resource.
    /// </summary>
    private static string? ReadFileVersion(string path) =>
        File.Exists(path) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion : null;

    private static string? RegisteredComServerPath()
    {
        // Opens the 64-bit view of HKEY_CLASSES_ROOT regardless of the process bitness. It reads
        // the default value of the subkey, and a missing key or a non-string value gives null.
        using var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry64);
        using var key = hklm.OpenSubKey(StringLookup.Resolve(ConstantTables.DataBlock2013.Payload20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        return key?.GetValue(null) as string;
    }

    /// <summary>
    /// Any exception from a probe, including registry access or path errors, is turned into null,
    /// which the summary shows as its fallback text.
    /// </summary>
    private static string? Safe(Func<string?> read)
    {
        try { return read(); }
        catch (Exception) { return null; } // the probe must never throw
    }
}
