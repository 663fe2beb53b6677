using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DorleVan.Builder.Services.Licensing;

/// <summary>
/// Durable crash-recovery ledger for ETABS usage sessions. There are two record kinds. They are
/// told apart by a mandatory schema version and a mandatory state:
///
///   - (1) an <b>intent</b> row, written BEFORE the server reservation is attempted and keyed by
///     the attempt key. <see cref="WriteIntent(string, string, string)"/> /
///     <see cref="AttachRunId"/> / <see cref="ClearAttemptIntent"/>.
///   - (2) an <b>earned</b> row, written the instant an ETABS model start is granted and keyed by
///     the run id. <see cref="WriteEarned"/>.
///
/// <b>One file per receipt key</b>: the SHA-256 of the length-prefixed account key, kind and
/// either the <c>RunId</c> (earned receipts and intents with an attached run) or the attempt key
/// (pre-reservation intents). An earned receipt supersedes its same-attempt intent row. Every
/// file is one self-contained atomic tmp + flush(true) + move record carrying
/// <c>{schemaVersion,state,accountKey,kind:Etabs,attemptKey,projectId,runId,createdAtUtc}</c>.
/// <see cref="ReadAll"/> skips records of any other schema, kind or state and leaves them
/// untouched. Only explicit schema-v1 records are quarantined, each to a distinct
/// never-deleted name.
/// </summary>
public static class EtabsSessionReceiptStore
{
    /// <summary>Environment variable that, when set to a non-blank value, overrides the
    /// store root.</summary>
    public const string RootOverrideVariable = "DORLEVAN_PENDING_SESSIONS_ROOT";

    /// <summary>Kind value for an ETABS receipt. Records of any other kind are left
    /// untouched.</summary>
    public const string EtabsKind = "Etabs";

    /// <summary>Current (only writable) schema version.</summary>
    public const int CurrentSchemaVersion = 2;

    /// <summary>schemaVersion value of the legacy v1 schema; v1 records are
    /// quarantined, never resolved by the v2 reconciler.</summary>
    public const int RetiredSchemaVersion = 1;

    /// <summary>Reconciliation-pass bound: at most this many receipts are resolved in one pass,
    /// in deterministic <c>(createdAtUtc, then filename)</c> order; the rest stay for a later
    /// pass.</summary>
    public const int MaxReceiptsPerPass = 5;

    /// <summary>Grace after an intent's <c>createdAtUtc</c> before reconcile may attempt a
    /// replay/release.</summary>
    public const int IntentReleaseGraceMinutes = 150;

    /// <summary>Suffix for quarantined v1 records: a distinct name that is never
    /// deleted.</summary>
    public const string RetiredV1Suffix = ".retired-v1";

    /// <summary>
    /// Shared pending directory
    /// <c>%AppData%\DorleVan\Builder\pending-sessions</c>, unless
    /// <see cref="RootOverrideVariable"/> is set. Resolved on every read so the override can
    /// change between calls.
    /// </summary>
    public static string Root
    {
        get
        {
            var overrideRoot = Environment.GetEnvironmentVariable(RootOverrideVariable);
            if (!string.IsNullOrWhiteSpace(overrideRoot))
                return overrideRoot;
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DorleVan", "Builder", "pending-sessions");
        }
    }

    /// <summary>
    /// Path of the legacy loose v1 flat receipt, next to the pending directory. It is never
    /// written here. <see cref="HasAnyPending"/> checks it and
    /// <see cref="QuarantineLegacyReceipt"/> moves it aside.
    /// </summary>
    public static string LegacyReceiptPath => Path.Combine(
        Path.GetDirectoryName(Root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) ?? Root,
        "pending-fullsession.json");

    // ------------------------------------------------------------------
    // Id helpers
    // ------------------------------------------------------------------

    /// <summary>True iff <paramref name="value"/> is exactly 32 lowercase-hex characters.</summary>
    public static bool IsWellFormedId(string? value)
    {
        // Exactly 32 characters of 0-9 and a-f, so uppercase hex, braces or dashes fail. A Guid
        // formatted with "N" passes.
        if (value is null || value.Length != 32) return false;
        foreach (var c in value)
        {
            var hexDigit = c is >= '0' and <= '9' or >= 'a' and <= 'f';
            if (!hexDigit) return false;
        }
        return true;
    }

    /// <summary>
    /// Identity of a run-keyed receipt: SHA-256 over the tag and the length-prefixed account
    /// key, kind and run id
    /// (usagesession-receipt:v2:{LengthPrefixed(k1)}|{LengthPrefixed(k2)}|{LengthPrefixed(k3)}).
    /// </summary>
    public static string DeriveReceiptKey(string accountKey, string kind, string runId)
        => Hash("usagesession-receipt:v2:", accountKey, kind, runId);

    /// <summary>
    /// Identity of the PRE-reservation intent row: k3 is the durable ATTEMPT KEY instead of
    /// the <c>RunId</c>, which is only known after the server reserves.
    /// </summary>
    public static string DeriveIntentKey(string accountKey, string kind, string attemptKey)
        => Hash("usagesession-intent:v2:", accountKey, kind, attemptKey);

    private static string Hash(string tag, string accountKey, string kind, string third)
    {
        // Each part is length-prefixed so part boundaries cannot shift. Account "ab" with kind "c"
        // gives "2:ab|1:c", while "a" with "bc" gives "1:a|2:bc". The distinct tags keep a receipt
        // key and an intent key apart even for equal inputs.
        var material = tag + LengthPrefixed(accountKey) + "|" + LengthPrefixed(kind) + "|" + LengthPrefixed(third);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(material))).ToLowerInvariant();
    }

    /// <summary>On-disk filename of a run-keyed receipt: <c>&lt;receipt-key&gt;.json</c>.</summary>
    public static string FileNameFor(string accountKey, string runId)
        => DeriveReceiptKey(accountKey, EtabsKind, runId) + ".json";

    /// <summary>On-disk filename of an attempt-keyed intent row:
    /// <c>&lt;intent-key&gt;.json</c>.</summary>
    public static string IntentFileNameFor(string accountKey, string attemptKey)
        => DeriveIntentKey(accountKey, EtabsKind, attemptKey) + ".json";

    // ------------------------------------------------------------------
    // Serialization
    // ------------------------------------------------------------------

    /// <summary>
    /// Serializes the single v2 shape. <c>runId</c> is required for an earned receipt and is
    /// null for an intent row until a run is attached.
    /// </summary>
    public static string Serialize(ReceiptState state, string accountKey, string projectId, string attemptKey, string? runId, DateTime createdAtUtc)
    {
        var payload = new ReceiptPayload
        {
            SchemaVersion = CurrentSchemaVersion,
            State = state.ToString(),
            AccountKey = accountKey,
            Kind = EtabsKind,
            AttemptKey = attemptKey,
            ProjectId = projectId,
            RunId = runId,
            CreatedAtUtc = createdAtUtc
        };
        // Default options write PascalCase property names. TryParse and IsRetiredV1 match those
        // names case-sensitively, so renaming a property makes existing files unreadable as v2.
        return JsonSerializer.Serialize(payload);
    }

    /// <summary>
    /// Parses one receipt record strictly and FAIL-CLOSED: any deviation from the v2 shape yields
    /// <c>null</c>, so the record is not treated as this schema's. <c>path</c> is stored as
    /// given (empty when null).
    /// </summary>
    public static PendingEtabsSessionReceipt? TryParse(string json, string? path = null)
    {
        try
        {
            // Malformed JSON, a JSON null in a non-nullable field or a type mismatch throws into
            // the catch and yields null.
            var payload = JsonSerializer.Deserialize<ReceiptPayload>(json);
            if (payload is null) return null;
            // MANDATORY schema version: missing/null/0 versions are UNKNOWN.
            if (payload.SchemaVersion != CurrentSchemaVersion) return null;
            // Kind is compared ordinally, so "etabs" counts as a foreign kind and the file is left
            // alone.
            if (!string.Equals(payload.Kind, EtabsKind, StringComparison.Ordinal)) return null;
            if (string.IsNullOrWhiteSpace(payload.AccountKey)) return null;
            if (string.IsNullOrWhiteSpace(payload.ProjectId)) return null;
            // The attempt key is required in both states because it names the attempt-keyed intent
            // row that the clears must also reach.
            if (!IsWellFormedId(payload.AttemptKey)) return null;
            ReceiptState state;
            // State must match an enum name exactly. Any other spelling, or a missing state,
            // rejects the record.
            if (string.Equals(payload.State, nameof(ReceiptState.Earned), StringComparison.Ordinal)) state = ReceiptState.Earned;
            else if (string.Equals(payload.State, nameof(ReceiptState.Intent), StringComparison.Ordinal)) state = ReceiptState.Intent;
            else return null;
            // State-specific RunId rules: an Earned receipt REQUIRES the
            // lowercase 32-hex RunId; an Intent may carry one only once a run
            // is attached, and then it must be well-formed too.
            if (state == ReceiptState.Earned && !IsWellFormedId(payload.RunId)) return null;
            if (state == ReceiptState.Intent && payload.RunId is not null && !IsWellFormedId(payload.RunId)) return null;
            // A record without createdAtUtc still parses, with default(DateTime). Such an intent
            // is never old enough to plan, and it sorts first.
            return new PendingEtabsSessionReceipt(payload.AccountKey, payload.ProjectId, payload.AttemptKey, payload.RunId, state, payload.CreatedAtUtc, path ?? string.Empty);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// True iff the record is a JSON object that explicitly carries
    /// <c>SchemaVersion == 1</c> (quarantine candidate).
    /// </summary>
    public static bool IsRetiredV1(string json)
    {
        try
        {
            // Malformed JSON throws and is reported as not v1, so it is never moved aside.
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return false;
            // Only a numeric SchemaVersion equal to 1 counts. A string "1" or a number that does
            // not fit an int does not.
            return doc.RootElement.TryGetProperty(nameof(ReceiptPayload.SchemaVersion), out var sv)
                && sv.ValueKind == JsonValueKind.Number
                && sv.TryGetInt32(out var version)
                && version == RetiredSchemaVersion;
        }
        catch
        {
            return false;
        }
    }

    private static bool WriteFile(string fileName, string json)
    {
        try
        {
            var root = Root;
            Directory.CreateDirectory(root);
            var path = Path.Combine(root, fileName);
            // Atomic write-then-move so a concurrent reader never observes a half-written receipt.
            var tmp = path + ".tmp";
            var bytes = Encoding.UTF8.GetBytes(json);
            // FileMode.Create truncates a temp file left by an earlier interrupted write.
            using (var stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes, 0, bytes.Length);
                // The bytes reach the device before the record appears under its final name.
                stream.Flush(flushToDisk: true);
            }
            // Overwrite replaces a record with the same key. An earned receipt and a run-keyed
            // intent share one name, so this is how WriteEarned supersedes that intent.
            File.Move(tmp, path, overwrite: true);
            return true;
        }
        catch
        {
            // Any I/O or access failure returns false, so callers can fail closed instead of
            // proceeding unrecorded.
            return false;
        }
    }

    /// <summary>
    /// Writes the durable PRE-reservation <b>intent</b> row keyed by the attempt. It carries the
    /// project id and NO run id yet. Returns false on invalid input or when the store cannot be
    /// written. The caller must then fail closed rather than take the model uncovered.
    /// </summary>
    public static bool WriteIntent(string accountKey, string projectId, string attemptKey)
        => WriteIntent(accountKey, projectId, attemptKey, DateTime.UtcNow);

    /// <summary>Test-seam overload carrying an explicit createdAtUtc.</summary>
    internal static bool WriteIntent(string accountKey, string projectId, string attemptKey, DateTime createdAtUtc)
    {
        // A blank account or project, or an attempt key that is not 32 lowercase hex, writes
        // nothing.
        if (string.IsNullOrWhiteSpace(accountKey) || string.IsNullOrWhiteSpace(projectId) || !IsWellFormedId(attemptKey))
            return false;
        return WriteFile(
            IntentFileNameFor(accountKey, attemptKey),
            Serialize(ReceiptState.Intent, accountKey, projectId, attemptKey, runId: null, createdAtUtc: createdAtUtc));
    }

    /// <summary>
    /// Once the server RESERVES, this durably ATTACHES the granted <c>RunId</c> to the same
    /// attempt. It writes a run-keyed intent row that keeps the original createdAtUtc, and
    /// deletes the attempt-keyed intent row ONLY after that write succeeds. If an earned receipt
    /// already exists for the run, it supersedes the intent row outright. Returns false on
    /// invalid input or when the attach write cannot be persisted.
    /// </summary>
    public static bool AttachRunId(string accountKey, string projectId, string attemptKey, string runId)
    {
        if (string.IsNullOrWhiteSpace(accountKey)
            || string.IsNullOrWhiteSpace(projectId)
            || !IsWellFormedId(attemptKey)
            || !IsWellFormedId(runId))
        {
            return false;
        }
        var earnedPath = Path.Combine(Root, FileNameFor(accountKey, runId));
        var intentPath = Path.Combine(Root, IntentFileNameFor(accountKey, attemptKey));
        // A run-keyed intent and the earned receipt share one file name, so writing the intent
        // here would overwrite the earned record. Only the attempt-keyed row is dropped.
        if (ReadState(path: earnedPath) == ReceiptState.Earned)
        {
            DeleteIfIntent(intentPath);
            return true;
        }
        // Keep the oldest known start time: the attempt row's time, else a run-keyed intent left
        // by an earlier attach whose attempt row is gone, else now. This keeps the grace clock
        // from restarting.
        var createdAt = ReadCreatedAt(path: intentPath) ?? ReadCreatedAt(path: earnedPath) ?? DateTime.UtcNow;
        var wrote = WriteFile(
            FileNameFor(accountKey, runId),
            Serialize(ReceiptState.Intent, accountKey, projectId, attemptKey, runId, createdAt));
        // On a failed write the attempt row stays, so the intent is still recoverable by its
        // attempt key.
        if (!wrote) return false;
        // Deleting only after the run-keyed row exists means a crash at any point leaves at least
        // one intent row.
        DeleteIfIntent(intentPath);
        return true;
    }

    private static ReceiptState? ReadState(string path) => ReadReceipt(path)?.State;

    private static DateTime? ReadCreatedAt(string path) => ReadReceipt(path)?.CreatedAtUtc;

    /// <summary>
    /// Missing, unreadable or non-v2 files all read as null, so callers treat them as absent.
    /// </summary>
    private static PendingEtabsSessionReceipt? ReadReceipt(string path)
    {
        try
        {
            return File.Exists(path) ? TryParse(File.ReadAllText(path), path) : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>True iff <paramref name="runId"/> is well-formed and an Earned receipt for it
    /// exists on disk.</summary>
    public static bool IsEarnedOnDisk(string accountKey, string runId)
        => IsWellFormedId(runId) && ReadState(Path.Combine(Root, FileNameFor(accountKey, runId))) == ReceiptState.Earned;

    private static void DeleteIfIntent(string path)
    {
        var receipt = ReadReceipt(path);
        // Only intent rows are deleted. An earned, foreign or unparseable file at this path is
        // kept. A delete failure throws to the caller.
        if (receipt is not null && receipt.State == ReceiptState.Intent)
            File.Delete(path);
    }

    /// <summary>
    /// Writes the <b>earned</b> receipt the instant an ETABS model start is granted. A failed
    /// write must abort the run before the model opens. Returns <c>false</c> on invalid input or
    /// any I/O failure so the caller can fail closed.
    /// </summary>
    public static bool WriteEarned(string accountKey, string projectId, string attemptKey, string runId)
    {
        if (string.IsNullOrWhiteSpace(accountKey)
            || string.IsNullOrWhiteSpace(projectId)
            || !IsWellFormedId(attemptKey)
            || !IsWellFormedId(runId))
        {
            return false;
        }
        // The earned record is written first. The intent row is dropped only once the earned
        // record is on disk.
        if (!WriteFile(FileNameFor(accountKey, runId), Serialize(ReceiptState.Earned, accountKey, projectId, attemptKey, runId, DateTime.UtcNow)))
            return false;
        // The earned record supersedes its same-attempt intent row.
        DeleteIfIntent(Path.Combine(Root, IntentFileNameFor(accountKey, attemptKey)));
        return true;
    }

    /// <summary>
    /// Enumerate every pending ETABS receipt (earned and intent), ordered by createdAtUtc and
    /// then path. This does NOT validate tokens or contact the server. The caller owns that
    /// policy. Unparseable, foreign-kind, foreign-state and foreign-schema records are skipped
    /// and left untouched, never deleted. The legacy flat receipt is NOT consulted.
    /// </summary>
    public static IReadOnlyList<PendingEtabsSessionReceipt> ReadAll()
    {
        try
        {
            var root = Root;
            // A missing directory means nothing is pending. It is not created here.
            if (!Directory.Exists(root))
                return Array.Empty<PendingEtabsSessionReceipt>();

            var receipts = new List<PendingEtabsSessionReceipt>();
            foreach (var file in Directory.GetFiles(root, "*.json"))
            {
                string json;
                try
                {
                    json = File.ReadAllText(file);
                }
                catch
                {
                    // A file deleted or locked between listing and reading is skipped for this
                    // pass.
                    continue;
                }
                var parsed = TryParse(json, file);
                if (parsed is not null)
                    receipts.Add(parsed);
            }
            // Ordinal path order breaks ties, so equal timestamps always resolve in the same
            // order.
            return receipts
                .OrderBy(r => r.CreatedAtUtc)
                .ThenBy(r => r.Path, StringComparer.Ordinal)
                .ToList();
        }
        catch
        {
            // Any enumeration failure reports nothing pending rather than throwing.
            return Array.Empty<PendingEtabsSessionReceipt>();
        }
    }

    /// <summary>
    /// True iff any pending receipt of EITHER kind exists, or the legacy flat receipt does.
    /// </summary>
    public static bool HasAnyPending()
        => ReadAll().Count > 0 || File.Exists(LegacyReceiptPath);

    /// <summary>
    /// Delete the receipt for the <i>specific</i> <c>RunId</c> AND/OR the intent row for the
    /// matching <c>AttemptKey</c>, both from the record being cleared — never a shared "current"
    /// id. Missing files are ignored.
    /// </summary>
    public static void Clear(string? accountKey, string? runId, string? attemptKey = null)
    {
        // Nothing is deleted unless at least one id is well-formed. A null account key hashes as
        // the empty string.
        if (!IsWellFormedId(runId) && !IsWellFormedId(attemptKey))
            return;
        try
        {
            // This deletes the run-keyed file whatever its state, earned included, unlike
            // ClearIntent.
            if (IsWellFormedId(runId))
                DeleteIfExists(Path.Combine(Root, FileNameFor(accountKey ?? string.Empty, runId!)));
            if (IsWellFormedId(attemptKey))
                DeleteIfExists(Path.Combine(Root, IntentFileNameFor(accountKey ?? string.Empty, attemptKey!)));
        }
        catch
        {
            // Best-effort cleanup of processed receipts.
        }
    }

    /// <summary>Remove the receipt's own file and its attempt-keyed intent row (the latter only
    /// if it is an intent). Missing files are ignored.</summary>
    public static void Clear(PendingEtabsSessionReceipt receipt)
    {
        try
        {
            // A receipt parsed without a path has an empty Path, and only its attempt row is
            // considered.
            if (!string.IsNullOrEmpty(receipt.Path))
                DeleteIfExists(receipt.Path);
            DeleteIfIntent(Path.Combine(Root, IntentFileNameFor(receipt.AccountKey, receipt.AttemptKey)));
        }
        catch
        {
            // Best-effort cleanup of processed receipts.
        }
    }

    /// <summary>
    /// Clear both the run-keyed file for <paramref name="runId"/> (only if it is an
    /// intent) and the attempt-keyed intent row, each keyed from the passed identity.
    /// </summary>
    public static void ClearIntent(string accountKey, string runId, string attemptKey)
    {
        try
        {
            // The run-keyed file may hold either state. Only an intent is removed, so an earned
            // receipt stays for finalize.
            var earnedPath = Path.Combine(Root, FileNameFor(accountKey, runId));
            if (File.Exists(earnedPath))
            {
                var r = TryParse(File.ReadAllText(earnedPath), earnedPath);
                if (r is not null && r.State == ReceiptState.Intent)
                    File.Delete(earnedPath);
            }
            DeleteIfIntent(Path.Combine(Root, IntentFileNameFor(accountKey, attemptKey)));
        }
        catch
        {
            // Best-effort cleanup of processed receipts.
        }
    }

    /// <summary>Clear the receipt's own file and its attempt-keyed row, each only if it is an
    /// intent.</summary>
    public static void ClearIntent(PendingEtabsSessionReceipt receipt)
    {
        try
        {
            if (!string.IsNullOrEmpty(receipt.Path))
                DeleteIfIntent(receipt.Path);
            DeleteIfIntent(Path.Combine(Root, IntentFileNameFor(receipt.AccountKey, receipt.AttemptKey)));
        }
        catch
        {
            // Best-effort cleanup of processed receipts.
        }
    }

    /// <summary>Delete only the attempt-keyed intent row, leaving any run-keyed record
    /// untouched.</summary>
    public static void ClearAttemptIntent(string accountKey, string attemptKey)
    {
        try
        {
            if (IsWellFormedId(attemptKey))
                DeleteIfIntent(Path.Combine(Root, IntentFileNameFor(accountKey, attemptKey)));
        }
        catch
        {
            // Best-effort cleanup of processed receipts.
        }
    }

    private static void DeleteIfExists(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    private static bool MoveAside(string path, string suffix)
    {
        try
        {
            if (!File.Exists(path)) return false;
            // File.Move without overwrite throws on an existing target. A collision therefore
            // appends a 17-digit UTC timestamp and six hex characters from a new Guid.
            var target = path + suffix;
            if (File.Exists(target))
                target = path + suffix + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "." +
                         Guid.NewGuid().ToString("N")[..6];
            // A race that still collides throws and returns false, and the source stays in place.
            File.Move(path, target);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// v1 safety valve: move every schema-v1 record in the pending directory aside under
    /// <see cref="RetiredV1Suffix"/>, so no v1 remnant remains a live v2 target and v1 content is
    /// NEVER deleted or overwritten. Other records are left untouched. Returns the number
    /// quarantined.
    /// </summary>
    public static int QuarantineRetiredV1Receipts()
    {
        try
        {
            var root = Root;
            if (!Directory.Exists(root)) return 0;
            var count = 0;
            foreach (var file in Directory.GetFiles(root, "*.json"))
            {
                string json;
                try { json = File.ReadAllText(file); }
                catch { continue; }
                // Only explicit v1 files move. v2, foreign and unparseable files stay.
                if (!IsRetiredV1(json)) continue;
                if (MoveAside(file, RetiredV1Suffix)) count++;
            }
            return count;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Move a terminal ETABS receipt aside under a distinct never-deleted suffix, so it is
    /// neither mis-credited nor silently lost. The suffix is built from the ASCII letters and
    /// digits of the caller's reason. An empty result collapses to <c>terminal</c>.
    /// Returns true iff the file was moved.
    /// </summary>
    public static bool Quarantine(PendingEtabsSessionReceipt receipt, string reason)
    {
        // Only ASCII letters and digits survive. For example, reason "Not Found!" gives
        // ".quarantined-NotFound", and a null or all-symbol reason gives ".quarantined-terminal".
        var safe = new string((reason ?? "terminal").Where(char.IsAsciiLetterOrDigit).ToArray());
        // An empty Path fails the existence check, so nothing moves and false is returned.
        return MoveAside(receipt.Path, ".quarantined-" + (safe.Length > 0 ? safe : "terminal"));
    }

    /// <summary>
    /// LEGACY v1 ONLY: rename the legacy loose v1 <c>pending-fullsession.json</c> aside to a
    /// distinct <c>.retired</c> name so it cannot be overwritten or targeted by the v2
    /// reconciler. Performs NO finalize/release. Returns true iff a legacy file existed and was
    /// moved.
    /// </summary>
    public static bool QuarantineLegacyReceipt()
    {
        try
        {
            var legacy = LegacyReceiptPath;
            if (!File.Exists(legacy)) return false;
            var retired = legacy + ".retired";
            // A collision appends a 17-digit UTC timestamp. If that name exists too, the move
            // throws and false is returned.
            if (File.Exists(retired))
                retired = legacy + ".retired." + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
            // Move (rename) rather than delete or overwrite: v1 never deletes.
            File.Move(legacy, retired);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Length-prefixes a value so the hashed parts stay unambiguous.
    internal static string LengthPrefixed(string value)
    {
        // Null and empty both become "0:". For example, "abc" gives "3:abc".
        var cleaned = value ?? string.Empty;
        return cleaned.Length + ":" + cleaned;
    }

    // Exact v2 on-disk schema. The string fields are nullable so a record that
    // omits any of them deserializes cleanly and is rejected by TryParse.
    // RunId is null on an intent row until a run is attached.
    private sealed class ReceiptPayload
    {
        /// <summary>
        /// Non-nullable, so a missing SchemaVersion reads as 0 and is rejected. A missing
        /// CreatedAtUtc reads as default(DateTime).
        /// </summary>
        public int SchemaVersion { get; set; }
        public string? State { get; set; }
        public string? AccountKey { get; set; }
        public string? Kind { get; set; }
        public string? AttemptKey { get; set; }
        public string? ProjectId { get; set; }
        public string? RunId { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }
}

/// <summary>Durable record shape, discriminated by <see cref="State"/> and NOT by file
/// location. An <see cref="ReceiptState.Intent"/> row carries a <c>null</c>
/// <see cref="RunId"/> until the reserved run id is attached. An
/// <see cref="ReceiptState.Earned"/> row carries the lowercase 32-hex RunId.</summary>
public sealed class PendingEtabsSessionReceipt
{
    public PendingEtabsSessionReceipt(string accountKey, string projectId, string attemptKey, string? runId, ReceiptState state, DateTime createdAtUtc, string path)
    {
        AccountKey = accountKey;
        ProjectId = projectId;
        AttemptKey = attemptKey;
        RunId = runId;
        State = state;
        CreatedAtUtc = createdAtUtc;
        Path = path;
    }

    public string AccountKey { get; }

    /// <summary>Durable project identity; always present.</summary>
    public string ProjectId { get; }

    /// <summary>Attempt idempotency key (32 lowercase hex), always present.</summary>
    public string AttemptKey { get; }

    /// <summary>Server-granted run id; <c>null</c> only on an intent row whose run has not
    /// been attached yet.</summary>
    public string? RunId { get; }

    public ReceiptState State { get; }

    public DateTime CreatedAtUtc { get; }

    public string Path { get; }

    /// <summary>True iff this is an intent with a known creation time, and more than
    /// <see cref="EtabsSessionReceiptStore.IntentReleaseGraceMinutes"/> minutes have passed
    /// since then. Both times are compared as UTC.</summary>
    public bool IsIntentOlderThanGrace(DateTime nowUtc)
    {
        // An intent with a default creation time never becomes eligible, so it is never planned
        // for replay or release.
        if (State != ReceiptState.Intent || CreatedAtUtc == default) return false;
        // An Unspecified kind is taken as already UTC rather than converted as local time.
        var createdUtc = CreatedAtUtc.Kind != DateTimeKind.Local
            ? DateTime.SpecifyKind(CreatedAtUtc, DateTimeKind.Utc)
            : CreatedAtUtc.ToUniversalTime();
        var nowAsUtc = nowUtc.Kind == DateTimeKind.Local
            ? nowUtc.ToUniversalTime()
            : DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        // A creation time in the future, for example from clock skew, is never eligible.
        if (createdUtc > nowAsUtc) return false;
        // The comparison is strictly greater: an intent created at 10:00 is still inside the grace
        // at 12:30 and becomes eligible just after.
        return (nowAsUtc - createdUtc) > TimeSpan.FromMinutes(EtabsSessionReceiptStore.IntentReleaseGraceMinutes);
    }

    // The receipt belongs to the caller only when the account keys match exactly;
    // a blank caller key never matches.
    public bool BelongsTo(string currentAccountKey)
        => !string.IsNullOrWhiteSpace(currentAccountKey)
           && string.Equals(AccountKey, currentAccountKey, StringComparison.Ordinal);
}

/// <summary>
/// Receipt-driven crash-recovery pass for ETABS usage sessions.
///
/// <para><b>Driven by the RECEIPT only.</b> With zero pending receipts and no legacy loose
/// file, the pass does nothing. Otherwise it confirms the account with the server,
/// quarantines the legacy file and clears shadowed intents. It then resolves the planned
/// receipts.</para>
///
/// <para><b>Bounded:</b> a pass resolves at most
/// <see cref="EtabsSessionReceiptStore.MaxReceiptsPerPass"/> (= 5) receipts, chosen in
/// deterministic ascending <c>(createdAtUtc, then filename)</c> order. It stops at the first
/// receipt whose outcome is unknown. The rest remain pending for a later pass.</para>
/// </summary>
public static class EtabsSessionReconciler
{
    /// <summary>Reconcile plan: the current account's receipts, bounded and deterministically
    /// ordered. It keeps every Earned receipt and each intent older than the grace
    /// (<see cref="PendingEtabsSessionReceipt.IsIntentOlderThanGrace"/>) that is not shadowed by
    /// an Earned receipt.</summary>
    public static IReadOnlyList<PendingEtabsSessionReceipt> Plan(IReadOnlyList<PendingEtabsSessionReceipt> receipts, string currentAccountKey, int maxPerPass)
        => Plan(receipts, currentAccountKey, maxPerPass, DateTime.UtcNow);

    /// <summary>
    /// Test-seam overload with an explicit clock.
    /// </summary>
    public static IReadOnlyList<PendingEtabsSessionReceipt> Plan(IReadOnlyList<PendingEtabsSessionReceipt> receipts, string currentAccountKey, int maxPerPass, DateTime nowUtc)
    {
        // Shadowing is computed over all receipts before filtering, so it sees every Earned record
        // of the account.
        var shadowedIntents = ShadowedIntents(receipts, currentAccountKey);
        // Earned receipts are planned at any age. Intents are planned only after the grace, and
        // never when shadowed. Other accounts' receipts are ignored.
        return receipts
            .Where(r => r.BelongsTo(currentAccountKey))
            .Where(r => r.State == ReceiptState.Earned
                        || (r.IsIntentOlderThanGrace(nowUtc) && !shadowedIntents.Contains(r)))
            .OrderBy(r => r.CreatedAtUtc)
            .ThenBy(r => r.Path, StringComparer.Ordinal)
            .Take(Math.Max(0, maxPerPass))
            .ToList();
    }

    /// <summary>
    /// Intents of the current account shadowed by one of its Earned receipts: one with the
    /// same run id or the same attempt key. Without this the same run would be planned
    /// independently and double-settled. Computed from the Earned records on disk only.
    /// </summary>
    internal static IReadOnlyList<PendingEtabsSessionReceipt> ShadowedIntents(IReadOnlyList<PendingEtabsSessionReceipt> receipts, string currentAccountKey)
    {
        // Only the current account's Earned records shadow, so another account's earned run never
        // hides this account's intent.
        var earned = receipts
            .Where(r => r.State == ReceiptState.Earned && r.BelongsTo(currentAccountKey))
            .ToList();
        var runs = new HashSet<string>(earned.Where(r => r.RunId is not null).Select(r => r.RunId!), StringComparer.Ordinal);
        var attempts = new HashSet<string>(earned.Select(r => r.AttemptKey), StringComparer.Ordinal);
        return receipts
            .Where(r => r.State == ReceiptState.Intent
                        && r.BelongsTo(currentAccountKey)
                        && ((r.RunId is not null && runs.Contains(r.RunId)) || attempts.Contains(r.AttemptKey)))
            .ToList();
    }

    public static Task RunAsync(string token)
        => RunAsync(token, () => new DorleVan.Builder.Services.Licensing.BuilderLicenseClient(DorleVan.Builder.Services.ServerAuth.ServerConfigService.Load(), token));

    /// <summary>Test-seam overload: inject a client factory (stub HTTP). Production uses
    /// <see cref="RunAsync(string)"/>.</summary>
    internal static Task RunAsync(string token, Func<DorleVan.Builder.Services.Licensing.BuilderLicenseClient> licenseClientFactory)
        => RunAsync(token, licenseClientFactory, null);

    internal static async Task RunAsync(string token, Func<DorleVan.Builder.Services.Licensing.BuilderLicenseClient> licenseClientFactory, DateTime? nowUtcOverride)
    {
        try
        {
            var nowUtc = nowUtcOverride ?? DateTime.UtcNow;
            // Without a token nothing is touched, not even the v1 quarantine.
            if (string.IsNullOrWhiteSpace(token)) return;

            // This runs before the server check, so v1 files move aside even on passes that never
            // contact the server.
            EtabsSessionReceiptStore.QuarantineRetiredV1Receipts();
            var pending = EtabsSessionReceiptStore.ReadAll();
            var hasLegacy = File.Exists(EtabsSessionReceiptStore.LegacyReceiptPath);
            // Bounded cost: with nothing recoverable and no legacy file, do NOT
            // call the server at all.
            if (pending.Count == 0 && !hasLegacy) return;
            // When only intents inside the grace exist, none can be planned, so the server call is
            // skipped.
            if (!hasLegacy && pending.All(r => r.State == ReceiptState.Intent && !r.IsIntentOlderThanGrace(nowUtc)))
                return;
            var client = licenseClientFactory();
            var account = await client.GetSessionBalancesAsync();
            // An unverifiable account means the receipts on disk are NEVER treated
            // as permission to spend.
            var accountKey = account.Body?.AccountKey;
            // Returning here leaves the legacy file and shadowed intents untouched until an
            // account is confirmed.
            if (string.IsNullOrWhiteSpace(accountKey)) return;

            if (hasLegacy)
                EtabsSessionReceiptStore.QuarantineLegacyReceipt();

            // A shadowed intent self-clears and is never replayed.
            foreach (var intent in ShadowedIntents(pending, accountKey))
                EtabsSessionReceiptStore.ClearIntent(intent);

            // The plan uses the snapshot read above. Shadowed intents just cleared are excluded by
            // Plan anyway.
            var receipts = Plan(pending, accountKey, EtabsSessionReceiptStore.MaxReceiptsPerPass, nowUtc);
            foreach (var receipt in receipts)
            {
                bool settled;
                if (receipt.State == ReceiptState.Earned)
                {
                    settled = await FinalizeEarnedAsync(client, receipt);
                }
                else if (receipt.RunId is not null)
                {
                    // An already-attached run releases exactly that run.
                    settled = await ReleaseIntentAsync(client, receipt, receipt.RunId);
                }
                else
                {
                    // With no run id the release target is unknown, so the reserve is replayed
                    // first to learn it.
                    settled = await ReplayThenReleaseAsync(client, receipt);
                }
                // A file whose outcome is unknown is retained and retried on a later pass.
                if (!settled) return;
            }
        }
        catch
        {
            // Best-effort.
        }
    }

    private static async Task<bool> FinalizeEarnedAsync(DorleVan.Builder.Services.Licensing.BuilderLicenseClient licenseClient, PendingEtabsSessionReceipt receipt)
    {
        // Only a confirmed or terminal classification can ever empty the file.
        var call = await licenseClient.FinalizeEtabsSessionAsync(receipt.RunId!, receipt.ProjectId);
        // No body is an unknown outcome. Returning false stops the pass and keeps the file.
        if (call.Body is null) return false;
        switch (ProtectedActionRunner.ClassifyFinalizeBody(call.Body))
        {
            case ProtectedActionRunner.FinalizeDecision.Confirmed:
                EtabsSessionReceiptStore.Clear(receipt);
                break;
            case ProtectedActionRunner.FinalizeDecision.Terminal:
                // Quarantined under a distinct name, never purged.
                EtabsSessionReceiptStore.Quarantine(receipt, call.Body.Status.ToString());
                break;
        }
        // Any other classification keeps the file but counts as settled, so the pass moves on to
        // the next receipt.
        return true;
    }

    private static async Task<bool> ReleaseIntentAsync(DorleVan.Builder.Services.Licensing.BuilderLicenseClient licenseClient, PendingEtabsSessionReceipt receipt, string runId)
    {
        // An earned receipt for this run is finalized through its own file, so the run is not
        // released here.
        if (EtabsSessionReceiptStore.IsEarnedOnDisk(receipt.AccountKey, runId)) return true;
        var call = await licenseClient.ReleaseEtabsSessionAsync(runId, receipt.ProjectId);
        // No body means an unknown outcome. The intent stays and the pass stops.
        if (call.Body is null) return false;
        // A refused release keeps the intent for a later pass without stopping this one.
        if (call.Body.Success) EtabsSessionReceiptStore.ClearIntent(receipt);
        return true;
    }

    private static async Task<bool> ReplayThenReleaseAsync(DorleVan.Builder.Services.Licensing.BuilderLicenseClient licenseClient, PendingEtabsSessionReceipt receipt)
    {
        // Same attempt key => the server returns the ORIGINAL decision for this attempt.
        var call = await licenseClient.ReserveEtabsSessionAsync(receipt.ProjectId, receipt.AttemptKey);
        if (call.Body is null)
        {
            // Only a CONFIRMED-no-hold failure may clear the intent:
            // transport/parse/5xx leaves the intent retryable.
            if (ProtectedActionRunner.NoHoldPossible(call.Result))
            {
                EtabsSessionReceiptStore.ClearIntent(receipt);
                return true;
            }
            return false;
        }
        var reserved = call.Body;
        if (reserved.Allowed && reserved.Status == UsageSessionReserveStatus.Reserved)
        {
            // A reserved answer without a well-formed run id cannot be released. The intent stays
            // and the pass continues.
            if (!EtabsSessionReceiptStore.IsWellFormedId(reserved.RunId)) return true;
            // The run already earned, so only the intent rows go. The earned receipt is finalized
            // separately.
            if (EtabsSessionReceiptStore.IsEarnedOnDisk(receipt.AccountKey, reserved.RunId!))
            {
                EtabsSessionReceiptStore.ClearIntent(receipt);
                return true;
            }
            // Attach durably BEFORE releasing, so a crash between attach and
            // release is picked up again by the run-keyed intent.
            EtabsSessionReceiptStore.AttachRunId(receipt.AccountKey, receipt.ProjectId, receipt.AttemptKey, reserved.RunId!);
            // Built in memory and pointing at the run-keyed file. After release, ClearIntent
            // removes that file and the attempt row even if AttachRunId failed.
            var attached = new PendingEtabsSessionReceipt(
                receipt.AccountKey,
                receipt.ProjectId,
                receipt.AttemptKey,
                reserved.RunId,
                ReceiptState.Intent,
                receipt.CreatedAtUtc,
                System.IO.Path.Combine(EtabsSessionReceiptStore.Root, EtabsSessionReceiptStore.FileNameFor(receipt.AccountKey, reserved.RunId!)));
            var released = await ReleaseIntentAsync(licenseClient, attached, reserved.RunId!);
            return released;
        }
        // A denied reserve with one of these statuses drops the intent without any release call.
        if (!reserved.Allowed
            && reserved.Status is UsageSessionReserveStatus.TooManyUnfinishedOperations
                or UsageSessionReserveStatus.InsufficientBalance
                or UsageSessionReserveStatus.InvalidRequest
                or UsageSessionReserveStatus.EmailNotConfirmed)
        {
            EtabsSessionReceiptStore.ClearIntent(receipt);
        }
        // Any other outcome keeps the intent for a later pass.
        return true;
    }
}
