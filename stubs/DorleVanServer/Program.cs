// Stand-in for the DorleVan server: starts it on 127.0.0.1.
// usage: DorleVanServer [--settings standin-settings.json] [--port N]   (port 0 picks a free one)
using DorleVan.ServerStandIn;

var settingsPath = Path.Combine(AppContext.BaseDirectory, "standin-settings.json");
int? port = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--settings") settingsPath = args[i + 1];
    else if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
}

var settings = StandInSettings.Load(settingsPath);
await using var server = await StandInServer.StartAsync(settings, port ?? settings.Port);
Console.WriteLine("DorleVan server stand-in listening on " + server.BaseUrl + " (account " + settings.Account.Email + ")");
Console.WriteLine("MetaTrader panel login service (SOAP) at " + server.BaseUrl + "/Service.svc");
Console.WriteLine("Set \"BaseUrl\": \"" + server.BaseUrl + "\" in the client's server-settings.json. Ctrl+C stops.");
await server.WaitForShutdownAsync();
return 0;
