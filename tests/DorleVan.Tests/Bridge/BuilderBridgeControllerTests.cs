/*
 * Plays Builder's side of the named-pipe bridge so BuilderBridgeController can be tested from the
 * Revit side. ServeOnceAsync opens a pipe server, starts the controller's call, reads its single
 * request line and writes one reply line made from that request. Sealed builds the reply envelope
 * around a real export package and its SHA-256 seal. The grant check and the drawing step are
 * static delegates on the controller, replaced here, so no server is called and nothing is drawn.
 * The tests then check what reached those hooks and which controller events fired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using DorleVan;
using DorleVan.Services;
using Xunit;

namespace DorleVan.Tests.Bridge
{
    /// <summary>
    /// The Revit side of the Builder bridge against a pipe server speaking Builder's protocol:
    /// one camelCase JSON line each way on "DorleVan.BuilderBridge".
    /// </summary>
    public class BuilderBridgeControllerTests
    {
        /// <summary>
        /// Builder's protocol uses camelCase property names, so replies are serialized with this
        /// policy.
        /// </summary>
        private static readonly JsonSerializerOptions Camel = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        /// <summary>Serves one connection: reads the request line and answers with what reply() makes of it.</summary>
        private static async Task<JsonElement> ServeOnceAsync(Func<JsonElement, object> reply, Func<Task> client)
        {
            // Uses the controller's own pipe name so both ends meet. One instance and
            // CurrentUserOnly limit the pipe to a single client from the same user.
            using var server = new NamedPipeServerStream(BuilderBridgeController.PipeName, PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            // The client is started before waiting, because the connection only happens once it
            // connects. The 10-second limits make a stuck client fail the test instead of hanging
            // it.
            Task run = client();
            await server.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
            // UTF-8 without a byte-order mark keeps the reply line plain JSON for the reader on
            // the other end.
            var enc = new UTF8Encoding(false);
            // leaveOpen stops the reader and writer from closing the pipe when they are disposed,
            // so the pipe stays open for the reply and the client's read.
            using var reader = new StreamReader(server, enc, false, 4096, leaveOpen: true);
            // Clone detaches the element from the parsed document so it can be returned after this
            // method ends.
            JsonElement request = JsonDocument.Parse(await reader.ReadLineAsync()).RootElement.Clone();
            using (var writer = new StreamWriter(server, enc, 4096, leaveOpen: true))
            {
                await writer.WriteLineAsync(JsonSerializer.Serialize(reply(request), Camel));
                await writer.FlushAsync();
            }
            // Waiting for the client lets the assertions see the controller's final state and its
            // fired events.
            await run.WaitAsync(TimeSpan.FromSeconds(10));
            return request;
        }

        /// <summary>
        /// Lowercase hex of SHA-256 over the UTF-8 bytes, always 64 characters, in the same form as
        /// packageHashSha256.
        /// </summary>
        private static string Hex(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

        /// <summary>A sealed package as Builder's envelope service sends it.</summary>
        private static object Sealed(JsonElement req, int protocol = 1, string hash = null)
        {
            // The package is the reader tests' schema 2.1 export, so its hash can be computed
            // again in the assertions.
            string json = BuilderImportReaderTests.BuilderExportJson("2.1");
            // requestId echoes the request. The seal defaults to the real hash of the package, so
            // it matches unless a test passes another hash.
            return new
            {
                requestId = req.GetProperty("requestId").GetString(),
                success = true,
                projectName = "Tower A",
                projectPackageJson = json,
                warnings = new List<string> { "1 column skipped" },
                errors = new List<string>(),
                bridgeProtocolVersion = protocol,
                bridgeSecurityMode = "ServerGrant",
                sourceApp = "DorleVan.Builder",
                targetApp = "DorleVan.Core",
                featureKey = "builder.core.bridge",
                packageHashSha256 = hash ?? Hex(json),
                bridgeGrantToken = "grant-1",
                bridgeNonce = "0123456789abcdef0123456789abcdef"
            };
        }

        [Fact]
        public async Task ASealedPackageIsCheckedWithTheServerAndReleasedWhenTheGrantIsRefused()
        {
            var controller = new BuilderBridgeController();
            ValidateBridgeGrantRequest asked = null;
            // Replaces the server check with one that records what the controller asked and
            // refuses the grant.
            BuilderBridgeController.ValidateGrantAsync = r =>
            {
                asked = r;
                return Task.FromResult(new ValidateBridgeGrantResponse { Allowed = false, Message = "No protected session." });
            };
            bool drawn = false;
            // drawn stays false only if nothing is drawn after the refusal.
            BuilderBridgeController.DrawPackage = d => { drawn = true; return new BuilderImportReport(); };
            BuilderImportReport released = null;
            controller.ImportReleased += r => released = r;
            var waits = new List<string>();
            controller.BridgeWaitStarted += () => waits.Add("start");
            controller.BridgeWaitEnded += () => waits.Add("end");
            BuilderBridgeController.ImportResult result = null;

            JsonElement request = await ServeOnceAsync(r => Sealed(r), async () => result = await controller.RequestImportAsync());

            Assert.Equal("GetCurrentProjectPackage", request.GetProperty("requestType").GetString());
            // The controller's request id is 32 characters long.
            Assert.Equal(32, request.GetProperty("requestId").GetString().Length);
            // The grant token, feature key and nonce pass from the envelope to the grant check
            // unchanged.
            Assert.Equal(("grant-1", "builder.core.bridge", "0123456789abcdef0123456789abcdef"),
                (asked.GrantToken, asked.FeatureKey, asked.ServerNonce));
            Assert.Equal(Hex(BuilderImportReaderTests.BuilderExportJson("2.1")), asked.PackageHashSha256);
            Assert.False(result.Success);
            Assert.Equal("No protected session.", result.ErrorMessage);
            // The refusal message becomes the released report's error. The envelope's warnings are
            // kept alongside it.
            Assert.Equal(new[] { "No protected session." }, released.Errors);
            Assert.Equal(new[] { "1 column skipped" }, released.Warnings);
            Assert.False(drawn);
            // The wait is reported as started and then ended, in that order.
            Assert.Equal(new[] { "start", "end" }, waits);
        }

        [Fact]
        public async Task PackagesThatFailTheEnvelopeRulesAreNeverSentToTheServer()
        {
            // Each run uses a new controller and fresh flags. asked shows whether the grant check
            // was ever reached.
            async Task<(BuilderBridgeController.ImportResult, string failed, bool versionRefused, bool asked)> Run(Func<JsonElement, object> reply)
            {
                var controller = new BuilderBridgeController();
                bool asked = false, refused = false;
                string failed = null;
                BuilderBridgeController.ValidateGrantAsync = r => { asked = true; return Task.FromResult(new ValidateBridgeGrantResponse()); };
                controller.ImportFailed += e => failed = e;
                controller.VersionRefused += () => refused = true;
                BuilderBridgeController.ImportResult result = null;
                await ServeOnceAsync(reply, async () => result = await controller.RequestImportAsync());
                return (result, failed, refused, asked);
            }

            // Sixty-four zeros cannot match the package's hash, so the seal check fails before any
            // grant request.
            var tampered = await Run(r => Sealed(r, hash: new string('0', 64)));
            Assert.False(tampered.Item1.Success);
            Assert.Contains("does not match its seal", tampered.failed);
            Assert.False(tampered.asked);

            // Protocol 2 is newer than the version 1 this side accepts, so the controller refuses
            // it by version.
            var newer = await Run(r => Sealed(r, protocol: 2));
            Assert.True(newer.versionRefused);
            Assert.False(newer.asked);

            // Builder's own refusal (here: its grant was refused) is passed on as it is.
            var refused = await Run(r => new { requestId = r.GetProperty("requestId").GetString(), success = false, errors = new[] { "Sign in to DorleVan Builder." } });
            Assert.Equal("Sign in to DorleVan Builder.", refused.failed);
            Assert.False(refused.asked);
        }

        [Fact]
        public async Task ConnectionTestReportsBuildersProjectOrItsAbsence()
        {
            var controller = new BuilderBridgeController();
            var status = new List<string>();
            string failed = null;
            controller.StatusMessage += status.Add;
            controller.ConnectionFailed += e => failed = e;

            await ServeOnceAsync(r => new
            {
                requestId = r.GetProperty("requestId").GetString(),
                success = true,
                builderVersion = "3.0",
                projectName = "Tower A",
                counts = new { levels = 2, grids = 2, columns = 1, beams = 1, slabs = 1 }
            }, () => controller.TestAndConnectAsync());
            // The status line is built from the project name and the counts in the reply.
            Assert.Contains(status, s => s.Contains("\"Tower A\" (2 levels, 2 grids, 1 columns, 1 beams"));
            Assert.Null(failed);

            await controller.TestAndConnectAsync(); // no Builder listening
            // With no pipe server, the failure text says Builder is not running.
            Assert.Contains("not running", failed);
        }
    }
}
