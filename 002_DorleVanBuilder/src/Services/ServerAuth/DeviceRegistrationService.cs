/*
 * Registers this machine with the server under its fingerprint hash and keeps the server's
 * DeviceId in a small device.json file in the roaming application data folder.
 * EnsureRegisteredAsync first computes the fingerprint, then reads the cached id, loads the base
 * URL and timeout from ServerConfigService, and posts the register request with the bearer token
 * through the shared HttpClient. It maps each outcome into a DeviceRegistrationResult. The cached
 * id is never sent; it only decides whether an allowed DeviceId is written back, and cache file
 * errors never change the returned result.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;

namespace DorleVan.Builder.Services.ServerAuth
{
    /// <summary>
    /// Registers this machine with the server, keyed by the SHA256 device
    /// fingerprint hash.
    /// </summary>
    public static class DeviceRegistrationService
    {
        /// <summary>
        /// Resolves to DorleVan\Builder\device.json under the user's ApplicationData folder and is
        /// recomputed on each use.
        /// </summary>
        private static string DeviceFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorleVan", "Builder", "device.json");

        /// <summary>
        /// Sends the fingerprint hash, current app version and the machine name.
        /// On success caches the server-issued DeviceId; on a fingerprint hash that
        /// cannot be read, never sends a register call (denied, not sent).
        /// </summary>
        public static async Task<DeviceRegistrationResult> EnsureRegisteredAsync(string token)
        {
            string fingerprintHash;
            try
            {
                // A failure here is reported as an HTTP-kind result with status 200, reason
                // DeviceNotFound and no hash.
                fingerprintHash = DeviceFingerprintService.ComputeFingerprintHash();
            }
            catch (Exception)
            {
                // Fingerprint failure — denied outright, register never sent.
                return new DeviceRegistrationResult
                {
                    CallResult = ClientCallResult.Http(CallKind.AuthenticatedCall, statusCode: 200,
                        allowed: false, reasonCode: ProtectedActionReasonCode.DeviceNotFound,
                        envelopeExceededCap: false, errorReasonCode: null),
                    MachineFingerprintHash = null
                };
            }

            // Read before the request. A missing, malformed or non-integer file yields null, so
            // any id the server returns then counts as new.
            int? cachedId = TryLoadCachedDeviceId();

            // Base URL and timeout come from ServerConfigService, not from DorleVanServerOptions.
            var server = ServerConfigService.Load();
            var req = new RegisterDeviceRequest
            {
                MachineFingerprintHash = fingerprintHash,
                FriendlyName = Environment.MachineName,
                Platform = "Windows",
                AppVersion = System.Reflection.Assembly.GetExecutingAssembly()
                                 .GetName().Version?.ToString() ?? "1.0.0.0"
            };

            using var httpRequest = new HttpRequestMessage(
                HttpMethod.Post, server.BaseUrl + "/api/client/devices/register")
            {
                Content = JsonContent.Create(req, options: DorleVanJson.Options)
            };
            httpRequest.Headers.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            // This single timeout token covers both the send and the body read.
            using var cts = new System.Threading.CancellationTokenSource(
                TimeSpan.FromSeconds(server.RequestTimeoutSeconds));
            try
            {
                using var response = await DorleVanHttp.Shared
                    .SendAsync(httpRequest, cts.Token).ConfigureAwait(false);
                var status = (int)response.StatusCode;
                // A failure status is returned with its code only; no error envelope is read here.
                if (!response.IsSuccessStatusCode)
                {
                    return new DeviceRegistrationResult
                    {
                        CallResult = ClientCallResult.Http(CallKind.AuthenticatedCall, statusCode: status,
                            allowed: false, reasonCode: null, envelopeExceededCap: false,
                            errorReasonCode: null),
                        MachineFingerprintHash = fingerprintHash
                    };
                }

                RegisterDeviceResponse? dto;
                // An unreadable body or a literal JSON null is reported with envelopeExceededCap
                // true and no DeviceId.
                try { dto = await response.Content.ReadFromJsonAsync<RegisterDeviceResponse>(
                    DorleVanJson.Options, cts.Token).ConfigureAwait(false); }
                catch (Exception)
                {
                    return new DeviceRegistrationResult
                    {
                        CallResult = ClientCallResult.Http(CallKind.AuthenticatedCall, statusCode: status,
                            allowed: false, reasonCode: null, envelopeExceededCap: true,
                            errorReasonCode: null),
                        MachineFingerprintHash = fingerprintHash
                    };
                }
                if (dto is null)
                {
                    return new DeviceRegistrationResult
                    {
                        CallResult = ClientCallResult.Http(CallKind.AuthenticatedCall, statusCode: status,
                            allowed: false, reasonCode: null, envelopeExceededCap: true,
                            errorReasonCode: null),
                        MachineFingerprintHash = fingerprintHash
                    };
                }

                // Writes the cache only when the server allows the device and returns an id
                // different from the cached one. With 12 cached, a returned 12 skips the write and
                // a returned 15 overwrites it; a denied response never writes.
                if (dto.Allowed && dto.DeviceId.HasValue && dto.DeviceId != cachedId)
                    TrySaveCachedDeviceId(dto.DeviceId.Value);

                // Allowed and ReasonCode come straight from the server response, and DeviceId is
                // returned even when the device is denied.
                return new DeviceRegistrationResult
                {
                    CallResult = ClientCallResult.Http(CallKind.AuthenticatedCall, statusCode: status,
                        allowed: dto.Allowed, reasonCode: dto.ReasonCode,
                        envelopeExceededCap: false, errorReasonCode: null),
                    DeviceId = dto.DeviceId,
                    MachineFingerprintHash = fingerprintHash
                };
            }
            catch (OperationCanceledException)
            {
                // Only the internal timeout source can cancel here, so cancellation is reported as
                // a timeout.
                return new DeviceRegistrationResult
                {
                    CallResult = ClientCallResult.Transport(CallKind.AuthenticatedCall, timedOut: true),
                    MachineFingerprintHash = fingerprintHash
                };
            }
            catch (Exception)
                {
                    // Other transport failures still carry the computed fingerprint hash.
                    return new DeviceRegistrationResult
                    {
                        CallResult = ClientCallResult.Transport(CallKind.AuthenticatedCall, timedOut: false),
                        MachineFingerprintHash = fingerprintHash
                    };
                }
        }

        // ---- Minimal device.json cache (DeviceId only) ----------------------

        private static int? TryLoadCachedDeviceId()
        {
            try
            {
                if (!File.Exists(DeviceFilePath)) return null;
                using var doc = JsonDocument.Parse(File.ReadAllText(DeviceFilePath));
                // GetInt32 throws for a non-numeric or out-of-range value, and the catch turns
                // that into null.
                return doc.RootElement.TryGetProperty("DeviceId", out var idEl)
                    ? idEl.GetInt32()
                    : (int?)null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Best effort: saves only the id and overwrites any previous file.
        /// </summary>
        private static void TrySaveCachedDeviceId(int deviceId)
        {
            try
            {
                // Creates the DorleVan\Builder folder on the first save. Write errors are swallowed
                // and do not change the result.
                Directory.CreateDirectory(Path.GetDirectoryName(DeviceFilePath)!);
                // Serializes an anonymous object, so the file holds a single DeviceId property,
                // the name TryLoadCachedDeviceId looks up.
                File.WriteAllText(DeviceFilePath,
                    JsonSerializer.Serialize(new { DeviceId = deviceId }));
            }
            catch (Exception) { /* non-fatal */ }
        }
    }
}
