using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Services.Authy;

/// <summary>The single, protected-only trigger for the account session check. Production
/// wires exactly one instance and calls <see cref="StartOnce"/> once after the main
/// window is displayed and stays open; the post-sign-in refresh goes through the same
/// trigger (<see cref="RefreshAfterSignIn"/>).</summary>
public sealed class AccountSessionVerifier
{
	/// <summary>
	/// Static, so every instance, including ones a test builds through the internal constructor,
	/// shares one switch, and once set it stays on for the process.
	/// </summary>
	private static int _enabled;         // 0 until the shell explicitly asks
	private readonly AuthSessionContext _session;
	private readonly Func<DorleVanServerOptions> _loadOptions;
	private readonly Func<DorleVanServerOptions, string, Task<ServerCall<ClientIdentityResponse>>> _getMe;
	private int _started;                // StartOnce once-guard
	/// <summary>
	/// Compared in Apply against the value captured at launch, so only the latest launch's result
	/// is ever applied, whatever order the tasks finish in.
	/// </summary>
	private int _sequence;               // bumped per launch; older results are dropped
	private int _checksLaunched;
	private Dispatcher _dispatcher;
	private Action _promptSignIn;
	private Action _showSuspended;
	private bool _suspendedShown;        // suspended is shown at most once per display session

	/// <summary>
	/// Counted in UTF-16 code units, not characters; see CleanForDisplay.
	/// </summary>
	public const int MaxDisplayChars = 128;

	/// <summary>The startup wiring point. Before this is called — in particular for every
	/// unit test of the shared instance — <see cref="StartOnce"/> does nothing.</summary>
	public static void EnableStartupCheck() => Interlocked.Exchange(ref _enabled, 1);
	public static bool StartupCheckEnabled => Volatile.Read(ref _enabled) == 1;

	/// <param name="getMe">The protected read against the current server.</param>
	internal AccountSessionVerifier(
		AuthSessionContext session,
		Func<DorleVanServerOptions> loadOptions,
		Func<DorleVanServerOptions, string, Task<ServerCall<ClientIdentityResponse>>> getMe)
	{
		_session = session;
		_loadOptions = loadOptions;
		_getMe = getMe;
	}

	/// <summary>The shared instance, wired to the process session, the stored server
	/// options and the identity read.</summary>
	public static AccountSessionVerifier Current { get; } = new(
		AuthSessionContext.Instance,
		() => ServerConfigService.Load(),
		(options, token) => new BuilderAuthClient(options).GetMeAsync(token, default));

	/// <summary>How many check requests were launched — observable in tests so a
	/// one-check cap can be asserted directly.</summary>
	public int ChecksLaunched => Volatile.Read(ref _checksLaunched);

	/// <summary>Launches the single startup check, exactly once per process. A no-op
	/// until <see cref="EnableStartupCheck"/> has run, and again on every later call.</summary>
	public bool StartOnce(
		Dispatcher dispatcher,
		Action promptSignIn,
		Action showSuspended)
	{
		if (!StartupCheckEnabled) return false;
		// Exchange makes concurrent callers race-free: exactly one sees 0 and proceeds. Until
		// Attach below runs, IsRunning is still false, so Recheck or RefreshAfterSignIn in that
		// gap returns false.
		if (Interlocked.Exchange(ref _started, 1) == 1) return false;
		Attach(dispatcher, promptSignIn, showSuspended);
		// Checking is shown before the task starts, so the status never displays a stale answer
		// while the request is in flight.
		_session.BeginCheck();
		Launch(afterSignIn: false);
		return true;
	}

	/// <summary><b>Test seam.</b> Wires the UI targets without launching anything,
	/// so a test can drive one check at a time through <see cref="CheckAsync"/> and
	/// <see cref="Apply"/> and observe exactly which branch ran.</summary>
	internal void Attach(
		Dispatcher dispatcher,
		Action promptSignIn,
		Action showSuspended)
	{
		_dispatcher = dispatcher;
		_promptSignIn = promptSignIn;
		_showSuspended = showSuspended;
	}

	/// <summary>Re-runs the check from the top (⟳). A dead token becomes signed out —
	/// with the notice — and then sign-in is offered exactly once.</summary>
	public bool Recheck()
	{
		// Both Recheck and RefreshAfterSignIn need StartOnce to have run, not only Attach, so a
		// test that only attaches cannot launch through them.
		if (!IsRunning) return false;
		_session.BeginCheck();
		Launch(afterSignIn: false);
		return true;
	}

	/// <summary>Runs the check after the sign-in window has set its token. On a fresh
	/// sign-in the account controls are revealed only once the check settles as signed
	/// in; a transport failure there keeps the controls hidden — fail closed .</summary>
	public bool RefreshAfterSignIn()
	{
		if (!IsRunning) return false;
		// Unlike Recheck, no BeginCheck here: the status set by SetAuthenticated stays in place,
		// which the afterSignIn branch of ApplyVerification depends on.
		Launch(afterSignIn: true);
		return true;
	}

	private bool IsRunning =>
		StartupCheckEnabled && Volatile.Read(ref _started) == 1 && _dispatcher is not null;
	private void Launch(bool afterSignIn)
	{
		// The number is taken before the task starts, so a Recheck issued a moment later always
		// gets a higher number than this one.
		var sequence = Interlocked.Increment(ref _sequence);
		Interlocked.Increment(ref _checksLaunched);
		// Captured now so this result goes to the dispatcher that was current at launch, even if
		// Attach runs again later.
		var ui = _dispatcher;
		_ = Task.Run(async () =>
		{
			(string token, AccountCheckDecision decision) result;
			try { result = await CheckAsync().ConfigureAwait(false); }
			catch { return; }                         // defensive — CheckAsync does not throw
			try
			{
				// BeginInvoke queues Apply without blocking the background thread; Apply and
				// _suspendedShown are touched only on the UI thread.
				ui.BeginInvoke(() => Apply(sequence, result.token, result.decision, afterSignIn));
			}
			catch { }                                 // shutdown race — safe no-op
		});
	}

	/// <summary>Performs one check. <b>Test seam:</b> no window, no dispatcher — it
	/// takes the token observed, loads the active base URL, calls the operation when
	/// the protection policy permits, and classifies the outcome. Any read/load failure
	/// becomes a call with no HTTP response: it may <b>never</b> clear the token.</summary>
	internal async Task<(string token, AccountCheckDecision decision)> CheckAsync()
	{
		string token;
		// The first read may load the store; a load that throws is treated as no token, and the
		// next read tries the store again.
		try { token = _session.CurrentToken; } catch { token = null; }

		DorleVanServerOptions options = null;
		try { options = _loadOptions(); } catch { options = null; }

		// A null options object and a refused base URL both mean no request is made.
		var allowed = options is not null
			&& ServerBaseUrlPolicy.IsAllowed(options.BaseUrl);

		if (token is null)
		{
			// No credentials though not signed out (defensive): never contact protected
			// routes without credentials — never hit the network.
			var decision = Decide(null);
			// Without an allowed server the sign-in window would have nowhere to send credentials,
			// so the prompt is suppressed and the status still becomes signed out.
			return (null, allowed ? decision : decision with { PromptSignIn = false });
		}
		if (!allowed)
		{
			// Protected GETs do not pass the server-address policy, so the token is
			// preserved and sign-in is not offered.
			return (token, Decide(NotSent()));
		}

		ServerCall<ClientIdentityResponse> call;
		try
		{
			// ConfigureAwait(false): the rest of the check runs off the UI thread, and only Apply
			// is sent back to it.
			call = await _getMe(options, token).ConfigureAwait(false);
		}
		catch
		{
			// Any misuse (e.g. the HttpClient is still in use by a slow request that
			// outlived its cancellation) is plain infrastructure — never a reason to
			// touch the session.
			call = NotSent();
		}
		// The token returned is the one read before the call; ApplyVerification compares it with
		// the session's token at apply time.
		return (token, Decide(call));
	}

	// ─── Applying a finished check ──────────────────────────────────────────
	/// <summary>Applies one finished check on the UI thread. Dropped entirely when a
	/// newer check started after it, or when the session changed meanwhile (sign-in,
	/// the Sign in button, or a newer verification). <b>Test seam.</b>
	///
	/// Sign-in is offered only on the branch that genuinely cleared the credentials —
	/// a signed-out state reported without a clear (e.g. the token vanished between
	/// check and apply) must not open the window.</summary>
	internal void Apply(int sequence, string checkedToken, AccountCheckDecision decision, bool afterSignIn)
	{
		// The sequence is checked before the token, so a newer launch wins even when both carry
		// the same token.
		if (sequence != Volatile.Read(ref _sequence)) return;
		if (!_session.ApplyVerification(checkedToken, decision, afterSignIn)) return;
		// Once shown, the notice stays suppressed for this instance even when later checks report
		// suspended again.
		if (decision.ShowSuspendedNotice && !_suspendedShown)
		{
			_suspendedShown = true;
			_showSuspended?.Invoke();
		}
		// afterSignIn: the window that just closed was the answer. If it was cancelled
		// while still signed out, leave the form closed — never reopen.
		if (decision.PromptSignIn && !afterSignIn) _promptSignIn?.Invoke();
	}

	/// <summary><b>Test seam.</b> The sequence a result must still carry to be applied.</summary>
	internal int CurrentSequence => Volatile.Read(ref _sequence);

	// ─── Classification ─────────────────────────────────────────────────────
	private static readonly AccountCheckDecision NotVerified =
		new(AccountStatus.NotVerified, false, false, false, null, null);

	/// <summary>Maps one outcome to an account decision. <b>Pure and never UI</b> (and
	/// <b>test seam</b>). A protected <c>unauthenticated</c> clears the token, an allowed
	/// reply with a usable name or email is signed in, <c>user_suspended</c> is suspended;
	/// every other outcome is "not verified".</summary>
	public static AccountCheckDecision Decide(ServerCall<ClientIdentityResponse> call)
	{
		// No call at all: there are no credentials to check, so the state is signed out
		// and sign-in may be offered.
		if (call is null) return new(AccountStatus.SignedOut, false, false, true, null, null);
		// A clearing outcome is tested before IsAllowed, so a 401 can never be read as signed in.
		var outcome = ProtectedOutcomeClassifier.Classify(call.Result);
		if (outcome.ClearsAuthentication)
			return new(AccountStatus.SignedOut, true, false, false, null, null);
		if (outcome.IsAllowed)
		{
			var name = CleanForDisplay(call.Body?.FullName);
			var email = CleanForDisplay(call.Body?.Email);
			// Either field alone is enough; for example, a reply with only an email is signed in
			// with a null name.
			if (name is not null || email is not null)
				return new(AccountStatus.SignedIn, false, false, false, name, email);
			// An allowed reply with nothing displayable is not treated as success.
			return NotVerified;
		}
		// `user_suspended` from a response without a protected `unauthenticated` tag is
		// still *this* transaction's answer.
		if (outcome.MessageKey == MessageKey.UserSuspended)
			return new(AccountStatus.Suspended, false, true, false, null, null);
		return NotVerified;
	}

	/// <summary>The result when the policy refused or no request could be made.</summary>
	private static ServerCall<ClientIdentityResponse> NotSent() => new()
	{
		Result = ClientCallResult.Transport(CallKind.AuthenticatedCall)
	};

	// ─── Optional sign-in and bounded fields ────────────────────────────────
	/// <summary><b>Test seam.</b> Whether a check settling in this state may open the
	/// sign-in window: it must not already be open, no other action may be in progress,
	/// the notice must be pending when one is required, and there must be no token.</summary>
	public static bool ShouldPromptSignIn(
		bool requireNotice, bool noticePending, Func<bool> hasToken,
		bool actionInProgress, bool promptOpen) =>
		!promptOpen && !actionInProgress
		&& (!requireNotice || noticePending)
		&& !hasToken();

	/// <summary><b>Test seam.</b> UI-safe for the account email or full name: removes
	/// controls, format characters (bidirectional marks included) and line/paragraph
	/// separators, trims the result and caps it at 128 UTF-16 code units without
	/// splitting a surrogate pair. Returns null when nothing displayable is left.</summary>
	public static string CleanForDisplay(string value)
	{
		if (string.IsNullOrWhiteSpace(value)) return null;
		// Filtering runs before Trim, so spaces exposed by removed marks are also trimmed: a
		// zero-width space followed by "  Ann " becomes "Ann".
		var cleaned = new string(value.Where(IsDisplayChar).ToArray()).Trim();
		if (cleaned.Length > MaxDisplayChars)
		{
			// If index 127 holds a high surrogate, the cut is at 127 so the pair is dropped whole.
			// For example, a 130-unit string with a pair at 127–128 yields 127 units before
			// TrimEnd.
			var cut = char.IsHighSurrogate(cleaned[MaxDisplayChars - 1]) ? MaxDisplayChars - 1 : MaxDisplayChars;
			cleaned = cleaned[..cut].TrimEnd();
		}
		return cleaned.Length == 0 ? null : cleaned;
	}

	private static bool IsDisplayChar(char ch)
	{
		// char.IsControl covers tab, CR and LF as well as the other C0 and C1 controls.
		if (char.IsControl(ch)) return false;
		// Both separators (line and paragraph) are line-break separators for display.
		var category = CharUnicodeInfo.GetUnicodeCategory(ch);
		return category != UnicodeCategory.LineSeparator
			&& category != UnicodeCategory.ParagraphSeparator
			&& category != UnicodeCategory.Format;
	}
}
