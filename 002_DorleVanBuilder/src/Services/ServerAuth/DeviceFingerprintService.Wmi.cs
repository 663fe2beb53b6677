using System.Management;

namespace DorleVan.Builder.Services.ServerAuth
{
    public static partial class DeviceFingerprintService
    {
        /// <summary>
        /// Reads one property of the first instance of a WMI class that has it, trimmed.
        /// Returns an empty string when WMI cannot be read (the caller then decides whether
        /// enough identifiers are left).
        /// </summary>
        private static string GetWmi(string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
                using var results = searcher.Get();
                foreach (var item in results)
                {
                    using (item)
                    {
                        var value = item[property]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(value)) return value;
                    }
                }
                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
