using System;

namespace DorleVan;

/// <summary>
/// The account state the windows show: the status, the name and email of the signed-in account
/// and whether the server ended the last session. AuthStateChanged is raised on the thread that
/// changed the state.
/// </summary>
public sealed class AuthStatusService
{
    public static AuthStatusService Instance { get; } = new AuthStatusService();

    private AuthStatusService()
    {
        Status = TokenManager.Instance.HasToken ? AccountStatus.Unknown : AccountStatus.SignedOut;
    }

    public event EventHandler AuthStateChanged;

    public AccountStatus Status { get; private set; }
    public string FullName => TokenManager.Instance.FullName;
    public string Email => TokenManager.Instance.Email;
    public bool HasToken => TokenManager.Instance.HasToken;

    /// <summary>Set when the server refused the stored token, until the user is told.</summary>
    public bool SignedOutNoticePending { get; private set; }

    public void SetStatus(AccountStatus status)
    {
        Status = status;
        Raise();
    }

    public void SignedIn(string token, string lastFour, string fullName, string email)
    {
        TokenManager.Instance.Store(token, lastFour, fullName, email);
        SignedOutNoticePending = false;
        SetStatus(AccountStatus.SignedIn);
    }

    public void SignedOut(bool endedByServer)
    {
        TokenManager.Instance.Clear(endedByServer);
        SignedOutNoticePending = endedByServer;
        SetStatus(AccountStatus.SignedOut);
    }

    public void AcknowledgeSignedOutNotice() => SignedOutNoticePending = false;

    private void Raise() => AuthStateChanged?.Invoke(this, EventArgs.Empty);
}
