using System;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// How the effective server origin compares to the official build default.
/// Debug and test builds are always <see cref="NonOfficial"/> when a
/// server origin is configured — only a Release build may be <see cref="Official"/>.
/// </summary>
public enum ServerOriginKind
{
    /// <summary>No BaseUrl in server-settings.json, or invalid URL.</summary>
    Unconfigured,

    /// <summary>Configured origin is not official for this build configuration.</summary>
    NonOfficial,

    /// <summary>Configured origin equals the official default in this build configuration.</summary>
    Official,
}

/// <summary>
/// Declares how this assembly was built. A build is either official or a test build.
/// </summary>
public enum BuildFlavor
{
    /// <summary>Official release build.</summary>
    Official,

    /// <summary>Test or debug build.</summary>
    Test,
}

/// <summary>
/// Classifies the effective DorleVan server origin for UI.
/// </summary>
public static class ServerOriginIdentity
{
    /// <summary>
    /// Built-in official server origin.
    /// </summary>
    public const string OfficialOrigin = "https://official-server.example";

    /// <summary>Fixed text for every non-official server configuration.</summary>
    public const string NonOfficialBannerText = "Test build — not the official server";

    /// <summary>True when this assembly was built with the Debug configuration.</summary>
    public static bool IsDebugConfiguration =>
#if DEBUG
        true;
#else
        false;
#endif

    /// <summary>True when the build defines TESTING_LAB.</summary>
    public static bool IsTestBuildFlag =>
#if TESTING_LAB
        true;
#else
        false;
#endif

    /// <summary>Pure classifier for the build flavor, taking the flags as inputs.</summary>
    public static BuildFlavor ClassifyBuildFlavor(bool isDebugConfiguration, bool isTestBuildFlag) =>
        isDebugConfiguration || isTestBuildFlag ? BuildFlavor.Test : BuildFlavor.Official;

    /// <summary>
    /// Build flavor of this assembly.
    /// </summary>
    public static BuildFlavor CurrentBuildFlavor =>
        ClassifyBuildFlavor(IsDebugConfiguration, IsTestBuildFlag);

    /// <summary>True when the build flavor is official.</summary>
    public static bool IsOfficialBuildConfiguration => CurrentBuildFlavor == BuildFlavor.Official;

    /// <summary>Official builds must define a non-empty origin.</summary>
    public static bool OfficialOriginIsConfigured =>
        !string.IsNullOrWhiteSpace(OfficialOrigin);

    /// <summary>
    /// Resolves base URL from server-settings.json per build flavor.
    ///
    /// Test builds honor the configured BaseUrl. Official builds always use the
    /// built-in official origin and set <paramref name="fileBaseUrlIgnored"/> when
    /// the file tried to redirect.
    /// </summary>
    public static string ResolveBaseUrl(string? fileBaseUrl, BuildFlavor flavor, out bool fileBaseUrlIgnored)
    {
        if (flavor != BuildFlavor.Official)
        {
            fileBaseUrlIgnored = false;
            return fileBaseUrl ?? string.Empty;
        }

        fileBaseUrlIgnored = !string.IsNullOrWhiteSpace(fileBaseUrl)
            && !SameOrigin(fileBaseUrl!, OfficialOrigin);

        return OfficialOrigin;
    }

    /// <summary>
    /// Classifies the provided base URL (already resolved from server-settings.json).
    /// </summary>
    public static ServerOriginKind Classify(string? baseUrl)
    {
        return Classify(
            baseUrl,
            OfficialOrigin,
            IsOfficialBuildConfiguration);
    }

    /// <summary>
    /// Pure classifier taking the official origin and build configuration as inputs.
    /// </summary>
    public static ServerOriginKind Classify(
        string? baseUrl,
        string officialOrigin,
        bool isOfficialBuildConfiguration)
    {
        if (!ServerBaseUrlPolicy.IsAllowed(baseUrl))
            return ServerOriginKind.Unconfigured;

        if (!isOfficialBuildConfiguration)
            return ServerOriginKind.NonOfficial;

        if (string.IsNullOrWhiteSpace(officialOrigin))
            return ServerOriginKind.NonOfficial;

        if (!SameOrigin(baseUrl!, officialOrigin))
            return ServerOriginKind.NonOfficial;

        return ServerOriginKind.Official;
    }

    private static bool SameOrigin(string candidate, string official)
    {
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out var cand)
            || !Uri.TryCreate(official, UriKind.Absolute, out var off))
            return false;

        return string.Equals(cand.Scheme, off.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(cand.Host, off.Host, StringComparison.OrdinalIgnoreCase)
            && cand.Port == off.Port;
    }

    /// <summary>True when the non-official warning banner should be shown.</summary>
    public static bool ShouldShowNonOfficialBanner(string? baseUrl) =>
        Classify(baseUrl) != ServerOriginKind.Official;

    /// <summary>Banner text while a non-official banner is shown; otherwise null.</summary>
    public static string? BannerTextFor(string? baseUrl) =>
        ShouldShowNonOfficialBanner(baseUrl) ? NonOfficialBannerText : null;
}
