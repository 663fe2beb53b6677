/*
 * Sends authenticated JSON POST requests for the session lifecycle (start, heartbeat, validate,
 * end) and turns every outcome into a ServerCall instead of throwing. Each public method only
 * picks a route under the configured base URL and hands off to PostAsync. PostAsync adds the
 * bearer token, applies a per-call timeout and sends through the shared DorleVanHttp sender. It
 * then sorts the outcome into one of four cases: a transport failure (timed out or not), a
 * non-success status with an optional error envelope, a body that is unreadable or null, or a
 * typed body whose allowed flag and reason code come from IBusinessResult.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Services.ProtectedSessions
{
    public sealed class ProtectedSessionClient
    {
        private readonly DorleVanServerOptions _options;
        /// <summary>
        /// Sent as the bearer credential on every request this instance makes.
        /// </summary>
        private readonly string _token;

        public ProtectedSessionClient(DorleVanServerOptions options, string token)
        {
            _options = options;
            _token = token;
        }

        public Task<ServerCall<StartSessionResponse>> StartAsync(StartSessionRequest request)
            => PostAsync<StartSessionRequest, StartSessionResponse>(
                "api/client/sessions/start", request);

        public Task<ServerCall<HeartbeatResponse>> HeartbeatAsync(int sessionId, HeartbeatRequest request)
            => PostAsync<HeartbeatRequest, HeartbeatResponse>(
                $"api/client/sessions/{sessionId}/heartbeat", request);

        public Task<ServerCall<ValidateSessionResponse>> ValidateAsync(int sessionId, ValidateSessionRequest request)
            => PostAsync<ValidateSessionRequest, ValidateSessionResponse>(
                $"api/client/sessions/{sessionId}/validate", request);

        /// <summary>
        /// Only this call exposes a timeout override; when it is null, PostAsync falls back to the
        /// configured RequestTimeoutSeconds.
        /// </summary>
        public Task<ServerCall<EndSessionResponse>> EndAsync(
            int sessionId,
            EndSessionRequest request,
            TimeSpan? timeoutOverride = null)
            => PostAsync<EndSessionRequest, EndSessionResponse>(
                $"api/client/sessions/{sessionId}/end", request, timeoutOverride);

        private async Task<ServerCall<TResponse>> PostAsync<TRequest, TResponse>(
            string relativePath,
            TRequest body,
            TimeSpan? timeoutOverride = null)
            where TResponse : class
        {
            // The body is serialized with DorleVanJson.Options, the same options used below to
            // read the response. The message is disposed when the method returns.
            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{_options.BaseUrl}/{relativePath}")
            {
                Content = JsonContent.Create(body, options: DorleVanJson.Options)
            };
            httpRequest.Headers.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
            // With RequestTimeoutSeconds set to 10, the whole call gets a 10-second budget. One
            // token covers the send, the error-envelope read and the body read.
            var timeout = timeoutOverride ??
                TimeSpan.FromSeconds(_options.RequestTimeoutSeconds);
            using var cts = new CancellationTokenSource(timeout);

            HttpResponseMessage response;
            try
            {
                response = await DorleVanHttp.Shared.SendAsync(httpRequest, cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the timeout token is handled here so it is reported with
                // timedOut set. Any other send failure reaches the next handler and is reported as
                // a transport result without a timeout.
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Transport(CallKind.AuthenticatedCall, timedOut: true)
                };
            }
            catch (Exception)
            {
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Transport(CallKind.AuthenticatedCall, timedOut: false)
                };
            }

            // The numeric status is kept for every HTTP-level result below, including failed
            // reads.
            var code = (int)response.StatusCode;

            if (!response.IsSuccessStatusCode)
            {
                // The envelope may be null. Its ReasonCode, if present, is passed as
                // errorReasonCode, and the call is always reported as not allowed.
                var envelope = await ClientApiErrorEnvelopeReader.TryReadAsync(response, cts.Token).ConfigureAwait(false);
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Http(
                        CallKind.AuthenticatedCall,
                        code,
                        allowed: false,
                        reasonCode: null,
                        envelopeExceededCap: false,
                        errorReasonCode: envelope?.ReasonCode),
                    Error = envelope
                };
            }

            TResponse? typedBody;
            try
            {
                // If the body cannot be parsed, the call is reported as not allowed with
                // envelopeExceededCap set. The null-body case below uses the same flag.
                typedBody = await response.Content.ReadFromJsonAsync<TResponse>(DorleVanJson.Options, cts.Token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Http(CallKind.AuthenticatedCall, code, allowed: false, envelopeExceededCap: true)
                };
            }

            // A response body of the JSON literal null deserializes to null and lands here.
            if (typedBody is null)
            {
                return new ServerCall<TResponse>
                {
                    Result = ClientCallResult.Http(CallKind.AuthenticatedCall, code, allowed: false, envelopeExceededCap: true)
                };
            }

            // Only bodies implementing IBusinessResult can be allowed or carry a reason code. Any
            // other type gives allowed false and a null reason, even on a success status.
            var allowed = typedBody is IBusinessResult br && br.Allowed;
            var reason = typedBody is IBusinessResult br2
                ? (ProtectedActionReasonCode?)br2.ReasonCode
                : null;

            return new ServerCall<TResponse>
            {
                Result = ClientCallResult.Http(
                    CallKind.AuthenticatedCall,
                    code,
                    allowed: allowed,
                    reasonCode: reason,
                    envelopeExceededCap: false),
                Body = typedBody
            };
        }
    }
}
