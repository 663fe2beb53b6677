using System.Diagnostics;

namespace DorleVan.Builder.Services.Updates;

/// <summary>
/// Opens the downloads page, the one named in the unsupported-version message, in the default
/// browser.
/// </summary>
public static class UpdateNoticeService
{
    public const string DownloadsUrl = "https://downloads.example/downloads";

    public static void OpenDownloads()
    {
        try
        {
            Process.Start(new ProcessStartInfo(DownloadsUrl) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // No browser could be started; the message already names the address.
        }
    }
}
