/*
 * Decides whether a COM failure may be retried and wraps a display name between two resolved
 * strings. Both helpers are static and keep no state.
 */
using System;
using System.Runtime.InteropServices;

namespace DorleVan.Builder.Services.EtabsDirect;

internal static class EtabsHelpers
{
    /// <summary>
    /// Compared against COMException.HResult, which is a signed 32-bit value, hence the negative
    /// literal.
    /// </summary>
    public const int RpcServerFault = -2147417851;

    /// <summary>
    /// True only for that fault when both counters are known, attempt is below the limit and
    /// nothing is pending: attempt 2 of 3 with 0 pending writes retries; attempt 3 of 3, or 1
    /// pending write, does not.
    /// </summary>
    public static bool IsRetryableRpcFault(Exception exception, int? attempt, int? maxAttempts, int pendingWrites)
    {
        if (exception is COMException comException && comException.HResult == RpcServerFault && attempt.HasValue)
        {
            int current = attempt.GetValueOrDefault();
            if (maxAttempts.HasValue)
            {
                int max = maxAttempts.GetValueOrDefault();
                if (current < max)
                    return pendingWrites == 0;
            }
        }
        return false;
    }

    /// <summary>
    /// A null or whitespace name is replaced by a resolved fallback; otherwise the name is trimmed
    /// before the resolved prefix and suffix are added around it.
    /// </summary>
    public static string BuildTaggedName(string name)
    {
        return StringLookup.Resolve(ConstantTables.ByteBlock0610.Bytes06, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
            + (string.IsNullOrWhiteSpace(name)
                ? StringLookup.Resolve(ConstantTables.ByteBlock0710.Bytes07, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : name.Trim())
            + StringLookup.Resolve(ConstantTables.ByteBlock0810.Bytes08, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    }
}
