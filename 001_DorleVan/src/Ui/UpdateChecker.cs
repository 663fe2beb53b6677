using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DorleVan;

/// <summary>
/// The update notice of the add-in's windows. The DorleVan server has no update route; a reply
/// that refuses this client's version is what makes an update required, and the windows then
/// show a notice with a button to the downloads page.
/// </summary>
public static class UpdateChecker
{
    public const string DownloadsUrl = "https://downloads.example/downloads";

    private static UpdateNoticeKind _kind;
    private static Task<UpdateDecision> _check;

    /// <summary>Records what a server reply said about this client's version.</summary>
    public static void Report(UpdateNoticeKind kind)
    {
        _kind = kind;
        _check = null;
    }

    /// <summary>Makes the decision once, until a new report arrives.</summary>
    public static Task<UpdateDecision> EnsureCheckedAsync() =>
        _check ??= Task.FromResult(UpdateDecision.For(_kind));

    /// <summary>Calls back with the decision once it is made, on whichever thread makes it.</summary>
    public static void CheckAsync(Action<UpdateDecision> callback) =>
        EnsureCheckedAsync().ContinueWith(t => callback(t.Result), TaskScheduler.Default);

    public static void OpenDownloadsPage() => Process.Start(new ProcessStartInfo(DownloadsUrl) { UseShellExecute = true });
}

/// <summary>Whether the windows show an update notice, and its text.</summary>
public sealed class UpdateDecision
{
    public UpdateNoticeKind Kind { get; private set; }
    public bool ShowsNotice => Kind != UpdateNoticeKind.None;
    public string Text { get; private set; }

    public static UpdateDecision For(UpdateNoticeKind kind) => new UpdateDecision
    {
        Kind = kind,
        Text = kind == UpdateNoticeKind.UpdateRequired
            ? "This version of DorleVan is no longer supported by the server. Install the current version from the downloads page."
            : string.Empty,
    };
}
