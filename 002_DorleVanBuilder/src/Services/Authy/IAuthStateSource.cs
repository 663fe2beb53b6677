namespace DorleVan.Builder.Services.Authy;

/// <summary>
/// The sign-in state the account menu shows, and the event raised when it changes.
/// </summary>
public interface IAuthStateSource
{
    event EventHandler AuthStateChanged;
    AccountStatus Status { get; }
    string FullName { get; }
    string Email { get; }
}
