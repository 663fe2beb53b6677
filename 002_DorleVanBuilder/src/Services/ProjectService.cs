/*
 * Saves and loads project files as JSON. A save writes the serialized project to a uniquely named
 * temp file beside the target, flushes it to disk and reads it back to verify it. It then swaps
 * the temp file over the target with File.Replace or an overwriting move, retrying transient
 * errors. On failure the temp file is deleted, unless the target existed before and has since
 * vanished, in which case the temp file is kept.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static class ProjectService
{
    internal const string SaveTempSuffix = ".tmp";
    /// <summary>
    /// Total tries, including the first, before a replace error propagates.
    /// </summary>
    private const int ReplaceAttempts = 5;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private static string CreateUniqueTempPath(string filePath)
    {
        // The N format gives 32 hex digits without hyphens, so plan.json becomes plan.json.<32
        // hex>.tmp and separate saves do not share a temp file.
        return filePath + "." + Guid.NewGuid().ToString("N") + SaveTempSuffix;
    }

    public static void SaveProject(DorleVanBuilderProject project, string filePath)
    {
        // This stamps the caller's object and stays even if the save later fails.
        project.LastModifiedDate = DateTime.Now;

        var json = JsonSerializer.Serialize(project, JsonOptions);
        var tempPath = CreateUniqueTempPath(filePath);
        var destinationExistedBeforeSave = File.Exists(filePath);

        try
        {
            using (var stream = new FileStream(
                tempPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(json);
                writer.Flush();
                stream.Flush(flushToDisk: true);
            }

            // Verification reads the whole file back and compares it ordinally; a mismatch throws
            // before the target is touched.
            var written = File.ReadAllText(tempPath);
            if (!string.Equals(written, json, StringComparison.Ordinal))
            {
                throw new IOException(
                    $"Builder Save verification failed: read back {written.Length} characters,"
                    + $" expected {json.Length} characters. The original Builder file was not replaced.");
            }

            ReplaceFileAtomically(tempPath, filePath);
        }
        catch
        {
            // If the destination existed before but is gone now, keep the
            // verified temp file as a recovery aid; otherwise clean it up.
            if (destinationExistedBeforeSave && !File.Exists(filePath) && File.Exists(tempPath))
            {
                // Here a new IOException naming the kept temp file replaces the original one.
                throw new IOException(
                    $"Builder Save failed before the destination was created. The verified temp file was left for recovery: {tempPath}");
            }

            // Delete errors are swallowed so the original exception is what the caller sees.
            try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            throw;
        }
    }

    private static void ReplaceFileAtomically(string tempPath, string filePath)
    {
        // Attempts run from 1 to 5, sleeping 50, 100, 150 and 200 ms after the first four
        // failures; a fifth failure, or any other exception type, propagates.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                MoveOrReplace(tempPath, filePath);
                return;
            }
            catch (Exception ex) when (
                attempt < ReplaceAttempts
                && (ex is IOException || ex is UnauthorizedAccessException))
            {
                Thread.Sleep(50 * attempt);
            }
        }
    }

    private static void MoveOrReplace(string tempPath, string filePath)
    {
        // With no existing target there is nothing to replace, so a plain move suffices.
        if (!File.Exists(filePath))
        {
            File.Move(tempPath, filePath, overwrite: true);
            return;
        }

        Exception? platformException = null;
        try
        {
            // No backup file is created.
            File.Replace(sourceFileName: tempPath, destinationFileName: filePath, destinationBackupFileName: null, ignoreMetadataErrors: true);
            return;
        }
        catch (Exception ex) when (
            ex is IOException
            || ex is UnauthorizedAccessException
            || ex is PlatformNotSupportedException)
        {
            // Fall back to an overwriting move; if that fails too, the
            // original replace exception is rethrown.
            platformException = ex;
        }

        try
        {
            // If this move also fails, the Replace exception is rethrown with its original stack
            // trace instead of the move's.
            File.Move(tempPath, filePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            ExceptionDispatchInfo.Capture(platformException!).Throw();
        }
    }

    public static DorleVanBuilderProject LoadProject(string filePath)
    {
        var json = File.ReadAllText(filePath);
        // A JSON null literal deserializes to null and becomes InvalidDataException; malformed
        // JSON throws from the serializer.
        return JsonSerializer.Deserialize<DorleVanBuilderProject>(json, ReadOptions)
            ?? throw new System.IO.InvalidDataException("Failed to deserialize project file.");
    }
}
