/*
 * Checks the ETABS session receipts without a server: the exact record shape TryParse accepts, the
 * store's intent-attach-earned-clear sequence on disk, and the order and bound of the reconcile
 * plan. The fixture is used only to point the store at a fresh, empty folder before the disk test.
 */
using System.Text.Json.Nodes;
using DorleVan.Builder.Services.Licensing;
using Xunit;

namespace DorleVan.Builder.Tests.Server;

/// <summary>
/// FreshReceiptRoot sets a process-wide variable, so these tests share the collection that keeps
/// the server tests from running alongside them.
/// </summary>
[Collection(StandInCollection.Name)]
public sealed class ReceiptRulesTests(StandInFixture fx)
{
    /// <summary>
    /// Guid's "N" format gives 32 lower-case hex digits; the table shows the same length in upper
    /// case refused.
    /// </summary>
    private static string Key() => Guid.NewGuid().ToString("N");

    /// <summary>A record is read only in the exact v2 shape; anything else is left alone.</summary>
    [Theory]
    [InlineData(null, null, true)]
    [InlineData("SchemaVersion", "1", false)]
    [InlineData("Kind", "\"etabs\"", false)]
    [InlineData("ProjectId", "\" \"", false)]
    [InlineData("AttemptKey", "\"0123456789ABCDEF0123456789ABCDEF\"", false)]
    [InlineData("State", "\"Earned\"", false)]
    [InlineData("RunId", "\"{not-a-run}\"", false)]
    public void A_receipt_parses_only_in_the_exact_v2_shape(string? field, string? value, bool parses)
    {
        // A valid record is serialized first, then one field is replaced with a JSON literal, so
        // any refusal comes from that field alone; the null row leaves it intact and must parse.
        var record = JsonNode.Parse(EtabsSessionReceiptStore.Serialize(
            ReceiptState.Intent, "account", "project", Key(), runId: null, DateTime.UtcNow))!.AsObject();
        if (field is not null) record[field] = JsonNode.Parse(value!);

        Assert.Equal(parses, EtabsSessionReceiptStore.TryParse(record.ToJsonString()) is not null);
    }

    [Fact]
    public void An_intent_keeps_its_start_through_the_attach_and_gives_way_to_the_earned_receipt()
    {
        fx.FreshReceiptRoot();
        string attempt = Key(), run = Key();
        var started = DateTime.UtcNow.AddMinutes(-20);
        // A key not in the 32-hex form is refused and writes nothing.
        Assert.False(EtabsSessionReceiptStore.WriteIntent("account", "project", "not-an-attempt-key"));
        Assert.True(EtabsSessionReceiptStore.WriteIntent("account", "project", attempt, started));

        Assert.True(EtabsSessionReceiptStore.AttachRunId("account", "project", attempt, run));
        var attached = Assert.Single(EtabsSessionReceiptStore.ReadAll());
        // Attaching the run keeps the intent state and its start twenty minutes back rather than
        // the attach time.
        Assert.Equal((ReceiptState.Intent, run, started), (attached.State, attached.RunId, attached.CreatedAtUtc));

        Assert.True(EtabsSessionReceiptStore.WriteEarned("account", "project", attempt, run));
        EtabsSessionReceiptStore.ClearIntent("account", run, attempt);
        // After the earned write and the intent clear, exactly one record remains and it is the
        // earned one.
        Assert.Equal(ReceiptState.Earned, Assert.Single(EtabsSessionReceiptStore.ReadAll()).State);

        EtabsSessionReceiptStore.Clear("account", run, attempt);
        Assert.Empty(EtabsSessionReceiptStore.ReadAll());
    }

    /// <summary>
    /// Earned receipts at any age, intents only past the grace and not shadowed by an earned
    /// receipt of the same attempt, the current account only, oldest first, bounded.
    /// </summary>
    [Fact]
    public void The_reconcile_plan_takes_the_accounts_settleable_receipts_oldest_first()
    {
        var now = DateTime.UtcNow;
        string shadowedAttempt = Key();
        PendingEtabsSessionReceipt Receipt(string account, string attempt, string? run, ReceiptState state, double hoursAgo, string name)
            => new(account, "project", attempt, run, state, hoursAgo < 0 ? default : now.AddHours(-hoursAgo), name);
        var earned = Receipt("A", shadowedAttempt, Key(), ReceiptState.Earned, 4, "earned");
        var oldIntent = Receipt("A", Key(), null, ReceiptState.Intent, 3, "old");
        var receipts = new[]
        {
            Receipt("A", Key(), null, ReceiptState.Intent, 1, "within-grace"),
            oldIntent,
            Receipt("A", shadowedAttempt, null, ReceiptState.Intent, 5, "shadowed"),
            Receipt("B", Key(), null, ReceiptState.Intent, 6, "other-account"),
            Receipt("A", Key(), null, ReceiptState.Intent, -1, "no-start-time"),
            earned,
        };

        // With a bound of 5: the 1-hour intent is inside the grace, the 5-hour one shares the
        // earned receipt's attempt, one belongs to account B and one has no start time, leaving
        // earned (4 h) before old (3 h).
        Assert.Equal(new[] { earned, oldIntent }, EtabsSessionReconciler.Plan(receipts, "A", 5, now));
        // A bound of 1 keeps just the oldest settleable receipt.
        Assert.Equal(new[] { earned }, EtabsSessionReconciler.Plan(receipts, "A", 1, now));
    }
}
