using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DorleVan;

/// <summary>The add-in's log: dorlevan.log under the user's application data folder.</summary>
public static partial class DorleVanLog
{
    private static readonly object Gate = new object();

    public static string FilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan", "logs", "dorlevan.log");

    /// <summary>Appends a time-stamped line; a log that cannot be written is skipped.</summary>
    public static void Write(string message)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
        }
    }
}

/// <summary>Logs how a named user activity went: its start, its end and how long it took.</summary>
public static class LorriViobe
{
    public static async Task Track(string activity, Func<Task> run)
    {
        await Track(activity, async () => { await run(); return true; });
    }

    public static async Task<T> Track<T>(string activity, Func<Task<T>> run)
    {
        var watch = Stopwatch.StartNew();
        DorleVanLog.Write(activity + ": started");
        try
        {
            T result = await run();
            DorleVanLog.Write($"{activity}: finished in {watch.ElapsedMilliseconds} ms");
            return result;
        }
        catch (Exception ex)
        {
            DorleVanLog.Write($"{activity}: failed after {watch.ElapsedMilliseconds} ms: {ex.Message}");
            throw;
        }
    }
}

/// <summary>Turns an exception into a message that lists what went wrong at each level.</summary>
public static class ExceptionFormatter
{
    /// <summary>
    /// The prefix and the outermost message, then, under the title, the message of each inner
    /// exception, outermost first. The full exception goes to the log.
    /// </summary>
    public static string FormatWithCheckResults(string prefix, string title, Exception exception)
    {
        DorleVanLog.Write(prefix + exception);
        var sb = new StringBuilder(prefix + exception.Message);
        var inner = exception.InnerException;
        if (inner != null)
        {
            sb.AppendLine().AppendLine().AppendLine(title + ":");
            for (; inner != null; inner = inner.InnerException)
                sb.AppendLine("• " + inner.Message);
        }
        return sb.ToString().TrimEnd();
    }
}
