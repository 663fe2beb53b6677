/*
 * Connects to a running ETABS session only when a process probe allows it, reads a few model facts
 * through the typed cSapModel API and renders them as a plain-text report inside a ModelReport.
 * RunPreflightWith drives the flow in order: probe, connect, read, then BuildReport. Every exit
 * path still returns a report filled with nulls and zeros instead of throwing: a blocked probe, a
 * failed connection, a read exception or any other exception. TryReadPreflightTyped reads each
 * property in its own try block and appends one line per read to a shared log list, which
 * BuildReport prints later. DescribeStatus chooses one status text from the lock state, the object
 * counts and whether the key reads all succeeded.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using ETABSv1;
using static ConstantTables;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Read-only ETABS preflight / session-inspection utility. It connects to a running
/// ETABS session, reads basic model information and builds a plain-text report.
/// It does not modify, save or run the model.
/// </summary>
public static class EtabsPreflight
{
    /// <summary>Runs the preflight using the default ETABS instance probe.</summary>
    public static ModelReport RunPreflight() => RunPreflightWith(null);

    /// <summary>
    /// Probes the running ETABS instances, connects and reads the SapModel.
    /// Degrades gracefully: every failure is reported in the returned report.
    /// </summary>
    /// <param name="candidatePickIndex">
    /// Optional selection of one of several running ETABS instances.
    /// </param>
    internal static ModelReport RunPreflightWith(Func<int>? candidatePickIndex)
    {
        // A null delegate uses the default probe. A supplied picker goes through ClassifyProbe
        // instead, so the caller can choose among several running instances.
        EtabsProbeResult probe = candidatePickIndex is null
            ? EtabsProcessProbe.ProbeEtabsInstances()
            : EtabsProcessProbe.ClassifyProbe(candidatePickIndex);
        // When the probe says not to proceed, no connection is attempted. The report is built from
        // a failed open result made up here.
        if (!probe.Proceed)
        {
            // The probe's own message takes precedence. A fixed resolved text is used only when
            // that message is null.
            string message = probe.Message
                ?? StringLookup.Resolve(ByteBlock238.BlockData23, Block8_02.Data8_02, Block8_01.Data8_01);
            // The detail places probe.Count between resolved text fragments. It becomes
            // ErrorDetail, which BuildReport splits on newlines into separate indented lines.
            string detail = $"{StringLookup.Resolve(ByteBlock248.BlockData24, Block8_02.Data8_02, Block8_01.Data8_01)}{probe.Count}{StringLookup.Resolve(ByteBlock258.BlockData25, Block8_02.Data8_02, Block8_01.Data8_01)}{StringLookup.Resolve(ByteBlock268.BlockData26, Block8_02.Data8_02, Block8_01.Data8_01)}{StringLookup.Resolve(ByteBlock278.BlockData27, Block8_02.Data8_02, Block8_01.Data8_01)}"
                + StringLookup.Resolve(ByteBlock288.BlockData28, Block8_02.Data8_02, Block8_01.Data8_01);
            var blocked = new EtabsOpenResult(false, null, null, null, message, detail);
            // An empty log is passed, so BuildReport leaves out the log section, which it prints
            // only when there are entries.
            string blockedReport = BuildReport(blocked, null, null, null, 0, null, 0, 0, 0, false,
                new List<string>());
            // The ModelReport fields repeat the arguments given to BuildReport, so the returned
            // values and the report text agree.
            return new ModelReport(blocked, null, null, null, 0, null, 0, 0, 0, false, blockedReport);
        }

        // This outer try catches exceptions from connecting and anything the inner read block does
        // not handle.
        try
        {
            EtabsConnection connection = EtabsConnector.ConnectInternal();
            EtabsOpenResult result = connection.ConnectionResult;
            // Both a success flag and a non-null SapModel are required to go on. If Success is
            // true but SapModel is null, the report still renders the connected section, with zero
            // counts and an unknown lock state.
            if (!result.Success || connection.SapModel is null)
            {
                string failedReport = BuildReport(result, null, null, null, 0, null, 0, 0, 0, false,
                    new List<string>());
                return new ModelReport(result, null, null, null, 0, null, 0, 0, 0, false, failedReport);
            }

            // The log is shared with TryReadPreflightTyped and with the catch below. Its entries
            // make up the report's log section.
            var log = new List<string>();
            ModelSummary? summary = null;
            // A failed cast or read escaping here leaves summary null. The connection details are
            // still reported, with the read defaults below.
            try
            {
                summary = TryReadPreflightTyped(connection.SapModel, log);
            }
            catch (Exception readEx)
            {
                // The log records the exception's short type name and its message, joined by a
                // resolved separator.
                log.Add(StringLookup.Resolve(ByteBlock298.BlockData29, Block8_02.Data8_02, Block8_01.Data8_01)
                    + readEx.GetType().Name
                    + StringLookup.Resolve(ByteBlock308.BlockData30, Block8_02.Data8_02, Block8_01.Data8_01)
                    + readEx.Message);
            }

            // With a null summary, these fall back to nulls, zero counts and an unverified status.
            bool? isLocked = summary?.ModelIsLocked;
            string? modelFilepath = summary?.ModelFilepath;
            string? programVersion = summary?.ProgramVersion;
            int storyCount = summary?.StoryCount ?? 0;
            string[]? storyNames = summary?.StoryNames;
            int frameCount = summary?.FrameObjCount ?? 0;
            int areaCount = summary?.AreaObjCount ?? 0;
            int pointCount = summary?.PointObjCount ?? 0;
            bool statusVerified = summary?.StatusVerified ?? false;
            // Only this path passes version info built from result.Version, so the version summary
            // lines appear only after a connection succeeds.
            string report = BuildReport(result, isLocked, modelFilepath, programVersion, storyCount,
                storyNames, frameCount, areaCount, pointCount, statusVerified, log,
                EtabsApiResolver.Create(result.Version));
            return new ModelReport(result, isLocked, modelFilepath, programVersion, storyCount, storyNames,
                frameCount, areaCount, pointCount, statusVerified, report);
        }
        catch (Exception ex)
        {
            // The failure detail is the exception's full type name, a resolved separator and its
            // message. BuildReport then prints it in the error-detail section.
            var failure = new EtabsOpenResult(false, null, null, null,
                StringLookup.Resolve(ByteBlock318.BlockData31, Block8_02.Data8_02, Block8_01.Data8_01),
                ex.GetType().FullName
                    + StringLookup.Resolve(ByteBlock328.BlockData32, Block8_02.Data8_02, Block8_01.Data8_01)
                    + ex.Message);
            string failureReport = BuildReport(failure, null, null, null, 0, null, 0, 0, 0, false,
                new List<string>());
            return new ModelReport(failure, null, null, null, 0, null, 0, 0, 0, false, failureReport);
        }
    }

    /// <summary>
    /// Because this method is never inlined, the ETABSv1 types it uses are resolved when it is
    /// first called. Any failure there falls inside the caller's try.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ModelSummary TryReadPreflightTyped(object sapModel, List<string> log)
    {
        // A model object that is not a cSapModel throws InvalidCastException here and the caller
        // catches it. The success line below is logged only after the cast succeeds.
        var model = (cSapModel)sapModel;
        log.Add("  Typed cast to cSapModel: success");
        // The read flags are kept apart from the values because zero is a valid count. A flag
        // records whether that read actually completed.
        bool? isLocked = null;
        string? modelFilepath = null;
        string? programVersion = null;
        int storyCount = 0;
        string[]? storyNames = null;
        int frameCount = 0;
        int areaCount = 0;
        int pointCount = 0;
        bool lockRead = false;
        bool framesRead = false;
        bool areasRead = false;
        bool pointsRead = false;

        try
        {
            isLocked = model.GetModelIsLocked();
            lockRead = true;
            log.Add("  Lock status: " + (isLocked.Value ? "Locked" : "Unlocked"));
        }
        catch (Exception ex)
        {
            log.Add("  Lock status: not available (" + ex.Message + ")");
        }

        try
        {
            // An empty path counts as unavailable and leaves modelFilepath null. BuildReport then
            // falls back to the connection's ModelPath.
            string path = model.GetModelFilepath();
            if (!string.IsNullOrEmpty(path))
                modelFilepath = path;
            log.Add("  Model filepath: " + (string.IsNullOrEmpty(path) ? "not available" : path));
        }
        catch (Exception ex)
        {
            log.Add("  Model filepath: not available (" + ex.Message + ")");
        }

        try
        {
            string programName = "";
            string version = "";
            string level = "";
            // Only the version output is kept. An empty version leaves programVersion null, so
            // BuildReport falls back to the connection's version.
            model.GetProgramInfo(ref programName, ref version, ref level);
            if (!string.IsNullOrEmpty(version))
                programVersion = version;
            log.Add("  Program version: " + (string.IsNullOrEmpty(version) ? "not available" : version));
        }
        catch (Exception ex)
        {
            log.Add("  Program info: not available (" + ex.Message + ")");
        }

        try
        {
            int count = 0;
            string[] names = null!;
            // The story count and names are taken as returned. Stories have no read flag, so a
            // failure here does not affect statusVerified.
            model.Story.GetNameList(ref count, ref names);
            storyCount = count;
            storyNames = names;
            log.Add($"  Stories: {count}");
        }
        catch (Exception ex)
        {
            log.Add("  Stories: not available (" + ex.Message + ")");
        }

        try
        {
            frameCount = model.FrameObj.Count("");
            framesRead = true;
            log.Add($"  Frame objects: {frameCount}");
        }
        catch (Exception ex)
        {
            log.Add("  Frame objects: not available (" + ex.Message + ")");
        }

        try
        {
            areaCount = model.AreaObj.Count();
            areasRead = true;
            log.Add($"  Area objects: {areaCount}");
        }
        catch (Exception ex)
        {
            log.Add("  Area objects: not available (" + ex.Message + ")");
        }

        try
        {
            pointCount = model.PointObj.Count();
            pointsRead = true;
            log.Add($"  Point objects: {pointCount}");
        }
        catch (Exception ex)
        {
            log.Add("  Point objects: not available (" + ex.Message + ")");
        }

        // The non-short-circuit & requires all four reads to succeed. For example, lock, frames
        // and areas read but points throwing gives false. Path, version and stories play no part.
        bool statusVerified = lockRead & framesRead & areasRead & pointsRead;
        return new ModelSummary(isLocked, modelFilepath, programVersion, storyCount, storyNames,
            frameCount, areaCount, pointCount, statusVerified);
    }

    /// <summary>Describes the model status from the lock state and the object counts.</summary>
    internal static string DescribeStatus(bool? isLocked, int frameCount, int areaCount, int pointCount,
        bool statusVerified)
    {
        // Order matters. Locked wins even when objects exist, and any non-zero count comes next.
        // For example, unlocked with counts 0/0/0 and verified gives the third text, while the
        // same counts with a failed read give the last.
        if (isLocked == true)
            return StringLookup.Resolve(ByteBlock338.BlockData33, Block8_02.Data8_02, Block8_01.Data8_01);
        if (frameCount > 0 || areaCount > 0 || pointCount > 0)
            return StringLookup.Resolve(ByteBlock348.BlockData34, Block8_02.Data8_02, Block8_01.Data8_01);
        if (statusVerified)
            return StringLookup.Resolve(ByteBlock358.BlockData35, Block8_02.Data8_02, Block8_01.Data8_01);
        return StringLookup.Resolve(ByteBlock368.BlockData36, Block8_02.Data8_02, Block8_01.Data8_01);
    }

    /// <summary>
    /// The connected section is written only when connection.Success is true, otherwise just the
    /// message line. Error-detail and log sections follow when they have content, then fixed footer
    /// lines.
    /// </summary>
    private static string BuildReport(
        EtabsOpenResult connection,
        bool? isLocked,
        string? modelFilepath,
        string? programVersion,
        int storyCount,
        string[]? storyNames,
        int frameCount,
        int areaCount,
        int pointCount,
        bool statusVerified,
        List<string> log,
        EtabsVersionInfo? versionInfo = null)
    {
        var sb = new StringBuilder();
        sb.AppendLine(StringLookup.Resolve(ByteBlock378.BlockData37, Block8_02.Data8_02, Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ByteBlock388.BlockData38, Block8_02.Data8_02, Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(ByteBlock398.BlockData39, Block8_02.Data8_02, Block8_01.Data8_01));
        sb.AppendLine($"{StringLookup.Resolve(ByteBlock408.BlockData40, Block8_02.Data8_02, Block8_01.Data8_01)}{(connection.Success ? StringLookup.Resolve(ByteBlock428.BlockData42, Block8_02.Data8_02, Block8_01.Data8_01) : StringLookup.Resolve(ByteBlock418.BlockData41, Block8_02.Data8_02, Block8_01.Data8_01))}");

        if (connection.Success)
        {
            // The version read from the model wins, then the connection's version, then a resolved
            // placeholder.
            string version = !string.IsNullOrEmpty(programVersion)
                ? programVersion
                : !string.IsNullOrEmpty(connection.Version)
                    ? connection.Version
                    : StringLookup.Resolve(ByteBlock438.BlockData43, Block8_02.Data8_02, Block8_01.Data8_01);
            // The file name and the full path use the same precedence, so both name the same file.
            // Path.GetFileName drops the directory part.
            string fileName = !string.IsNullOrEmpty(modelFilepath)
                ? Path.GetFileName(modelFilepath)
                : !string.IsNullOrEmpty(connection.ModelPath)
                    ? Path.GetFileName(connection.ModelPath)
                    : StringLookup.Resolve(ByteBlock448.BlockData44, Block8_02.Data8_02, Block8_01.Data8_01);
            string fullPath = !string.IsNullOrEmpty(modelFilepath)
                ? modelFilepath
                : !string.IsNullOrEmpty(connection.ModelPath)
                    ? connection.ModelPath
                    : StringLookup.Resolve(ByteBlock458.BlockData45, Block8_02.Data8_02, Block8_01.Data8_01);
            string units = !string.IsNullOrEmpty(connection.Units)
                ? connection.Units
                : StringLookup.Resolve(ByteBlock468.BlockData46, Block8_02.Data8_02, Block8_01.Data8_01);
            // A missing lock state gets its own text, separate from the texts for locked and
            // unlocked.
            string lockText = isLocked.HasValue
                ? isLocked.Value
                    ? StringLookup.Resolve(ByteBlock498.BlockData49, Block8_02.Data8_02, Block8_01.Data8_01)
                    : StringLookup.Resolve(ByteBlock488.BlockData48, Block8_02.Data8_02, Block8_01.Data8_01)
                : StringLookup.Resolve(ByteBlock478.BlockData47, Block8_02.Data8_02, Block8_01.Data8_01);

            sb.AppendLine($"{StringLookup.Resolve(ByteBlock508.BlockData50, Block8_02.Data8_02, Block8_01.Data8_01)}{version}");
            // Version info is supplied only on the path where reads were attempted, so the other
            // paths skip these lines.
            if (versionInfo is not null)
            {
                foreach (string line in versionInfo.BuildSummaryLines(12, false))
                    sb.AppendLine(line);
            }
            sb.AppendLine($"{StringLookup.Resolve(ByteBlock518.BlockData51, Block8_02.Data8_02, Block8_01.Data8_01)}{fileName}");
            sb.AppendLine($"{StringLookup.Resolve(ByteBlock528.BlockData52, Block8_02.Data8_02, Block8_01.Data8_01)}{fullPath}");
            sb.AppendLine($"{StringLookup.Resolve(ByteBlock538.BlockData53, Block8_02.Data8_02, Block8_01.Data8_01)}{units}");
            sb.AppendLine($"{StringLookup.Resolve(ByteBlock548.BlockData54, Block8_02.Data8_02, Block8_01.Data8_01)}{lockText}");
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ByteBlock558.BlockData55, Block8_02.Data8_02, Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(ByteBlock568.BlockData56, Block8_02.Data8_02, Block8_01.Data8_01));
            // Story names are listed only when the count is positive and the array is non-empty.
            // Otherwise the count alone is printed, which is zero after a failed story read.
            if (storyCount > 0 && storyNames is { Length: > 0 })
            {
                sb.AppendLine($"{StringLookup.Resolve(ByteBlock578.BlockData57, Block8_02.Data8_02, Block8_01.Data8_01)}{storyCount}{StringLookup.Resolve(DataTable02.Values02, Block8_02.Data8_02, Block8_01.Data8_01)}{string.Join(StringLookup.Resolve(DataTable03.Values03, Block8_02.Data8_02, Block8_01.Data8_01), storyNames)}{StringLookup.Resolve(DataTable04.Values04, Block8_02.Data8_02, Block8_01.Data8_01)}");
            }
            else
            {
                sb.AppendLine($"{StringLookup.Resolve(DataTable05.Values05, Block8_02.Data8_02, Block8_01.Data8_01)}{storyCount}");
            }
            sb.AppendLine($"{StringLookup.Resolve(DataTable06.Values06, Block8_02.Data8_02, Block8_01.Data8_01)}{frameCount}");
            sb.AppendLine($"{StringLookup.Resolve(DataTable07.Values07, Block8_02.Data8_02, Block8_01.Data8_01)}{areaCount}");
            sb.AppendLine($"{StringLookup.Resolve(DataTable08.Values08, Block8_02.Data8_02, Block8_01.Data8_01)}{pointCount}");
            sb.AppendLine();
            sb.AppendLine($"{StringLookup.Resolve(DataTable09.Values09, Block8_02.Data8_02, Block8_01.Data8_01)}{DescribeStatus(isLocked, frameCount, areaCount, pointCount, statusVerified)}");
        }
        else
        {
            // In the failure branch only the connection message is shown, and none of the model
            // fields.
            sb.AppendLine($"{StringLookup.Resolve(DataTable10.Values10, Block8_02.Data8_02, Block8_01.Data8_01)}{connection.Message}");
        }

        // Error detail is printed whether or not the connection succeeded.
        if (!string.IsNullOrEmpty(connection.ErrorDetail))
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(DataTable11.Values11, Block8_02.Data8_02, Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(DataTable12.Values12, Block8_02.Data8_02, Block8_01.Data8_01));
            // Splitting on '\n', dropping empty entries and trimming each line removes blank lines
            // and trailing '\r' from CRLF text.
            foreach (string line in connection.ErrorDetail.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                sb.AppendLine($"{StringLookup.Resolve(DataTable13.Values13, Block8_02.Data8_02, Block8_01.Data8_01)}{line.Trim()}");
        }

        // Entries are trimmed, which drops the two-space indent TryReadPreflightTyped puts on each
        // one. A resolved prefix is then added.
        if (log.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(DataTable14.Values14, Block8_02.Data8_02, Block8_01.Data8_01));
            sb.AppendLine(StringLookup.Resolve(DataTable15.Values15, Block8_02.Data8_02, Block8_01.Data8_01));
            foreach (string entry in log)
                sb.AppendLine($"{StringLookup.Resolve(DataTable16.Values16, Block8_02.Data8_02, Block8_01.Data8_01)}{entry.Trim()}");
        }

        // The footer lines are appended on every path.
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(DataTable17.Values17, Block8_02.Data8_02, Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(DataTable18.Values18, Block8_02.Data8_02, Block8_01.Data8_01));
        sb.AppendLine(StringLookup.Resolve(DataTable19.Values19, Block8_02.Data8_02, Block8_01.Data8_01));
        return sb.ToString();
    }
}

/// <summary>
/// This outcome record holds success and blocked flags, a safety status text, counts of attempted,
/// succeeded and failed items, warning and error lists and the report text.
/// </summary>
public record ExecutionReport(
    bool Success,
    bool Blocked,
    string SafetyStatus,
    int ItemsAttempted,
    int ItemsSucceeded,
    int ItemsFailed,
    List<string> Warnings,
    List<string> Errors,
    string ReportText);
