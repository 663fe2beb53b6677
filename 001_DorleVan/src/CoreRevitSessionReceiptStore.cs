/*
 * Keeps a record of each Revit usage-session attempt as a small JSON file under a per-user folder,
 * so the attempt can be found and settled after a crash or restart. A caller first writes an
 * Intent record keyed by the attempt key. After the server reserves a run, the caller writes an
 * Earned record keyed by the run id, which also removes the Intent. ListReceipts then returns the
 * valid records oldest first, so recovery code can delete, evict or retire each one. Writes go
 * through a temp file and a replace or rename, and file errors are swallowed and reported as
 * false, null or a short list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DorleVan
{
    // ───────────────────────────────────────────────
    // CoreRevitSessionReceiptStore
    // ───────────────────────────────────────────────
    // Durable on-disk receipt store for Revit usage sessions. Two write phases per attempt: Intent
    // (before reserve, no runId) and Earned (after a successful reserve, runId required). Files are
    // named by a SHA-256 hash of the length-prefixed identity, so names stay filesystem-safe.
    // Retired records are renamed aside with a suffix instead of being deleted.
    public static class CoreRevitSessionReceiptStore
    {
        /// <summary>
        /// Serialized with these property names; a field missing from the JSON comes back as its
        /// default, so a record without SchemaVersion reads as 0.
        /// </summary>
        public class Receipt
        {
            /// <summary>
            /// ListReceipts keeps only records equal to CurrentSchemaVersion;
            /// CountV0QuarantineRecords acts only on records at 0.
            /// </summary>
            public int SchemaVersion { get; set; }
            /// <summary>
            /// ListReceipts accepts only StateIntent or StateEarned here and drops any other value.
            /// </summary>
            public string State { get; set; } = null;

            public string AccountKey { get; set; } = null;

            public string SessionKind { get; set; } = null;

            public string ProjectId { get; set; } = null;

            public string AttemptKey { get; set; } = null;

            public string RunId { get; set; } = null;

            public string CreatedAtUtc { get; set; } = null;

            /// <summary>
            /// Left out of the JSON and set only by ListReceipts, so the Receipt-taking delete and
            /// retire methods can act only on records obtained from it.
            /// </summary>
            [JsonIgnore]
            public string FilePath { get; set; } = null;
        }

        public const string RevitKind = "Revit";
        public const int CurrentSchemaVersion = 2;
        public const string StateIntent = "Intent";
        public const string StateEarned = "Earned";

        /// <summary>
        /// The two tags differ, so an Earned file name and an Intent file name never share a hash
        /// input, even when the run id equals the attempt key.
        /// </summary>
        private const string KeyPreimageTag = "dorlevan-revit-session-receipt:v2:";
        private const string AttemptKeyPreimageTag = "dorlevan-revit-session-attempt:v2:";

        private const string RootOverrideVariable = "DORLEVAN_PENDING_SESSIONS_ROOT";
        private const string LegacyReceiptFileName = "pending-fullsession.json";
        private const string LegacyRetiredSuffix = ".retired";
        private const string V1QuarantinedSuffix = ".v1-quarantined";
        /// <summary>
        /// Suffixes added by RetireReceipt: a NotReserved outcome gets .not-reserved and every
        /// other status gets .recovery-expired.
        /// </summary>
        private const string TerminalRetiredSuffix = ".recovery-expired";
        private const string NotReservedRetiredSuffix = ".not-reserved";

        private static string CoreDirPath
        {
            get
            {
                // A non-blank value replaces the whole core folder, and the Revit store then lives
                // in its Revit subfolder.
                string envOverride = Environment.GetEnvironmentVariable(RootOverrideVariable);
                if (!string.IsNullOrWhiteSpace(envOverride)) return envOverride; // explicit user runtime-data override only
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DorleVan",
                    "core");
            }
        }

        private static string StoreDirPath
        {
            get
            {
                return Path.Combine(CoreDirPath, RevitKind);
            }
        }

        private static string LengthPrefix(string s)
        {
            // Null counts as empty and gives "0:". The length prefix keeps field boundaries
            // unambiguous: ("a","b:c") gives "1:a:3:b:c" while ("a:b","c") gives "3:a:b:1:c", so
            // two different field sets never share a name.
            string normalized = s ?? string.Empty;
            return normalized.Length.ToString(CultureInfo.InvariantCulture) + ":" + normalized;
        }

        private static string Sha256HexComposite(string composite)
        {
            using (var sha = SHA256.Create())
            {
                // A SHA-256 digest is 32 bytes, so the name is 64 lowercase hex characters
                // followed by ".json", and no account key or id appears in it.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(composite));
                var sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++) sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
                return sb.ToString() + ".json";
            }
        }

        // File name of an Earned receipt, keyed by its run id.
        public static string DeriveReceiptKey(string accountKey, string sessionKind, string runId)
        {
            // The kind slot takes whatever the caller passes; this class always passes
            // StateEarned, so any code looking for an Earned file must pass the same value to
            // reach it.
            return Sha256HexComposite(
                KeyPreimageTag +
                LengthPrefix(accountKey) + ":" +
                LengthPrefix(sessionKind) + ":" +
                LengthPrefix(runId));
        }

        // File name of an Intent record, keyed by its attempt key.
        public static string DeriveReceiptAttemptKey(string accountKey, string sessionKind, string attemptKey)
        {
            // This class always passes StateIntent as the kind, so WriteRunIntent, the cleanup in
            // WriteRunReceipt, DeleteIntent and DeleteIntentExact all derive the same name for one
            // attempt.
            return Sha256HexComposite(
                AttemptKeyPreimageTag +
                LengthPrefix(accountKey) + ":" +
                LengthPrefix(sessionKind) + ":" +
                LengthPrefix(attemptKey));
        }

        private static bool WriteAtomic(string filePath, Receipt receipt)
        {
            // The temp file sits beside the target, so the later replace or move happens within
            // one folder.
            string tmpPath = filePath + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                string json = JsonConvert.SerializeObject(receipt);
                byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
                // WriteThrough together with Flush(true) pushes the bytes to disk before the
                // rename, so a crash leaves either the old file or the complete new one.
                using (var tmp = new FileStream(tmpPath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                {
                    tmp.Write(jsonBytes, 0, jsonBytes.Length);
                    tmp.Flush(flushToDisk: true);
                }
                // Temp write followed by replace/rename over the target.
                if (File.Exists(filePath)) File.Replace(tmpPath, filePath, null);
                else File.Move(tmpPath, filePath);
                return true;
            }
            catch (Exception)
            {
                // Any failure in folder creation, serialization, writing or renaming removes the
                // leftover temp file and returns false, leaving the target as it was.
                try { if (File.Exists(tmpPath)) File.Delete(tmpPath); } catch { }
                return false;
            }
        }

        private static Receipt ReadOrNull(string filePath)
        {
            try
            {
                // A missing file, an unreadable file and JSON that fails to parse all return null,
                // so callers treat a corrupt record the same as an absent one.
                if (!File.Exists(filePath)) return null;
                return JsonConvert.DeserializeObject<Receipt>(File.ReadAllText(filePath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void DeleteQuiet(string filePath)
        {
            // Errors are swallowed, so callers cannot tell a failed delete from a successful one.
            try { if (File.Exists(filePath)) File.Delete(filePath); } catch (Exception) { }
        }

        // Intent phase: records what is about to be reserved, before the run id is known.
        public static bool WriteRunIntent(string accountKey, string projectId, string attemptKey)
        {
            // Invalid input writes nothing and returns false; the attempt key must pass the same
            // check that run ids pass.
            if (string.IsNullOrWhiteSpace(accountKey)
                || string.IsNullOrWhiteSpace(projectId)
                || !DorleVanGrantBuilder.IsSafeConsumeRunId(attemptKey)) return false;
            string filePath = Path.Combine(
                StoreDirPath,
                DeriveReceiptAttemptKey(accountKey, StateIntent, attemptKey));
            // Writing the same attempt again replaces the earlier Intent, including its
            // CreatedAtUtc. The round-trip "o" format of a UTC time has a fixed width, so the
            // ordinal sort in ListReceipts follows time order.
            return WriteAtomic(filePath, new Receipt
            {
                SchemaVersion = CurrentSchemaVersion,
                State = StateIntent,
                AccountKey = accountKey,
                SessionKind = RevitKind,
                ProjectId = projectId,
                AttemptKey = attemptKey,
                RunId = null,
                CreatedAtUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
            });
        }

        // Earned phase: writes the run receipt unless an Earned one already exists, then drops the
        // matching Intent record.
        public static bool WriteRunReceipt(string accountKey, string projectId, string attemptKey, string runId, string intentCreatedAtUtc = null)
        {
            if (string.IsNullOrWhiteSpace(accountKey)
                || string.IsNullOrWhiteSpace(projectId)
                || !DorleVanGrantBuilder.IsSafeConsumeRunId(attemptKey)
                || !DorleVanGrantBuilder.IsSafeConsumeRunId(runId)) return false;
            string filePath = Path.Combine(
                StoreDirPath,
                DeriveReceiptKey(accountKey, StateEarned, runId));

            // An Earned file already on disk is left as it is, so a repeated call succeeds without
            // rewriting it.
            var currentFile = ReadOrNull(filePath);
            if (currentFile == null || !string.Equals(currentFile.State, StateEarned, StringComparison.Ordinal))
            {
                // The creation time comes from the existing file, else from intentCreatedAtUtc,
                // else the current time. For example, with no file and an Intent timestamp passed
                // in, the Earned record keeps the Intent's time and keeps its place in the
                // ListReceipts order.
                string createdAtUtc = currentFile != null && !string.IsNullOrEmpty(currentFile.CreatedAtUtc)
                    ? currentFile.CreatedAtUtc
                    : !string.IsNullOrEmpty(intentCreatedAtUtc)
                        ? intentCreatedAtUtc
                        : DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                // If the write fails, the method returns before touching the Intent, so the
                // attempt can still be recovered from that record.
                if (!WriteAtomic(filePath, new Receipt
                {
                    SchemaVersion = CurrentSchemaVersion,
                    State = StateEarned,
                    AccountKey = accountKey,
                    SessionKind = RevitKind,
                    ProjectId = projectId,
                    AttemptKey = attemptKey,
                    RunId = runId,
                    CreatedAtUtc = createdAtUtc,
                })) return false;
            }
            // This runs only once the Earned file exists, so a crash between the two steps leaves
            // both records rather than neither.
            DeleteQuiet(Path.Combine(StoreDirPath, DeriveReceiptAttemptKey(accountKey, StateIntent, attemptKey)));
            return true;
        }

        // Rewrites the Earned receipt for a run, keeping its original creation time.
        public static bool RefreshRunReceipt(string accountKey, string projectId, string attemptKey, string runId)
        {
            if (string.IsNullOrWhiteSpace(accountKey)
                || string.IsNullOrWhiteSpace(projectId)
                || !DorleVanGrantBuilder.IsSafeConsumeRunId(attemptKey)
                || !DorleVanGrantBuilder.IsSafeConsumeRunId(runId)) return false;
            string filePath = Path.Combine(
                StoreDirPath,
                DeriveReceiptKey(accountKey, StateEarned, runId));
            // Unlike WriteRunReceipt, this always rewrites. With no readable file it creates one
            // stamped with the current time, and it never touches the Intent record.
            var currentFile = ReadOrNull(filePath);
            string createdAtUtc = currentFile != null && !string.IsNullOrEmpty(currentFile.CreatedAtUtc)
                ? currentFile.CreatedAtUtc
                : DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            return WriteAtomic(filePath, new Receipt
            {
                SchemaVersion = CurrentSchemaVersion,
                State = StateEarned,
                AccountKey = accountKey,
                SessionKind = RevitKind,
                ProjectId = projectId,
                AttemptKey = attemptKey,
                RunId = runId,
                CreatedAtUtc = createdAtUtc,
            });
        }

        public static List<Receipt> ListReceipts()
        {
            var all = new List<Receipt>();
            try
            {
                string dir = StoreDirPath;
                if (!Directory.Exists(dir)) return all;
                var files = Directory.GetFiles(dir, "*.json");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Receipt r;
                    try { r = JsonConvert.DeserializeObject<Receipt>(File.ReadAllText(file)); }
                    catch (Exception) { continue; }
                    // A file is skipped when it is unparsable, has another schema version, lacks
                    // an account or project, is not of the Revit kind, or has an attempt key that
                    // fails the run-id check.
                    if (r == null
                        || r.SchemaVersion != CurrentSchemaVersion
                        || string.IsNullOrWhiteSpace(r.AccountKey)
                        || string.IsNullOrWhiteSpace(r.ProjectId)
                        || !string.Equals(r.SessionKind, RevitKind, StringComparison.Ordinal)
                        || !DorleVanGrantBuilder.IsSafeConsumeRunId(r.AttemptKey)) continue;
                    bool validState;
                    // An Earned record must carry a valid run id; an Intent may carry none, but
                    // any run id it does carry must be valid; any other State is skipped.
                    if (string.Equals(r.State, StateEarned, StringComparison.Ordinal))
                    {
                        validState = DorleVanGrantBuilder.IsSafeConsumeRunId(r.RunId);
                    }
                    else if (string.Equals(r.State, StateIntent, StringComparison.Ordinal))
                    {
                        validState = r.RunId == null || DorleVanGrantBuilder.IsSafeConsumeRunId(r.RunId);
                    }
                    else
                    {
                        validState = false;
                    }
                    if (!validState) continue;
                    // Stored so later delete and retire calls can reach the file without deriving
                    // its name again.
                    r.FilePath = file;
                    all.Add(r);
                }
                // Sorted oldest first by the CreatedAtUtc text; a record with a null timestamp
                // sorts ahead of all others.
                all.Sort((a, b) => string.CompareOrdinal(a.CreatedAtUtc, b.CreatedAtUtc));
            }
            catch (Exception) { }
            // A failure at the folder level returns whatever was gathered so far, possibly
            // unsorted.
            return all;
        }

        public static void DeleteReceipt(Receipt r)
        {
            // Deletes whatever file the record points to, whatever state that file holds on disk.
            if (r == null || string.IsNullOrEmpty(r.FilePath)) return;
            DeleteQuiet(r.FilePath);
        }

        public static void DeleteReceipt(string accountKey, string runId)
        {
            if (string.IsNullOrWhiteSpace(accountKey) || !DorleVanGrantBuilder.IsSafeConsumeRunId(runId)) return;
            // Derives the Earned name with StateEarned in the kind slot, matching WriteRunReceipt.
            DeleteQuiet(Path.Combine(StoreDirPath, DeriveReceiptKey(accountKey, StateEarned, runId)));
        }

        public static bool DeleteEvictableReceipt(Receipt r)
        {
            // Checks the state of the file on disk rather than the state of the passed record.
            if (r == null || string.IsNullOrEmpty(r.FilePath)) return false;
            return DeleteEvictableReceiptAtPath(r.FilePath);
        }

        public static bool DeleteEvictableReceipt(string accountKey, string runId)
        {
            if (string.IsNullOrWhiteSpace(accountKey) || !DorleVanGrantBuilder.IsSafeConsumeRunId(runId)) return false;
            return DeleteEvictableReceiptAtPath(Path.Combine(StoreDirPath, DeriveReceiptKey(accountKey, StateEarned, runId)));
        }

        public static bool DeleteIntentExact(string accountKey, string attemptKey)
        {
            if (string.IsNullOrWhiteSpace(accountKey) || !DorleVanGrantBuilder.IsSafeConsumeRunId(attemptKey)) return false;
            string intentPath = Path.Combine(StoreDirPath, DeriveReceiptAttemptKey(accountKey, StateIntent, attemptKey));
            var onDisk = ReadOrNull(intentPath);
            // Deletes only when the file reads back with State Intent; a missing or unreadable
            // file returns false.
            if (onDisk == null || !string.Equals(onDisk.State, StateIntent, StringComparison.Ordinal)) return false;
            DeleteQuiet(intentPath);
            return true;
        }

        private static bool DeleteEvictableReceiptAtPath(string filePath)
        {
            // Returns false when the file is missing, unreadable or not Earned. It returns true
            // once a delete was attempted, even if DeleteQuiet silently failed.
            var onDisk = ReadOrNull(filePath);
            if (onDisk == null) return false;
            if (!string.Equals(onDisk.State, StateEarned, StringComparison.Ordinal)) return false;
            DeleteQuiet(filePath);
            return true;
        }

        public static bool HasLiveRunReceipt(string accountKey, string runId, string attemptKey)
        {
            // Lists and parses the whole store on every call.
            foreach (var receipt in ListReceipts())
            {
                if (!string.Equals(receipt.State, StateEarned, StringComparison.Ordinal)) continue;
                if (!string.Equals(receipt.AccountKey, accountKey, StringComparison.Ordinal)) continue;
                // A null runId or attemptKey skips that test. A null or blank accountKey never
                // matches, because ListReceipts drops records without one.
                if (runId != null && string.Equals(receipt.RunId, runId, StringComparison.Ordinal)) return true;
                if (attemptKey != null && string.Equals(receipt.AttemptKey, attemptKey, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        public static void DeleteIntent(string accountKey, string attemptKey)
        {
            // Unlike DeleteIntentExact, this deletes without reading the file and reports nothing.
            if (string.IsNullOrWhiteSpace(accountKey) || !DorleVanGrantBuilder.IsSafeConsumeRunId(attemptKey)) return;
            DeleteQuiet(Path.Combine(StoreDirPath, DeriveReceiptAttemptKey(accountKey, StateIntent, attemptKey)));
        }

        // Moves a receipt aside as a tombstone; a not-reserved outcome gets its own suffix.
        public static bool RetireReceipt(Receipt r)
        {
            // Defaults to RecoveryExpired, which takes the .recovery-expired suffix.
            return RetireReceipt(r, UsageSessionFinalizeStatus.RecoveryExpired);
        }

        public static bool RetireReceipt(Receipt r, UsageSessionFinalizeStatus status)
        {
            if (r == null || string.IsNullOrEmpty(r.FilePath)) return false;
            return RetireForDurableRecoveryMarker(
                r.FilePath,
                status == UsageSessionFinalizeStatus.NotReserved ? NotReservedRetiredSuffix : TerminalRetiredSuffix);
        }

        private static bool RetireForDurableRecoveryMarker(string filePath, string retiredSuffix)
        {
            try
            {
                if (!File.Exists(filePath)) return false;
                // For example, x.json becomes x.json.recovery-expired. If that name is taken, a
                // UTC timestamp to the millisecond and six hex characters of a new GUID are added,
                // so an earlier tombstone is not overwritten.
                string retiredPath = filePath + retiredSuffix;
                if (File.Exists(retiredPath))
                    retiredPath = filePath + retiredSuffix + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)
                        + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // File.Move throws if the target exists or the source is gone; either way the
                // method returns false and the file stays where it was.
                File.Move(filePath, retiredPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool MarkQuarantinedStoreRetired()
        {
            try
            {
                // The marker sits in the core folder itself, not in the Revit store. A missing
                // marker returns false; otherwise the marker is renamed with .retired.
                string retireMarker = Path.Combine(CoreDirPath, "v1-store-retired.marker");
                if (!File.Exists(retireMarker)) return false;
                return RetireForDurableRecoveryMarker(retireMarker, LegacyRetiredSuffix);
            }
            catch (Exception) { return false; }
        }

        // Retires schema-0 Revit receipts and returns how many were moved aside.
        public static int CountV0QuarantineRecords()
        {
            int n = 0;
            try
            {
                string dir = StoreDirPath;
                if (!Directory.Exists(dir)) return 0;
                var files = Directory.GetFiles(dir, "*.json");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Receipt r;
                    try { r = JsonConvert.DeserializeObject<Receipt>(File.ReadAllText(file)); }
                    catch { continue; }
                    // Acts only on schema version 0, which includes any record whose JSON has no
                    // SchemaVersion field, so current records are never moved.
                    if (r == null || r.SchemaVersion != 0) continue;
                    if (string.IsNullOrWhiteSpace(r.AccountKey) || string.IsNullOrWhiteSpace(r.ProjectId)) continue;
                    if (!string.Equals(r.SessionKind, RevitKind, StringComparison.Ordinal)) continue;
                    // n counts only the renames that succeeded.
                    if (RetireForDurableRecoveryMarker(file, LegacyRetiredSuffix)) n++;
                }
            }
            catch (Exception) { }
            return n;
        }
    }
}
