// Stand-in for the DorleVan server: the client routes under /api/client on 127.0.0.1.
// Sign-in accepts the one account of the settings file and issues a bearer token that the other
// routes accept until it is revoked. The stand-in holds no licence and no session balance, so
// every licence, protected-session, usage-session and bridge-grant request is refused.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorleVan.ServerStandIn;

public sealed class StandInServer : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly StandInAccount _account;
    private readonly string _accountKey;
    private readonly ConcurrentDictionary<string, byte> _tokens = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, int> _devices = new(StringComparer.Ordinal);
    private int _lastDeviceId;

    private StandInServer(WebApplication app, StandInAccount account)
    {
        _app = app;
        _account = account;
        _accountKey = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(account.Email.Trim().ToLowerInvariant())))[..32].ToLowerInvariant();
    }

    /// <summary>The address the client's BaseUrl names, e.g. http://127.0.0.1:5080.</summary>
    public string BaseUrl => _app.Urls.First();

    /// <summary>Starts the server on 127.0.0.1 at <paramref name="port"/>; 0 picks a free port.</summary>
    public static async Task<StandInServer> StartAsync(StandInSettings settings, int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        var server = new StandInServer(builder.Build(), settings.Account);
        server.MapRoutes();
        LoginService.Map(server._app, settings.Account);
        await server._app.StartAsync();
        return server;
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    private void MapRoutes()
    {
        var api = _app.MapGroup("/api/client");

        api.MapPost("/auth/login", async (HttpRequest request) =>
        {
            var body = await ReadBodyAsync(request);
            var email = Text(body, "email").Trim();
            var password = Text(body, "password");
            if (email.Length == 0 || password.Length == 0)
                return Error(400, "VALIDATION_FAILED", "Email and password are required.");
            if (!string.Equals(email, _account.Email.Trim(), StringComparison.OrdinalIgnoreCase)
                || !string.Equals(password, _account.Password, StringComparison.Ordinal))
                return Error(401, "INVALID_CREDENTIALS", "Email or password is incorrect.");
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = 0;
            return Results.Json(new
            {
                success = true,
                message = "Signed in.",
                token,
                lastFour = token[^4..],
                fullName = _account.FullName,
            });
        });

        api.MapPost("/auth/revoke", (HttpRequest request) =>
        {
            var token = BearerOf(request);
            return token is not null && _tokens.TryRemove(token, out _)
                ? Results.Json(new { success = true })
                : Unauthenticated();
        });

        api.MapGet("/auth/me", (HttpRequest request) => Authenticated(request)
            ? Results.Json(new { fullName = _account.FullName, email = _account.Email })
            : Unauthenticated());

        // A device is identity, not a licence: a known fingerprint keeps its id.
        api.MapPost("/devices/register", (HttpRequest request) => Protected(request, body =>
        {
            var hash = Text(body, "machineFingerprintHash");
            if (hash.Length == 0)
                return Error(400, "VALIDATION_FAILED", "A device fingerprint is required.");
            var id = _devices.GetOrAdd(hash, _ => Interlocked.Increment(ref _lastDeviceId));
            return Results.Json(new { allowed = true, deviceId = id, reasonCode = "Allowed" });
        }, "machineFingerprintHash"));

        api.MapPost("/sessions/start", (HttpRequest request) => Protected(request, body => Results.Json(new
        {
            allowed = false,
            sessionId = (int?)null,
            serverNonce = (string?)null,
            reasonCode = "LicenseNotFound",
            message = "This account has no active licence for " + Text(body, "featureKey") + ".",
            featureKey = Text(body, "featureKey"),
            maxActiveSessions = 0,
            currentActiveSessionCount = 0,
        }), "featureKey", "product"));

        // No session is ever started, so every session id is unknown.
        api.MapPost("/sessions/{id:int}/heartbeat", (int id, HttpRequest request) => Protected(request,
            _ => Results.Json(new { allowed = false, reasonCode = "SessionNotFound", message = NoSession(id) })));
        api.MapPost("/sessions/{id:int}/validate", (int id, HttpRequest request) => Protected(request,
            _ => Results.Json(new { allowed = false, reasonCode = "SessionNotFound", sessionId = id, message = NoSession(id) })));
        api.MapPost("/sessions/{id:int}/end", (int id, HttpRequest request) => Protected(request,
            _ => Results.Json(new { success = false, message = NoSession(id) })));

        api.MapGet("/session-balances", (HttpRequest request) => Authenticated(request)
            ? Results.Json(new { etabsSessions = 0, revitSessions = 0, accountKey = _accountKey })
            : Unauthenticated());

        api.MapPost("/etabs-sessions/reserve", (HttpRequest request) => Protected(request, _ => Results.Json(new
        {
            status = "InsufficientBalance",
            allowed = false,
            balance = 0,
            message = "This account has no ETABS sessions.",
            accountKey = _accountKey,
            runId = (string?)null,
        }), "projectId", "attemptKey"));

        api.MapPost("/etabs-sessions/finalize", (HttpRequest request) => Protected(request, body => Results.Json(new
        {
            success = false,
            status = "NotReserved",
            balance = 0,
            message = "No ETABS session is reserved under this run.",
            accountKey = _accountKey,
            runId = Text(body, "runId"),
        }), "runId", "projectId"));

        api.MapPost("/etabs-sessions/release", (HttpRequest request) => Protected(request,
            _ => Results.Json(new { success = false, message = "No ETABS session is reserved under this run." }),
            "runId", "projectId"));

        api.MapPost("/bridge/grants/create", (HttpRequest request) => Protected(request, _ => Results.Json(new
        {
            allowed = false,
            reasonCode = "LicenseNotFound",
            message = "This account has no active licence for the bridge.",
            grantToken = (string?)null,
            expiresAtUtc = (DateTime?)null,
            grantId = (int?)null,
        }), "packageHashSha256", "serverNonce"));
    }

    /// <summary>A signed-in call with a JSON body that names each of <paramref name="required"/>:
    /// 401 without a live token, 400 for a missing field, else the route's answer.</summary>
    private async Task<IResult> Protected(HttpRequest request, Func<JsonObject, IResult> answer, params string[] required)
    {
        if (!Authenticated(request)) return Unauthenticated();
        var body = await ReadBodyAsync(request);
        var missing = required.FirstOrDefault(name => Text(body, name).Length == 0);
        return missing is null
            ? answer(body)
            : Error(400, "VALIDATION_FAILED", "The request names no " + missing + ".");
    }

    private bool Authenticated(HttpRequest request) => BearerOf(request) is { } token && _tokens.ContainsKey(token);

    private static string? BearerOf(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) && header.Length > 7 ? header[7..] : null;
    }

    private static async Task<JsonObject> ReadBodyAsync(HttpRequest request)
    {
        try
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    /// <summary>A field as text whatever its JSON kind (a number or an enum name alike).</summary>
    private static string Text(JsonObject body, string name)
    {
        var node = body.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        return node is null ? "" : node is JsonValue v && v.TryGetValue<string>(out var s) ? s : node.ToJsonString();
    }

    private static string NoSession(int id) => "No protected session " + id + " is open.";

    private static IResult Unauthenticated() => Error(401, "UNAUTHENTICATED", "Sign-in required.");

    private static IResult Error(int status, string reasonCode, string error) => Results.Json(
        new { success = false, reasonCode, error, retryable = false }, statusCode: status);
}
