using System;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// Validates the DorleVan server base URL from server-settings.json.
/// Production must use HTTPS; plain HTTP is permitted only for loopback.
/// </summary>
public static class ServerBaseUrlPolicy
{
    public static bool IsAllowed(string baseUrl)
    {
        return Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps
                || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback));
    }

    /// <summary>
    /// Echoes the raw value so the user sees exactly what was read.
    /// </summary>
    public static string RejectionMessage(string baseUrl)
    {
        return
            "Invalid DorleVan server configuration:\n\n"
            + $"'{baseUrl}'\n\n"
            + "A production DorleVan server must use HTTPS. Plain HTTP is only permitted for a local "
            + "development server (localhost). Update the Server URL in server-settings.json and try again.";
    }
}
