using System;
using System.Collections.Generic;

namespace DorleVan.Builder.Services.BuilderBridge;

/// <summary>
/// Reply to one bridge request, written to the pipe as a single camelCase JSON line. Requests
/// rejected before sealing fill only RequestId, Success and Errors.
/// </summary>
public sealed record BuilderBridgeResponse
{
    public string RequestId { get; init; } = string.Empty;

    public bool Success { get; init; }

    public string SchemaVersion { get; init; } = string.Empty;

    public string BuilderVersion { get; init; } = string.Empty;

    public string ProjectName { get; init; } = string.Empty;

    public string ProjectId { get; init; } = string.Empty;

    /// <summary>
    /// This exact text is what PackageHashSha256 covers, so any re-encoding or reformatting after
    /// sealing breaks the match.
    /// </summary>
    public string ProjectPackageJson { get; init; } = string.Empty;

    public BuilderBridgeCounts Counts { get; init; } = new();

    public List<string> Warnings { get; init; } = new();

    public List<string> Errors { get; init; } = new();

    // ── Secure bridge envelope ──────────────────────────────────────
    //
    // These fields are filled in only when a successful package response
    // has been wrapped by the secure bridge pipeline. Error responses keep
    // the default (empty, null or zero) values.

    /// <summary>
    /// Bridge protocol version. Always 1 on this iteration.
    /// </summary>
    public int BridgeProtocolVersion { get; init; }

    /// <summary>
    /// Always the literal string <c>"ServerGrant"</c> for the current
    /// Builder bridge implementation.
    /// </summary>
    public string BridgeSecurityMode { get; init; } = string.Empty;

    /// <summary>
    /// Always <c>"DorleVan.Builder"</c>.
    /// </summary>
    public string SourceApp { get; init; } = string.Empty;

    /// <summary>
    /// Always <c>"DorleVan.Core"</c>.
    /// </summary>
    public string TargetApp { get; init; } = string.Empty;

    /// <summary>
    /// Feature key bound to this envelope.
    /// </summary>
    public string FeatureKey { get; init; } = string.Empty;

    /// <summary>
    /// Lower-case hex SHA256 of <see cref="ProjectPackageJson"/>,
    /// computed at issue time.
    /// </summary>
    public string PackageHashSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Bridge grant token issued for this package.
    /// </summary>
    public string BridgeGrantToken { get; init; } = string.Empty;

    /// <summary>
    /// Null on error responses, or when the grant result carries no id.
    /// </summary>
    public int? BridgeGrantId { get; init; }

    /// <summary>
    /// Copied from the grant result as received.
    /// </summary>
    public DateTime? BridgeGrantExpiresAtUtc { get; init; }

    /// <summary>
    /// Stamped from the Builder's own clock when the envelope is built.
    /// </summary>
    public DateTime? BridgeIssuedAtUtc { get; init; }

    /// <summary>
    /// Per-response random nonce (32 hex chars).
    /// </summary>
    public string BridgeNonce { get; init; } = string.Empty;
}
