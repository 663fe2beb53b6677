using System.Text.Json;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Services.ServerAuth;
using DorleVan.ServerStandIn;
using Xunit;

namespace DorleVan.Builder.Tests.Server;

/// <summary>
/// Starts the DorleVan server stand-in on a free loopback port and points the client's own
/// settings at it: ServerConfigService reads %AppData%\DorleVan\Builder\server-settings.json,
/// which on Linux lies under $XDG_CONFIG_HOME, so the fixture sets that for the process. The
/// receipt store's root comes from its own variable.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    public const string Email = "tester@dorlevan.local";
    public const string Password = "correct horse";
    public const string FullName = "Test Engineer";

    private readonly string _root = Path.Combine(Path.GetTempPath(), "dorlevan-server-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string? _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private StandInServer? _server;

    public async Task InitializeAsync()
    {
        _server = await StandInServer.StartAsync(new StandInSettings
        {
            Account = new StandInAccount { Email = Email, Password = Password, FullName = FullName },
        }, port: 0);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        var settingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan", "Builder");
        Directory.CreateDirectory(settingsDir);
        File.WriteAllText(Path.Combine(settingsDir, "server-settings.json"),
            JsonSerializer.Serialize(new { BaseUrl = _server.BaseUrl }));
    }

    /// <summary>Points the receipt store at a new, empty folder and returns it.</summary>
    public string FreshReceiptRoot()
    {
        var root = Path.Combine(_root, Guid.NewGuid().ToString("N"), "pending-sessions");
        Environment.SetEnvironmentVariable(EtabsSessionReceiptStore.RootOverrideVariable, root);
        return root;
    }

    public async Task<string> SignInAsync()
        => (await new BuilderAuthClient(ServerConfigService.Load()).LoginAsync(Email, Password, "DorleVan Builder")).Body!.Token;

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
        Environment.SetEnvironmentVariable(EtabsSessionReceiptStore.RootOverrideVariable, null);
        if (_server is not null) await _server.DisposeAsync();
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { }
    }
}

[CollectionDefinition(Name)]
public sealed class StandInCollection : ICollectionFixture<StandInFixture>
{
    public const string Name = "DorleVan server stand-in";
}
