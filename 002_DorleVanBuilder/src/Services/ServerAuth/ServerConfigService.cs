using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using DorleVan.Builder.Models.ServerAuth;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// Loads the DorleVan server settings.
///
/// Resolution order:
///   1. server-settings.json in the user's roaming AppData
///      (%AppData%\DorleVan\Builder\server-settings.json)
///   2. built-in defaults
///
/// If the settings file is missing, a default settings file
/// is written automatically so the user has a template to edit.
///
/// Official product builds ignore a redirected BaseUrl in server-settings.json (file
/// tampering). Test/lab builds may override via the same file.
/// </summary>
public static class ServerConfigService
{
    /// <summary>
    /// A 0/1 flag switched with Interlocked.Exchange. The "BaseUrl ignored" trace is written at
    /// most once per process, even when Load runs on several threads.
    /// </summary>
    private static int _ignoredBaseUrlLogged;

    private static string ConfigDirectory =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorleVan", "Builder");

    private static string ConfigFilePath =>
        Path.Combine(ConfigDirectory, "server-settings.json");

    /// <summary>
    /// Reads the file on every call with no caching, so an edit takes effect on the next Load.
    /// </summary>
    public static DorleVanServerOptions Load()
    {
        var fromFile = LoadFromFile();
        return ApplyBuildFlavor(fromFile, ServerOriginIdentity.CurrentBuildFlavor);
    }

    /// <summary>
    /// Mutates and returns the same object it is given. Official builds always end with
    /// OfficialOrigin. Test builds keep the file value, or an empty string when it is null.
    /// </summary>
    internal static DorleVanServerOptions ApplyBuildFlavor(DorleVanServerOptions fromFile, BuildFlavor flavor)
    {
        var baseUrl = ServerOriginIdentity.ResolveBaseUrl(fromFile.BaseUrl, flavor, out var ignored);
        // Exchange returns the previous value, so only the first caller that finds 0 writes the
        // trace.
        if (ignored && Interlocked.Exchange(ref _ignoredBaseUrlLogged, 1) == 0)
        {
            System.Diagnostics.Trace.WriteLine(
                "[Licensing] Official build: server-settings.json BaseUrl '" + fromFile.BaseUrl + "' is ignored; using the built-in official origin " + ServerOriginIdentity.OfficialOrigin + ".");
        }

        fromFile.BaseUrl = baseUrl;
        return fromFile;
    }

    private static DorleVanServerOptions LoadFromFile()
    {
        try
        {
            if (File.Exists(ConfigFilePath))
            {
                var json = File.ReadAllText(ConfigFilePath);
                // Case-insensitive matching accepts hand-edited property names in any casing. A
                // file holding JSON null deserializes to null and falls through to the defaults.
                var deserialized = JsonSerializer.Deserialize<DorleVanServerOptions>(
                    json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                if (deserialized is not null)
                    return deserialized;
            }
        }
        catch (Exception)
        {
            // Use defaults for this call and keep the existing file untouched
            return new DorleVanServerOptions();
        }

        // Reached for an absent file or one holding JSON null. The default template is written
        // so the user has a file to edit.
        var defaults = new DorleVanServerOptions();
        TrySave(defaults);
        return defaults;
    }

    /// <summary>
    /// Indented so the written template is easy to edit by hand.
    /// </summary>
    private static readonly JsonSerializerOptions FileJsonOptions = new() { WriteIndented = true };

    private static void TrySave(DorleVanServerOptions options)
    {
        try
        {
            Directory.CreateDirectory(ConfigDirectory);
            File.WriteAllText(ConfigFilePath, JsonSerializer.Serialize(options, FileJsonOptions));
        }
        catch (Exception)
        {
            // Best-effort — not critical.
        }
    }
}
