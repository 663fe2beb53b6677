using System;
using System.Threading.Tasks;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ProtectedSessions;

namespace DorleVan.Builder.Services.Licensing;

/// <summary>
/// Handle for one protected run. CompleteAsync ends the protected session and frees the action
/// gate, and both happen even when finalize or release throws.
/// </summary>
public sealed class ProtectedActionHandle
{
    private readonly ProtectedSessionManager _session;
    private readonly string _token;
    // ETABS Session exchange state: project id, Credits account, run/request
    // and attempt ids used to release a started charge whose action failed.
    private readonly string? _etabsSessionProjectId;
    private readonly string _accountKey;
    private readonly string _runId;
    private readonly string _attemptKey;
    // Set only once the server has confirmed the ETABS Session release.
    private bool _releaseConfirmed;
    // Test seams only; production leaves both null.
    private readonly Func<BuilderLicenseClient>? _licenseClientFactory;
    private readonly Action<MessageKey>? _notify;

    private const string ReleaseFailedMessage =
        "This run was not charged, but the ETABS Session hold could not be released on the server.\n\n" +
        "Until it clears automatically (within 2 hours) it still counts against your AVAILABLE ETABS Sessions, " +
        "so a new ETABS Direct run may be refused even though your balance looks higher. " +
        "You are still signed in.";

    internal ProtectedActionHandle(
        ProtectedSessionManager session, string token,
        string? etabsSessionProjectId, string accountKey,
        string runId, string attemptKey)
    {
        _session = session;
        _token = token;
        _etabsSessionProjectId = etabsSessionProjectId;
        _accountKey = accountKey;
        _runId = runId;
        _attemptKey = attemptKey;
    }

    // Test-only constructor: injects the license client and notification seams.
    internal ProtectedActionHandle(
        ProtectedSessionManager session, string token,
        string? etabsSessionProjectId, string accountKey,
        string runId, string attemptKey,
        Func<BuilderLicenseClient>? licenseClientFactory,
        Action<MessageKey>? notify)
        : this(session, token, etabsSessionProjectId, accountKey,
               runId, attemptKey)
    {
        _licenseClientFactory = licenseClientFactory;
        _notify = notify;
    }

    /// <summary>
    /// When a notifier is injected, it replaces the on-screen failure message.
    /// </summary>
    private void Notify(MessageKey key)
    {
        if (_notify is not null)
        {
            _notify(key);
            return;
        }
        ProtectedActionRunner.ShowFailure(key);
    }

    // Makes the earned intent receipt readable immediately, without waiting
    // for this handle to end.
    public bool PersistEarnedReceipt()
    {
        // Without a project id there is no Session charge, so nothing is written and false is
        // returned.
        if (_etabsSessionProjectId is null) return false;
        return EtabsSessionReceiptStore.WriteEarned(
            _accountKey, _etabsSessionProjectId, _attemptKey, _runId);
    }

    public async Task CompleteAsync(bool success, string actionName, string sourceApp)
    {
        // The finally blocks are nested so the session ends before the action gate is released,
        // and the gate is still released if EndAsync throws.
        try
        {
            try
            {
                // A null project id means no ETABS Session was started, so only the session end
                // and the gate release run.
                if (_etabsSessionProjectId is not null)
                {
                    if (success)
                    {
                        await FinalizeAsync();
                    }
                    else
                    {
                        await ReleaseAsync();
                        // Remove the earned intent only once the server has
                        // confirmed the Session is free.
                        if (_releaseConfirmed)
                        {
                            EtabsSessionReceiptStore.ClearIntent(
                                _accountKey, _runId, _attemptKey);
                        }
                    }
                }
            }
            finally
            {
                await _session.EndAsync();
            }
        }
        finally
        {
            ProtectedActionRunner.ReleaseActionGate();
        }
    }

    private async Task FinalizeAsync()
    {
        // Persist the earned receipt BEFORE finalizing so the prior charge
        // can be resumed if the server never acknowledges Finalize.
        EtabsSessionReceiptStore.WriteEarned(
            _accountKey, _etabsSessionProjectId!, _attemptKey, _runId);

        try
        {
            // A new client is built for each call from freshly loaded server config, unless a test
            // factory supplies one.
            var response = await (_licenseClientFactory?.Invoke()
                    ?? new BuilderLicenseClient(
                        Services.ServerAuth.ServerConfigService.Load(), _token))
                .FinalizeEtabsSessionAsync(_runId, _etabsSessionProjectId!);

            // Server rejected the credential: clear the now-unusable local
            // session.
            if (ProtectedOutcomeClassifier.Classify(response.Result).ClearsAuthentication)
            {
                // This returns without clearing the earned receipt, so the receipt is still there
                // for a later resume.
                AuthSessionContext.Instance.ClearAuthentication();
                return;
            }

            if (response.Body is not null
                && ProtectedActionRunner.ClassifyFinalizeBody(response.Body)
                    == ProtectedActionRunner.FinalizeDecision.Confirmed)
            {
                EtabsSessionReceiptStore.Clear(
                    _accountKey, _runId, _attemptKey);
                return;
            }

            // The earned receipt stays so a later run resumes this exact
            // charge instead of double-charging.
            if (ProtectedOutcomeClassifier.Classify(response.Result).Code
                == OutcomeCode.ChargeOutcomeUncertain)
            {
                Notify(MessageKey.ChargeOutcomeUncertain);
                return;
            }

            // An unsupported client version is reported. Any other outcome returns silently and
            // keeps the receipt.
            if (ProtectedOutcomeClassifier.Classify(response.Result).Code
                == OutcomeCode.ClientVersionUnsupported)
            {
                Notify(MessageKey.ClientVersionUnsupported);
            }
        }
        catch
        {
            // Best effort: the local receipt stays so the same project can
            // still resume this exact charge.
        }
    }

    private enum ReleaseAttempt
    {
        Succeeded,
        // Ambiguous outcome: tried again once before giving up.
        Transient,
        Failed,
    }

    private async Task ReleaseAsync()
    {
        // Two attempts at most; the second only after a transient outcome.
        var attempt = await TryReleaseOnceAsync();
        if (attempt == ReleaseAttempt.Transient)
        {
            attempt = await TryReleaseOnceAsync();
        }
        // A Failed result, or a Transient result on both attempts, shows the message. The
        // confirmed flag stays false, so the intent receipt is kept.
        if (attempt != ReleaseAttempt.Succeeded)
        {
            // Work was not charged but the Session could not be released;
            // the hold clears automatically within 2 hours.
            ProtectedActionRunner.ShowMessage(ReleaseFailedMessage);
        }
    }

    private async Task<ReleaseAttempt> TryReleaseOnceAsync()
    {
        try
        {
            var response = await (_licenseClientFactory?.Invoke()
                    ?? new BuilderLicenseClient(
                        Services.ServerAuth.ServerConfigService.Load(), _token))
                .ReleaseEtabsSessionAsync(_runId, _etabsSessionProjectId!);
            var body = response.Body;
            // A successful body counts as released whatever the result classification says.
            if (body is not null && body.Success)
            {
                _releaseConfirmed = true;
                return ReleaseAttempt.Succeeded;
            }

            switch (ProtectedOutcomeClassifier.Classify(response.Result).Code)
            {
                // These two codes lead to one retry. Every other code fails at once.
                case OutcomeCode.AuthenticationRequired:
                case OutcomeCode.ChargeOutcomeUncertain:
                    return ReleaseAttempt.Transient;
                default:
                    return ReleaseAttempt.Failed;
            }
        }
        catch
        {
            // An exception is never retried.
            return ReleaseAttempt.Failed;
        }
    }
}
