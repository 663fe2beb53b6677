using System.IO;
using System.Threading.Tasks;
using DorleVan.ServerStandIn;
using Newtonsoft.Json;
using Xunit;

namespace DorleVan.Tests.Account
{
    /// <summary>The add-in's sign-in against the DorleVan server stand-in, at the address its settings file names.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class SignInTests
    {
        [Fact]
        public async Task ASignInIssuesATokenTheServerKnowsUntilItIsRevoked()
        {
            var account = new StandInAccount { Email = "engineer@dorlevan.local", Password = "4711", FullName = "Local Engineer" };
            // Port 0 lets the system pick a free port. The server is disposed when the test ends.
            await using StandInServer server = await StandInServer.StartAsync(new StandInSettings { Account = account }, port: 0);
            // WriteAllText does not create folders, so the settings folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(ServerClient.SettingsPath));
            File.WriteAllText(ServerClient.SettingsPath, JsonConvert.SerializeObject(new { baseUrl = server.BaseUrl }));
            try
            {
                DorleVanServerOptions options = ServerClient.Options;
                Assert.Equal(server.BaseUrl, options.BaseUrl);
                Assert.True(ServerClient.LoginAllowed);

                // A wrong password returns no body, and its result maps to InvalidCredentials.
                var refused = ServerClient.CreateClientToken(options, account.Email, "0000", "1.0.0");
                Assert.Null(refused.Body);
                Assert.Equal(MessageKey.InvalidCredentials, FailureDescriptor.FromResult(refused.Result).MessageKey);

                var signedIn = ServerClient.CreateClientToken(options, account.Email, account.Password, "1.0.0");
                Assert.True(signedIn.Body.Success);
                var identity = await ServerClient.GetIdentityAsync(signedIn.Body.Token);
                Assert.Equal((account.FullName, account.Email), (identity.Body.FullName, identity.Body.Email));

                // After a revoke, the same token is refused, and the refusal maps to
                // SignInExpired.
                await ServerClient.RevokeAsync(signedIn.Body.Token);
                var expired = await ServerClient.GetIdentityAsync(signedIn.Body.Token);
                Assert.Equal(MessageKey.SignInExpired, FailureDescriptor.FromResult(expired.Result).MessageKey);
            }
            finally
            {
                // Deleting the file in finally keeps the address from reaching the next test,
                // which needs no address at all.
                File.Delete(ServerClient.SettingsPath);
            }
        }

        [Fact]
        public void WithoutAServerAddressOrWithPlainHttpElsewhereNoSignInIsTried()
        {
            // No settings file exists here, so login is not allowed.
            Assert.False(ServerClient.LoginAllowed);
            Assert.False(ServerClient.IsUsable("http://dorlevan.example"));
            Assert.True(ServerClient.IsUsable("https://dorlevan.example"));
            // A token request without a usable address reports NetworkUnavailable.
            var result = ServerClient.CreateClientToken(ServerClient.Options, "a@b.c", "1", "1.0.0");
            Assert.Equal(MessageKey.NetworkUnavailable, FailureDescriptor.FromResult(result.Result).MessageKey);
        }
    }
}
