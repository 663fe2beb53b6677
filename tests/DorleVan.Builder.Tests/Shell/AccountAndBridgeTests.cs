/*
 * Checks the shell's account rules without a server: how the start-up check reads the identity
 * reply, when a sign-in counts as signed in, and how the bridge package for the Revit add-in fails
 * closed without a sign-in. Each test builds its inputs by hand and asserts the whole decision or
 * response.
 */
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.BuilderBridge;
using Xunit;

namespace DorleVan.Builder.Tests.Shell;

public sealed class AccountAndBridgeTests
{
    /// <summary>
    /// The start-up account check's reading of the identity call: status 0 stands for no reply,
    /// -1 for no call at all (no token).
    /// </summary>
    [Theory]
    [InlineData(-1, null, null, AccountStatus.SignedOut, false, false, true, null, null)]
    [InlineData(401, null, null, AccountStatus.SignedOut, true, false, false, null, null)]
    [InlineData(200, " Ann\u200B Lee\n", "ann@example.test", AccountStatus.SignedIn, false, false, false, "Ann Lee", "ann@example.test")]
    [InlineData(200, " \u200E", "", AccountStatus.NotVerified, false, false, false, null, null)]
    [InlineData(403, null, null, AccountStatus.Suspended, false, true, false, null, null)]
    [InlineData(0, null, null, AccountStatus.NotVerified, false, false, false, null, null)]
    [InlineData(500, null, null, AccountStatus.NotVerified, false, false, false, null, null)]
    public void The_account_check_signs_in_only_a_reply_with_a_name_and_clears_the_token_only_on_unauthenticated(
        int status, string? fullName, string? email, AccountStatus expected, bool clearToken, bool suspendedNotice,
        bool promptSignIn, string? shownName, string? shownEmail)
    {
        // -1 gives no call at all, 0 a transport failure, and any other status an HTTP reply that
        // carries a body only on 200.
        var call = status switch
        {
            -1 => null,
            0 => new ServerCall<ClientIdentityResponse> { Result = ClientCallResult.Transport(CallKind.AuthenticatedCall) },
            _ => new ServerCall<ClientIdentityResponse>
            {
                Result = ClientCallResult.Http(CallKind.AuthenticatedCall, status, allowed: status == 200),
                Body = status == 200 ? new ClientIdentityResponse { FullName = fullName!, Email = email! } : null!,
            },
        };

        // Only 401 clears the token and only 403 raises the suspended notice; no reply and 500
        // leave the account NotVerified with the token kept. A 200 whose name is only an invisible
        // mark is also NotVerified.
        var decision = AccountSessionVerifier.Decide(call!);

        Assert.Equal(new AccountCheckDecision(expected, clearToken, suspendedNotice, promptSignIn, shownName!, shownEmail!), decision);
    }

    /// <summary>
    /// A store that holds no token and keeps nothing, so the context starts empty.
    /// </summary>
    private sealed class NoTokenStore : AuthSessionContext.ITokenStore
    {
        public string Load() => null!;
        public void Save(string token) { }
        public void Clear() { }
    }

    /// <summary>A sign-in that names the account is signed in at once; one without a displayable name waits for the check.</summary>
    [Fact]
    public void A_sign_in_with_a_name_is_signed_in_and_one_without_is_not_yet_validated()
    {
        var context = new AuthSessionContext(new NoTokenStore());

        context.SetAuthenticated("token-1", " Ann Lee ");
        Assert.Equal((AccountStatus.SignedIn, "Ann Lee"), (context.Status, context.FullName));
        // A name made only of a space and an invisible mark counts as no name, so the status waits
        // for the check.
        context.SetAuthenticated("token-2", " \u200E");
        Assert.Equal(AccountStatus.SignedInNotValidated, context.Status);
    }

    /// <summary>
    /// Without a sign-in there is no bridge grant: the package for the Revit add-in is dropped, and
    /// a response that already failed passes through as it is.
    /// </summary>
    [Fact]
    public async Task A_bridge_package_without_a_grant_fails_closed()
    {
        // The test relies on the shared instance having no token at this point.
        Assert.Null(AuthSessionContext.Instance.CurrentToken);
        var built = new BuilderBridgeResponse { RequestId = "r1", Success = true, ProjectName = "Tower", ProjectPackageJson = "{\"levels\":[]}" };

        var sealedResponse = await BuilderBridgeEnvelopeService.SecureAsync(built);

        // The package, its hash and the grant are blanked, Success turns false, while the request
        // id and target app are still set.
        Assert.Equal((false, "r1", "", "", "", "DorleVan.Core"),
            (sealedResponse.Success, sealedResponse.RequestId, sealedResponse.ProjectPackageJson, sealedResponse.PackageHashSha256,
             sealedResponse.BridgeGrantToken, sealedResponse.TargetApp));
        Assert.Equal("Builder must be signed in before sending a secure package to DorleVan Core.", Assert.Single(sealedResponse.Errors));

        var failed = built with { Success = false };
        // Assert.Same shows a failed response comes back as the very same instance.
        Assert.Same(failed, await BuilderBridgeEnvelopeService.SecureAsync(failed));
    }
}
