using System.Globalization;
using System.IO;

namespace DorleVan.Builder.Diagnostics;

/// <summary>
/// The Builder's error log, %AppData%\DorleVan\Builder\fatal-errors.log: one timestamped line per
/// diagnostic, naming its source. Writing never throws.
/// </summary>
public static class FatalErrorLog
{
    private static readonly object Gate = new();

    public static string LogPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DorleVan", "Builder", "fatal-errors.log");

    public static void WriteDiagnostic(string source, string message)
    {
        var line = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
            + " [" + source + "] " + message;
        System.Diagnostics.Trace.WriteLine(line);
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // A log that cannot be written must not break the caller.
        }
    }
}
