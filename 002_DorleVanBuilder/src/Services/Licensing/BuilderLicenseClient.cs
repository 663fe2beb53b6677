/*
 * Sends the licence-consume and ETABS usage-session calls (reserve, finalize, release and a
 * balance read) to the server and turns each outcome into a ServerCall. Each public method builds
 * its request and goes through PostAsync or GetAsync, which add the stored token as a bearer
 * header and pass the message to SendAsync. SendAsync applies the per-request timeout and maps
 * transport failures, error replies and parsed bodies onto a ClientCallResult. When an error reply
 * carries the reason code CHARGE_OUTCOME_UNCERTAIN, one sanitised line goes to the diagnostic log,
 * with a recovery note chosen from the route's last path segment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Builder.Diagnostics;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ServerAuth;

#nullable enable

namespace DorleVan.Builder.Services.Licensing;

/// <summary>
/// Client for the licence and ETABS usage-session routes. Every call carries the access
/// token handed in by the caller as a bearer token.
/// </summary>
public sealed class BuilderLicenseClient
{
    /// <summary>
    /// Supplies BaseUrl for every request URL and RequestTimeoutSeconds for each call's deadline.
    /// </summary>
    private readonly DorleVanServerOptions _options;
    /// <summary>
    /// Fixed for the client's lifetime, so a changed token needs a new instance.
    /// </summary>
    private readonly string _token;
    private readonly HttpClient _http;

    public BuilderLicenseClient(DorleVanServerOptions options, string token)
        : this(options, token, DorleVanHttp.Shared)
    {
    }

    /// <summary>
    /// Lets a caller supply a different HttpClient in place of the shared one; the arguments are
    /// stored unchecked.
    /// </summary>
    internal BuilderLicenseClient(DorleVanServerOptions options, string token, HttpClient http)
    {
        _options = options;
        _token = token;
        _http = http;
    }

    public Task<ServerCall<ConsumeSessionResponse>> ConsumeAsync(ConsumeSessionRequest request)
        => PostAsync<ConsumeSessionRequest, ConsumeSessionResponse>("api/client/license/consume", request);

    /// <summary>
    /// Reserves a usage session for an ETABS run.
    /// </summary>
    public Task<ServerCall<ReserveUsageSessionResponse>> ReserveEtabsSessionAsync(
        string projectId,
        string attemptKey)
        => PostAsync<ReserveUsageSessionRequest, ReserveUsageSessionResponse>(
            "api/client/etabs-sessions/reserve",
            new ReserveUsageSessionRequest { ProjectId = projectId, AttemptKey = attemptKey });

    /// <summary>
    /// Finalize and release send the same RunId and ProjectId body shape and differ only in route
    /// and response type.
    /// </summary>
    public Task<ServerCall<FinalizeUsageSessionResponse>> FinalizeEtabsSessionAsync(
        string runId,
        string projectId)
        => PostAsync<RunUsageSessionRequest, FinalizeUsageSessionResponse>(
            "api/client/etabs-sessions/finalize",
            new RunUsageSessionRequest { RunId = runId, ProjectId = projectId });

    public Task<ServerCall<ReleaseUsageSessionResponse>> ReleaseEtabsSessionAsync(
        string runId,
        string projectId)
        => PostAsync<RunUsageSessionRequest, ReleaseUsageSessionResponse>(
            "api/client/etabs-sessions/release",
            new RunUsageSessionRequest { RunId = runId, ProjectId = projectId });

    /// <summary>
    /// Reads the current usage-session balances.
    /// </summary>
    public Task<ServerCall<UsageSessionBalancesResponse>> GetSessionBalancesAsync()
        => GetAsync<UsageSessionBalancesResponse>("api/client/session-balances");

    private async Task<ServerCall<TResponse>> GetAsync<TResponse>(string relativePath)
        where TResponse : class
    {
        // The relative path goes after a single slash, so BaseUrl is expected without a trailing
        // slash: a base ending in "/" would produce "//api/...".
        using var httpRequest = new HttpRequestMessage(HttpMethod.Get, _options.BaseUrl + "/" + relativePath);
        httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return await SendAsync<TResponse>(httpRequest).ConfigureAwait(false);
    }

    private async Task<ServerCall<TResponse>> PostAsync<TRequest, TResponse>(string relativePath, TRequest body)
        where TResponse : class
    {
        // The body is serialised with the shared DorleVanJson.Options, the same options SendAsync
        // uses to read replies.
        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _options.BaseUrl + "/" + relativePath)
        {
            Content = JsonContent.Create(body, mediaType: null, options: DorleVanJson.Options)
        };
        httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return await SendAsync<TResponse>(httpRequest).ConfigureAwait(false);
    }

    private async Task<ServerCall<TResponse>> SendAsync<TResponse>(HttpRequestMessage httpRequest)
        where TResponse : class
    {
        // One token covers sending, reading an error envelope and reading the body, so the timeout
        // bounds the whole exchange: with RequestTimeoutSeconds at 30, everything must finish
        // within 30 seconds.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_options.RequestTimeoutSeconds));
        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(httpRequest, cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Reached when the timeout fires during the send, so the result is flagged as timed
            // out.
            return new ServerCall<TResponse> { Result = ClientCallResult.Transport(CallKind.AuthenticatedCall, timedOut: true) };
        }
        catch (Exception)
        {
            // Any other send failure, such as a connection error, is a transport failure without
            // the timeout flag.
            return new ServerCall<TResponse> { Result = ClientCallResult.Transport(CallKind.AuthenticatedCall) };
        }

        var status = (int)response.StatusCode;
        if (!response.IsSuccessStatusCode)
        {
            // The envelope is read only for non-success codes; it may come back null, and then
            // Error is null too.
            var errorEnvelope = await TryReadErrorEnvelopeAsync(response, cts.Token).ConfigureAwait(false);
            // An exact, case-sensitive match, so a differently cased code is neither logged nor
            // given a recovery note.
            if (errorEnvelope is not null
                && string.Equals(errorEnvelope.ReasonCode, "CHARGE_OUTCOME_UNCERTAIN", StringComparison.Ordinal))
            {
                RecordUncertainOutcome(httpRequest, status, errorEnvelope);
            }
            // Error replies always report allowed as false and carry the envelope's reason code,
            // if any.
            return new ServerCall<TResponse>
            {
                Result = ClientCallResult.Http(CallKind.AuthenticatedCall, status, false, null, false, errorEnvelope?.ReasonCode),
                Error = errorEnvelope
            };
        }

        try
        {
            var body = await response.Content
                .ReadFromJsonAsync<TResponse>(DorleVanJson.Options, cts.Token)
                .ConfigureAwait(false);
            // A body that deserialises to null, such as the JSON literal null, is reported the
            // same way as an unreadable body.
            if (body is null)
            {
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Http(CallKind.AuthenticatedCall, status, envelopeExceededCap: true)
                };
            }

            // Only bodies implementing IBusinessResult supply allowed and a reason code; any other
            // body counts as not allowed with no code.
            var allowed = body is IBusinessResult b && b.Allowed;
            ProtectedActionReasonCode? reasonCode = body is IBusinessResult r ? r.ReasonCode : null;
            return new ServerCall<TResponse>
            {
                Result = ClientCallResult.Http(CallKind.AuthenticatedCall, status, allowed, reasonCode),
                Body = body
            };
        }
        catch (Exception)
        {
            // Malformed JSON and a timeout while reading the body both end here, and neither gets
            // the timeout flag.
            return new ServerCall<TResponse>
            {
                Result = ClientCallResult.Http(CallKind.AuthenticatedCall, status, envelopeExceededCap: true)
            };
        }
    }

    /// <summary>
    /// Reads the backend's error envelope from a failed response, if there is one.
    /// </summary>
    internal static Task<ClientApiErrorEnvelope?> TryReadErrorEnvelopeAsync(HttpResponseMessage response, CancellationToken ct)
        => ClientApiErrorEnvelopeReader.TryReadAsync(response, ct);

    internal static ClientApiErrorEnvelope? ParseErrorEnvelope(string body)
        => ClientApiErrorEnvelopeReader.Parse(body);

    /// <summary>
    /// Records an uncertain charge outcome in the diagnostic log. Never records the bearer
    /// token or the request or response body, only the cleaned identifiers.
    /// </summary>
    private static void RecordUncertainOutcome(
        HttpRequestMessage request,
        int status,
        ClientApiErrorEnvelope envelope)
    {
        // Only the absolute path is passed, so the host and query string never reach the log.
        var line = UncertainOutcomeLogLine(request.RequestUri?.AbsolutePath, status, envelope);
        FatalErrorLog.WriteDiagnostic("BuilderLicenseClient", line);
    }

    /// <summary>
    /// Example: path "/api/client/etabs-sessions/reserve", status 409 and Retryable true give
    /// "usage-session /api/client/etabs-sessions/reserve answered HTTP 409 CHARGE_OUTCOME_UNCERTAIN
    /// (retryable=True); operationId=…; correlationId=…; reserve not proceeded, nothing charged
    /// locally".
    /// </summary>
    internal static string UncertainOutcomeLogLine(
        string? path,
        int status,
        ClientApiErrorEnvelope envelope)
        => "usage-session "
            + Clean(path)
            + " answered HTTP "
            + status.ToString(CultureInfo.InvariantCulture)
            + " CHARGE_OUTCOME_UNCERTAIN (retryable="
            + (envelope.Retryable?.ToString() ?? "absent")
            + "); operationId="
            + Clean(envelope.OperationId)
            + "; correlationId="
            + Clean(envelope.CorrelationId)
            + RecoveryNoteFor(path);

    private static string RecoveryNoteFor(string? path)
    {
        var p = path ?? string.Empty;
        // The suffix test ignores case; consume, release and the balance read get no note.
        if (p.EndsWith("/finalize", StringComparison.OrdinalIgnoreCase))
            return "; receipt kept, recovery is the identical finalize on the next reconcile";
        if (p.EndsWith("/reserve", StringComparison.OrdinalIgnoreCase))
            return "; reserve not proceeded, nothing charged locally";
        return string.Empty;
    }

    private static string Clean(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "(none)";
        // Single line, bounded: a control character could fake a log record.
        var cleaned = new string(value.Trim().Where(IsSafeLogChar).Take(128).ToArray());
        // If every character was filtered out, the placeholder is used so the field never appears
        // empty.
        return cleaned.Length == 0 ? "(none)" : cleaned;
    }

    internal static bool IsSafeLogChar(char ch)
    {
        // Control characters such as CR, LF and tab are dropped.
        if (char.IsControl(ch))
            return false;
        var category = CharUnicodeInfo.GetUnicodeCategory(ch);
        // Surrogate halves are dropped one by one, so a character outside the Basic Multilingual
        // Plane disappears entirely; format characters such as zero-width or bidirectional marks
        // are removed as well.
        return category is not (UnicodeCategory.LineSeparator
            or UnicodeCategory.ParagraphSeparator
            or UnicodeCategory.Format
            or UnicodeCategory.Surrogate);
    }
}
