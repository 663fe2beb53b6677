/*
 * The tests feed DrawingShortcutParser one key at a time and check each outcome: Execute with a
 * command, Pending while a sequence may continue, or Ignored. Flush ends a pending sequence as a
 * timeout would. Run maps any non-Execute result to DrawingShortcut.None, so one assertion covers
 * both the command and its absence.
 */
using DorleVan.Builder.Services.DrawingShortcuts;
using Xunit;

namespace DorleVan.Builder.Tests.Plans;

public class DrawingShortcutTests
{
    private static DrawingShortcut Run(ShortcutResult r) =>
        r.Outcome == ShortcutOutcome.Execute ? r.Command : DrawingShortcut.None;

    [Fact]
    public void Keys_RunTheirToolAtOnce_OrAfterASecondKey_OrWhenTheSequenceTimesOut()
    {
        var parser = new DrawingShortcutParser();

        // Upper-case 'B' runs Beam at once.
        Assert.Equal(DrawingShortcut.Beam, Run(parser.Accept('B')));
        Assert.Equal(ShortcutOutcome.Pending, parser.Accept('s').Outcome);
        // 's' then 'w' completes the ShearWall sequence.
        Assert.Equal(DrawingShortcut.ShearWall, Run(parser.Accept('w')));
        Assert.Equal(ShortcutOutcome.Pending, parser.Accept('c').Outcome);
        // Flush on a lone pending 'c' runs Column and clears the sequence.
        Assert.Equal(DrawingShortcut.Column, Run(parser.Flush()));
        Assert.False(parser.HasPendingSequence);
    }

    [Fact]
    public void Sequences_DropAnUnknownPrefix_ResetOnNonLetters_AndAPrefixOnlyKeyRunsNothing()
    {
        var parser = new DrawingShortcutParser();

        parser.Accept('c');
        Assert.Equal(DrawingShortcut.FitView, Run(parser.Accept('z')));   // 'c' is dropped, 'z' runs alone
        parser.Accept('c');
        Assert.Equal(DrawingShortcut.Copy, Run(parser.Accept('c')));
        parser.Accept('r');
        // A digit is ignored and clears the pending 'r', so the following Flush has nothing to
        // run.
        Assert.Equal(ShortcutOutcome.Ignored, parser.Accept('1').Outcome);
        Assert.Equal(ShortcutOutcome.Ignored, parser.Flush().Outcome);     // the digit cleared 'r'
        parser.Accept('d');
        // A lone 'd' runs nothing, even when flushed.
        Assert.Equal(ShortcutOutcome.Ignored, parser.Flush().Outcome);
        parser.Accept('d');
        Assert.Equal(DrawingShortcut.Measure, Run(parser.Accept('i')));
        Assert.Equal(ShortcutOutcome.Ignored, parser.Accept('x').Outcome);
        // The immediate and prefix key sets share no key, so a key either runs at once or waits
        // for a second key.
        Assert.Empty(DrawingShortcutParser.ImmediateKeys.Intersect(DrawingShortcutParser.PrefixKeys));
    }
}
