/*
 * Keeps a single protected session for the process. A successful start stores the session id and
 * server nonce and begins a periodic heartbeat; validate checks a feature against that session;
 * end notifies the server and clears the local state. The client, id, nonce, timer and skip flag
 * are shared by all three paths and by the timer callback. An allowed validate suppresses the next
 * heartbeat tick. A rejected heartbeat clears the id and nonce, so HasActiveSession becomes false.
 * ValidateAsync returns null and EndAsync skips the server call until a start has succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Services.ProtectedSessions
{
    public sealed class ProtectedSessionManager
    {
        public static ProtectedSessionManager Instance { get; } = new ProtectedSessionManager();

        /// <summary>
        /// Loaded once, when the singleton is created.
        /// </summary>
        private readonly DorleVanServerOptions _options = ServerConfigService.Load();
        private ProtectedSessionClient? _client;
        private int? _sessionId;
        private string? _serverNonce;
        private Timer? _heartbeatTimer;
        private bool _skipNextHeartbeat;

        private ProtectedSessionManager() { }

        public bool HasActiveSession => _sessionId.HasValue;

        public async Task<ServerCall<StartSessionResponse>> StartAsync(string token, StartSessionRequest request)
        {
            // A new client is created on every start, including starts that fail, so later calls
            // use the latest token.
            _client = new ProtectedSessionClient(_options, token);
            var call = await _client.StartAsync(request).ConfigureAwait(false);
            var resp = call.Body;
            // All four checks must pass. Otherwise the id, nonce and timer of any earlier session
            // stay as they were.
            if (resp is not null && resp.Allowed && resp.SessionId.HasValue && resp.ServerNonce is not null)
            {
                _sessionId = resp.SessionId;
                _serverNonce = resp.ServerNonce;
                StartHeartbeatTimer();
            }
            return call;
        }

        public async Task<ServerCall<ValidateSessionResponse>?> ValidateAsync(string featureKey)
        {
            // Null means there is no usable session, which is distinct from a server denial.
            if (_client is null || _sessionId is not { } sid || _serverNonce is not { } nonce)
                return null;

            var call = await _client.ValidateAsync(sid, new ValidateSessionRequest
            {
                ServerNonce = nonce,
                FeatureKey = featureKey
            }).ConfigureAwait(false);

            var resp = call.Body;
            // An allowed validate counts as contact, so the next tick is skipped. A denial or
            // missing body stops heartbeats but keeps the id and nonce, so HasActiveSession stays
            // true.
            if (resp is not null && resp.Allowed)
                _skipNextHeartbeat = true;
            else
                StopHeartbeatTimer();

            return call;
        }

        public async Task EndAsync(TimeSpan? timeoutOverride = null)
        {
            // Stopping the timer first means no heartbeat is scheduled while the session is
            // ending.
            StopHeartbeatTimer();
            if (_client is not null && _sessionId is { } sid && _serverNonce is { } nonce)
            {
                try
                {
                    await _client.EndAsync(sid, new EndSessionRequest
                    {
                        ServerNonce = nonce
                    }, timeoutOverride).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // ignore
                }
            }
            // Local state is cleared whether or not the server call succeeded.
            _sessionId = null;
            _serverNonce = null;
            _client = null;
        }

        // Best-effort cleanup. No-op when there is no active session. Never throws.
        public async Task EndActiveSessionBestEffortAsync()
        {
            if (!HasActiveSession)
                return;

            try
            {
                // Caps the end request at 2 seconds instead of the configured request timeout.
                await EndAsync(timeoutOverride: TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // cleanup must never throw
            }
        }

        private void StartHeartbeatTimer()
        {
            StopHeartbeatTimer();
            _skipNextHeartbeat = false;
            var interval = TimeSpan.FromSeconds(_options.HeartbeatIntervalSeconds);
            // The first tick fires one interval after start and then repeats; with
            // HeartbeatIntervalSeconds set to 30, ticks come at 30 s, 60 s and so on.
            _heartbeatTimer = new Timer(async _ => await HeartbeatTickAsync(), null, interval, interval);
        }

        private async Task HeartbeatTickAsync()
        {
            // The skip flag is consumed by exactly one tick.
            if (_skipNextHeartbeat)
            {
                _skipNextHeartbeat = false;
                return;
            }
            if (_client is null || _sessionId is not { } sid || _serverNonce is not { } nonce) return;

            var call = await _client.HeartbeatAsync(sid, new HeartbeatRequest
            {
                ServerNonce = nonce
            }).ConfigureAwait(false);

            var resp = call.Body;
            // A transport failure also leaves Body null, so it ends the session locally just like
            // a denial, while the client is kept.
            if (resp is null || !resp.Allowed)
            {
                StopHeartbeatTimer();
                _sessionId = null;
                _serverNonce = null;
            }
        }

        private void StopHeartbeatTimer()
        {
            _heartbeatTimer?.Dispose();
            _heartbeatTimer = null;
        }
    }
}
