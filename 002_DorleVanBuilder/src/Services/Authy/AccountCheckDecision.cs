/*
 * Immutable result bundling an account status, three action flags, and a name and email.
 */
namespace DorleVan.Builder.Services.Authy;

public readonly record struct AccountCheckDecision(
    AccountStatus Status,
    bool ClearToken,
    bool ShowSuspendedNotice,
    bool PromptSignIn,
    string FullName,
    string Email);
