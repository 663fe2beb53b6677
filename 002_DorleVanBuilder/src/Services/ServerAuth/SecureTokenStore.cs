using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// Windows DPAPI-backed persistence for the DorleVan access token.
///
/// The token never reaches the registry. It is protected with
/// DataProtectionScope.CurrentUser — the Windows Data Protection API ties
/// encryption to the current user's Windows login credentials, so no other
/// user can decrypt it. A local admin with access to the same Windows account
/// can still decrypt, which is the same threat boundary we rely on for any
/// other DPAPI-protected secret.
/// </summary>
public static class SecureTokenStore
{
    /// <summary>
    /// Returns the persisted token file path under the user's roaming AppData.
    /// </summary>
    private static string TokenFilePath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorleVan", "Builder", "token.dat");

    /// <summary>
    /// No extra entropy is passed. Load must also pass null, or Unprotect fails.
    /// </summary>
    public static void Save(string rawToken)
    {
        var plainBytes = Encoding.UTF8.GetBytes(rawToken);
        var encrypted = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
        // Creates DorleVan\Builder under roaming AppData on the first save. WriteAllBytes replaces
        // any earlier token.
        Directory.CreateDirectory(Path.GetDirectoryName(TokenFilePath)!);
        File.WriteAllBytes(TokenFilePath, encrypted);
    }

    public static string? Load()
    {
        try
        {
            // A missing file returns null, the same as an unreadable blob.
            if (!File.Exists(TokenFilePath)) return null;
            var encrypted = File.ReadAllBytes(TokenFilePath);
            // Throws for a damaged blob or one protected by another Windows user. The catch below
            // turns that into null.
            var plain = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception)
        {
            // Corrupt/unreadable blob — treat as "not signed in" rather than
            // crashing the app at startup.
            return null;
        }
    }

    /// <summary>
    /// Skips a missing file and swallows delete errors, so callers never get an exception from
    /// here.
    /// </summary>
    public static void Clear()
    {
        try
        {
            if (File.Exists(TokenFilePath)) File.Delete(TokenFilePath);
        }
        catch (Exception)
        {
            // Best-effort. A stale blob is harmless — DPAPI still requires the
            // right Windows user to decrypt it.
        }
    }
}
