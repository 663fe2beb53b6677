using System.Diagnostics;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Represents the number of running ETABS OS processes.
/// <see cref="State"/> is NotRunning when no instance is running, Single when exactly one instance is
/// open (the expected state for Direct Build), and Multiple when two or more ETABS windows are
/// open — which makes attaching to the running ETABS instance ambiguous.
/// </summary>
public sealed record EtabsProbeResult(
    EtabsInstanceState State,
    int Count,
    bool Proceed,
    string? Message);

/// <summary>
/// Static helper that counts ETABS OS processes and returns an <see cref="EtabsProbeResult"/>.
/// Injectable delegate overload so tests can supply a fake process count without launching real
/// ETABS windows.
/// </summary>
public static class EtabsProcessProbe
{
    /// <summary>Name used by <see cref="Process.GetProcessesByName(string)"/> to
    /// locate ETABS OS processes. Kept in one place so the tests and production code agree.</summary>
    public const string EtabsProcessName = "ETABS";

    /// <summary>
    /// Queries the OS for running ETABS processes and returns a snapshot of the result.
    /// Never throws — unexpected OS errors produce a <see cref="EtabsInstanceState.Unknown"/>
    /// snapshot with <see cref="EtabsProbeResult.Proceed"/> = <see langword="true"/> so
    /// the build is not blocked by a fluke in process enumeration.
    /// </summary>
    public static EtabsProbeResult ProbeEtabsInstances()
        => ClassifyProbe(CountEtabsProcesses);

    /// <summary>
    /// Injectable overload: <paramref name="countProvider"/> returns the number of running
    /// ETABS processes. Tests pin counts by supplying a delegate that returns a predetermined
    /// number or throws.
    /// </summary>
    public static EtabsProbeResult ClassifyProbe(Func<int> countProvider)
    {
        // Only the count provider is guarded, so the classification below runs outside the catch.
        int count;
        try
        {
            count = countProvider();
        }
        catch (Exception)
        {
            // Fails open with the same Unknown/-1 outcome as a negative count, so a failed
            // enumeration never blocks the build.
            return new EtabsProbeResult(EtabsInstanceState.Unknown, -1, true, null);
        }

        return ClassifyCount(count);
    }

    /// <summary>
    /// Maps a raw process count to an <see cref="EtabsProbeResult"/>.
    /// Extracted so tests can exercise the pure classification logic without needing to
    /// control <see cref="Process.GetProcessesByName(string)"/>.
    /// <para>
    /// Boundary semantics:
    /// <list type="bullet">
    ///   <item><c>count &lt; 0</c> → Unknown, Proceed=true (can't enumerate — fail open).</item>
    ///   <item><c>count == 0</c> → NotRunning, Proceed=true.</item>
    ///   <item><c>count == 1</c> → Single, Proceed=true (the expected Direct Build state).</item>
    ///   <item><c>count &gt;= 2</c> → Multiple, Proceed=false (ambiguous attach — refuse).</item>
    /// </list>
    /// </para>
    /// </summary>
    public static EtabsProbeResult ClassifyCount(int count)
    {
        // A negative count from an injected provider is passed through unchanged and still fails
        // open.
        if (count < 0)
        {
            return new EtabsProbeResult(EtabsInstanceState.Unknown, count, true, null);
        }

        if (count == 0)
        {
            return new EtabsProbeResult(EtabsInstanceState.NotRunning, 0, true, null);
        }

        // Proceed is false only for two or more instances; every lower count lets the build
        // continue.
        if (count == 1)
        {
            return new EtabsProbeResult(EtabsInstanceState.Single, 1, true, null);
        }

        // count >= 2
        return new EtabsProbeResult(
            EtabsInstanceState.Multiple,
            count,
            false,
            "Multiple running ETABS instances detected " +
            "(expected: exactly one ETABS window). " +
            "The CSI API GetObject() call is ambiguous when more than one instance is open — " +
            "it may attach to an already-open ETABS model document and cause " +
            "'Unable to cast COM object of type System.__ComObject to interface " +
            "type ETABSv1._cSapModel'. " +
            "Close all ETABS windows (including crash-recovery dialogs) and try Direct Build again.");
    }

    private static int CountEtabsProcesses()
    {
        // The name carries no ".exe" extension, and no running ETABS yields an empty array and a
        // count of 0.
        var processes = Process.GetProcessesByName(EtabsProcessName);
        try
        {
            return processes.Length;
        }
        finally
        {
            // Each Process holds an OS handle, so all are disposed after Length is read, on every
            // return path.
            foreach (var process in processes)
            {
                process.Dispose();
            }
        }
    }
}
