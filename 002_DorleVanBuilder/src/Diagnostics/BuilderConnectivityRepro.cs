/*
 * Runs a one-shot server connectivity check and saves what it finds as a text log. Run blocks on
 * ReproAsync. ReproAsync loads the server options and current session token, times a real device
 * registration, then sends a GET and a POST probe through the shared HTTP client for each URL from
 * ProbeBaseUrls. Every step appends to one static buffer through Log. Run writes that buffer to
 * LogPath once at the end, even when the async part throws.
 */
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Diagnostics;

/// <summary>
/// Headless reproduction harness for server connectivity problems. It registers
/// the device, probes the configured server and writes the results to a log
/// file in the temp folder.
/// </summary>
internal static class BuilderConnectivityRepro
{
    /// <summary>
    /// Process-wide buffer that is never cleared, so a second Run in one process writes the earlier
    /// entries again.
    /// </summary>
    private static readonly StringBuilder _sb = new();
    internal const string LoopbackProbeBearer = "repro-loopback-placeholder";

    public static string LogPath => Path.Combine(Path.GetTempPath(), "dorlevan-builder-connectivity-repro.log");

    private static void Log(string m) { lock (_sb) { _sb.AppendLine(m); } }

    public static int Run()
    {
        // Runs the work on a thread-pool thread and blocks until it ends. GetResult rethrows the
        // original exception rather than an AggregateException, so Describe sees the real type.
        try { Task.Run(ReproAsync).GetAwaiter().GetResult(); }
        catch (Exception ex) { Log("REPRO HARNESS THREW: " + Describe(ex)); }
        // Write failures are ignored, and the method returns 0 whatever happened, so results
        // appear only in the file.
        try { File.WriteAllText(LogPath, _sb.ToString()); } catch { }
        return 0;
    }

    private static async Task ReproAsync()
    {
        Log("=== BUILDER CONNECTIVITY DIAGNOSTIC " + DateTime.Now.ToString("o") + " ===");
        Log("pid=" + Environment.ProcessId);

        var opts = ServerConfigService.Load();
        var token = AuthSessionContext.Instance.CurrentToken;
        // Logs only whether a token exists, never its value.
        Log("BaseUrl=" + opts.BaseUrl + "  timeout=" + opts.RequestTimeoutSeconds + "s  bearer=" + (token != null));

        // Without a session token, a placeholder is sent so registration and probes still run
        // against the server.
        string bearer = token ?? "repro-placeholder-token";
        var to = opts.RequestTimeoutSeconds;
        Log("");
        Log("-- REAL DeviceRegistrationService.EnsureRegisteredAsync [DorleVanHttp.Shared] --");
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var reg = await DeviceRegistrationService.EnsureRegisteredAsync(bearer);
        sw.Stop();
        var r = reg.CallResult;
        Log($"   elapsed={sw.ElapsedMilliseconds}ms  TransportFailed={r.TransportFailed} TimedOut={r.TimedOut} HttpStatus={(r.HttpStatus?.ToString() ?? "null")} DeviceId={(reg.DeviceId?.ToString() ?? "null")}");
        // TransportFailed is logged as never reaching the server, split by TimedOut. Otherwise the
        // HTTP status is shown.
        Log("   -> " + (r.TransportFailed
            ? (r.TimedOut ? "TRANSPORT TIMEOUT (never reached server)" : "TRANSPORT FAILURE (never reached server)")
            : $"REACHED THE SERVER (HTTP {r.HttpStatus})"));

        foreach (var baseUrl in ProbeBaseUrls(opts.BaseUrl))
        {
            // Only the configured base URL receives the stored bearer; any other
            // URL gets a placeholder.
            var probeBearer = string.Equals(baseUrl, opts.BaseUrl, StringComparison.Ordinal)
                ? bearer
                : LoopbackProbeBearer;
            await ProbeAsync(HttpMethod.Get, baseUrl + "/api/client/session-balances", probeBearer, to);
            await ProbeAsync(HttpMethod.Post, baseUrl + "/api/client/devices/register", probeBearer, to);
        }
    }

    /// <summary>
    /// Returns one element, so each run sends exactly one GET and one POST probe.
    /// </summary>
    internal static string[] ProbeBaseUrls(string configuredBaseUrl) =>
    [
        // Only the configured base URL is probed.
        configuredBaseUrl
    ];

    private static async Task ProbeAsync(HttpMethod method, string url, string bearer, int timeoutSeconds)
    {
        using var req = new HttpRequestMessage(method, url);
        if (method == HttpMethod.Post)
        {
            req.Content = new StringContent("{}", Encoding.UTF8, "application/json");
        }
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);

        // Each probe has its own timeout. If it fires, SendAsync throws an
        // OperationCanceledException, which is logged as timedOut=true.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            using var resp = await DorleVanHttp.Shared.SendAsync(req, cts.Token);
            sw.Stop();
            // SendAsync does not throw on error statuses, so a 401 or 500 still logs as reaching
            // the server.
            Log($"   {method} {url} -> HTTP {(int)resp.StatusCode} ({sw.ElapsedMilliseconds}ms) REACHED SERVER");
        }
        catch (Exception ex)
        {
            sw.Stop();
            Log($"   {method} {url} -> FAILED {sw.ElapsedMilliseconds}ms timedOut={ex is OperationCanceledException}: {Describe(ex)}");
        }
    }

    private static string Describe(Exception? ex)
    {
        var sb = new StringBuilder();
        // Walks the InnerException chain, joining levels with " -> INNER ". For example, an
        // HttpRequestException wrapping a SocketException gives two segments, the second ending
        // with the socket error name and number. A null exception returns an empty string.
        var cur = ex; int depth = 0;
        while (cur != null)
        {
            if (depth > 0) sb.Append(" -> INNER ");
            sb.Append(cur.GetType().FullName + ": " + cur.Message);
            if (cur is SocketException se) sb.Append($" [SocketErrorCode={se.SocketErrorCode} ({(int)se.SocketErrorCode})]");
            cur = cur.InnerException; depth++;
        }
        return sb.ToString();
    }
}
