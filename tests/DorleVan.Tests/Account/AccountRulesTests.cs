/*
 * Checks the account layer with no server involved: status flags and display text from
 * AccountStatusFormatter, how FailureDescriptor turns a failed call into a message key and failure
 * kind, and how the AuthStatusService singleton moves between signed in and signed out. Because
 * the session singleton, TokenManager and UpdateChecker keep state between tests, the class runs
 * in the shared-state collection, so xUnit never runs it alongside the other tests in that
 * collection. The tests restore that state before they finish.
 */
using Xunit;

namespace DorleVan.Tests.Account
{
    /// <summary>The account widget's rules, what a failed server call means for the user, and the session's state.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class AccountRulesTests
    {
        /// <summary>
        /// Each row gives a status and its four flags. Unknown gets the same layout as SignedOut.
        /// Checking and Suspended both count as a transient fault, but only Suspended offers a
        /// retry.
        /// </summary>
        [Theory]
        [InlineData(AccountStatus.SignedIn, true, false, false, false)]
        [InlineData(AccountStatus.SignedOut, false, false, true, false)]
        [InlineData(AccountStatus.Unknown, false, false, true, false)]
        [InlineData(AccountStatus.Checking, false, true, false, false)]
        [InlineData(AccountStatus.Suspended, false, true, false, true)]
        public void EachStatusShowsItsOwnLayout(AccountStatus status, bool signedIn, bool fault, bool signedOut, bool tryAgain)
        {
            // Comparing one tuple makes a failing row report all four flags together.
            Assert.Equal((signedIn, fault, signedOut, tryAgain),
                (AccountStatusFormatter.IsSignedIn(status), AccountStatusFormatter.IsTransientFaultState(status),
                 AccountStatusFormatter.IsSignedOut(status), AccountStatusFormatter.CanTryAgain(status)));
        }

        [Fact]
        public void TheNameLeadsAndTheEmailIsASecondLineOnlyUnderAName()
        {
            // The name comes back trimmed. With a name present, the email goes on a second line.
            Assert.Equal(("Ada L", "ada@x.org"), (AccountStatusFormatter.ResolvePrimaryName(" Ada L ", "ada@x.org"), AccountStatusFormatter.ResolveEmailLine("Ada L", "ada@x.org")));
            // With no name, the email becomes the primary line and the email line is null, so the
            // address is not shown twice.
            Assert.Equal(("ada@x.org", null), (AccountStatusFormatter.ResolvePrimaryName("", "ada@x.org"), AccountStatusFormatter.ResolveEmailLine("", "ada@x.org")));
            Assert.Equal("Ada L", AccountStatusFormatter.ResolveCompactLabel(AccountStatus.SignedIn, "Ada L", null));
            Assert.Null(AccountStatusFormatter.ResolveStatusDetail(AccountStatus.SignedIn));
        }

        /// <summary>
        /// A 401 means different things by call kind: bad credentials on login, an expired sign-in
        /// on an authenticated call. The USER_SUSPENDED reason code turns a 403 into UserSuspended.
        /// </summary>
        [Theory]
        [InlineData(CallKind.Login, 401, null, MessageKey.InvalidCredentials)]
        [InlineData(CallKind.AuthenticatedCall, 401, null, MessageKey.SignInExpired)]
        [InlineData(CallKind.AuthenticatedCall, 403, "USER_SUSPENDED", MessageKey.UserSuspended)]
        [InlineData(CallKind.Login, 429, null, MessageKey.TooManyAttempts)]
        [InlineData(CallKind.Login, 503, null, MessageKey.ServerUnavailable)]
        [InlineData(CallKind.Login, 500, null, MessageKey.ServerError)]
        public void AFailedReplyIsJudgedByItsReasonCodeThenItsStatus(CallKind kind, int status, string reason, MessageKey expected)
        {
            var outcome = new ServerCallOutcome { Kind = kind, HttpStatus = status, ErrorReasonCode = reason };
            Assert.Equal(expected, FailureDescriptor.FromResult(outcome).MessageKey);
        }

        [Fact]
        public void NoReplyIsATransportFailureAndARefusedVersionRaisesTheUpdateNotice()
        {
            // A transport failure wins over any status. The 401 here is ignored because no reply
            // arrived, and a timeout is reported apart from a general network failure.
            Assert.Equal((MessageKey.ServerTimeout, FailureKind.Timeout),
                Judge(new ServerCallOutcome { TransportFailed = true, TimedOut = true, HttpStatus = 401 }));
            Assert.Equal((MessageKey.NetworkUnavailable, FailureKind.Network), Judge(new ServerCallOutcome { TransportFailed = true }));
            // A 200 with a body that cannot be read is still a failure.
            Assert.Equal((MessageKey.ResponseUnreadable, FailureKind.ResponseUnreadable), Judge(new ServerCallOutcome { HttpStatus = 200, MalformedBody = true }));

            // Judging this reply is what leaves UpdateChecker holding an UpdateRequired notice,
            // and the next lines read that state back.
            Assert.Equal(MessageKey.ClientVersionUnsupported, Judge(new ServerCallOutcome { HttpStatus = 400, ErrorReasonCode = "client_version_unsupported" }).Item1);
            UpdateDecision decision = UpdateChecker.EnsureCheckedAsync().Result;
            Assert.True(decision.ShowsNotice);
            Assert.Equal(UpdateNoticeKind.UpdateRequired, decision.Kind);
            // Clears the notice so later tests in the collection start without it.
            UpdateChecker.Report(UpdateNoticeKind.None);
        }

        private static (MessageKey, FailureKind) Judge(ServerCallOutcome outcome)
        {
            FailureDescriptor failure = FailureDescriptor.FromResult(outcome);
            return (failure.MessageKey, failure.Kind);
        }

        /// <summary>
        /// AuthStatusService.Instance is process-wide, so the event count covers only what this
        /// test does between subscribing and the check.
        /// </summary>
        [Fact]
        public void ASessionTheServerEndedLeavesANoticeAndAPreviousSessionUntilTheNextSignIn()
        {
            var auth = AuthStatusService.Instance;
            int changes = 0;
            auth.AuthStateChanged += (_, _) => changes++;
            auth.SignedIn("token-1", "en-1", "Ada L", "ada@x.org");
            Assert.Equal((AccountStatus.SignedIn, true, "Ada L"), (auth.Status, auth.HasToken, auth.FullName));

            // A sign-out ended by the server drops the token, leaves a notice pending and records
            // a previous session in TokenManager.
            auth.SignedOut(endedByServer: true);
            Assert.Equal((AccountStatus.SignedOut, false, true), (auth.Status, auth.HasToken, auth.SignedOutNoticePending));
            Assert.True(TokenManager.Instance.HasPreviousSession());

            // The next sign-in clears both the previous session and the pending notice.
            auth.SignedIn("token-2", "en-2", "Ada L", "ada@x.org");
            Assert.False(TokenManager.Instance.HasPreviousSession());
            Assert.False(auth.SignedOutNoticePending);
            // The three changes are sign-in, sign-out and sign-in. The final sign-out comes after
            // this count and leaves the singleton signed out for other tests.
            Assert.Equal(3, changes);
            auth.SignedOut(endedByServer: false);
        }
    }
}
