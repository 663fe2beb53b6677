namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// One internal link between two bars of a face, by one-based bar index along the face. A link on a
/// single bar (a cross-tie) has both indices equal.
/// </summary>
public sealed record InternalLink(int LeftBarIndex, int RightBarIndex)
{
    public bool IsSelfLink => LeftBarIndex == RightBarIndex;
}

/// <summary>The bars of one face (centre positions from the section edge, in mm) and the internal links that restrain them.</summary>
public sealed class LinkLayout
{
    public LinkDirection Direction { get; init; }
    public IReadOnlyList<double> BarPositionsMm { get; init; } = Array.Empty<double>();
    public double CenterSpacingMm { get; init; }
    /// <summary>Centre spacing less one bar diameter; negative when neighbouring bars overlap.</summary>
    public double ClearSpacingMm { get; init; }
    public IReadOnlyList<InternalLink> Links { get; init; } = Array.Empty<InternalLink>();
}

/// <summary>
/// Places a face's bars evenly between the corner bars and chooses the internal links: the corner
/// bars are held by the perimeter tie, and no other bar may sit more than the allowed clear
/// distance from a restrained bar.
/// </summary>
public static class InternalLinkPlanner
{
    public static LinkLayout PlanInternalLinks(
        double sectionDimensionMm,
        int barCount,
        double coverMm,
        double linkDiameterMm,
        double barDiameterMm,
        LinkDirection direction,
        double maxClearRestraintSpacingMm,
        InternalLinksPairingMode pairingMode)
    {
        // Corner bar centres sit cover + link + half a bar in from each face. Example: cover 40,
        // link 10, bar 20 in a 400 face gives 60 and 340.
        double edge = coverMm + linkDiameterMm + barDiameterMm / 2.0;
        double span = sectionDimensionMm - 2.0 * edge;
        int n = Math.Max(barCount, 0);
        double centerSpacing = n > 1 ? span / (n - 1) : 0;
        var positions = Enumerable.Range(0, n).Select(i => edge + centerSpacing * i).ToArray();
        double clearSpacing = centerSpacing - barDiameterMm;

        var layout = new LinkLayout
        {
            Direction = direction,
            BarPositionsMm = positions,
            CenterSpacingMm = centerSpacing,
            ClearSpacingMm = clearSpacing,
        };
        if (n < 3 || clearSpacing < 0)
            return layout;

        double Clear(int a, int b) => Math.Abs(positions[b - 1] - positions[a - 1]) - barDiameterMm;

        // Left to right: a bar too far from the last restrained bar is covered by restraining the
        // farthest bar that still lies within reach of it. The right corner ends the walk.
        var restrained = new SortedSet<int>();
        int last = 1;
        for (int i = 2; i < n;)
        {
            if (Clear(i, last) <= maxClearRestraintSpacingMm) { i++; continue; }
            int k = i;
            while (k + 1 <= n && Clear(i, k + 1) <= maxClearRestraintSpacingMm) k++;
            if (k == n) break;
            restrained.Add(k);
            last = k;
            i = k + 1;
        }

        var links = new List<InternalLink>();
        if (pairingMode == InternalLinksPairingMode.Mirror)
        {
            // Each restrained bar is tied to its mirror; the centre bar of an odd face gets a cross-tie.
            foreach (int k in restrained.ToList())
                restrained.Add(n + 1 - k);
            foreach (int k in restrained.Where(k => k <= n + 1 - k))
                links.Add(new InternalLink(k, n + 1 - k));
        }
        else
        {
            // Neighbouring restrained bars share one link; an odd one out gets a cross-tie.
            var list = restrained.ToList();
            for (int j = 0; j < list.Count; j += 2)
                links.Add(j + 1 < list.Count ? new InternalLink(list[j], list[j + 1]) : new InternalLink(list[j], list[j]));
        }

        return new LinkLayout
        {
            Direction = direction,
            BarPositionsMm = positions,
            CenterSpacingMm = centerSpacing,
            ClearSpacingMm = clearSpacing,
            Links = links,
        };
    }
}
