/*
 * Calls the server's client auth endpoints to log in for a token, revoke a token and fetch the
 * identity behind a token. Each call builds its own request against the configured base URL, sends
 * it through the given HttpClient, and limits it with a timeout taken from RequestTimeoutSeconds.
 * LoginAsync and GetMeAsync turn a rejected base URL, a timeout, a transport error, a failure
 * status or an unreadable body into a ServerCall holding a ClientCallResult. GetMeAsync also reads
 * a size-capped error envelope through ClientApiErrorEnvelopeReader.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;

namespace DorleVan.Builder.Services.ServerAuth
{
    public sealed class BuilderAuthClient
    {
        private readonly DorleVanServerOptions _options;
        /// <summary>
        /// The class has no Dispose, so it never disposes this client; it only uses it.
        /// </summary>
        private readonly HttpClient _http;

        /// <summary>
        /// Public callers always use DorleVanHttp.Shared, and the internal overload lets a different
        /// HttpClient be supplied.
        /// </summary>
        public BuilderAuthClient(DorleVanServerOptions options) : this(options, DorleVanHttp.Shared) { }

        /// <summary>
        /// Stores both dependencies without null checks; a null options fails only when a call
        /// reads BaseUrl.
        /// </summary>
        internal BuilderAuthClient(DorleVanServerOptions options, HttpClient http)
        { _options = options; _http = http; }

        public async Task<ServerCall<CreateClientTokenResponse>> LoginAsync(
            string email, string password, string tokenName)
        {
            var req = new ClientLoginRequest
            { Email = email, Password = password, TokenName = tokenName };
            // A base URL that ServerBaseUrlPolicy rejects ends the call before any request is
            // built, and is reported as a transport failure that did not time out.
            if (!ServerBaseUrlPolicy.IsAllowed(_options.BaseUrl))
                return new ServerCall<CreateClientTokenResponse>
                { Result = ClientCallResult.Transport(CallKind.Login, timedOut: false) };
            using var httpRequest = new HttpRequestMessage(
                HttpMethod.Post, _options.BaseUrl + "/api/client/auth/login")
            { Content = JsonContent.Create(req, options: DorleVanJson.Options) };
            // One token limits the send and the body read together, so a slow body read uses up
            // the same RequestTimeoutSeconds budget.
            using var cts = new System.Threading.CancellationTokenSource(
                System.TimeSpan.FromSeconds(_options.RequestTimeoutSeconds));
            // The timeout source supplies the only token, so an OperationCanceledException here
            // means the timeout fired and is reported with timedOut true; any other exception is a
            // plain transport failure.
            try
            {
                using var response = await _http.SendAsync(httpRequest, cts.Token);
                var status = (int)response.StatusCode;
                // A failure status returns at once with its code; unlike GetMeAsync, no error
                // envelope is read.
                if (!response.IsSuccessStatusCode)
                {
                    return new ServerCall<CreateClientTokenResponse>
                    {
                        Result = ClientCallResult.Http(CallKind.Login, statusCode: status,
                            allowed: false, reasonCode: null, envelopeExceededCap: false, errorReasonCode: null)
                    };
                }
                CreateClientTokenResponse? body;
                // A body that cannot be deserialized, or a literal JSON null, is reported with
                // envelopeExceededCap set to true.
                try { body = await response.Content.ReadFromJsonAsync<CreateClientTokenResponse>(
                    DorleVanJson.Options, cts.Token); }
                catch (Exception) { return new ServerCall<CreateClientTokenResponse>
                    { Result = ClientCallResult.Http(CallKind.Login, statusCode: status,
                        allowed: false, reasonCode: null, envelopeExceededCap: true, errorReasonCode: null) }; }
                if (body is null) return new ServerCall<CreateClientTokenResponse>
                    { Result = ClientCallResult.Http(CallKind.Login, statusCode: status,
                        allowed: false, reasonCode: null, envelopeExceededCap: true, errorReasonCode: null) };
                // Only this path attaches the parsed response as Body.
                return new ServerCall<CreateClientTokenResponse>
                { Result = ClientCallResult.Http(CallKind.Login, statusCode: status,
                    allowed: false, reasonCode: null, envelopeExceededCap: false, errorReasonCode: null),
                    Body = body };
            }
            catch (OperationCanceledException)
            { return new ServerCall<CreateClientTokenResponse>
                { Result = ClientCallResult.Transport(CallKind.Login, timedOut: true) }; }
            catch (Exception) { return new ServerCall<CreateClientTokenResponse>
                { Result = ClientCallResult.Transport(CallKind.Login, timedOut: false) }; }
        }

        /// <summary>
        /// Best effort: the response status is never checked and every failure, including a
        /// timeout, is swallowed, so callers cannot tell whether the token was revoked.
        /// </summary>
        public async Task RevokeAsync(string token)
        {
            using var httpRequest = new HttpRequestMessage(
                HttpMethod.Post, _options.BaseUrl + "/api/client/auth/revoke");
            httpRequest.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
            using var cts = new System.Threading.CancellationTokenSource(
                System.TimeSpan.FromSeconds(_options.RequestTimeoutSeconds));
            try { await _http.SendAsync(httpRequest, cts.Token); }
            catch (Exception) { /* best-effort */ }
        }

        public async Task<ServerCall<ClientIdentityResponse>> GetMeAsync(
            string token, System.Threading.CancellationToken ct = default)
        {
            if (!ServerBaseUrlPolicy.IsAllowed(_options.BaseUrl))
                return new ServerCall<ClientIdentityResponse>
                { Result = ClientCallResult.Transport(
                    CallKind.AuthenticatedCall, timedOut: false) };
            // Trailing slashes are trimmed first, so a base ending in host/ still gives
            // host/api/client/auth/me with a single slash.
            using var request = new HttpRequestMessage(HttpMethod.Get,
                _options.BaseUrl.TrimEnd('/') + "/api/client/auth/me");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Links the caller's token with the timeout, so either one stops the request.
            using var cts = System.Threading.CancellationTokenSource
                .CreateLinkedTokenSource(ct);
            // Max keeps the timeout at one second or more: a configured 0 or a negative value
            // becomes 1 s instead of cancelling at once.
            cts.CancelAfter(System.TimeSpan.FromSeconds(
                System.Math.Max(1, _options.RequestTimeoutSeconds)));
            // Declared outside the try so that only the send is guarded here; the body read has
            // its own handling below.
            HttpResponseMessage response;
            try
            {
                response = await _http.SendAsync(request, cts.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // This also runs when the caller's token is cancelled, because the two sources are
                // linked, and that case is also reported as a timeout.
                return new ServerCall<ClientIdentityResponse>
                {
                    Result = ClientCallResult.Transport(
                        CallKind.AuthenticatedCall, timedOut: true),
                };
            }
            catch (Exception)
            {
                return new ServerCall<ClientIdentityResponse>
                {
                    Result = ClientCallResult.Transport(
                        CallKind.AuthenticatedCall, timedOut: false),
                };
            }
            // Disposes the response on every return below, including the error-envelope one.
            using (response)
            {
                var status = (int)response.StatusCode;
                if (!response.IsSuccessStatusCode)
                {
                    // The envelope is null when the body is too large, blank, not a JSON object or
                    // unreadable; when present it fills both Error and errorReasonCode.
                    var envelope =
                        await ClientApiErrorEnvelopeReader.TryReadAsync(response, cts.Token)
                            .ConfigureAwait(false);
                    return new ServerCall<ClientIdentityResponse>
                    {
                        Result = ClientCallResult.Http(CallKind.AuthenticatedCall,
                            statusCode: status, allowed: false, reasonCode: null,
                            envelopeExceededCap: false,
                            errorReasonCode: envelope?.ReasonCode),
                        Error = envelope,
                    };
                }
                ClientIdentityResponse? body;
                try
                {
                    body = await response.Content
                        .ReadFromJsonAsync<ClientIdentityResponse>(
                            DorleVanJson.Options, cts.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Any read or deserialization failure lands here and is reported with
                    // envelopeExceededCap true, not as a timeout; this includes a cancellation
                    // during the read.
                    return new ServerCall<ClientIdentityResponse>
                    {
                        Result = ClientCallResult.Http(CallKind.AuthenticatedCall,
                            statusCode: status, allowed: false, reasonCode: null,
                            envelopeExceededCap: true, errorReasonCode: null),
                    };
                }
                if (body is null)
                {
                    return new ServerCall<ClientIdentityResponse>
                    {
                        Result = ClientCallResult.Http(CallKind.AuthenticatedCall,
                            statusCode: status, allowed: false, reasonCode: null,
                            envelopeExceededCap: true, errorReasonCode: null),
                    };
                }
                // This is the only return in the class that sets allowed to true.
                return new ServerCall<ClientIdentityResponse>
                {
                    Result = ClientCallResult.Http(CallKind.AuthenticatedCall,
                        statusCode: status, allowed: true, reasonCode: null,
                        envelopeExceededCap: false, errorReasonCode: null),
                    Body = body,
                };
            }
        }
    }

    /// <summary>
    /// Reads error bodies from failed responses under a size cap and returns null instead of
    /// throwing on any problem.
    /// </summary>
    internal static class ClientApiErrorEnvelopeReader
    {
        /// <summary>
        /// 64 KiB. TryReadAsync compares it with the declared Content-Length in bytes, while Parse
        /// compares it with the string's character count.
        /// </summary>
        internal const long MaxEnvelopeBytes = 65_536L;

        internal static async Task<ClientApiErrorEnvelope?> TryReadAsync(
            HttpResponseMessage response, System.Threading.CancellationToken ct)
        {
            try
            {
                // A declared length over the cap, such as 70000, is rejected before anything is
                // read; with no declared length the whole body is read and Parse applies the
                // limit.
                if (response.Content.Headers.ContentLength is long len
                    && len > MaxEnvelopeBytes)
                {
                    return null;
                }
                var body = await response.Content
                    .ReadAsStringAsync(ct).ConfigureAwait(false);
                return Parse(body);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Rejects null, blank and over-long text, then parses once with JsonDocument so that a
        /// root which is an array, string or number returns null before deserialization.
        /// </summary>
        internal static ClientApiErrorEnvelope? Parse(string? body)
        {
            if (string.IsNullOrWhiteSpace(body) || body.Length > MaxEnvelopeBytes)
                return null;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind !=
                    System.Text.Json.JsonValueKind.Object)
                {
                    return null;
                }
                return System.Text.Json.JsonSerializer.Deserialize<ClientApiErrorEnvelope>(
                    doc.RootElement, DorleVanJson.Options);
            }
            catch
            {
                return null;
            }
        }
    }
}
