using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DorleVan.Builder.Services.Authy;

namespace DorleVan.Builder.ViewModels;

/// <summary>
/// Read-only sign-in indicator for the top menu bar: mirrors the shared
/// <see cref="AuthSessionContext"/> so the header reflects login state live,
/// with the shared Authy sign-in / sign-out commands. It shows the user's
/// full name (email collapsed to a small status line when a full name
/// is present), and exposes the shared account detail texts in one place:
/// shared commands cover sign-in, sign-out, try again, and the Open Portal
/// shortcut. It does not decide what to do next on sign-in, that stays with
/// the existing pipeline wiring.
/// </summary>
public sealed class AccountMenuViewModel : INotifyPropertyChanged, IDisposable
{
    public const string SignInLabel = "Sign in";
    public const string NotSignedInDetail = "You are not signed in";

    private readonly IAuthStateSource _state;
    private readonly Func<Task> _signInAsync;
    private readonly Func<Task> _signOutAsync;
    private readonly Func<Task> _openPortalAsync;
    private readonly Func<bool> _canOpenPortal;
    private readonly Func<Task> _tryAgainAsync;
    private bool _isPopupOpen;

    public AccountMenuViewModel(
        Func<Task>? signInAsync = null,
        Func<Task>? signOutAsync = null,
        Func<Task>? openPortalAsync = null,
        Func<bool>? canOpenPortal = null,
        IAuthStateSource? state = null,
        Func<Task>? tryAgainAsync = null)
    {
        // Defaults to the shared session singleton. That singleton keeps this instance reachable
        // through the handler added below until Dispose removes it.
        _state = state ?? AuthSessionContext.Instance;
        // Missing callbacks become no-ops, so every command always has something to run.
        _signInAsync = signInAsync ?? (() => Task.CompletedTask);
        _signOutAsync = signOutAsync ?? (() => Task.CompletedTask);
        _openPortalAsync = openPortalAsync ?? (() => Task.CompletedTask);
        // With no predicate, the portal command stays disabled.
        _canOpenPortal = canOpenPortal ?? (() => false);
        _tryAgainAsync = tryAgainAsync ?? (() => Task.CompletedTask);
        // The popup closes before the callback starts. The task is not awaited, so the command
        // returns at once.
        SignInCommand = new RelayCommand(() => { IsPopupOpen = false; _ = _signInAsync(); });
        SignOutCommand = new RelayCommand(() => { IsPopupOpen = false; _ = _signOutAsync(); });
        OpenPortalCommand = new RelayCommand(
            () => { IsPopupOpen = false; _ = _openPortalAsync(); },
            () => CanOpenPortal);
        TryAgainCommand = new RelayCommand(() => { IsPopupOpen = false; _ = _tryAgainAsync(); });
        // Paired with the unsubscribe in Dispose.
        _state.AuthStateChanged += OnAuthStateChanged;
    }

    public RelayCommand SignInCommand { get; }
    public RelayCommand SignOutCommand { get; }
    public RelayCommand OpenPortalCommand { get; }
    public RelayCommand TryAgainCommand { get; }

    public AccountStatus Status => _state.Status;

    /// <summary>Signed in. The membership/status check is healthy.</summary>
    public bool IsSignedIn => Status == AccountStatus.SignedIn;
    public bool ShowSignIn => ShowsSignIn(Status);
    public bool ShowSignOut => ShowsSignOut(Status);
    public bool ShowTryAgain => Status == AccountStatus.NotVerified;

    /// <summary>
    /// Compact menu-bar name. Full name when present, otherwise email, never
    /// both: email collapses to <see cref="DisplayEmail"/> when a name exists.
    /// </summary>
    public string DisplayIdentity => DescribeIdentity(_state.FullName, _state.Email);

    /// <summary>
    /// Small second line only when both a full name and an email are present.
    /// Empty when signed out, still checking, or when only one of the two is
    /// known, so the popup never shows duplicate identity rows.
    /// </summary>
    public string DisplayEmail => DescribeEmailLine(_state.FullName, _state.Email);

    /// <summary>
    /// Drives the visibility of the email row.
    /// </summary>
    public bool HasDisplayEmail => DisplayEmail.Length > 0;

    /// <summary>
    /// Short status line under the identity block in the popup: explains
    /// not-verified vs suspended (or "not signed in") without
    /// repeating the name/email above it.
    /// </summary>
    public string StatusDetail => DescribeDetail(Status);

    /// <summary>Short label for the top header button when signed in.</summary>
    public string CompactLabel => DescribeCompact(Status, _state.FullName, _state.Email);

    public string TryAgainText => "Try again";

    /// <summary>
    /// The predicate is evaluated on every read and is not cached.
    /// </summary>
    public bool CanOpenPortal => _canOpenPortal();

    public bool IsPopupOpen
    {
        get => _isPopupOpen;
        set
        {
            // Skips the notification when the value is unchanged.
            if (_isPopupOpen == value) return;
            _isPopupOpen = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Pure, reusable: the single identity token for the menu bar. Full name
    /// when present, otherwise email, otherwise "Checking…". Never combines
    /// both into "Name (email)".
    /// </summary>
    public static string DescribeIdentity(string? fullName, string? email)
    {
        // Whitespace-only values count as absent, and the result is trimmed. A blank name with an
        // email yields the trimmed email.
        if (!string.IsNullOrWhiteSpace(fullName)) return fullName!.Trim();
        if (!string.IsNullOrWhiteSpace(email)) return email!.Trim();
        return "Checking…";
    }

    /// <summary>
    /// Pure, reusable: small email status line beneath a known full name.
    /// Returns the email only when both a full name and an email are
    /// present; otherwise empty (signed out, checking, or only one known).
    /// </summary>
    public static string DescribeEmailLine(string? fullName, string? email)
    {
        // Both values must be present. Otherwise the popup would repeat the identity line.
        if (string.IsNullOrWhiteSpace(fullName)) return string.Empty;
        if (string.IsNullOrWhiteSpace(email)) return string.Empty;
        return email!.Trim();
    }

    /// <summary>
    /// Pure, reusable: short header-button label for the top menu bar.
    /// Signed in shows the user's full name (or email when no name was supplied).
    /// "Not verified" is shown as "Offline" and suspended as "Account suspended"
    /// in place of "Sign in" so users see why the app cannot confirm access
    /// (detail lives in StatusDetail).
    /// </summary>
    public static string DescribeCompact(
        AccountStatus status,
        string? fullName,
        string? email)
        => status switch
        {
            AccountStatus.SignedIn => DescribeIdentity(fullName, email),
            AccountStatus.Checking => "Checking…",
            AccountStatus.NotVerified or AccountStatus.Offline => "Offline",
            AccountStatus.Suspended => "Account suspended",
            _ => SignInLabel,
        };

    /// <summary>
    /// Pure, reusable: the short status line under the account actions.
    /// Distinguishes not-verified from suspended without
    /// dumping a wall of jargon.
    /// </summary>
    public static string DescribeDetail(AccountStatus status)
        => status switch
        {
            AccountStatus.SignedIn => string.Empty,
            AccountStatus.Checking => "Checking…",
            AccountStatus.NotVerified or AccountStatus.Offline =>
                "DorleVan could not confirm your sign-in with the server.",
            AccountStatus.Suspended =>
                "Your account is suspended. Contact support.",
            _ => NotSignedInDetail,
        };

    /// <summary>
    /// Sign in is hidden whenever a session exists, even an unverified or suspended one, so the
    /// user gets Sign out there instead.
    /// </summary>
    public static bool ShowsSignIn(AccountStatus status)
        => status is not (AccountStatus.SignedIn
            or AccountStatus.NotVerified
            or AccountStatus.Offline
            or AccountStatus.Suspended);

    /// <summary>
    /// Exactly one of Sign in and Sign out is shown for any status.
    /// </summary>
    public static bool ShowsSignOut(AccountStatus status) => !ShowsSignIn(status);

    private void OnAuthStateChanged(object? sender, EventArgs e)
    {
        // The state event may be raised off the UI thread. BeginInvoke queues the refresh without
        // blocking the raiser. With no Application, as in tests, the refresh runs inline.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(new Action(Refresh));
            return;
        }
        Refresh();
    }

    /// <summary>
    /// Every property here is computed from the shared state on each read, so each one must be
    /// raised here. A new derived property needs its own line.
    /// </summary>
    private void Refresh()
    {
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(ShowSignIn));
        OnPropertyChanged(nameof(ShowSignOut));
        OnPropertyChanged(nameof(ShowTryAgain));
        OnPropertyChanged(nameof(DisplayIdentity));
        OnPropertyChanged(nameof(DisplayEmail));
        OnPropertyChanged(nameof(HasDisplayEmail));
        OnPropertyChanged(nameof(StatusDetail));
        OnPropertyChanged(nameof(CompactLabel));
        OnPropertyChanged(nameof(CanOpenPortal));
        // Bindings re-query CanExecute only when told, so the portal button would keep a stale
        // enabled state without this.
        OpenPortalCommand.RaiseCanExecuteChanged();
    }

    public void Dispose()
    {
        _state.AuthStateChanged -= OnAuthStateChanged;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new(name));
}
