using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DorleVan.Builder.Services.ServerAuth
{
    /// <summary>
    /// Computes the client device fingerprint:
    ///   "{CPU ProcessorId}|{BIOS SerialNumber}|{MachineGuid}|{salt}"
    /// hashed with SHA256 and emitted as uppercase hex via X2, no separators.
    /// </summary>
    public static partial class DeviceFingerprintService
    {
        /// <summary>
        /// This value is part of the hashed input, so changing it changes every fingerprint and
        /// each machine would register under a new hash.
        /// </summary>
        private const string FingerprintNamespaceSalt = "FINGERPRINT_SALT_PLACEHOLDER";

        /// <summary>
        /// Computes the canonical SHA256 fingerprint hash of the device.
        /// Throws InvalidOperationException if the device identifiers cannot be read.
        /// </summary>
        public static string ComputeFingerprintHash()
        {
            string cpuId = GetWmi("Win32_Processor", "ProcessorId");
            string biosSer = GetWmi("Win32_BIOS", "SerialNumber");
            string mguid = GetMachineGuid();

            // Only an empty CPU and an empty BIOS value together throw, since MachineGuid alone is
            // not enough. A single missing value still hashes, e.g. "|SER|guid|salt".
            if (string.IsNullOrWhiteSpace(cpuId) && string.IsNullOrWhiteSpace(biosSer))
                throw new InvalidOperationException("Unable to read device identifiers.");

            string raw = $"{cpuId}|{biosSer}|{mguid}|{FingerprintNamespaceSalt}";
            return ComputeSha256(raw);
        }

        /// <summary>
        /// Reads HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid (64-bit view).
        /// Best-effort: returns an empty string when the key is unreadable
        /// (CPU ProcessorId and the BIOS SerialNumber are the dominant identifiers).
        /// </summary>
        private static string GetMachineGuid()
        {
            try
            {
                // The 64-bit view makes a 32-bit process read the same key instead of a redirected
                // one.
                using var baseKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return key?.GetValue("MachineGuid")?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        private static string ComputeSha256(string input)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
            // The 32 hash bytes give 64 uppercase hex characters.
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }
    }
}
