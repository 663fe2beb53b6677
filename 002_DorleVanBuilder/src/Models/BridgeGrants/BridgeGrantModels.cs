/*
 * Plain data classes with public setters: a bridge-grant request (product, feature, package hash,
 * nonce, target app, session id) and its response (allowed flag, reason code, message, optional
 * token, expiry and id).
 */
namespace DorleVan.Builder.Models.BridgeGrants;

using DorleVan.Builder.Models.ServerAuth;

public sealed class CreateBridgeGrantRequest
{
    public LorriVioduct Product { get; set; }
    /// <summary>
    /// Strings start as empty rather than null, so a newly built request holds no null strings.
    /// </summary>
    public string FeatureKey { get; set; } = "";
    public string PackageHashSha256 { get; set; } = "";
    public string ServerNonce { get; set; } = "";
    public string TargetApp { get; set; } = "";
    public int BuilderSessionId { get; set; }
}

public sealed class CreateBridgeGrantResponse
{
    public bool Allowed { get; set; }
    public ProtectedActionReasonCode ReasonCode { get; set; }
    public string Message { get; set; } = "";
    public string? GrantToken { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    public int? GrantId { get; set; }
}
