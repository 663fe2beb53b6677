namespace DorleVan.Builder.Services.Authy;

/// <summary>The single session context for the whole client process. Share
/// <see cref="Instance"/> everywhere.</summary>
public sealed class AuthSessionContext : IAuthStateSource
{
	/// <summary>
	/// One store and one in-memory token for the whole process; every caller sees the same state.
	/// </summary>
	private static readonly AuthSessionContext _instance =
		new(new DpapiTokenStore());
	public static AuthSessionContext Instance => _instance;

	internal interface ITokenStore
	{
		string Load();
		void Save(string token);
		void Clear();
	}

	/// <summary>The production store, backed by <c>SecureTokenStore</c>.</summary>
	private sealed class DpapiTokenStore : ITokenStore
	{
		public string Load() =>
			Services.ServerAuth.SecureTokenStore.Load();

		public void Save(string token) =>
			Services.ServerAuth.SecureTokenStore.Save(token);

		public void Clear() =>
			Services.ServerAuth.SecureTokenStore.Clear();
	}

	/// <summary>Creates a context over a fresh, non-shared store. Tests use this
	/// directly; production goes through <see cref="Instance"/>.</summary>
	internal AuthSessionContext(ITokenStore store) => _store = store;

	private readonly object _lock = new();
	private readonly ITokenStore _store;
	private string _token;     // in-memory cache; never logged
	private bool _loaded;      // the store has been read at least once
	private int _storeLoads;
	private AccountStatus _status;
	private string _fullName;
	private string _email;
	private bool _signedOutNoticePending;

	public event EventHandler AuthStateChanged;
	/// <summary>
	/// An empty stored token is reported as null, so callers only have to check for null.
	/// </summary>
	public string CurrentToken { get { lock (_lock) { EnsureLoadedLocked(); return string.IsNullOrEmpty(_token) ? null : _token; } } }
	/// <summary>
	/// May be the call that first reads the store.
	/// </summary>
	public bool HasToken => CurrentToken is not null;
	public AccountStatus Status { get { lock (_lock) return _status; } }
	public string FullName { get { lock (_lock) return _fullName; } }
	public string Email { get { lock (_lock) return _email; } }
	public bool SignedOutNoticePending { get { lock (_lock) return _signedOutNoticePending; } }

	/// <summary><b>Test seam.</b> How many times the store was actually read — the
	/// missing-token path must read it exactly once.</summary>
	internal int TokenStoreLoads { get { lock (_lock) return _storeLoads; } }

	// ─── Sign-in / sign-out ─────────────────────────────────────────────────
	public void SetAuthenticated(string token, string displayName = null)
	{
		lock (_lock)
		{
			_token = token;
			_loaded = true;
			// Saved while the lock is held, so no reader can see the new in-memory token before it
			// has been written to the store.
			_store.Save(token);
			_fullName = AccountSessionVerifier.CleanForDisplay(displayName);
			_email = null;
			// Status depends only on whether a displayable name survived CleanForDisplay; the
			// email is always reset until a check supplies one.
			_status = _fullName is null ? AccountStatus.SignedInNotValidated : AccountStatus.SignedIn;
			_signedOutNoticePending = false;
		}
		// Raised after the lock is released, so handlers run without holding it and can read the
		// properties.
		NotifyLocked();
	}

	public void ClearAuthentication()
	{
		lock (_lock) ClearLocked();
		NotifyLocked();
	}

	private void ClearLocked()
	{
		_token = null;
		// Marked as loaded, so a later read does not go back to the store for a token that was
		// just cleared.
		_loaded = true;
		_store.Clear();
		_fullName = null;
		_email = null;
		_status = AccountStatus.SignedOut;
		// The notice is pending only after a real clear, never after a check that merely found no
		// token.
		_signedOutNoticePending = true;
	}

	public bool ConsumeSignedOutNotice()
	{
		lock (_lock)
		{
			// Read and reset under one lock: of several callers, only one ever gets true.
			var pending = _signedOutNoticePending;
			_signedOutNoticePending = false;
			return pending;
		}
	}

	public void DismissSignedOutNotice() { lock (_lock) _signedOutNoticePending = false; }

	void NotifyLocked() => AuthStateChanged?.Invoke(this, EventArgs.Empty);

	// ─── Verification, driven only by AccountSessionVerifier ───────────────
	/// <summary>A check is in progress — the status block shows "checking".</summary>
	internal void BeginCheck()
	{
		lock (_lock) _status = AccountStatus.Checking;
		NotifyLocked();
	}

	/// <summary>Applies one finished check — <b>only when <paramref name="checkedToken"/>
	/// is still the session's token</b>. Sign-in, sign-out or a newer verification after
	/// the check was launched win: the outdated result is dropped and nothing is
	/// cleared. Returns whether it was applied.
	///
	/// A transport failure reports <c>NotVerified</c>: the state becomes "not verified"
	/// but the token is kept and no sign-out transition happens.</summary>
	internal bool ApplyVerification(string checkedToken, AccountCheckDecision decision, bool afterSignIn)
	{
		lock (_lock)
		{
			EnsureLoadedLocked();
			var current = string.IsNullOrEmpty(_token) ? null : _token;
			// Ordinal comparison, and a null on both sides counts as equal, which leads to the
			// no-credentials branch below.
			if (!string.Equals(current, checkedToken, StringComparison.Ordinal)) return false;
			if (current is null)
			{
				// No confirmation and no credentials: there is nothing to clear.
				_status = AccountStatus.SignedOut;
				_fullName = null;
				_email = null;
			}
			else if (decision.ClearToken)
			{
				// The only path where a check removes the stored token, and ClearLocked also sets
				// the signed-out notice.
				ClearLocked();
			}
			else if (decision.Status == AccountStatus.SignedIn)
			{
				_status = AccountStatus.SignedIn;
				_fullName = decision.FullName;
				_email = decision.Email;
			}
			else if (decision.Status == AccountStatus.NotVerified && afterSignIn && _status == AccountStatus.SignedIn)
			{
				// After a fresh sign-in an infrastructure failure or a policy refusal
				// keeps the signed-in status as it is.
			}
			else
			{
				// Any other answer replaces the status and drops the displayed account fields.
				_status = decision.Status;
				_fullName = null;
				_email = null;
			}
		}
		NotifyLocked();
		return true;
	}

	/// <summary>Reads the store at most once; the first call may hit DPAPI.</summary>
	private void EnsureLoadedLocked()
	{
		if (_loaded) return;
		// Counted before the load, so a load that throws is still counted; _loaded stays false and
		// the next read tries again.
		_storeLoads++;
		_token = _store.Load();
		_loaded = true;
	}
}
