// Stand-in for the DorleVan server: its settings file, the port and the one account it signs in.
using System.Text.Json;

namespace DorleVan.ServerStandIn;

public sealed class StandInAccount
{
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string FullName { get; set; } = "";
}

public sealed class StandInSettings
{
    public int Port { get; set; }
    public StandInAccount Account { get; set; } = new();

    public static StandInSettings Load(string path)
    {
        var settings = JsonSerializer.Deserialize<StandInSettings>(
            File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidDataException(path + " holds no settings.");
        if (string.IsNullOrWhiteSpace(settings.Account.Email) || string.IsNullOrEmpty(settings.Account.Password))
            throw new InvalidDataException(path + " names no account (email and password).");
        return settings;
    }
}
