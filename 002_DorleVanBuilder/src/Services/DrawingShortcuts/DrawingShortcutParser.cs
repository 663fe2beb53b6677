namespace DorleVan.Builder.Services.DrawingShortcuts;

/// <summary>
/// Kind of outcome one keydown has in the single-/two-key drawing accelerators.
/// </summary>
public enum ShortcutOutcome
{
    /// <summary>
    /// Ignored means the caller keeps the key. Pending means a prefix is buffered and waiting for a
    /// second key. Execute carries the command to run.
    /// </summary>
    Ignored,
    Pending,
    Execute
}

/// <summary>Outcome of feeding one keydown to <see cref="DrawingShortcutParser"/>.</summary>
public readonly record struct ShortcutResult(ShortcutOutcome Outcome, DrawingShortcut Command)
{
    public static readonly ShortcutResult Ignored = new(ShortcutOutcome.Ignored, DrawingShortcut.None);
    public static readonly ShortcutResult Pending = new(ShortcutOutcome.Pending, DrawingShortcut.None);
    /// <summary>Execute <paramref name="c"/>.</summary>
    public static ShortcutResult Run(DrawingShortcut c) => new(ShortcutOutcome.Execute, c);

    /// <summary>The parser owns this key (consumed as part of a sequence). Lets the caller decide whether to
    /// <c>e.Handled = true</c>.</summary>
    public bool OwnsKey => Outcome != ShortcutOutcome.Ignored;
}

/// <summary>
/// Single-/two-key keyboard accelerators for the drawing toolbar. Pure key→command logic with no WPF type,
/// so the first-key/timeout state machine is unit-testable headlessly.
/// </summary>
public sealed class DrawingShortcutParser
{
    /// <summary>A prefix buffers for 400 ms awaiting a second key.</summary>
    public const int SequenceTimeoutMs = 400;

    /// <summary>
    /// Checked before the prefix tables, so a letter listed here would never start a sequence. Keep
    /// these keys disjoint from the prefixes.
    /// </summary>
    private static readonly IReadOnlyDictionary<char, DrawingShortcut> Immediate =
        new Dictionary<char, DrawingShortcut>
        {
            ['z'] = DrawingShortcut.FitView, ['g'] = DrawingShortcut.Grid, ['b'] = DrawingShortcut.Beam,
            ['o'] = DrawingShortcut.Opening, ['f'] = DrawingShortcut.Foundation, ['m'] = DrawingShortcut.Move,
            ['a'] = DrawingShortcut.Angle,
        };

    /// <summary>
    /// The first letter of each pair must be a prefix key, or the pair can never be reached,
    /// because only prefixes are buffered.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DrawingShortcut> Sequences =
        new Dictionary<string, DrawingShortcut>(StringComparer.Ordinal)
        {
            ["sw"] = DrawingShortcut.ShearWall, ["cw"] = DrawingShortcut.CoreWall,
            ["cc"] = DrawingShortcut.Copy, ["rw"] = DrawingShortcut.RetainingWall, ["di"] = DrawingShortcut.Measure,
        };

    /// <summary>'c' alone = Column; 's' alone = Slab; 'r' alone = Rotate.</summary>
    private static readonly IReadOnlyDictionary<char, DrawingShortcut> PrefixAlsoCommand =
        new Dictionary<char, DrawingShortcut> { ['c'] = DrawingShortcut.Column, ['s'] = DrawingShortcut.Slab, ['r'] = DrawingShortcut.Rotate };

    private static readonly IReadOnlySet<char> PrefixOnly = new HashSet<char> { 'd' };

    /// <summary>
    /// Holds at most one letter, a prefix. Empty means no sequence is pending.
    /// </summary>
    private string _buffer = "";

    public bool HasPendingSequence => _buffer.Length > 0;
    public string PendingSequence => _buffer;

    public void Reset() => _buffer = "";

    /// <summary>Feed one single-key keydown (letters a–z, case-insensitive; any other key resets).</summary>
    public ShortcutResult Accept(char key)
    {
        var k = char.ToLowerInvariant(key);
        // Any non-letter drops a pending prefix without running its single-key command.
        if (k is < 'a' or > 'z')
        {
            Reset();
            return ShortcutResult.Ignored;
        }

        if (_buffer.Length == 0)
        {
            if (Immediate.TryGetValue(k, out var now)) { return ShortcutResult.Run(now); }
            if (PrefixAlsoCommand.ContainsKey(k) || PrefixOnly.Contains(k))
            {
                _buffer = k.ToString();
                return ShortcutResult.Pending;
            }

            return ShortcutResult.Ignored;
        }

        if (Sequences.TryGetValue(_buffer + k, out var pair))
        {
            Reset();
            return ShortcutResult.Run(pair);
        }

        // Unknown second key: drop the first, re-evaluate this key from a fresh buffer.
        Reset();
        // Recursion is at most one level deep because the buffer is now empty. E.g. 'c' then 'z':
        // Column is dropped and FitView runs. 'c' then 'g' runs Grid.
        return Accept(k);
    }

    /// <summary>Resolve a pending prefix that timed out: the first key alone still runs its own
    /// command (e.g. 'c' alone = column). PREFIX_ONLY ('d') resolves to nothing.</summary>
    public ShortcutResult Flush()
    {
        // Nothing pending gives Ignored, so a timeout that fires after the sequence already
        // completed does nothing.
        if (_buffer.Length == 0) { return ShortcutResult.Ignored; }
        var first = _buffer[0];
        Reset();
        return PrefixAlsoCommand.TryGetValue(first, out var cmd) ? ShortcutResult.Run(cmd) : ShortcutResult.Ignored;
    }

    // Facts of the tables.
    public static IReadOnlyCollection<char> ImmediateKeys => Immediate.Keys.ToList();
    public static IReadOnlyCollection<string> SequenceKeys => Sequences.Keys.ToList();
    /// <summary>Every key that can start a sequence ('c','s','r','d').</summary>
    public static IReadOnlyCollection<char> PrefixKeys => PrefixAlsoCommand.Keys.Concat(PrefixOnly).ToList();
}
