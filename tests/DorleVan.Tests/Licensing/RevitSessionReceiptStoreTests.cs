/*
 * Drives the session receipt store through a receipt's life, intent then earned then retired, and
 * checks that malformed ids are refused before anything reaches disk. Each test points the store
 * at its own temporary folder through an environment variable set in the constructor, and deletes
 * that folder on dispose.
 */
using System;
using System.IO;
using DorleVan;
using Xunit;

namespace DorleVan.Tests.Licensing
{
    /// <summary>The on-disk receipts of Revit usage sessions (Intent before the reserve, Earned after).</summary>
    public class RevitSessionReceiptStoreTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dorlevan-receipts-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both ids are 32 lowercase hex characters, the form the store accepts.
        /// </summary>
        private const string Attempt = "0123456789abcdef0123456789abcdef";
        private const string Run = "fedcba9876543210fedcba9876543210";

        public RevitSessionReceiptStoreTests() => Environment.SetEnvironmentVariable("DORLEVAN_PENDING_SESSIONS_ROOT", _root);

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        [Fact]
        public void AnIntentBecomesAnEarnedReceiptThatCanBeRetired()
        {
            Assert.True(CoreRevitSessionReceiptStore.WriteRunIntent("acct", "proj", Attempt));
            var intent = Assert.Single(CoreRevitSessionReceiptStore.ListReceipts());
            Assert.Equal(("Intent", null), (intent.State, intent.RunId));

            // Passing the intent's creation time carries it over to the earned receipt, which
            // replaces the intent rather than joining it.
            Assert.True(CoreRevitSessionReceiptStore.WriteRunReceipt("acct", "proj", Attempt, Run, intent.CreatedAtUtc));
            var earned = Assert.Single(CoreRevitSessionReceiptStore.ListReceipts()); // the intent is gone
            Assert.Equal(("Earned", Run, intent.CreatedAtUtc), (earned.State, earned.RunId, earned.CreatedAtUtc));
            Assert.True(CoreRevitSessionReceiptStore.HasLiveRunReceipt("acct", Run, null));
            // A live receipt counts only for the account that wrote it.
            Assert.False(CoreRevitSessionReceiptStore.HasLiveRunReceipt("other", Run, null));

            Assert.True(CoreRevitSessionReceiptStore.RetireReceipt(earned));
            Assert.Empty(CoreRevitSessionReceiptStore.ListReceipts());
            // Retiring drops the receipt from the list but leaves a file ending in
            // .recovery-expired in the Revit subfolder.
            Assert.Single(Directory.GetFiles(Path.Combine(_root, "Revit"), "*.recovery-expired"));
        }

        [Theory]
        [InlineData("0123456789abcdef0123456789abcde")]  // 31 characters
        [InlineData("../../0123456789abcdef0123456789")] // a path
        public void IdsThatAreNotLowercase32HexAreRefusedAndNothingIsWritten(string id)
        {
            Assert.False(CoreRevitSessionReceiptStore.WriteRunIntent("acct", "proj", id));
            Assert.False(CoreRevitSessionReceiptStore.WriteRunReceipt("acct", "proj", Attempt, id));
            // Not even the store's root folder is created, so ids are checked before any directory
            // work.
            Assert.False(Directory.Exists(_root));
        }
    }
}
