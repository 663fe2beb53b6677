/*
 * Fetches the current project package from DorleVan Builder over a local named pipe and accepts it
 * only after a chain of checks. ExchangeAsync does the single round trip: it connects, writes one
 * request line, reads one reply line, and turns each caught transport or parse fault into a
 * ConnectionFailed event and a null reply. FetchAcceptedPackageAsync then checks that reply in a
 * fixed order: success, protocol version, seal fields, hash, parse, and last the server grant
 * through ValidateGrantAsync. RequestImportAsync hands an accepted package to DrawPackage, while
 * TestAndConnectAsync only reports Builder's counts. Both static delegates are shared by every
 * instance and must be set before anything can be drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DorleVan.Services
{
    /// <summary>
    /// Revit's side of the DorleVan Builder bridge: the client of Builder's named pipe
    /// "DorleVan.BuilderBridge". One connection carries one request line and one reply line of
    /// UTF-8 JSON (camelCase). A package is drawn only when its envelope is sealed for this
    /// add-in, its hash matches, and the DorleVan server confirms the grant that sealed it.
    /// </summary>
    public sealed class BuilderBridgeController
    {
        /// <summary>
        /// Both ends of the pipe must use this exact name; the client looks for it on the local
        /// machine only (server ".").
        /// </summary>
        public const string PipeName = "DorleVan.BuilderBridge";
        /// <summary>
        /// Compared with the reply's BridgeProtocolVersion. A reply that omits that field
        /// deserializes it as 0, so it is refused as protocol 0.
        /// </summary>
        private const int ProtocolVersion = 1;
        /// <summary>
        /// These four strings must each equal the matching reply field exactly (ordinal,
        /// case-sensitive), or the package is refused as not sealed for this add-in.
        /// </summary>
        private const string SecurityMode = "ServerGrant";
        private const string SourceApp = "DorleVan.Builder";
        /// <summary>
        /// TargetApp is also sent as the request's Source, so the add-in names itself with the same
        /// value the envelope must name as its target.
        /// </summary>
        private const string TargetApp = "DorleVan.Core";
        private const string FeatureKey = "builder.core.bridge";

        /// <summary>Builder answers within 87 s; the whole run has 90 s, the connect 3 s.</summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// One token from this budget bounds the connect and the wait for the reply line.
        /// ConnectTimeout is passed to ConnectAsync separately and ends in a TimeoutException
        /// instead.
        /// </summary>
        private static readonly TimeSpan Budget = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Used for both directions: C# names go on the wire in camelCase (RequestId as
        /// "requestId") and map back onto Reply. Formatting.None keeps each message on one line,
        /// which the line-based exchange depends on.
        /// </summary>
        private static readonly JsonSerializerSettings WireSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.None
        };

        /// <summary>
        /// Each event is raised through ?.Invoke, so having no subscriber is allowed.
        /// ConnectionFailed covers transport faults, ImportFailed a refused package, and
        /// ImportReleased a package the server grant did not allow.
        /// </summary>
        public event Action<string> StatusMessage;
        public event Action<string> ConnectionFailed;
        public event Action<string> ImportFailed;
        public event Action<BuilderImportReport> ImportCompleted;
        public event Action<BuilderImportReport> ImportReleased;
        public event Action BridgeWaitStarted;
        public event Action BridgeWaitEnded;
        public event Action VersionRefused;

        /// <summary>
        /// The DorleVan server's check of a package's bridge grant, made within the signed-in
        /// protected session; the add-in's start sets it. While none is set, every package is
        /// released undrawn.
        /// </summary>
        public static Func<ValidateBridgeGrantRequest, Task<ValidateBridgeGrantResponse>> ValidateGrantAsync { get; set; }

        /// <summary>Writes an accepted package into the open Revit document; the add-in's start sets it.</summary>
        public static Func<BuilderImportData, BuilderImportReport> DrawPackage { get; set; }

        /// <summary>
        /// On success ErrorMessage keeps the empty string it starts with.
        /// </summary>
        public sealed class ImportResult
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; } = string.Empty;
        }

        /// <summary>Asks Builder for its current project and reports what it holds, drawing nothing.</summary>
        public async Task TestAndConnectAsync()
        {
            // ExchangeAsync has already raised ConnectionFailed for a null reply, so nothing more
            // is reported here.
            Reply reply = await ExchangeAsync();
            if (reply == null) return;
            if (!reply.Success)
            {
                // Builder's own error list is joined with "; "; a missing list gives an empty
                // message.
                ConnectionFailed?.Invoke(string.Join("; ", reply.Errors ?? new List<string>()));
                return;
            }
            // Missing counts show as zeros, and the grid figure adds Grids and UserGrids, so 4 and
            // 2 show as 6 grids. No version, seal or hash check is made here, because nothing is
            // drawn.
            Counts c = reply.Counts ?? new Counts();
            StatusMessage?.Invoke(
                $"Connected to DorleVan Builder {reply.BuilderVersion}: project \"{reply.ProjectName}\" " +
                $"({c.Levels} levels, {c.Grids + c.UserGrids} grids, {c.Columns} columns, {c.Beams} beams, " +
                $"{c.Walls} walls, {c.Slabs} slabs, {c.Foundations} foundations).");
        }

        /// <summary>Fetches Builder's current project and, once the package is accepted, draws it.</summary>
        public async Task<ImportResult> RequestImportAsync()
        {
            // Exactly one side of the tuple comes back set: data with warnings, or a failure
            // already reported through its event.
            var (data, warnings, failure) = await FetchAcceptedPackageAsync();
            if (failure != null)
                return failure;

            // Checked only after the package is accepted; this failure goes through Fail and
            // raises no event.
            if (DrawPackage == null)
                return Fail("No Revit document is open to draw the Builder project in.");
            BuilderImportReport report = DrawPackage(data);
            // Builder's warnings are put first, ahead of any the drawing added to its own report.
            report.Warnings.InsertRange(0, warnings);
            ImportCompleted?.Invoke(report);
            return new ImportResult { Success = true };
        }

        /// <summary>
        /// Fetches Builder's current project and accepts its package: the data and Builder's
        /// warnings, or the failure (reported through ImportFailed or ImportReleased) and no data.
        /// </summary>
        public async Task<(BuilderImportData Data, List<string> Warnings, ImportResult Failure)> FetchAcceptedPackageAsync()
        {
            // Fail, not Refuse: ExchangeAsync has already raised ConnectionFailed, so ImportFailed
            // is not raised as well.
            Reply reply = await ExchangeAsync();
            if (reply == null)
                return (null, null, Fail("DorleVan Builder could not be reached."));

            if (!reply.Success)
                return (null, null, Refuse(string.Join("; ", reply.Errors ?? new List<string>())));

            // An envelope of another protocol version is refused before anything in it is read.
            if (reply.BridgeProtocolVersion != ProtocolVersion)
            {
                VersionRefused?.Invoke();
                return (null, null, Refuse($"DorleVan Builder speaks bridge protocol {reply.BridgeProtocolVersion}; this add-in needs {ProtocolVersion}. Install matching versions."));
            }

            // Every seal field must match and a grant token must be present; a missing token is
            // refused before any hashing.
            if (reply.BridgeSecurityMode != SecurityMode || reply.SourceApp != SourceApp
                || reply.TargetApp != TargetApp || reply.FeatureKey != FeatureKey
                || string.IsNullOrEmpty(reply.BridgeGrantToken))
                return (null, null, Refuse("The package from DorleVan Builder is not sealed for this add-in."));

            // The hash is taken over the UTF-8 bytes of the package JSON as received and must
            // match as lowercase hex, because Sha256Hex writes lowercase and the comparison is
            // ordinal. A missing package is hashed as the empty string.
            if (!string.Equals(Sha256Hex(reply.ProjectPackageJson ?? string.Empty), reply.PackageHashSha256, StringComparison.Ordinal))
                return (null, null, Refuse("The package from DorleVan Builder does not match its seal."));

            BuilderImportData data;
            try
            {
                // Parsing follows the hash check, so only content that matches its seal is read;
                // any reader exception becomes a refusal carrying its message.
                data = new BuilderImportReader().ReadJson(reply.ProjectPackageJson);
            }
            catch (Exception ex)
            {
                return (null, null, Refuse("The package from DorleVan Builder could not be read: " + ex.Message));
            }

            // The grant is checked with the server last, so it is spent only on a sound package.
            ValidateBridgeGrantResponse grant = null;
            // With no validator set, grant stays null and the package is released below with the
            // sign-in message.
            if (ValidateGrantAsync != null)
            {
                grant = await ValidateGrantAsync(new ValidateBridgeGrantRequest
                {
                    GrantToken = reply.BridgeGrantToken,
                    PackageHashSha256 = reply.PackageHashSha256,
                    FeatureKey = reply.FeatureKey,
                    ServerNonce = reply.BridgeNonce ?? string.Empty
                });
            }
            if (grant == null || !grant.Allowed)
            {
                // No grant asks the user to sign in; a refusal shows the server's message, or its
                // ReasonCode name when the message is empty.
                string reason = grant == null
                    ? "Sign in to DorleVan to draw a Builder project in Revit."
                    : (string.IsNullOrEmpty(grant.Message) ? grant.ReasonCode.ToString() : grant.Message);
                // A refused grant is a release, not a failure: ImportReleased gets a report with
                // the reason and Builder's warnings, and ImportFailed is not raised.
                var released = new BuilderImportReport();
                released.Errors.Add(reason);
                released.Warnings.AddRange(reply.Warnings ?? new List<string>());
                ImportReleased?.Invoke(released);
                return (null, null, new ImportResult { Success = false, ErrorMessage = reason });
            }

            // Builder sending no warnings gives an empty list, never null, alongside the data.
            return (data, reply.Warnings ?? new List<string>(), null);
        }

        /// <summary>
        /// Raises ImportFailed with the message, then returns it as the failed result.
        /// </summary>
        private ImportResult Refuse(string error)
        {
            ImportFailed?.Invoke(error);
            return new ImportResult { Success = false, ErrorMessage = error };
        }

        /// <summary>
        /// Raises no event; used where the fault was already reported, or where no event applies.
        /// </summary>
        private static ImportResult Fail(string error)
        {
            return new ImportResult { Success = false, ErrorMessage = error };
        }

        /// <summary>
        /// One request and its reply. A connect or read failure is reported through
        /// ConnectionFailed and gives null.
        /// </summary>
        private async Task<Reply> ExchangeAsync()
        {
            // Each call builds a fresh request with a new 32-digit hex id ("N" format has no
            // hyphens), which the reply is expected to echo.
            var request = new Request
            {
                RequestId = Guid.NewGuid().ToString("N"),
                RequestType = "GetCurrentProjectPackage",
                SchemaVersion = "1",
                Source = TargetApp,
                CreatedUtc = DateTime.UtcNow
            };
            // UTF-8 without a byte-order mark, so the request line starts with the JSON itself.
            var encoding = new UTF8Encoding(false);
            // Set only once the request is sent, so BridgeWaitEnded in the finally block pairs
            // with exactly one BridgeWaitStarted.
            bool waiting = false;
            try
            {
                // CurrentUserOnly limits the connection to a pipe server running under the same
                // user account; Asynchronous lets ConnectAsync and the read proceed without
                // blocking a thread.
                using (var cts = new CancellationTokenSource(Budget))
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut,
                           PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                {
                    await pipe.ConnectAsync((int)ConnectTimeout.TotalMilliseconds, cts.Token);
                    StatusMessage?.Invoke("Connected to DorleVan Builder; requesting the current project.");

                    // leaveOpen keeps the pipe usable for the reply; AutoFlush is off so the whole
                    // line goes out with the single FlushAsync.
                    var writer = new StreamWriter(pipe, encoding, 4096, leaveOpen: true) { AutoFlush = false };
                    await writer.WriteLineAsync(JsonConvert.SerializeObject(request, WireSettings));
                    await writer.FlushAsync();

                    // Builder may be waiting on its own server calls; the window shows that wait.
                    waiting = true;
                    BridgeWaitStarted?.Invoke();
                    string line;
                    // ReadLineAsync takes no token here, so WaitAsync is what lets the 90 s budget
                    // end the wait with an OperationCanceledException.
                    using (var reader = new StreamReader(pipe, encoding, false, 4096, leaveOpen: true))
                        line = await reader.ReadLineAsync().WaitAsync(cts.Token);

                    // An empty or blank line means Builder closed the pipe or sent nothing.
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        ConnectionFailed?.Invoke("DorleVan Builder closed the connection without a reply.");
                        return null;
                    }
                    Reply reply = JsonConvert.DeserializeObject<Reply>(line, WireSettings);
                    // Grouped as reply == null || (ids differ && reply id not empty): a reply
                    // carrying another id is rejected, while one with no id is taken as this
                    // request's answer.
                    if (reply == null || reply.RequestId != request.RequestId && !string.IsNullOrEmpty(reply.RequestId))
                    {
                        ConnectionFailed?.Invoke("DorleVan Builder answered another request.");
                        return null;
                    }
                    return reply;
                }
            }
            catch (TimeoutException)
            {
                // Raised by ConnectAsync when no pipe server accepts within ConnectTimeout.
                ConnectionFailed?.Invoke("DorleVan Builder is not running, or no project is open in it.");
                return null;
            }
            catch (OperationCanceledException)
            {
                // The budget expired during the connect or while waiting for the reply line.
                ConnectionFailed?.Invoke("DorleVan Builder did not answer in time.");
                return null;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                // Only I/O, JSON and access faults become ConnectionFailed with their own message;
                // any other exception leaves the method.
                ConnectionFailed?.Invoke(ex.Message);
                return null;
            }
            finally
            {
                // Runs on every exit once the wait began, whether the reply was good, rejected or
                // never came.
                if (waiting) BridgeWaitEnded?.Invoke();
            }
        }

        /// <summary>
        /// A SHA-256 hash is 32 bytes, so the result is 64 lowercase hex characters; a byte 0xAB is
        /// appended as "ab".
        /// </summary>
        private static string Sha256Hex(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Serialized with WireSettings as one camelCase JSON line; RequestType asks Builder for
        /// its current project package.
        /// </summary>
        private sealed class Request
        {
            public string RequestId { get; set; }
            public string RequestType { get; set; }
            public string SchemaVersion { get; set; }
            public string Source { get; set; }
            public DateTime CreatedUtc { get; set; }
        }

        /// <summary>
        /// Read only by TestAndConnectAsync for its status line.
        /// </summary>
        private sealed class Counts
        {
            public int Levels { get; set; }
            public int Grids { get; set; }
            public int UserGrids { get; set; }
            public int Columns { get; set; }
            public int Beams { get; set; }
            public int Walls { get; set; }
            public int Slabs { get; set; }
            public int Foundations { get; set; }
        }

        /// <summary>
        /// Missing fields keep their defaults: null strings and lists, false Success and protocol
        /// 0, which the checks above treat as a refusal or as an empty list.
        /// </summary>
        private sealed class Reply
        {
            public string RequestId { get; set; }
            public bool Success { get; set; }
            public string BuilderVersion { get; set; }
            public string ProjectName { get; set; }
            public string ProjectPackageJson { get; set; }
            public Counts Counts { get; set; }
            public List<string> Warnings { get; set; }
            public List<string> Errors { get; set; }
            public int BridgeProtocolVersion { get; set; }
            public string BridgeSecurityMode { get; set; }
            public string SourceApp { get; set; }
            public string TargetApp { get; set; }
            public string FeatureKey { get; set; }
            public string PackageHashSha256 { get; set; }
            public string BridgeGrantToken { get; set; }
            public string BridgeNonce { get; set; }
        }
    }
}
