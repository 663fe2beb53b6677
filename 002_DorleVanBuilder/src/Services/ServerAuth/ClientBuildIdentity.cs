/*
 * Builds the client's build identifier in the form product/version+commit once, when the type is
 * first used, and writes it with the product name into two request headers. The commit comes from
 * assembly metadata and falls back to unknown.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DorleVan.Builder.Services.ServerAuth
{
    public static class ClientBuildIdentity
    {
        public const string ClientHeaderName = "X-DorleVan-Client";
        public const string BuildHeaderName = "X-DorleVan-Client-Build";
        public const string UnknownCommit = "unknown";
        public const string Product = "Builder";

        private static readonly Regex CommitShape = new(
            "^[0-9a-fA-F]{7,40}$", RegexOptions.CultureInvariant);

        public static string BuildId { get; } =
            Compose(Product, "1.0.0-beta.2", ReadStampedCommit());

        /// "Product/VersionDisplay+commit".
        public static string Compose(string product, string versionDisplay, string? commit)
        {
            var c = commit?.Trim();
            // For example, a stamped " ABC1234 " is trimmed, matches and gives
            // Builder/1.0.0-beta.2+abc1234; a missing commit, or one that is not 7 to 40 hex
            // digits, gives +unknown.
            if (string.IsNullOrEmpty(c) || !CommitShape.IsMatch(c))
                c = UnknownCommit;
            return (product ?? string.Empty).Trim()
                 + "/" + (versionDisplay ?? string.Empty).Trim()
                 + "+" + c.ToLowerInvariant();
        }

        internal static void ApplyTo(HttpRequestHeaders headers)
        {
            // Removing both headers first lets ApplyTo run again on the same headers without
            // adding duplicate values.
            headers.Remove(ClientHeaderName);
            headers.Remove(BuildHeaderName);
            headers.TryAddWithoutValidation(ClientHeaderName, Product);
            headers.TryAddWithoutValidation(BuildHeaderName, BuildId);
        }

        internal static string? ReadStampedCommit()
        {
            try
            {
                // Any reflection failure yields null, which Compose turns into unknown.
                return typeof(ClientBuildIdentity).Assembly
                    .GetCustomAttributes<AssemblyMetadataAttribute>()
                    .FirstOrDefault(a => string.Equals(
                        a.Key, "DorleVanCommit", StringComparison.Ordinal))?.Value;
            }
            catch { return null; }
        }
    }
}
