using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.ProtectedSessions;
using DorleVan.Builder.Services.ServerAuth;
using DorleVan.Builder.Services.Updates;
using DorleVan.Builder.Views;

namespace DorleVan.Builder.Services.Licensing
{
    public static partial class ProtectedActionRunner
    {
        /// <summary>The message shown when the reserve reports no ETABS sessions left.</summary>
        private const string NoEtabsSessionsMessage =
            "You have no ETABS sessions left. " +
            "Add sessions to your DorleVan account to export to ETABS. You are still signed in.";

        /// <summary>The shown refusal for a refused reserve whose body has no usable server
        /// sentence.</summary>
        private const string ReserveRefusedMessage =
            "The DorleVan server did not allow this session to start. Nothing was charged. Please try again later.";

        /// <summary>Refused binding: the reserve answer could not be bound to the account the
        /// balances call returned, or no reference is held.</summary>
        private const string SessionNotBindableMessage =
            "This ETABS Session could not be bound to your account, so the write was not started.\n\nPlease try again. You are still signed in.";

        /// <summary>Refused before the reserve call: the intent could not be committed to this
        /// computer, so nothing was reserved and nothing was charged.</summary>
        private const string SessionNotRecordableMessage =
            "This ETABS Session could not be recorded on this computer, so it was not started. Nothing was charged.\n\nPlease try again. You are still signed in.";

        /// <summary>Refused when another protected action still owns the action gate.</summary>
        private const string ActionInProgressMessage =
            "Another DorleVan operation is already running.\n\nPlease wait for it to finish before starting a new one.";

        /// <summary>Upper bound on re-sends of one reserve while its outcome stays uncertain.</summary>
        internal const int MaxUncertainReserveResends = 2;

        /// <summary>Process-wide single action gate. <see cref="BeginAsync"/> keeps it held on a
        /// successful hand-off to the returned handle and releases it on every other outcome.</summary>
        private static readonly SemaphoreSlim _actionGate = new SemaphoreSlim(1, 1);

        /// <summary>Releases the action gate and then raises <see cref="ActionCompleted"/>.</summary>
        internal static void ReleaseActionGate()
        {
            // The release comes before the event, so handlers already see IsActionInProgress as
            // false.
            _actionGate.Release();
            RaiseActionCompleted();
        }

        /// <summary>Raised only after the action gate has actually been released.</summary>
        public static event EventHandler? ActionCompleted;

        /// <summary>
        /// True while a protected action still owns the process-wide action gate.
        /// </summary>
        public static bool IsActionInProgress => _actionGate.CurrentCount == 0;

        private static void RaiseActionCompleted()
        {
            // Handler exceptions are swallowed, so a failing listener cannot throw out of
            // ReleaseActionGate or out of the finally block that calls it.
            try { ActionCompleted?.Invoke(null, EventArgs.Empty); }
            catch (Exception) { }
        }

        /// <summary>
        /// The single scenario for every protected action. It performs, in this order:
        /// account check -> device registration -> protected session start and validation
        /// -> session reserve (for etabs.direct.modeling), with EXACTLY ONE
        /// re-authenticate-and-restart when sign-in is required again; then the action runs
        /// and the handle completes. A second simultaneous protected action is refused by the
        /// process-wide action gate before any network or charge step.
        /// </summary>
        public static async Task<bool> RunProtectedActionAsync(
            string featureKey,
            LorriVioduct product,
            LicenseSessionType sessionType,
            string actionName,
            string sourceApp,
            Window? owner,
            string? etabsSessionProjectId,
            Func<Task<bool>> action)
        {
            ProtectedActionHandle? handle = await BeginAsync(
                featureKey, product, sessionType, owner, etabsSessionProjectId);
            // Null means the refusal was already shown, or the arguments did not match. The action
            // never runs and there is no handle to complete.
            if (handle == null) return false;
            bool success;
            // An exception from the action is reported as a failure, so the handle is still
            // completed.
            try { success = await action(); }
            catch (Exception) { success = false; }
            await handle.CompleteAsync(success, actionName, sourceApp);
            return success;
        }

        /// <summary>
        /// Account check, registration and ONE restartable session attempt. If the attempt
        /// requires sign-in again, the account is re-authenticated once and the whole attempt
        /// runs again with the same attempt key.
        /// </summary>
        public static async Task<ProtectedActionHandle?> BeginAsync(
            string featureKey, LorriVioduct product, LicenseSessionType sessionType,
            Window? owner, string? etabsSessionProjectId = null)
        {
            // The ETABS write requires the project reference; no other feature passes one.
            if (etabsSessionProjectId != null && featureKey != "etabs.direct.modeling")
                return null;
            // Both mismatches return before the gate is taken, so no message is shown and there is
            // nothing to release.
            if (etabsSessionProjectId == null && featureKey == "etabs.direct.modeling")
                return null;

            // Atomic admission before any other step: a busy caller is refused now instead of
            // queuing. Every refusal or failure before the hand-off releases the gate; on
            // success the returned handle owns it.
            if (!await _actionGate.WaitAsync(0))
            {
                ShowMessage(ActionInProgressMessage);
                return null; // nothing was reserved yet; finalize must not run
            }

            // Every return or throw below without a hand-off releases the gate exactly once, in
            // the finally block.
            bool handedOff = false; // on Success the gate moved into the returned handle
            try
            {
                // Counts every protected-flow entry, including those refused below.
                BuilderCommercialProbe.ProtectedFlowEntries++;
                // The server address is checked before sign-in, so a disallowed address is refused
                // before any sign-in or license call.
                string serverBase = ServerConfigService.Load().BaseUrl;
                if (!ServerBaseUrlPolicy.IsAllowed(serverBase))
                {
                    ShowMessage(ServerBaseUrlPolicy.RejectionMessage(serverBase));
                    return null;
                }

                string? token = await DorleVanAccountService.EnsureLoggedInAsync(owner);
                if (token == null) { ShowMessage(LicensingErrorMessages.For(MessageKey.SignInRequired)); return null; }

                // Reconcile earlier sessions once per protected action, before the first attempt.
                await EtabsSessionReconciler.RunAsync(token);

                // New press, new attempt key; the re-auth restart below reuses it.
                var press = new AttemptKeyState();

                PipelineResult result = await RunPipelineAsync(
                    featureKey, product, sessionType, token, etabsSessionProjectId, press);
                // handedOff is set before returning, so the finally block leaves the gate held for
                // the handle.
                if (result.Status == PipelineStatus.Success) { handedOff = true; return result.Handle; }
                if (result.Status == PipelineStatus.Aborted) return null;

                // EXACTLY ONE transparent re-authenticate-and-restart of the whole session attempt.
                string? fresh = await DorleVanAccountService.ForceReauthenticateAsync(owner);
                // If the user declines or re-authentication fails, the message is shown and the
                // finally block releases the gate.
                if (fresh == null)
                {
                    ShowMessage(LicensingErrorMessages.For(MessageKey.SignInRequired));
                    return null;
                }

                PipelineResult second = await RunPipelineAsync(
                    featureKey, product, sessionType, fresh, etabsSessionProjectId, press);
                if (second.Status == PipelineStatus.Success) { handedOff = true; return second.Handle; }
                if (second.Status == PipelineStatus.Aborted) return null;

                // Still re-auth-required after the one permitted attempt: stop.
                ShowMessage(LicensingErrorMessages.For(MessageKey.SignInExpired));
                // The second run asked for sign-in again. Only one restart is permitted, so stop
                // with the expired message.
                return null;
            }
            finally
            {
                // Any refusal / failure / exception before the hand-off releases the gate.
                // Success keeps the gate held for the single session.
                if (!handedOff) ReleaseActionGate();
            }
        }

        /// <summary>
        /// One start-session attempt: device register -> start protected session -> validate
        /// -> (etabs.direct.modeling) reserve a session. Only a server-confirmed allowed
        /// reserve lets the action proceed; every other outcome ends the session and is
        /// refused with its message.
        /// </summary>
        private static async Task<PipelineResult> RunPipelineAsync(
            string featureKey,
            LorriVioduct product,
            LicenseSessionType sessionType,
            string token,
            string? etabsSessionProjectId,
            AttemptKeyState press)
        {
            DeviceRegistrationResult deviceRegistration = await DeviceRegistrationService
                .EnsureRegisteredAsync(token);
            ProtectedOutcome regOutcome = ProtectedOutcomeClassifier.Classify(deviceRegistration.CallResult);
            // A registration denial returns before any session is started, so there is nothing to
            // end.
            if (!regOutcome.IsAllowed) return HandleDenied(regOutcome);

            // Step 2 — start the protected session. Fresh every call.
            var manager = ProtectedSessionManager.Instance;
            var request = new StartSessionRequest
            {
                DeviceId = deviceRegistration.DeviceId!.Value,
                Product = product,
                FeatureKey = featureKey,
                ClientRequestId = Guid.NewGuid().ToString("N")
            };
            var startCall = await manager.StartAsync(token, request);
            ProtectedOutcome startOutcome = ProtectedOutcomeClassifier.Classify(startCall.Result);
            if (!startOutcome.IsAllowed) return HandleDenied(startOutcome);

            // Step 3 — validate binding + entitlement + active session. Fresh every call.
            ServerCall<ValidateSessionResponse>? validateCall = await manager.ValidateAsync(featureKey);
            // A null validate call ends the started session and is shown as server unavailable.
            if (validateCall == null)
            {
                await manager.EndAsync();
                ShowMessage(LicensingErrorMessages.For(MessageKey.ServerUnavailable));
                return PipelineResult.Aborted();
            }
            ProtectedOutcome validateOutcome = ProtectedOutcomeClassifier.Classify(validateCall.Result);
            if (!validateOutcome.IsAllowed) { await manager.EndAsync(); return HandleDenied(validateOutcome); }

            // Step 4 — reserve ONE ETABS product balance for direct model writes only.
            string balanceAccountKey = "";
            // Empty keys are passed to the handle when no reserve ran.
            string etabsReserveRunId = "";
            if (etabsSessionProjectId != null)
            {
                ReserveResult reserve = await ReserveAsync(token, etabsSessionProjectId, press);
                if (reserve.Gate == ReserveGate.ReauthRequired)
                {
                    // The caller re-authenticates once and restarts with the same attempt key.
                    await manager.EndAsync();
                    // The stored sign-in is cleared so that ForceReauthenticateAsync in BeginAsync
                    // asks again.
                    AuthSessionContext.Instance.ClearAuthentication();
                    return PipelineResult.ReauthRequired();
                }
                if (reserve.Gate == ReserveGate.Unavailable)
                {
                    await manager.EndAsync();
                    ShowFailure(reserve.Message);
                    return PipelineResult.Aborted();
                }
                // The reserve may exist, so there is no release here, unlike the RefusedAfterAllow
                // and Unbindable branches below.
                if (reserve.Gate == ReserveGate.Uncertain)
                {
                    // The server may have reserved: no release may run; the kept intent is
                    // resolved by the reconcile later.
                    await manager.EndAsync();
                    ShowMessage(LicensingErrorMessages.For(
                        MessageKey.ChargeOutcomeUncertain));
                    return PipelineResult.Aborted();
                }
                if (reserve.Gate == ReserveGate.InsufficientBalance)
                {
                    await manager.EndAsync();
                    ShowMessage(NoEtabsSessionsMessage);
                    return PipelineResult.Aborted();
                }
                if (reserve.Gate == ReserveGate.Refused)
                {
                    await manager.EndAsync();
                    ShowMessage(ReserveRefusedMessage);
                    return PipelineResult.Aborted();
                }
                if (reserve.Gate == ReserveGate.RefusedWithServerMessage)
                {
                    // Explicit structured policy denial: no charge — terminal.
                    await manager.EndAsync();
                    ShowMessage(reserve.ServerMessage);
                    return PipelineResult.Aborted();
                }
                if (reserve.Gate == ReserveGate.IntentNotRecorded)
                {
                    // Refused before the call: nothing was reserved.
                    await manager.EndAsync();
                    ShowMessage(SessionNotRecordableMessage);
                    return PipelineResult.Aborted();
                }
                // The held reference is released while the protected session is still open, and
                // the session is ended afterwards.
                if (reserve.Gate == ReserveGate.RefusedAfterAllow)
                {
                    // Release a held reference before ending the session.
                    await ReleaseHeldSessionAsync(token, etabsSessionProjectId,
                        reserve.RunId, reserve.AccountKey, reserve.AttemptKey);
                    await manager.EndAsync();
                    ShowMessage(ReserveRefusedMessage);
                    return PipelineResult.Aborted();
                }
                if (reserve.Gate == ReserveGate.Unbindable)
                {
                    await ReleaseHeldSessionAsync(token, etabsSessionProjectId,
                        reserve.RunId, reserve.AccountKey, reserve.AttemptKey);
                    await manager.EndAsync();
                    ShowMessage(SessionNotBindableMessage);
                    return PipelineResult.Aborted();
                }
                // Any gate other than Allowed that is not handled above also ends the session and
                // is refused.
                if (!MayProceedAfterReserve(reserve.Gate))
                {
                    await manager.EndAsync();
                    ShowMessage(ReserveRefusedMessage);
                    return PipelineResult.Aborted();
                }
                // These keys stay empty for actions other than etabs.direct.modeling.
                balanceAccountKey = reserve.AccountKey;
                etabsReserveRunId = reserve.RunId;
            }

            return PipelineResult.Success(
                new ProtectedActionHandle(manager, token, etabsSessionProjectId,
                    balanceAccountKey, etabsReserveRunId, press.Current));
        }

        /// <summary>A fresh random per-press attempt key in "N" format.</summary>
        internal static string NewAttemptKey() => Guid.NewGuid().ToString("N");

        // --- etabs.direct.modeling session reserve (matched-account gate) ------

        /// <summary>Local short-hand for building a <see cref="ReserveResult"/>.</summary>
        private static ReserveResult R(ReserveGate gate, MessageKey message = MessageKey.None,
            string accountKey = "", string runId = "", string attemptKey = "",
            string serverMessage = "")
            => new(gate, message, accountKey, runId, attemptKey, serverMessage);

        /// <summary>Gate for a refused reserve body: a not-allowed body is a plain refusal; an
        /// allowed body without a reserved state is refused after allow.</summary>
        internal static ReserveGate GateForRefusedBody(ReserveUsageSessionResponse body)
            => body.Allowed
                ? ReserveGate.RefusedAfterAllow
                : ReserveGate.Refused;

        /// <summary>True when a refusal must release the hold: the answer was bindable but
        /// not for this protected action.</summary>
        internal static bool RefusalReleasesHold(ReserveGate gate)
            => gate is ReserveGate.Unbindable or ReserveGate.RefusedAfterAllow;

        /// <summary>True only when the reserve was allowed for the known account with a
        /// server reservation reference.</summary>
        internal static bool MayProceedAfterReserve(ReserveGate gate)
            => gate == ReserveGate.Allowed;

        /// <summary>
        /// Gate for a reserve answer without a parsed body: an uncertain charge outcome is
        /// <see cref="ReserveGate.Uncertain"/>; every other outcome is
        /// <see cref="ReserveGate.Unavailable"/> with the outcome's message.</summary>
        internal static (ReserveGate Gate, MessageKey Message) GateForUnparsedAnswer(ProtectedOutcome outcome)
        {
            // Only CHARGE_OUTCOME_UNCERTAIN maps to Uncertain. Every other outcome is Unavailable
            // with that outcome's message.
            OutcomeCode code = outcome.Code;
            return code == OutcomeCode.ChargeOutcomeUncertain
            ? (ReserveGate.Uncertain, MessageKey.ChargeOutcomeUncertain)
            : (ReserveGate.Unavailable, outcome.MessageKey);
        }

        /// <summary>What a parsed reserve body decides.</summary>
        internal enum ReserveDecision
        {
            /// <summary>Allowed with a reserved state — proceed.</summary>
            Proceed,
            /// <summary>INSUFFICIENT_BALANCE — the exhausted message.</summary>
            ZeroBalance,
            /// <summary>Every other status, or allowed without a reserved state — refused.</summary>
            Refused,
            /// <summary>Explicit structured policy denial with a printable message — terminal.</summary>
            ServerMessageRefusal,
            /// <summary>ATTEMPT_ALREADY_USED: the press replaces its attempt key once before
            /// a single retry.</summary>
            AttemptKeyReused
        }

        internal static ReserveDecision ClassifyReserveBody(ReserveUsageSessionResponse body)
        {
            // An allowed answer proceeds only with status Reserved. Allowed with any other status
            // is treated as Refused.
            if (body.Allowed)
                return body.Status == UsageSessionReserveStatus.Reserved
                    ? ReserveDecision.Proceed
                    : ReserveDecision.Refused; // allowed without a reserved state is not a permission
            return body.Status switch
            {
                UsageSessionReserveStatus.InsufficientBalance => ReserveDecision.ZeroBalance,
                UsageSessionReserveStatus.AttemptAlreadyUsed => ReserveDecision.AttemptKeyReused,
                UsageSessionReserveStatus.EmailNotConfirmed or UsageSessionReserveStatus.TooManyUnfinishedOperations => ReserveDecision.ServerMessageRefusal,
                _ => ReserveDecision.Refused
            };
        }

        /// <summary>Refusal wording per decision; null for <see cref="ReserveDecision.Proceed"/>.</summary>
        internal static string? RefusalMessageFor(ReserveDecision decision) => decision switch
        {
            ReserveDecision.ZeroBalance => NoEtabsSessionsMessage,
            ReserveDecision.Refused or ReserveDecision.ServerMessageRefusal => ReserveRefusedMessage,
            ReserveDecision.AttemptKeyReused => ReserveRefusedMessage,
            _ => null
        };

        internal static string? RefusalMessageFor(
            ReserveDecision decision,
            ReserveUsageSessionResponse? body)
        {
            // Only these two decisions may show server text. Every other decision always uses the
            // fixed wording.
            if (decision is ReserveDecision.ServerMessageRefusal or ReserveDecision.AttemptKeyReused &&
                body?.Message is { Length: > 0 } message)
            {
                // Control characters other than '\n' are dropped, the result is capped at 600
                // characters, and then it is trimmed. Example: "Confirm\r\n your email\t" becomes
                // "Confirm\n your email".
                var safe = new string(message
                    .Where(c => !char.IsControl(c) || c == '\n')
                    .Take(600)
                    .ToArray())
                    .Trim();
                // A message that is empty after cleaning falls back to the fixed wording for the
                // decision.
                if (safe.Length > 0) return safe;
            }
            return RefusalMessageFor(decision);
        }

        /// <summary>Best-effort release of a held reservation. On a successful release the
        /// stored intent is cleared; failures are swallowed and the intent stays.</summary>
        private static async Task ReleaseHeldSessionAsync(
            string token, string projectId, string runId, string accountKey, string attemptKey)
        {
            // Without a well-formed RunId nothing can be released. The intent stays for the
            // reconcile, and RefusedAfterAllow and Unbindable still refuse afterwards.
            if (!EtabsSessionReceiptStore.IsWellFormedId(runId)) return;
            try
            {
                var licenseClient = new BuilderLicenseClient(ServerConfigService.Load(), token);
                ReleaseUsageSessionResponse? released =
                    (await licenseClient.ReleaseEtabsSessionAsync(runId, projectId)).Body;
                // The intent is cleared only on a confirmed release. A null body, Success false or
                // a throw leaves it stored.
                if (released != null && released.Success)
                    EtabsSessionReceiptStore.ClearIntent(accountKey, runId, attemptKey);
            }
            catch (Exception) { }
        }

        /// <summary>The reserve call over a license client for the current server configuration.</summary>
        private static Task<ReserveResult> ReserveAsync(
            string token, string projectId, AttemptKeyState press) =>
            ReserveCoreAsync(() => new BuilderLicenseClient(
                ServerConfigService.Load(), token), projectId, press);

        /// <summary>
        /// The reserve call as a testable seam: reads the account key from the balances call,
        /// records the intent, reserves (re-sending at most
        /// <see cref="MaxUncertainReserveResends"/> times while the outcome stays uncertain),
        /// and maps the answer to a gate. An attempt key reported as already used is replaced
        /// once and re-sent. An allowed answer proceeds only when its account key matches and
        /// a reservation reference is present.</summary>
        internal static async Task<ReserveResult> ReserveCoreAsync(
            Func<BuilderLicenseClient> licenseClientFactory, string projectId,
            AttemptKeyState press)
        {
            // The balances call supplies the account key; there is no local substitute.
            BuilderLicenseClient licenseClient;
            string accountKey;
            try
            {
                licenseClient = licenseClientFactory();
                ServerCall<UsageSessionBalancesResponse?> statusCall =
                    await licenseClient.GetSessionBalancesAsync();
                ProtectedOutcome statusOutcome = ProtectedOutcomeClassifier.Classify(statusCall.Result);
                // Auth-clearing outcomes are checked before the body, so an expired sign-in leads
                // to re-auth rather than Unavailable.
                if (statusOutcome.ClearsAuthentication)
                    return R(ReserveGate.ReauthRequired, MessageKey.SignInExpired);
                if (statusCall.Body == null)
                    return R(ReserveGate.Unavailable, statusOutcome.MessageKey);
                // A balances body with a blank account key is a server error. No reserve is sent
                // and no intent is written.
                if (string.IsNullOrWhiteSpace(statusCall.Body.AccountKey))
                    return R(ReserveGate.Unavailable, MessageKey.ServerError);
                accountKey = statusCall.Body.AccountKey;
            }
            catch (Exception)
            {
                // This also covers a throwing client factory. No intent has been written yet, so
                // there is nothing to clear.
                return R(ReserveGate.Unavailable, MessageKey.ServerUnavailable);
            }

            string attemptKey;
            ServerCall<ReserveUsageSessionResponse?> reserveCall;
            while (true)
            {
                attemptKey = press.Current;
                // The intent is committed before the request; if it cannot be recorded, the
                // reserve call is refused so no charge can exist without a local record.
                if (!EtabsSessionReceiptStore.WriteIntent(accountKey, projectId, attemptKey))
                    return R(ReserveGate.IntentNotRecorded, accountKey: accountKey,
                             attemptKey: attemptKey);

                // The reserve call, bounded: re-sent under the same key only while the
                // outcome stays uncertain.
                try
                {
                    int resends = 0;
                    while (true)
                    {
                        reserveCall = await licenseClient
                            .ReserveEtabsSessionAsync(projectId, attemptKey);
                        // Loop exit: stop as soon as a body came back or the outcome is anything
                        // but uncertain. Otherwise send again under the same attempt key, so the
                        // server can match the repeats to one reservation. With
                        // MaxUncertainReserveResends = 2 that is at most 3 sends in total. After
                        // the last one the uncertain result falls through to
                        // GateForUnparsedAnswer.
                        if (reserveCall.Body != null ||
                            ProtectedOutcomeClassifier.Classify(reserveCall.Result).Code !=
                                OutcomeCode.ChargeOutcomeUncertain)
                            break;
                        if (resends >= MaxUncertainReserveResends) break;
                        resends++;
                    }
                }
                catch (Exception)
                {
                    // A throw during the reserve send keeps the written intent, because the
                    // request may have reached the server. The later reconcile resolves it.
                    return R(ReserveGate.Unavailable, MessageKey.ServerUnavailable,
                             accountKey: accountKey, attemptKey: attemptKey);
                }

                // Without a body, the intent is cleared only when no reservation can exist.
                var parsedReserveOutcome = ProtectedOutcomeClassifier.Classify(reserveCall.Result);
                // An auth-clearing answer clears this key's intent before returning. The restart
                // then writes the intent again under the same key.
                if (parsedReserveOutcome.ClearsAuthentication)
                {
                    EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                    return R(ReserveGate.ReauthRequired, MessageKey.SignInExpired,
                             accountKey: accountKey, attemptKey: attemptKey);
                }
                if (reserveCall.Body == null)
                {
                    if (NoHoldPossible(reserveCall.Result))
                        EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                    var (gate, message) = GateForUnparsedAnswer(parsedReserveOutcome);
                    return R(gate, message, accountKey: accountKey, attemptKey: attemptKey);
                }
                switch (ClassifyReserveBody(reserveCall.Body))
                {
                    case ReserveDecision.Refused:
                        ReserveGate refusalGate = GateForRefusedBody(reserveCall.Body);
                        // Only a well-formed RunId is kept.
                        var refusedRunId = EtabsSessionReceiptStore.IsWellFormedId(reserveCall.Body.RunId)
                            ? reserveCall.Body.RunId! : "";
                        // Only a plain not-allowed refusal proves there is no hold, so only it
                        // clears the intent. An allowed-but-not-reserved answer keeps the intent
                        // and attaches its RunId, so the release or the reconcile can find it.
                        if (refusalGate == ReserveGate.Refused)
                            EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                        else if (refusedRunId.Length > 0)
                            EtabsSessionReceiptStore.AttachRunId(accountKey, projectId, attemptKey,
                                refusedRunId);
                        return R(refusalGate, accountKey: accountKey,
                                 runId: refusedRunId, attemptKey: attemptKey);
                    case ReserveDecision.ZeroBalance:
                        // Definite verdict, no charge, nothing to send again.
                        EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                        return R(ReserveGate.InsufficientBalance, accountKey: accountKey,
                                 attemptKey: attemptKey);
                    case ReserveDecision.ServerMessageRefusal:
                        EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                        return R(ReserveGate.RefusedWithServerMessage,
                                 accountKey: accountKey, attemptKey: attemptKey,
                                 serverMessage: RefusalMessageFor(
                                     ReserveDecision.ServerMessageRefusal,
                                     reserveCall.Body) ?? ReserveRefusedMessage);
                    case ReserveDecision.AttemptKeyReused:
                        // The used key's intent is cleared before replacing it. The continue below
                        // loops back to WriteIntent, so the replacement key gets its own intent
                        // before it is sent.
                        EtabsSessionReceiptStore.ClearAttemptIntent(accountKey, attemptKey);
                        // One replacement key per press; a second reuse on the same press
                        // is shown as a refused reserve.
                        if (press.ReplacedAfterReuse)
                            return R(ReserveGate.RefusedWithServerMessage,
                                     accountKey: accountKey,
                                     attemptKey: attemptKey,
                                     serverMessage: RefusalMessageFor(
                                         ReserveDecision.AttemptKeyReused,
                                         reserveCall.Body) ?? ReserveRefusedMessage);
                        press.ReplaceAfterReuse(); // the one retry
                        continue; // re-send with the replaced key
                }
                // Reached only for ReserveDecision.Proceed, which leaves the loop with the allowed
                // body in reserveCall.
                break;
            }

            // Allowed answer: a well-formed RunId is attached; the answer proceeds only when
            // its account key matches the balances call and a RunId is present.
            var allowedRunId = EtabsSessionReceiptStore.IsWellFormedId(reserveCall.Body.RunId)
                ? reserveCall.Body.RunId! : "";
            if (allowedRunId.Length > 0)
                EtabsSessionReceiptStore.AttachRunId(accountKey, projectId, attemptKey, allowedRunId);
            // A RunId was already attached above, so even an unbindable allowed answer leaves a
            // releasable record.
            if (string.IsNullOrWhiteSpace(reserveCall.Body.AccountKey))
                return R(ReserveGate.Unbindable, accountKey: accountKey,
                         runId: allowedRunId, attemptKey: attemptKey);
            // A different account is an unbindable body, not a balance the session may buy.
            if (!string.Equals(reserveCall.Body.AccountKey, accountKey, StringComparison.Ordinal) ||
                    allowedRunId.Length == 0)
                return R(ReserveGate.Unbindable,
                         accountKey: accountKey, runId: allowedRunId, attemptKey: attemptKey);
            // This is the single path to ReserveGate.Allowed. Here the body's account key equals
            // the balances account key.
            return R(ReserveGate.Allowed, accountKey: reserveCall.Body.AccountKey,
                     runId: allowedRunId, attemptKey: attemptKey);
        }

        /// <summary>
        /// An auth-clearing outcome shows nothing here. BeginAsync re-authenticates once and shows
        /// the sign-in message only if that fails.
        /// </summary>
        private static PipelineResult HandleDenied(ProtectedOutcome outcome)
        {
            if (outcome.ClearsAuthentication)
            {
                // Expired or revoked session: clear the persisted token so the next attempt
                // asks to sign in.
                AuthSessionContext.Instance.ClearAuthentication();
                return PipelineResult.ReauthRequired();
            }
            ShowFailure(outcome.MessageKey);
            return PipelineResult.Aborted();
        }

        /// <summary>Classified failure presentation in one place: an unsupported client
        /// version offers the downloads page; every other key shows its message.</summary>
        internal static void ShowFailure(MessageKey key)
        {
            // Only ClientVersionUnsupported gets the downloads offer. Every other key shows a
            // plain warning.
            if (OffersDownloads(key)) { ShowVersionUnsupported(); return; }
            ShowMessage(LicensingErrorMessages.For(key));
        }

        /// <summary>Whether <see cref="ShowFailure"/> presents the version-unsupported dialog
        /// with the downloads offer.</summary>
        internal static bool OffersDownloads(MessageKey key) => key == MessageKey.ClientVersionUnsupported;

        /// <summary>Shows the unsupported-version message and opens the downloads page when
        /// the user chooses to; the shell's update notice shows from then on.</summary>
        internal static void ShowVersionUnsupported()
        {
            UpdateNoticeState.Current.Require();
            var message = LicensingErrorMessages.For(MessageKey.ClientVersionUnsupported);

            MessageBoxButton buttons = MessageBoxButton.YesNo;

            var result = DorleVanDialog.Show(
                (Window?)null,
                message,
                "DorleVan",
                buttons,
                DorleVanDialogIcon.Warning,
                "Open downloads page",
                "Close");

            // Only "Yes", the "Open downloads page" button, opens the page. "Close" or dismissing
            // the dialog does nothing.
            if (result == MessageBoxResult.Yes)
                UpdateNoticeService.OpenDownloads();
        }

        internal static void ShowMessage(string message)
        {
            DorleVanDialog.Show(message, "DorleVan",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// The attempt-key state of one press: the key in use, whether it was replaced after
        /// an already-used answer, and how many keys were minted.</summary>
        internal sealed class AttemptKeyState
        {
            /// <summary>Keys minted for this press: 1 initial, +1 per replacement.</summary>
            public int Mints { get; private set; } = 1;

            public bool ReplacedAfterReuse { get; private set; }

            /// <summary>
            /// This replaces the key, counts the mint and sets the flag, which ReserveCoreAsync
            /// uses to allow only one replacement.
            /// </summary>
            public void ReplaceAfterReuse()
            {
                Current = ProtectedActionRunner.NewAttemptKey();
                Mints++;
                ReplacedAfterReuse = true;
            }
            public string Current { get; private set; } = ProtectedActionRunner.NewAttemptKey();
        }

        /// <summary>The gates the reserve call can return.</summary>
        internal enum ReserveGate
        {
            Allowed,
            InsufficientBalance,
            Refused,
            ReauthRequired,
            Unavailable,
            Unbindable,
            Uncertain,
            RefusedAfterAllow,
            RefusedWithServerMessage,
            IntentNotRecorded
        }

        /// <summary>One reserve-call outcome: its gate, the message to show, and the account,
        /// reservation and attempt keys it concerns.</summary>
        internal readonly record struct ReserveResult(
            ReserveGate Gate, MessageKey Message,
            string AccountKey, string RunId, string AttemptKey,
            string ServerMessage);

        /// <summary>
        /// Outcome of one protected session attempt. <see cref="ReauthRequired"/> carries no
        /// handle — the caller performs the single re-authentication itself.
        /// <see cref="Aborted"/> means already signalled to the user. Only
        /// <see cref="Success"/> returns a handle.
        /// </summary>
        private sealed class PipelineResult
        {
            /// <summary>
            /// The init accessors are private, so only the three factories below can create a
            /// result.
            /// </summary>
            public PipelineStatus Status { get; private init; }
            public ProtectedActionHandle? Handle { get; private init; }

            public static PipelineResult Success(ProtectedActionHandle handle) =>
                new() { Status = PipelineStatus.Success, Handle = handle };

            public static PipelineResult ReauthRequired() => new() { Status = PipelineStatus.ReauthRequired };

            public static PipelineResult Aborted() => new() { Status = PipelineStatus.Aborted };
        }

        private enum PipelineStatus { Success, ReauthRequired, Aborted }
    }
}
