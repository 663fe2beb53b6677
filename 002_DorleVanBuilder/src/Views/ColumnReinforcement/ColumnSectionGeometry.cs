/*
 * Turns a reinforcement option plus section sizes in millimetres into immutable drawing data: the
 * concrete outline, cover and tie insets, bar centres and internal link rectangles. Build handles
 * rectangular sections and BuildCircular handles circular ones. Both return the shared Empty
 * instance for unusable input, so callers test IsEmpty rather than null. ColumnSectionRenderer
 * reads the result and scales it to pixels; every coordinate here is in millimetres, measured from
 * the section's top-left corner with Y growing downward.
 */
using DorleVan.Builder.Services.ColumnReinforcement;
using System;
using System.Collections.Generic;

namespace DorleVan.Builder.Views.ColumnReinforcement;

public sealed class ColumnSectionGeometry
{
    /// <summary>
    /// A zero-size rectangle makes IsEmpty true, which is how every rejected input is signalled.
    /// </summary>
    public static readonly ColumnSectionGeometry Empty = new(
        new SectionRect(0, 0, 0, 0),
        0, 0,
        Array.Empty<BarMarker>(),
        Array.Empty<LinkRect>());

    private ColumnSectionGeometry(
        SectionRect concreteRect,
        double coverInsetMm,
        double tieInsetMm,
        IReadOnlyList<BarMarker> barMarkers,
        IReadOnlyList<LinkRect> linkRects,
        double tieDiameterMm = 0,
        bool isCircular = false,
        double hoopRadiusMm = 0)
    {
        ConcreteRect = concreteRect;
        CoverInsetMm = coverInsetMm;
        TieInsetMm = tieInsetMm;
        BarMarkers = barMarkers;
        LinkRects = linkRects;
        TieDiameterMm = tieDiameterMm;
        IsCircular = isCircular;
        HoopRadiusMm = hoopRadiusMm;
    }

    public SectionRect ConcreteRect { get; }
    public double CoverInsetMm { get; }
    public double TieInsetMm { get; }
    public IReadOnlyList<BarMarker> BarMarkers { get; }
    public IReadOnlyList<LinkRect> LinkRects { get; }

    public double TieDiameterMm { get; }
    public bool IsCircular { get; }
    public double HoopRadiusMm { get; }

    public bool IsEmpty => ConcreteRect.WidthMm <= 0 || ConcreteRect.DepthMm <= 0;

    public static ColumnSectionGeometry Build(ColumnReinforcementOption? option, double widthMm, double depthMm, double coverMm, double tieDiameterMm)
    {
        if (option == null || widthMm <= 0 || depthMm <= 0 || option.TotalBarCount <= 0)
        {
            return Empty;
        }

        double mainDia = option.MainBarDiameterMm;
        if (mainDia <= 0)
        {
            return Empty;
        }

        // Offset of a corner bar's centre from each face; for example, cover 40, tie 10 and bar 20
        // give 40 + 10 + 10 = 60 mm.
        double d = coverMm + tieDiameterMm + mainDia / 2.0;

        double defaultX = d;
        double defaultY = d;
        double defaultRight = widthMm - d;
        double defaultBottom = depthMm - d;

        // Bounds of the outer tie at the cover line; every internal link is clamped to lie inside
        // them.
        double outerTieLeft = coverMm;
        double outerTieRight = widthMm - coverMm;
        double outerTieTop = coverMm;
        double outerTieBottom = depthMm - coverMm;

        var bars = new List<BarMarker>(option.TotalBarCount);
        // Keys are coordinates rounded to 0.001 mm, so a corner bar listed in both the width and
        // depth centres, for example (60, 60), is added only once.
        var seen = new HashSet<(long, long)>();
        void AddBar(double x, double y)
        {
            var key = (Round(x), Round(y));
            if (!seen.Add(key)) return;
            bars.Add(new BarMarker(x, y, mainDia));
        }

        // Width-direction centres sit on the top and bottom bar rows, and depth-direction centres
        // sit on the left and right bar columns.
        foreach (double cx in option.WidthDirectionBarCentersMm)
        {
            AddBar(cx, defaultY);
            AddBar(cx, defaultBottom);
        }

        foreach (double cy in option.DepthDirectionBarCentersMm)
        {
            AddBar(defaultX, cy);
            AddBar(defaultRight, cy);
        }

        var links = new List<LinkRect>(option.TotalInternalLinkCount);

        IReadOnlyList<double> widthCenters = option.WidthDirectionBarCentersMm;
        IReadOnlyList<double> depthCenters = option.DepthDirectionBarCentersMm;
        // Half a bar plus half a tie, so a link rectangle runs along the tie centreline around the
        // bars it wraps.
        double barR = mainDia / 2.0 + tieDiameterMm / 2.0;

        // This value becomes TieInsetMm, so the renderer's tie outline lies at the cover line.
        double cover = coverMm;

        // A horizontal-results link spans between two width-direction bars and runs the full depth
        // from the top bar row to the bottom bar row; indices are one-based, and an out-of-range
        // index falls back to the left column.
        foreach (InternalLink seg in option.HorizontalInternalLinksResult.Links)
        {
            double yCenter = defaultY;
            double xLeft = CenterAt(widthCenters, seg.LeftBarIndex, defaultX);
            double xRight = CenterAt(widthCenters, seg.RightBarIndex, defaultX);
            AddLink(Math.Min(xLeft, xRight) - barR, Math.Min(yCenter, defaultBottom) - barR,
                    Math.Max(xLeft, xRight) + barR, Math.Max(yCenter, defaultBottom) + barR,
                    seg.IsSelfLink);
        }

        // A vertical-results link spans the full width between the left and right bar columns, and
        // its top and bottom come from two depth-direction bars.
        foreach (InternalLink seg in option.VerticalInternalLinksResult.Links)
        {
            double yTop = CenterAt(depthCenters, seg.LeftBarIndex, defaultY);
            double yBottom = CenterAt(depthCenters, seg.RightBarIndex, defaultY);
            AddLink(Math.Min(defaultX, defaultRight) - barR, Math.Min(yTop, yBottom) - barR,
                    Math.Max(defaultX, defaultRight) + barR, Math.Max(yTop, yBottom) + barR,
                    seg.IsSelfLink);
        }

        // Clamping keeps links inside the outer tie; for example, with width 400 and cover 40, an
        // xMax of 370 stays 370, but 365 + 5 + 400 would become 360.
        void AddLink(double xMin, double yMin, double xMax, double yMax, bool isSelf)
        {
            xMin = Clamp(xMin, outerTieLeft, outerTieRight);
            xMax = Clamp(xMax, outerTieLeft, outerTieRight);
            yMin = Clamp(yMin, outerTieTop, outerTieBottom);
            yMax = Clamp(yMax, outerTieTop, outerTieBottom);
            links.Add(new LinkRect(xMin, yMin, xMax - xMin, yMax - yMin, isSelf));
        }

        return new ColumnSectionGeometry(
            new SectionRect(0, 0, widthMm, depthMm),
            coverMm,
            cover,
            bars,
            links,
            tieDiameterMm);
    }

    /// <summary>
    /// Builds the concrete / bar / hoop geometry for a circular column. The bars follow a single ring at
    /// <paramref name="option"/>.<see cref="ColumnReinforcementOption.RingRadiusMm"/> from the centre (derived from
    /// cover, tie and bar size when that is not set), the hoop is placed on the tie centreline, and the column outline
    /// is a circle of the given diameter. Returns <see cref="Empty"/> for a non-circular option or a
    /// non-positive diameter.
    /// </summary>
    public static ColumnSectionGeometry BuildCircular(ColumnReinforcementOption? option, double diameterMm, double coverMm, double tieDiameterMm)
    {
        if (option == null || !option.IsCircular || diameterMm <= 0 || option.TotalBarCount <= 0 || option.MainBarDiameterMm <= 0)
        {
            return Empty;
        }

        double radius = diameterMm / 2.0;
        // Derived example: diameter 400 gives radius 200, and cover 40, tie 10 and bar 20 give 200
        // − 40 − 10 − 10 = 140 mm.
        double ringRadius = option.RingRadiusMm > 0 ? option.RingRadiusMm : radius - coverMm - tieDiameterMm - option.MainBarDiameterMm / 2.0;
        if (ringRadius <= 0)
        {
            return Empty;
        }

        // With the same numbers the hoop centreline is at 200 − 40 − 5 = 155 mm; if that is not
        // positive, the cover line is used instead.
        double hoopRadius = radius - coverMm - tieDiameterMm / 2.0;
        if (hoopRadius <= 0)
        {
            hoopRadius = radius - coverMm;
        }

        int n = option.TotalBarCount;
        var bars = new List<BarMarker>(n);
        for (int i = 0; i < n; i++)
        {
            // Angles start at −90°, which is the top because Y grows downward; with n = 4 the bars
            // land at top, right, bottom and left, offset by the radius into the bounding square.
            double angle = -Math.PI / 2.0 + 2.0 * Math.PI * i / n;
            double x = radius + ringRadius * Math.Cos(angle);
            double y = radius + ringRadius * Math.Sin(angle);
            bars.Add(new BarMarker(x, y, option.MainBarDiameterMm));
        }

        // A circular section has no internal links, and both insets equal the cover.
        return new ColumnSectionGeometry(
            new SectionRect(0, 0, diameterMm, diameterMm),
            coverMm,
            coverMm,
            bars,
            Array.Empty<LinkRect>(),
            tieDiameterMm,
            isCircular: true,
            hoopRadiusMm: hoopRadius);
    }

    /// <summary>
    /// Converts a one-based bar index to a centre and returns the fallback when the index is 0,
    /// negative or past the end.
    /// </summary>
    private static double CenterAt(IReadOnlyList<double> centers, int oneBasedIndex, double fallback)
    {
        int zeroIdx = oneBasedIndex - 1;
        if (zeroIdx < 0 || zeroIdx >= centers.Count)
        {
            return fallback;
        }
        return centers[zeroIdx];
    }

    /// <summary>
    /// Scales to thousandths of a millimetre before rounding, so centres that differ by less than
    /// about 0.0005 mm share a key.
    /// </summary>
    private static long Round(double v) => (long)Math.Round(v * 1000.0, MidpointRounding.AwayFromZero);

    private static double Clamp(double v, double lo, double hi) => v < lo ? lo : (v > hi ? hi : v);
}
