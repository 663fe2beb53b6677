/*
 * Finds snap candidates near a cursor position over lines, circles, arcs and elliptical arcs.
 * CollectSnapPoints walks each primitive and adds its endpoints, midpoints, centers, quadrants,
 * nearest points and, when a reference point is given, perpendicular points. It then tests every
 * unordered pair of primitives for intersections. Every candidate passes through one distance
 * filter around the mouse, and each is tagged with a kind string and a priority number.
 * Intersections are computed only for line and circle/arc pairs, so elliptical arcs never produce
 * INT points.
 */
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

/// <summary>Snap target: point + snap type + priority.</summary>
public readonly struct SnapPoint(Vec2 point, string type, int priority)
{
    public readonly Vec2 Point = point;
    /// <summary>
    /// Stores the constructor's type string, such as "END" or "NEAR".
    /// </summary>
    public readonly string Kind = type;
    public readonly int Priority = priority;
}

/// <summary>
/// Semantic snap computation (vertex/intersection/midpoint/center/quadrant/
/// perpendicular/nearest) over lines, circles, arcs and elliptical arcs.
/// </summary>
public static class SnapCalculator
{
    /// <summary>
    /// Priority numbers run from 0 for endpoints to 6 for nearest points, in the order declared
    /// here.
    /// </summary>
    private const int PEnd = 0;
    private const int PInt = 1;
    private const int PMid = 2;
    private const int PCen = 3;
    private const int PQua = 4;
    private const int PPerp = 5;
    private const int PNear = 6;

    /// <summary>Semantic snap points near <paramref name="mouse"/> (world).</summary>
    public static List<SnapPoint> CollectSnapPoints(
        IReadOnlyList<CadPrimitive> primitives,
        Vec2 mouse,
        double tol,
        Vec2? perpRef)
    {
        var list = new List<SnapPoint>(32);
        var tol2 = tol * tol;

        // Keeps a point only if its squared distance to the mouse is at most 9·tol², so the snap
        // radius is 3·tol. For example, tol=2 gives a radius of 6, and a point offset (4,4) is
        // kept because 32 ≤ 36.
        void add(Vec2 p, string type, int prio)
        {
            var dx = p.X - mouse.X;
            var dy = p.Y - mouse.Y;
            if (dx * dx + dy * dy <= tol2 * 9.0)
            {
                list.Add(new SnapPoint(p, type, prio));
            }
        }

        foreach (var p in primitives)
        {
            if (p is CadLine l)
            {
                add(l.A, "END", PEnd);
                add(l.B, "END", PEnd);
                add(l.Midpoint, "MID", PMid);
                // The nearest point is clamped onto the segment, so it never lies on the line's
                // extension.
                var np = NearestOnSegment(l.A, l.B, mouse);
                if (np != null)
                {
                    add(np.Value, "NEAR", PNear);
                }

                if (perpRef != null)
                {
                    // Yields no point when the foot of the perpendicular from the reference falls
                    // outside the segment.
                    var perp = PerpendicularFoot(l.A, l.B, perpRef.Value);
                    if (perp != null)
                    {
                        add(perp.Value, "PERP", PPerp);
                    }
                }
            }
            else if (p is CadCircle c)
            {
                add(c.Center, "CEN", PCen);
                foreach (var q in Quadrants(c.Center, c.Radius))
                {
                    add(q, "QUA", PQua);
                }

                add(NearestOnCircle(c.Center, c.Radius, mouse), "NEAR", PNear);
                if (perpRef != null)
                {
                    // On a circle, the perpendicular snap is the point where the radius through
                    // the reference meets the circle.
                    add(NearestOnCircle(c.Center, c.Radius, perpRef.Value), "PERP", PPerp);
                }
            }
            else if (p is CadArc a)
            {
                add(a.Start, "END", PEnd);
                add(a.End, "END", PEnd);
                add(a.Midpoint, "MID", PMid);
                add(a.Center, "CEN", PCen);
                foreach (var q in ArcQuadrants(a))
                {
                    add(q, "QUA", PQua);
                }

                add(NearestOnArc(a, mouse), "NEAR", PNear);
                if (perpRef != null)
                {
                    var proj = NearestOnCircle(a.Center, a.Radius, perpRef.Value);
                    // The radial projection only counts if its angle lies inside the arc's sweep.
                    if (ArcContainsPoint(a, proj))
                    {
                        add(proj, "PERP", PPerp);
                    }
                }
            }
            else if (p is CadEllipticalArc e)
            {
                add(e.Center, "CEN", PCen);
                foreach (var q in e.AxisCandidates())
                {
                    add(q, "QUA", PQua);
                }

                // A full ellipse has no ends, so END and MID are added only for partial arcs.
                if (!e.IsFullEllipse)
                {
                    add(e.Start, "END", PEnd);
                    add(e.End, "END", PEnd);
                    add(e.Midpoint, "MID", PMid);
                }

                add(NearestOnElliptical(e, mouse), "NEAR", PNear);
            }
        }

        // Intersections, INT: line–line, line–curve, curve–curve.
        for (var i = 0; i < primitives.Count; i++)
        {
            // Starting j at i+1 tests each unordered pair once, which is quadratic in the
            // primitive count.
            for (var j = i + 1; j < primitives.Count; j++)
            {
                foreach (var p in LineIntersections(primitives[i], primitives[j]))
                {
                    add(p, "INT", PInt);
                }
            }
        }

        return list;
    }

    /// <summary>Closest point on segment <c>[a,b]</c> to <paramref name="p"/>.</summary>
    private static Vec2? NearestOnSegment(Vec2 a, Vec2 b, Vec2 p)
    {
        var ab = b - a;
        var den = ab.LengthSq;
        // A degenerate segment collapses to its start point.
        if (den < 1e-18)
        {
            return a;
        }

        // The projection parameter is clamped to [0,1]. For a=(0,0), b=(10,0) and p=(12,3), t=1.2
        // becomes 1, giving (10,0).
        var t = Math.Clamp((p - a).Dot(ab) / den, 0.0, 1.0);
        return a + ab * t;
    }

    /// <summary>Closest point on circle to <paramref name="p"/> (any direction).</summary>
    private static Vec2 NearestOnCircle(Vec2 c, double r, Vec2 p)
    {
        var d = p - c;
        var len = d.Length;
        // A point at the center is equidistant from the whole circle, so the angle-zero point is
        // returned.
        if (len < 1e-12)
        {
            return new Vec2(c.X + r, c.Y);
        }

        // Scales the offset to length r. For c=(0,0), r=5 and p=(6,8), len=10, so the result is
        // (3,4).
        return c + d * (r / len);
    }

    /// <summary>Closest point on an arc (falls back to the nearest endpoint).</summary>
    private static Vec2 NearestOnArc(CadArc a, Vec2 p)
    {
        var cand = NearestOnCircle(a.Center, a.Radius, p);
        if (ArcContainsPoint(a, cand))
        {
            return cand;
        }

        // Outside the sweep, the nearer endpoint wins, and a tie goes to Start.
        return (a.Start - p).LengthSq <= (a.End - p).LengthSq ? a.Start : a.End;
    }

    /// <summary>Closest point on an ellipse (sampling + golden refine).</summary>
    private static Vec2 NearestOnElliptical(CadEllipticalArc e, Vec2 p)
    {
        var s = e.StartParam;
        // A sweep from CadAngles.Norm that is zero or negative is replaced by a full turn.
        var sw = e.IsFullEllipse ? Math.PI * 2.0 : CadAngles.Norm(e.EndParam - e.StartParam);
        if (sw <= 0)
        {
            sw = Math.PI * 2.0;
        }

        // Coarse pass over 97 evenly spaced samples (i runs from 0 to n inclusive) to find the
        // best parameter.
        const int n = 96;
        var best = double.MaxValue;
        var tb = s;
        for (var i = 0; i <= n; i++)
        {
            var t = s + sw * i / n;
            var dd = (e.PointAt(t) - p).LengthSq;
            if (dd < best)
            {
                best = dd;
                tb = t;
            }
        }

        // Brackets one sample step on each side of the best sample. Each of the 40 steps keeps
        // 0.618 of the interval, so the interval ends at about 4.4e-9 of its starting width.
        var lo = tb - sw / n;
        var hi = tb + sw / n;
        for (var k = 0; k < 40; k++)
        {
            var m1 = lo + (hi - lo) * 0.382;
            var m2 = lo + (hi - lo) * 0.618;
            if ((e.PointAt(m1) - p).LengthSq < (e.PointAt(m2) - p).LengthSq)
            {
                hi = m2;
            }
            else
            {
                lo = m1;
            }
        }

        return e.PointAt((lo + hi) * 0.5);
    }

    /// <summary>
    /// Unlike NearestOnSegment, returns null for a degenerate segment or for a foot beyond the 1e-9
    /// tolerance. The clamp only trims that tolerance overshoot.
    /// </summary>
    private static Vec2? PerpendicularFoot(Vec2 a, Vec2 b, Vec2 p)
    {
        var ab = b - a;
        var den = ab.LengthSq;
        if (den < 1e-18)
        {
            return null;
        }

        var t = (p - a).Dot(ab) / den;
        if (t < -1e-9 || t > 1.0 + 1e-9)
        {
            return null;
        }

        return a + ab * Math.Clamp(t, 0.0, 1.0);
    }

    private static IEnumerable<Vec2> Quadrants(Vec2 c, double r)
    {
        yield return new Vec2(c.X + r, c.Y);
        yield return new Vec2(c.X - r, c.Y);
        yield return new Vec2(c.X, c.Y + r);
        yield return new Vec2(c.X, c.Y - r);
    }

    /// <summary>
    /// Tests the angles 0, π/2, π and 3π/2, keeping each one that CadAngles.InCcwSweep places
    /// inside the arc.
    /// </summary>
    private static IEnumerable<Vec2> ArcQuadrants(CadArc a)
    {
        for (var i = 0; i < 4; i++)
        {
            var ang = i * (Math.PI / 2.0);
            if (CadAngles.InCcwSweep(ang, a.StartAngle, a.EndAngle))
            {
                yield return a.PointAt(ang);
            }
        }
    }

    /// <summary>
    /// Only the direction from the center matters here: the point's distance from the center is
    /// ignored.
    /// </summary>
    private static bool ArcContainsPoint(CadArc a, Vec2 p) =>
        CadAngles.InCcwSweep(Math.Atan2(p.Y - a.Center.Y, p.X - a.Center.X), a.StartAngle, a.EndAngle);

    // ----- Intersections INT -----
    private static IEnumerable<Vec2> LineIntersections(CadPrimitive a, CadPrimitive b)
    {
        // Any pair that includes an elliptical arc or another type falls through every branch and
        // returns an empty list.
        var r = new List<Vec2>();
        if (IsLine(a) && IsLine(b))
        {
            LineLine((CadLine)a, (CadLine)b, r);
        }
        else if (IsLine(a) && IsCircleOrArc(b))
        {
            LineCurve((CadLine)a, b, r);
        }
        else if (IsCircleOrArc(a) && IsLine(b))
        {
            // The operands are swapped so the line always comes first.
            LineCurve((CadLine)b, a, r);
        }
        else if (IsCircleOrArc(a) && IsCircleOrArc(b))
        {
            CurveCurve(a, b, r);
        }

        return r;
    }

    private static void LineLine(CadLine a, CadLine b, List<Vec2> r)
    {
        var d1 = a.B - a.A;
        var d2 = b.B - b.A;
        var cr = d1.Cross(d2);
        // Parallel or collinear lines give no point, even when they overlap.
        if (Math.Abs(cr) < 1e-15)
        {
            return;
        }

        var w = b.A - a.A;
        // t1 and t2 are the parameters along each segment. For a=(0,0)-(2,0) and b=(1,-1)-(1,1),
        // cr=4 and both parameters equal 0.5, giving the point (1,0).
        var t1 = w.Cross(d2) / cr;
        var t2 = w.Cross(d1) / cr;
        if (t1 >= -1e-9 && t1 <= 1.0 + 1e-9 && t2 >= -1e-9 && t2 <= 1.0 + 1e-9)
        {
            r.Add(a.A + d1 * t1);
        }
    }

    // Unified (center, radius, arc?) view over Circle or Arc.
    private static (Vec2 Ctr, double R, CadArc? A) AsCc(CadPrimitive p) => p switch
    {
        CadCircle c => (c.Center, c.Radius, null),
        CadArc a => (a.Center, a.Radius, a),
        _ => (default, 0.0, null),
    };

    private static void LineCurve(CadLine l, CadPrimitive c, List<Vec2> r)
    {
        // For a circle, arc is null, which means no sweep restriction.
        var (ctr, rad, arc) = AsCc(c);
        var d = l.B - l.A;
        var f = l.A - ctr;
        // Solves |f + t·d|² = r² as a quadratic in t. For the line (-10,0)-(10,0) and radius 5 at
        // the origin, the coefficients are 400, -400 and 75, the roots are 0.25 and 0.75, and the
        // hits are (-5,0) and (5,0).
        var aCoef = d.Dot(d);
        var bCoef = 2.0 * f.Dot(d);
        var cCoef = f.Dot(f) - rad * rad;
        var disc = bCoef * bCoef - 4.0 * aCoef * cCoef;
        // A negative discriminant means a miss, and a zero-length line is skipped. A tangent line
        // yields two equal roots, so the same point is added twice.
        if (disc < 0 || aCoef < 1e-18)
        {
            return;
        }

        disc = Math.Sqrt(disc);
        var t1 = (-bCoef - disc) / (2.0 * aCoef);
        var t2 = (-bCoef + disc) / (2.0 * aCoef);
        foreach (var t in new[] { t1, t2 })
        {
            if (t < -1e-9 || t > 1.0 + 1e-9)
            {
                continue;
            }

            var p = l.A + d * t;
            if (arc == null || ArcContainsPoint(arc, p))
            {
                r.Add(p);
            }
        }
    }

    private static void CurveCurve(CadPrimitive a, CadPrimitive b, List<Vec2> r)
    {
        var (c1, r1, a1) = AsCc(a);
        var (c2, r2, a2) = AsCc(b);
        var dvec = c2 - c1;
        var d = dvec.Length;
        // Returns nothing for concentric circles, circles too far apart, or one circle inside the
        // other, using a 1e-9 tolerance.
        if (d < 1e-12 || d > r1 + r2 + 1e-9 || d < Math.Abs(r1 - r2) - 1e-9)
        {
            return;
        }

        // aa is the distance from c1 along the center line to the chord, and h is the half-chord.
        // For radius 5 at (0,0) and radius 5 at (8,0), aa=4 and h=3, giving (4,3) and (4,-3).
        var aa = (r1 * r1 - r2 * r2 + d * d) / (2.0 * d);
        var h2 = r1 * r1 - aa * aa;
        // Rounding at tangency can make h2 slightly negative. Clamping it makes both points
        // coincide.
        if (h2 < 0)
        {
            h2 = 0;
        }

        var h = Math.Sqrt(h2);
        var p = c1 + dvec * (aa / d);
        var perp = new Vec2(-dvec.Y, dvec.X) * (h / d);
        foreach (var p0 in new[] { p + perp, p - perp })
        {
            // A point must lie inside the sweep of every arc in the pair.
            if (a1 != null && !ArcContainsPoint(a1, p0))
            {
                continue;
            }

            if (a2 != null && !ArcContainsPoint(a2, p0))
            {
                continue;
            }

            r.Add(p0);
        }
    }

    internal static bool IsCircleOrArc(CadPrimitive x) => x is CadCircle or CadArc;

    internal static bool IsLine(CadPrimitive x) => x is CadLine;
}
