using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Radius-aware geometry for finding the column nearest to a point: a rotated rectangle or a circle of
/// radius <c>diameter/2000</c>.
/// </summary>
public static class ColumnProximity
{
	/// <summary>A column: center X/Y (m), footprint width/depth (mm), local-X rotation
	/// (DEGREES CCW), circular flag + diameter (mm). <c>RotationDeg</c> is cosmetic for a circle.</summary>
	public readonly record struct ConnColumn(
		string Id, double X, double Y, double WidthMm, double DepthMm,
		double DiameterMm, double RotationDeg, bool Circular);

	/// <summary>Snap tolerance in meters.</summary>
	public const double DefaultToleranceM = 0.05;

	/// <summary>Epsilon (meters) for tie-breaks and degenerate segments.</summary>
	const double ParallelEps = 1e-12;

	/// <summary>Snap target = the NEAREST column whose footprint is within tolerance of
	/// (x, y) — <see cref="DistanceToColumn"/> ≤ <paramref name="toleranceM"/>
	/// (0 for a point inside OR on the boundary). Tie (distinct columns equally near, to
	/// <see cref="ParallelEps"/>): lexicographically smallest Id. null when no column is in range.</summary>
	public static (double X, double Y, string Id)? FindNearestColumn(
		double x, double y, IReadOnlyList<ConnColumn> columns,
		double toleranceM = DefaultToleranceM)
	{
		// An empty column list returns null.
		double best = double.MaxValue;
		ConnColumn bestCol = default;
		bool found = false;
		foreach (var c in columns)
		{
			double s = DistanceToColumn(x, y, c);
			// ParallelEps lets a column exactly at the tolerance still count despite rounding.
			if (s > toleranceM + ParallelEps) continue;
			// The first in-range column is always taken. A later one replaces it only if it is
			// nearer by more than ParallelEps, or equally near with a smaller ordinal Id. The
			// result therefore does not depend on list order. For example, "C10" beats "C2" at the
			// same distance because '1' sorts before '2'.
			if (!found || s < best - ParallelEps ||
				(Math.Abs(s - best) <= ParallelEps && string.CompareOrdinal(c.Id, bestCol.Id) < 0))
			{ best = s; bestCol = c; found = true; }
		}
		return found ? (bestCol.X, bestCol.Y, bestCol.Id) : null;
	}

	/// <summary>Distance from (x, y) to one column's footprint: 0 inside or on it, otherwise the
	/// distance to its boundary. Rectangle → min distance to its four edges. Circle →
	/// <c>centerDist − D/2000</c>.</summary>
	public static double DistanceToColumn(double x, double y, ConnColumn c)
	{
		if (c.Circular)
		{
			// Diameter is in mm and the radius in metres: 400 mm gives 0.2 m.
			double r = c.DiameterMm / 2000.0;
			double d = Math.Sqrt((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y));
			return d <= r ? 0 : d - r;
		}
		var corners = WallShapeFactory.RotatedRectCorners(c.X, c.Y, c.WidthMm, c.DepthMm, c.RotationDeg);
		// The inside test comes first because edge distance is positive inside the rectangle, but
		// the contract requires 0 there.
		if (PointInPolygon(x, y, corners)) return 0;
		double best = double.MaxValue;
		int n = corners.Length;
		for (int i = 0; i < n; i++)
		{
			var a = corners[i];
			// The modulo joins the last corner back to the first.
			var b = corners[(i + 1) % n];
			double d = DistToSegment(x, y, a.X, a.Y, b.X, b.Y);
			if (d < best) best = d;
		}
		return best;
	}

	static bool PointInPolygon(double x, double y, BuilderPoint[] poly)
	{
		bool inside = false;
		for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			if ((poly[i].Y > y) != (poly[j].Y > y) &&
				x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
				inside = !inside;
		return inside;
	}

	static double DistToSegment(double x, double y, double ax, double ay, double bx, double by)
	{
		double vx = bx - ax, vy = by - ay;
		double len2 = vx * vx + vy * vy;
		// A zero-length edge has no direction, so the distance to its start point is returned.
		// This avoids dividing by len2.
		if (len2 < ParallelEps) return Math.Sqrt((x - ax) * (x - ax) + (y - ay) * (y - ay));
		double t = ((x - ax) * vx + (y - ay) * vy) / len2;
		// Clamping t to [0, 1] keeps the closest point on the segment rather than on its
		// extension.
		if (t < 0) t = 0; else if (t > 1) t = 1;
		double px = ax + t * vx - x, py = ay + t * vy - y;
		return Math.Sqrt(px * px + py * py);
	}
}
