using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DorleVan;

/// <summary>A server reply: its body when the call succeeded, and how the call ended.</summary>
public sealed class ServerCallResult<T>
{
    public T Body { get; set; }
    public ServerCallOutcome Result { get; set; }
}

/// <summary>
/// The add-in's client of the DorleVan server's /api/client routes. Debug builds read the
/// server address from server-settings.json under the user's DorleVan folder; other builds use
/// the built-in address. Plain http is accepted only for this computer (loopback).
/// </summary>
public static class ServerClient
{
    private static readonly JsonSerializerSettings Wire = new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
    };

    public static string SettingsPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan", "server-settings.json");

    /// <summary>Read on each use, so an edited file takes effect on the next call.</summary>
    public static DorleVanServerOptions Options
    {
        get
        {
            var options = new DorleVanServerOptions();
            if (BuildChannel.Current.IsNonOfficial && File.Exists(SettingsPath))
            {
                try
                {
                    JsonConvert.PopulateObject(File.ReadAllText(SettingsPath), options);
                }
                catch (JsonException)
                {
                    // An unreadable file leaves the built-in address.
                }
            }
            return options;
        }
    }

    /// <summary>Whether a usable server address is set: https, or http on this computer.</summary>
    public static bool LoginAllowed => IsUsable(Options.BaseUrl);

    public static bool IsUsable(string baseUrl) =>
        Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback));

    public static ServerCallResult<CreateClientTokenResponse> CreateClientToken(
        DorleVanServerOptions options, string email, string pin, string clientVersion) =>
        Send<CreateClientTokenResponse>(options, CallKind.Login, HttpMethod.Post, "auth/login", null,
            new ClientLoginRequest { Email = email, Password = pin, TokenName = "DorleVan for Revit " + clientVersion });

    public static Task<ServerCallResult<ClientIdentityResponse>> GetIdentityAsync(string token) =>
        Task.Run(() => Send<ClientIdentityResponse>(Options, CallKind.AuthenticatedCall, HttpMethod.Get, "auth/me", token, null));

    public static Task<ServerCallResult<object>> RevokeAsync(string token) =>
        Task.Run(() => Send<object>(Options, CallKind.AuthenticatedCall, HttpMethod.Post, "auth/revoke", token, new object()));

    /// <summary>A signed-in call with a JSON body, e.g. a protected session's start.</summary>
    public static ServerCallResult<T> Post<T>(string path, string token, object body) =>
        Send<T>(Options, CallKind.AuthenticatedCall, HttpMethod.Post, path, token, body);

    private static ServerCallResult<T> Send<T>(DorleVanServerOptions options, CallKind kind, HttpMethod method,
        string path, string token, object body)
    {
        var outcome = new ServerCallOutcome { Kind = kind };
        var result = new ServerCallResult<T> { Result = outcome };
        if (!IsUsable(options.BaseUrl))
        {
            outcome.TransportFailed = true;
            return result;
        }

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(options.RequestTimeoutSeconds) };
        using var request = new HttpRequestMessage(method, options.BaseUrl.TrimEnd('/') + "/api/client/" + path);
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body, Wire), Encoding.UTF8, "application/json");

        string text;
        try
        {
            using var response = http.Send(request);
            outcome.HttpStatus = (int)response.StatusCode;
            using var reader = new StreamReader(response.Content.ReadAsStream());
            text = reader.ReadToEnd();
        }
        catch (TaskCanceledException)
        {
            outcome.TransportFailed = true;
            outcome.TimedOut = true;
            return result;
        }
        catch (HttpRequestException ex)
        {
            outcome.TransportFailed = true;
            outcome.SecureConnectionFailed = ex.InnerException is AuthenticationException;
            return result;
        }

        try
        {
            if (outcome.Succeeded)
                result.Body = JsonConvert.DeserializeObject<T>(text);
            else
                outcome.ErrorReasonCode = JsonConvert.DeserializeObject<ClientApiErrorEnvelope>(text)?.ReasonCode;
        }
        catch (JsonException)
        {
            outcome.MalformedBody = true;
        }
        return result;
    }
}
