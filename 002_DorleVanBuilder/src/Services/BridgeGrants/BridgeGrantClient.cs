/*
 * Sends authenticated JSON POST requests to the licensing server to create bridge grants.
 * Transport errors, a 401, a 426 and unreadable bodies all come back as a null result. The public
 * constructor uses the shared HTTP client, and the internal one accepts any other client.
 * PostAsync attaches the stored bearer token and applies the configured timeout. On a 401 it
 * clears the shared authentication. On a 426 it records whether the server's error envelope named
 * an unsupported client version, which callers read through LastRefusedAsVersionUnsupported after
 * a null result.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using DorleVan.Builder.Models.BridgeGrants;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Services.BridgeGrants;

public sealed class BridgeGrantClient
{
    private readonly DorleVanServerOptions _options;
    private readonly string _token;
    private readonly HttpClient _http;

    public BridgeGrantClient(DorleVanServerOptions options, string token)
        : this(options, token, DorleVanHttp.Shared)
    {
    }

    internal BridgeGrantClient(DorleVanServerOptions options, string token, HttpClient http)
    {
        _options = options;
        _token = token;
        _http = http;
    }

    public Task<CreateBridgeGrantResponse?> CreateGrantAsync(CreateBridgeGrantRequest request)
        => PostAsync<CreateBridgeGrantRequest, CreateBridgeGrantResponse>("api/client/bridge/grants/create", request);

    /// <summary>
    /// Set only by the most recent PostAsync call, so read it right after a null result and before
    /// sending another request.
    /// </summary>
    public bool LastRefusedAsVersionUnsupported { get; private set; }

    private async Task<TResponse?> PostAsync<TRequest, TResponse>(string relativePath, TRequest body)
        where TResponse : class
    {
        // Reset first so a flag from an earlier call never carries over into this result.
        LastRefusedAsVersionUnsupported = false;
        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _options.BaseUrl + "/" + relativePath)
        {
            Content = JsonContent.Create(body, options: DorleVanJson.Options)
        };

        httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);

        // The same token bounds the send, the envelope read and the body read.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_options.RequestTimeoutSeconds));

        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(httpRequest, cts.Token);
        }
        catch (Exception)
        {
            return null;
        }

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            AuthSessionContext.Instance.ClearAuthentication();
            return null;
        }

        if (response.StatusCode == HttpStatusCode.UpgradeRequired)
        {
            var envelope = await ClientApiErrorEnvelopeReader.TryReadAsync(response, cts.Token);
            LastRefusedAsVersionUnsupported =
                string.Equals(envelope?.ReasonCode, "CLIENT_VERSION_UNSUPPORTED", StringComparison.Ordinal);
            return null;
        }

        try
        {
            return await response.Content.ReadFromJsonAsync<TResponse>(DorleVanJson.Options, cts.Token);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
