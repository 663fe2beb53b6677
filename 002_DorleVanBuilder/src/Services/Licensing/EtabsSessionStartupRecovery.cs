/*
 * Runs ETABS receipt reconciliation with the current session token, skipping it without a token
 * and swallowing any failure.
 */
using System.Threading.Tasks;

namespace DorleVan.Builder.Services.Licensing;

public static class EtabsSessionStartupRecovery
{
    public static int Entries;
    public static async Task RunAsync()
    {
        try
        {
            // Counted on every call, even when no token is available.
            Entries++;
            var token = Authy.AuthSessionContext.Instance.CurrentToken;
            if (token is null) return;
            await EtabsSessionReconciler.RunAsync(token);
        }
        catch
        {
            // Startup recovery is best-effort.
        }
    }
}
