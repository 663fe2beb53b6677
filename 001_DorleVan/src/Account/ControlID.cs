using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DorleVan.IDM;

/// <summary>
/// The licence checks of the add-in's protected features, answered by the DorleVan server: the
/// computer is registered as a device of the signed-in account and a protected session for the
/// feature is started (and ended again at once). Only the server's allowance lets a feature run.
/// </summary>
public static class ControlID
{
    public const string LoadingPlansFeature = "core.loading-plans";

    /// <summary>Whether the account's licence covers the loading plans.</summary>
    public static bool IsFreelance => Allows(LoadingPlansFeature);

    public static bool Allows(string featureKey)
    {
        StartSessionResponse session = StartSession(featureKey);
        if (session?.Allowed != true) return false;
        EndSession(session);
        return true;
    }

    /// <summary>
    /// The server's check of a Builder package's bridge grant, made within a protected session of
    /// the grant's feature. Without a sign-in, a session or the server's answer it is refused.
    /// </summary>
    public static Task<ValidateBridgeGrantResponse> ValidateBridgeGrantAsync(ValidateBridgeGrantRequest request) => Task.Run(() =>
    {
        StartSessionResponse session = StartSession(request.FeatureKey);
        if (session?.Allowed != true || session.SessionId == null)
            return new ValidateBridgeGrantResponse
            {
                Allowed = false,
                ReasonCode = session?.ReasonCode ?? ProtectedActionReasonCode.SessionNotFound,
                Message = session == null ? FailurePresenter.Describe(MessageKey.SignInRequired) : session.Message,
            };
        request.CoreSessionId = session.SessionId.Value;
        var reply = ServerClient.Post<ValidateBridgeGrantResponse>("bridge/grants/validate", TokenManager.Instance.Token, request);
        EndSession(session);
        return reply.Body ?? new ValidateBridgeGrantResponse
        {
            Allowed = false,
            ReasonCode = ProtectedActionReasonCode.Unknown,
            Message = FailurePresenter.Describe(FailureDescriptor.FromResult(reply.Result).MessageKey),
        };
    });

    /// <summary>Registers this computer and starts a protected session of the feature; null without a sign-in or device.</summary>
    private static StartSessionResponse StartSession(string featureKey)
    {
        string token = TokenManager.Instance.Token;
        string fingerprint = MachineFingerprint();
        if (string.IsNullOrEmpty(token) || fingerprint == null) return null;

        var device = ServerClient.Post<JObject>("devices/register", token, new RegisterDeviceRequest
        {
            FriendlyName = Environment.MachineName,
            Platform = Environment.OSVersion.VersionString,
            AppVersion = AppBuildInfo.Version,
            MachineFingerprintHash = fingerprint,
        });
        int? deviceId = device.Body?.Value<bool?>("allowed") == true ? device.Body.Value<int?>("deviceId") : null;
        if (deviceId == null) return null;

        return ServerClient.Post<StartSessionResponse>("sessions/start", token, new StartSessionRequest
        {
            DeviceId = deviceId.Value,
            Product = LorriVioduct.Core,
            FeatureKey = featureKey,
            ClientRequestId = Guid.NewGuid().ToString("N"),
        }).Body;
    }

    private static void EndSession(StartSessionResponse session)
    {
        if (session.SessionId is int id)
            ServerClient.Post<EndSessionResponse>($"sessions/{id}/end", TokenManager.Instance.Token,
                new EndSessionRequest { ServerNonce = session.ServerNonce ?? string.Empty, Reason = "done" });
    }

    /// <summary>A hash of the computer's hardware id and name, or null when it cannot be read.</summary>
    private static string MachineFingerprint()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct");
            string uuid = searcher.Get().Cast<ManagementObject>().Select(o => o["UUID"] as string).FirstOrDefault();
            if (string.IsNullOrEmpty(uuid)) return null;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(uuid + "|" + Environment.MachineName));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
        catch (Exception ex) when (ex is ManagementException || ex is PlatformNotSupportedException || ex is TypeInitializationException)
        {
            return null;
        }
    }
}
