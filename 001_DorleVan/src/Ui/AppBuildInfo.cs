using System.Reflection;

namespace DorleVan;

/// <summary>The add-in's version as its windows show it.</summary>
public static class AppBuildInfo
{
    private static readonly Assembly Assembly = typeof(AppBuildInfo).Assembly;

    /// <summary>The informational version without build metadata, e.g. "1.0.0".</summary>
    public static string Version
    {
        get
        {
            string informational = Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (string.IsNullOrEmpty(informational))
                return Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
            int plus = informational.IndexOf('+');
            return plus < 0 ? informational : informational.Substring(0, plus);
        }
    }

    public static string UserFacing => BuildChannel.Current.IsNonOfficial ? Version + " (test build)" : Version;

    public static string FooterText => "DorleVan " + UserFacing;
}

/// <summary>
/// Whether this is an official build. A Debug build is not: its windows carry a banner saying so.
/// </summary>
public sealed class BuildChannel
{
    public static BuildChannel Current { get; } = new BuildChannel(
        typeof(BuildChannel).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration);

    private BuildChannel(string configuration)
    {
        IsNonOfficial = configuration == "Debug";
        BannerText = IsNonOfficial ? "Test build" : string.Empty;
        BannerDetail = IsNonOfficial ? "This is a debug build of DorleVan " + AppBuildInfo.Version + ", not an official release." : string.Empty;
    }

    public bool IsNonOfficial { get; }
    public string BannerText { get; }
    public string BannerDetail { get; }
}
