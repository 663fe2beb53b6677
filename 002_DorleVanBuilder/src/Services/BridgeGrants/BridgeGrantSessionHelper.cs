/*
 * Obtains a grant that lets a package, identified by its SHA-256 hash, be sent to DorleVan Core.
 * The steps run in order, and each needs what the previous one produced. It needs a signed-in
 * token, then a device registration, then a started protected session for the feature key. It
 * validates that session with the server nonce and requests a grant bound to the session id, nonce
 * and package hash. Once a session has started it is always ended, whatever the outcome. Every
 * failure becomes a Fail outcome carrying a user-facing message, and success carries the grant
 * token, id and expiry.
 */
using DorleVan.Builder.Models.BridgeGrants;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Services.ProtectedSessions;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Services.BridgeGrants;

/// <summary>
/// Callers check Allowed: when true GrantToken is set, otherwise ErrorMessage holds display text;
/// build instances through Fail and Ok.
/// </summary>
public sealed class BridgeGrantOutcome
{
    public bool Allowed { get; init; }
    public string ErrorMessage { get; init; } = "";
    public string? GrantToken { get; init; }
    public int? GrantId { get; init; }
    public DateTime? ExpiresAtUtc { get; init; }

    public static BridgeGrantOutcome Fail(string message) => new() { Allowed = false, ErrorMessage = message };
    public static BridgeGrantOutcome Ok(string grantToken, int? grantId, DateTime? expiresAtUtc)
        => new() { Allowed = true, GrantToken = grantToken, GrantId = grantId, ExpiresAtUtc = expiresAtUtc };
}

internal static class BridgeGrantSessionHelper
{
    public static async Task<BridgeGrantOutcome> TryCreateBridgeGrantAsync(string packageHashSha256)
    {
        var token = AuthSessionContext.Instance.CurrentToken;
        if (string.IsNullOrEmpty(token))
            return BridgeGrantOutcome.Fail("Builder must be signed in before sending a secure package to DorleVan Core.");

        var options = ServerConfigService.Load();
        // Registration must yield a device id because the session start below requires it; a
        // device-limit refusal gets its own message.
        var reg = await DeviceRegistrationService.EnsureRegisteredAsync(token);
        if (!reg.Allowed || reg.DeviceId is null)
        {
            return BridgeGrantOutcome.Fail(reg.ReasonCode == ProtectedActionReasonCode.MaxDevicesReached
                ? "You have reached your device limit for this plan. Remove a device or upgrade."
                : "Unable to prepare a secure package for DorleVan Core. Please sign in and try again.");
        }

        var sessions = new ProtectedSessionClient(options, token);
        var start = await sessions.StartAsync(new()
        {
            DeviceId = reg.DeviceId.Value,
            Product = LorriVioduct.Builder,
            FeatureKey = "builder.core.bridge",
            ClientRequestId = Guid.NewGuid().ToString("N")
        });

        // A null body means no usable server reply; the classifier is used here only to tell an
        // unsupported client version apart from a generic connection failure.
        if (start.Body is null)
        {
            return BridgeGrantOutcome.Fail(ProtectedOutcomeClassifier.Classify(start.Result).Code ==
                                           OutcomeCode.ClientVersionUnsupported
                ? "This version of DorleVan is no longer supported. Download the new version from https://vendor.example/downloads."
                : "Cannot reach the DorleVan license server. Builder cannot send a secure package to DorleVan Core.");
        }

        // A reply lacking SessionId or ServerNonce counts as a refusal even if Allowed is true,
        // since validation, grant creation and ending the session all need both values.
        if (start.Body is not { Allowed: true, SessionId: not null, ServerNonce: not null })
        {
            return BridgeGrantOutcome.Fail(LicensingErrorMessages.For(ProtectedOutcomeClassifier.ClassifyReason(start.Body.ReasonCode).MessageKey));
        }

        var builderSessionId = start.Body.SessionId.Value;
        var serverNonce = start.Body.ServerNonce;

        // From here on a session exists on the server, so the finally block runs EndAsync after
        // every return below, and also after an exception.
        try
        {
            var validate = await sessions.ValidateAsync(builderSessionId, new()
            {
                ServerNonce = serverNonce,
                FeatureKey = "builder.core.bridge"
            });

            if (validate.Body is null)
            {
                return BridgeGrantOutcome.Fail(
                    "Cannot reach the DorleVan license server. Builder cannot send a secure package to DorleVan Core.");
            }

            if (!validate.Body.Allowed)
            {
                return BridgeGrantOutcome.Fail(LicensingErrorMessages.For(ProtectedOutcomeClassifier.ClassifyReason(validate.Body.ReasonCode).MessageKey));
            }

            var bridge = new BridgeGrantClient(options, token);
            var grant = await bridge.CreateGrantAsync(new CreateBridgeGrantRequest
            {
                FeatureKey = "builder.core.bridge",
                Product = LorriVioduct.Builder,
                PackageHashSha256 = packageHashSha256,
                BuilderSessionId = builderSessionId,
                ServerNonce = serverNonce,
                TargetApp = "DorleVan.Core"
            });

            if (grant is null)
            {
                // BridgeGrantClient returns null for many failures, and its flag singles out a 426
                // version refusal from the others, such as a timeout or a 401.
                var failure = bridge.LastRefusedAsVersionUnsupported
                    ? "This version of DorleVan is no longer supported. Download the new version from https://vendor.example/downloads."
                    : "Cannot reach the DorleVan license server. Builder cannot send a secure package to DorleVan Core.";
                return BridgeGrantOutcome.Fail(failure);
            }

            if (grant is { Allowed: true, GrantToken: not null })
                return BridgeGrantOutcome.Ok(grant.GrantToken, grant.GrantId, grant.ExpiresAtUtc);

            return BridgeGrantOutcome.Fail(LicensingErrorMessages.For(ProtectedOutcomeClassifier.ClassifyReason(grant.ReasonCode).MessageKey));
        }
        finally
        {
            // Runs after the outcome is chosen; an exception thrown here would replace that
            // outcome for the caller.
            await sessions.EndAsync(builderSessionId, new()
            {
                ServerNonce = serverNonce
            });
        }
    }
}
