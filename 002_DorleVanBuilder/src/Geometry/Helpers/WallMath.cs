using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Pure geometry helpers ของกำแพง — คืนค่าเป็น <see cref="BuilderPoint"/> ล้วน.
/// </summary>
public static class WallMath
{
    /// <summary>คืนครึ่งหนึ่งของค่า mm ในหน่วยเมตร (ครึ่งความหนา).</summary>
    public static double HalfMmToMeters(double value)
    {
        // This includes the halving: 200 mm returns 0.1 m. WallElementVerifier checks it against
        // thickness / 2000.
        return value / 2000.0;
    }

    public static double Distance(double startX, double startY, double endX, double endY)
    {
        double dx = endX - startX;
        double dy = endY - startY;
        return Math.Sqrt((dx * dx) + (dy * dy));
    }

    public static BuilderPoint Midpoint(double startX, double startY, double endX, double endY)
    {
        // Z is always 0, since the point lies on plan only.
        return new BuilderPoint(
            (startX + endX) / 2.0,
            (startY + endY) / 2.0,
            0);
    }

    /// <summary>
    /// คืน 4 มุมของสี่เหลี่ยมกำแพง โดยเลื่อนจุด start/end ออกตามแนวตั้งฉาก
    /// ข้างละครึ่งความหนา. กำแพงยาวศูนย์คืน array ว่าง.
    /// </summary>
    public static BuilderPoint[] ComputeCorners(
        double startX,
        double startY,
        double endX,
        double endY,
        double thicknessMm)
    {
        double dx = endX - startX;
        double dy = endY - startY;
        double len = Math.Sqrt(dx * dx + dy * dy);

        // ป้องกัน division by zero — คืน array ว่าง
        if (len < 1e-10)
        {
            // There is no direction to offset along, and callers must handle the empty array.
            return [];
        }

        // Perpendicular unit vector: (-dy, dx) normalized
        double perpX = -dy / len;
        double perpY = dx / len;

        double halfT = thicknessMm / 2000.0;

        // Order is start and end offset by +perp, then end and start by -perp, forming a closed
        // loop. Example: (0,0)→(4,0) at 200 mm gives (0,0.1), (4,0.1), (4,-0.1), (0,-0.1).
        return
        [
            new BuilderPoint(startX + perpX * halfT, startY + perpY * halfT, 0),
            new BuilderPoint(endX + perpX * halfT, endY + perpY * halfT, 0),
            new BuilderPoint(endX - perpX * halfT, endY - perpY * halfT, 0),
            new BuilderPoint(startX - perpX * halfT, startY - perpY * halfT, 0)
        ];
    }
}
