/*
 * Secures a successful bridge response before it leaves the Builder. The package JSON is hashed
 * with SHA-256, a bridge grant is requested for that hash, and the response is copied with the
 * grant token, grant expiry, protocol identity, issue time and a fresh nonce. The hash covers
 * ProjectPackageJson as already built, so the package must be final before this is called. Hashing
 * failures and refused grants both produce a FailClosed response with no package, and responses
 * already marked as failed pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DorleVan.Builder.Services.BridgeGrants;

namespace DorleVan.Builder.Services.BuilderBridge;


internal static class BuilderBridgeEnvelopeService
{
    private const int BridgeProtocolVersion = 1;
    private const string BridgeSecurityMode = "ServerGrant";
    private const string SourceAppName = "DorleVan.Builder";
    private const string TargetAppName = "DorleVan.Core";
    private const string CoreBridgeFeatureKey = "builder.core.bridge";

    public static async Task<BuilderBridgeResponse> SecureAsync(BuilderBridgeResponse builtResponse)
    {
        if (!builtResponse.Success)
        {
            // Never wrap an error response with grant material.
            return builtResponse;
        }

        // ── 1. Hash the outgoing package JSON ──────────────────────
        string packageHash;
        try
        {
            // UTF8.GetBytes throws on a null ProjectPackageJson, which lands in the catch below
            // and fails closed.
            byte[] utf8 = Encoding.UTF8.GetBytes(builtResponse.ProjectPackageJson);
            byte[] hashBytes = SHA256.HashData(utf8);
            // ToHexString gives 64 upper-case hex digits for the 32-byte digest, and lowering them
            // gives the form stored in PackageHashSha256.
            packageHash = Convert.ToHexString(hashBytes).ToLowerInvariant();
        }
        catch (Exception)
        {
            return FailClosed(
                builtResponse.RequestId,
                "Unable to prepare a secure package for DorleVan Core. Please sign in and try again.");
        }

        // ── 2. Request a bridge grant for the package ──────────────
        var grantResult = await BridgeGrantSessionHelper.TryCreateBridgeGrantAsync(packageHash);

        // An allowed result that carries no token is still treated as a refusal.
        if (!grantResult.Allowed || grantResult.GrantToken == null)
        {
            return FailClosed(builtResponse.RequestId, grantResult.ErrorMessage);
        }

        // ── 3. Wrap the package with grant material ────────────────
        return builtResponse with
        {
            BridgeProtocolVersion = BridgeProtocolVersion,
            BridgeSecurityMode = BridgeSecurityMode,
            SourceApp = SourceAppName,
            TargetApp = TargetAppName,
            FeatureKey = CoreBridgeFeatureKey,
            PackageHashSha256 = packageHash,
            BridgeGrantToken = grantResult.GrantToken,
            BridgeGrantId = grantResult.GrantId,
            BridgeGrantExpiresAtUtc = grantResult.ExpiresAtUtc,
            BridgeIssuedAtUtc = DateTime.UtcNow,
            BridgeNonce = Guid.NewGuid().ToString("N")
        };
    }


    /// <summary>
    /// Builds a fresh response instead of copying the original, so the package JSON, hash, token
    /// and nonce are all blank. The mode, version, app names and feature key still identify the
    /// envelope.
    /// </summary>
    private static BuilderBridgeResponse FailClosed(string requestId, string message)
    {
        return new BuilderBridgeResponse
        {
            RequestId = requestId,
            Success = false,
            Errors = new List<string> { message },
            ProjectPackageJson = string.Empty,
            PackageHashSha256 = string.Empty,
            BridgeGrantToken = string.Empty,
            BridgeNonce = string.Empty,
            BridgeSecurityMode = BridgeSecurityMode,
            BridgeProtocolVersion = BridgeProtocolVersion,
            SourceApp = SourceAppName,
            TargetApp = TargetAppName,
            FeatureKey = CoreBridgeFeatureKey,
        };
    }
}
