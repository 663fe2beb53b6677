using System.Threading;
using System.Windows.Threading;

namespace DorleVan.Builder.Services.Updates;

/// <summary>
/// The shell's update notice. The shell starts it once with its dispatcher when it loads, and its
/// Dismiss button dismisses the notice for the rest of the process. Builder has no update route
/// on the server, so nothing here asks for one: a reply that refuses this client's version
/// requires the notice.
/// </summary>
public sealed class UpdateNoticeState
{
    public static UpdateNoticeState Current { get; } = new();

    private int _started;

    /// <summary>The dispatcher of the shell that shows the notice; set by the first start.</summary>
    public Dispatcher? Dispatcher { get; private set; }

    public bool Dismissed { get; private set; }

    /// <summary>True once a server reply refused this client's version.</summary>
    public bool Required { get; private set; }

    public bool IsShown => Required && !Dismissed;

    /// <summary>Raised on the shell's dispatcher when <see cref="IsShown"/> may have changed.</summary>
    public event Action? Changed;

    public void StartOnce(Dispatcher dispatcher)
    {
        // Exchange lets exactly one caller through, whichever thread calls first.
        if (Interlocked.Exchange(ref _started, 1) == 0)
            Dispatcher = dispatcher;
    }

    public void Require() { Required = true; Raise(); }

    public void Dismiss() { Dismissed = true; Raise(); }

    private void Raise() => Dispatcher?.BeginInvoke(() => Changed?.Invoke());
}
