namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// Lays the bars of one face out evenly between its corner bars and picks the internal links: a
/// corner bar is held by the outer tie, and an intermediate bar whose clear distance to the
/// nearest held bar on either side exceeds the limit is held by a link.
/// </summary>
public static class InternalLinkPlanner
{
    /// <summary>
    /// Corner bar centres sit cover + link + half a bar in from each end of the face (all mm).
    /// A negative clear spacing means the bars overlap. The layout is the same for either
    /// direction; the direction only names the face.
    /// </summary>
    public static LinkLayout PlanInternalLinks(
        double faceLengthMm,
        int barCount,
        double coverMm,
        double linkDiameterMm,
        double barDiameterMm,
        LinkDirection direction,
        double maxClearSpacingMm,
        InternalLinksPairingMode pairingMode)
    {
        if (barCount < 2)
            return new LinkLayout();

        double offset = coverMm + linkDiameterMm + barDiameterMm / 2.0;
        double centreSpacing = (faceLengthMm - 2.0 * offset) / (barCount - 1);
        double[] positions = Enumerable.Range(0, barCount).Select(i => offset + i * centreSpacing).ToArray();

        int last = barCount - 1;
        var held = new bool[barCount];
        held[0] = held[last] = true;
        int previousHeld = 0;
        for (int i = 1; i < last; i++)
        {
            double toLeft = positions[i] - positions[previousHeld] - barDiameterMm;
            double toRight = positions[last] - positions[i] - barDiameterMm;
            if (Math.Min(toLeft, toRight) > maxClearSpacingMm)
            {
                held[i] = true;
                previousHeld = i;
            }
        }

        return new LinkLayout
        {
            BarPositionsMm = positions,
            CenterSpacingMm = centreSpacing,
            ClearSpacingMm = centreSpacing - barDiameterMm,
            Links = pairingMode == InternalLinksPairingMode.Mirror ? MirrorLinks(held) : NearestLinks(held),
        };
    }

    /// <summary>Each held intermediate bar is linked with its mirror image; the middle bar of an odd face gets a self link.</summary>
    private static List<InternalLink> MirrorLinks(bool[] held)
    {
        var links = new List<InternalLink>();
        int last = held.Length - 1;
        for (int i = 1; i <= last - i; i++)
        {
            if (held[i] || held[last - i])
                links.Add(new InternalLink(i, last - i, i == last - i));
        }
        return links;
    }

    /// <summary>Held intermediate bars are linked two by two in order; an odd one out gets a self link.</summary>
    private static List<InternalLink> NearestLinks(bool[] held)
    {
        var bars = Enumerable.Range(1, held.Length - 2).Where(i => held[i]).ToList();
        var links = new List<InternalLink>();
        for (int k = 0; k < bars.Count; k += 2)
        {
            links.Add(k + 1 < bars.Count
                ? new InternalLink(bars[k], bars[k + 1], false)
                : new InternalLink(bars[k], bars[k], true));
        }
        return links;
    }
}
