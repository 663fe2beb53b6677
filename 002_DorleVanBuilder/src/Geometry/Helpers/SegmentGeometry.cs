/*
 * Turns a beam's start point, end point and millimetre width into plan geometry: a half-width, the
 * axis midpoint and the four corners of the rectangle swept along the axis. BuildRectangleCorners
 * calls HalfWidthFromMm, so both follow the same divide-by-2000 rule, and every point has Z set to
 * 0.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers
{
    public static class SegmentGeometry
    {
        public static double HalfWidthFromMm(double widthMm)
        {
            // A 240 mm width gives 0.12, which is half of the width divided by 1000.
            return widthMm / 2000.0;
        }

        public static BuilderPoint MidPoint(double startX, double startY, double endX, double endY)
        {
            return new BuilderPoint(
                (startX + endX) / 2.0,
                (startY + endY) / 2.0,
                0);
        }

        /// <summary>
        /// An axis shorter than 1e-10 returns an empty array instead of dividing by a near-zero
        /// length; otherwise the corners run start, end, end, start, so consecutive corners trace
        /// the outline.
        /// </summary>
        public static BuilderPoint[] BuildRectangleCorners(double startX, double startY, double endX, double endY, double widthMm)
        {
            double dx = endX - startX;
            double dy = endY - startY;

            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 0.0000000001)
                return Array.Empty<BuilderPoint>();

            // The normal (-dy, dx) divided by length puts corners 0 and 1 on the left of the axis;
            // for an axis along +X that is the +Y side.
            double perpX = -dy / length;
            double perpY = dx / length;

            double halfWidth = HalfWidthFromMm(widthMm);

            return new[]
            {
                new BuilderPoint(startX + perpX * halfWidth, startY + perpY * halfWidth, 0),
                new BuilderPoint(endX + perpX * halfWidth, endY + perpY * halfWidth, 0),
                new BuilderPoint(endX - perpX * halfWidth, endY - perpY * halfWidth, 0),
                new BuilderPoint(startX - perpX * halfWidth, startY - perpY * halfWidth, 0)
            };
        }
    }
}
