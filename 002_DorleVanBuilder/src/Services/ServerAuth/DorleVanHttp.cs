using System;
using System.Net;
using System.Net.Http;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// One shared, hardened HttpClient for every DorleVan server call.
///
/// HttpClient is notoriously easy to misuse; these are the deliberate choices:
///   - ONE instance for the whole process. HttpClient was never designed to be
///     created per request — it leaks sockets (TIME_WAIT exhaustion) when used
///     that way. Every request goes through this single client.
///   - SocketsHttpHandler so we control connection pooling and its lifetime.
///   - An explicit connect timeout so an unreachable server fails fast.
/// </summary>
internal static class DorleVanHttp
{
    /// <summary>
    /// Cap on a buffered server response (4 MiB) — bounds memory use.
    /// </summary>
    internal const long MaxResponseContentBytes = 4 * 1024 * 1024;

    /// <summary>
    /// Must stay above Shared. Static field initializers run in textual order, so Shared would
    /// otherwise be built with a null handler.
    /// </summary>
    private static readonly SocketsHttpHandler Handler = new()
    {
        // Fail fast on an unreachable server rather than hanging for minutes.
        ConnectTimeout = TimeSpan.FromSeconds(10),
        // Connections are recycled so DNS changes and stale sockets are picked up.
        PooledConnectionLifetime = TimeSpan.FromMinutes(2),
        // Authenticate to the system proxy with the current Windows user's credentials.
        DefaultProxyCredentials = CredentialCache.DefaultCredentials
    };

    /// <summary>
    /// Process-lifetime HttpClient. Disposed implicitly at process exit.
    /// </summary>
    public static readonly HttpClient Shared = Create(Handler);

    /// <summary>
    /// Every client built here gets the same response cap and build-identity headers, whatever
    /// handler is passed in.
    /// </summary>
    internal static HttpClient Create(HttpMessageHandler handler)
    {
        // A buffered response larger than 4 * 1024 * 1024 = 4,194,304 bytes fails the request
        // instead of growing memory.
        var client = new HttpClient(handler)
        {
            MaxResponseContentBufferSize = MaxResponseContentBytes
        };
        ClientBuildIdentity.ApplyTo(client.DefaultRequestHeaders);
        return client;
    }
}
