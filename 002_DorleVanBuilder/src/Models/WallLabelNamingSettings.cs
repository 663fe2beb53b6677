using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Builder.Models;

/// <summary>
/// How walls are labelled. A core wall label is core prefix, core sequence, separator, wall prefix
/// and wall sequence ("C1-W1"); a shear wall label is prefix and sequence ("W1"). This is a display
/// label layer, separate from the ETABS section names.
/// </summary>
public class WallLabelNamingSettings
{
    public const string Numbers = "Numbers";
    public const string Letters = "Letters";

    /// <summary>
    /// The sequence types offered for each counter.
    /// </summary>
    public static IEnumerable<string> SequenceTypes { get; } = new[] { Numbers, Letters };

    public string CoreNamePrefix { get; set; } = "C";
    public string CoreSequenceType { get; set; } = Numbers;
    public string CoreWallSeparator { get; set; } = "-";
    public string CoreWallNamePrefix { get; set; } = "W";
    public string CoreWallSequenceType { get; set; } = Numbers;
    public string ShearWallNamePrefix { get; set; } = "W";
    public string ShearWallSequenceType { get; set; } = Numbers;

    public string FormatCoreWallLabel(int core, int wall) =>
        CoreNamePrefix + FormatSequence(core, CoreSequenceType) + CoreWallSeparator
        + CoreWallNamePrefix + FormatSequence(wall, CoreWallSequenceType);

    public string FormatShearWallLabel(int wall) =>
        ShearWallNamePrefix + FormatSequence(wall, ShearWallSequenceType);

    /// <summary>
    /// Writes n (counting from 1) in the sequence type: "Letters" gives A … Z, AA, AB …; a type
    /// holding digits, such as "C001", pads n with zeros to that many digits (7 gives "007"); any
    /// other type gives the plain number.
    /// </summary>
    public static string FormatSequence(int n, string sequenceType)
    {
        if (sequenceType == Letters)
        {
            var letters = string.Empty;
            for (int rest = n; rest > 0; rest = (rest - 1) / 26)
                letters = (char)('A' + (rest - 1) % 26) + letters;
            return letters;
        }
        int width = (sequenceType ?? string.Empty).Count(char.IsDigit);
        return n.ToString(new string('0', Math.Max(1, width)));
    }

    /// <summary>
    /// Reads a letter sequence back, ignoring case: "A" gives 1, "Z" 26, "AA" 27. Text holding
    /// anything but letters gives 0.
    /// </summary>
    public static int FromLetters(string letters)
    {
        int n = 0;
        foreach (char c in letters.ToUpperInvariant())
        {
            if (c < 'A' || c > 'Z') return 0;
            n = n * 26 + (c - 'A' + 1);
        }
        return n;
    }
}
