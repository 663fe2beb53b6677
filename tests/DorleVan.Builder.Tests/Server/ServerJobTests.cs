using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Services.ProtectedSessions;
using DorleVan.Builder.Services.ServerAuth;
using Xunit;

namespace DorleVan.Builder.Tests.Server;

/// <summary>The server jobs through the client's own code against the stand-in.</summary>
[Collection(StandInCollection.Name)]
public sealed class ServerJobTests(StandInFixture fx)
{
    /// <summary>The sign-in window's decision: a token on success, else the classified message.</summary>
    private static string? Refusal(ServerCall<CreateClientTokenResponse> call)
        => call.Body is { Success: true } ? null
            : LicensingErrorMessages.For(ProtectedOutcomeClassifier.Classify(call.Result).MessageKey);

    [Fact]
    public async Task Sign_in_names_the_account_refuses_bad_input_and_sign_out_revokes_the_token()
    {
        var auth = new BuilderAuthClient(ServerConfigService.Load());

        var signIn = await auth.LoginAsync(StandInFixture.Email, StandInFixture.Password, "DorleVan Builder");
        Assert.Null(Refusal(signIn));
        var token = signIn.Body!.Token;
        var me = await auth.GetMeAsync(token);
        Assert.True(ProtectedOutcomeClassifier.Classify(me.Result).IsAllowed);
        Assert.Equal((StandInFixture.FullName, StandInFixture.Email), (me.Body!.FullName, me.Body.Email));

        Assert.Equal(LicensingErrorMessages.InvalidCredentials,
            Refusal(await auth.LoginAsync(StandInFixture.Email, "wrong password", "DorleVan Builder")));
        Assert.Equal(LicensingErrorMessages.RequestInvalid,
            Refusal(await auth.LoginAsync(StandInFixture.Email, "", "DorleVan Builder")));

        await auth.RevokeAsync(token);
        var after = ProtectedOutcomeClassifier.Classify((await auth.GetMeAsync(token)).Result);
        Assert.True(after.ClearsAuthentication);
        Assert.Equal(LicensingErrorMessages.SignedOutSessionInvalid, LicensingErrorMessages.For(after.MessageKey));
    }

    /// <summary>
    /// The session start BeginAsync makes for the Revit export (the runner itself shows WPF
    /// dialogs). Device registration needs the machine's Windows fingerprint, which this machine
    /// cannot give, so the request carries a device id; the stand-in holds no licence and refuses
    /// before it looks at the device.
    /// </summary>
    [Fact]
    public async Task Revit_export_is_refused_at_session_start_and_no_session_stays_open()
    {
        var token = await fx.SignInAsync();
        var manager = ProtectedSessionManager.Instance;

        var start = await manager.StartAsync(token, new StartSessionRequest
        {
            DeviceId = 1,
            Product = LorriVioduct.Builder,
            FeatureKey = "builder.export.revit",
            ClientRequestId = Guid.NewGuid().ToString("N"),
        });

        Assert.Equal(ProtectedActionReasonCode.LicenseNotFound, start.Body!.ReasonCode);
        var outcome = ProtectedOutcomeClassifier.Classify(start.Result);
        Assert.False(outcome.IsAllowed);
        Assert.Equal(LicensingErrorMessages.NoActiveLicense, LicensingErrorMessages.For(outcome.MessageKey));
        Assert.False(manager.HasActiveSession);
        Assert.Null(await manager.ValidateAsync("builder.export.revit"));
    }

    /// <summary>
    /// The reconcile the startup recovery runs with the stored token. The replayed reserve of the
    /// old intent is refused (InsufficientBalance): nothing is held, so the intent is cleared.
    /// The earned receipt's finalize answers NotReserved: terminal, so it is moved aside,
    /// never deleted.
    /// </summary>
    [Fact]
    public async Task Startup_reconcile_clears_a_refused_intent_and_sets_aside_an_unreserved_earned_run()
    {
        var root = fx.FreshReceiptRoot();
        var token = await fx.SignInAsync();
        var account = (await new BuilderLicenseClient(ServerConfigService.Load(), token).GetSessionBalancesAsync()).Body!.AccountKey;
        string intentKey = Key(), earnedKey = Key(), runId = Key();
        Assert.True(EtabsSessionReceiptStore.WriteIntent(account, "project-1", intentKey, DateTime.UtcNow.AddHours(-3)));
        Assert.True(EtabsSessionReceiptStore.WriteEarned(account, "project-1", earnedKey, runId));

        await EtabsSessionReconciler.RunAsync(token);

        Assert.Empty(EtabsSessionReceiptStore.ReadAll());
        Assert.True(File.Exists(Path.Combine(root,
            EtabsSessionReceiptStore.FileNameFor(account, runId) + ".quarantined-NotReserved")));
    }

    private static string Key() => Guid.NewGuid().ToString("N");
}
