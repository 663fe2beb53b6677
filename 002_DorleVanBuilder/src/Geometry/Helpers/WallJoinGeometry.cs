/*
 * Moves wall endpoints onto the line of a neighbouring wall in plan, leaving elevations unchanged.
 * The first pass looks at each endpoint of each wall and keeps at most one proposed point for it.
 * Each proposal is found from the walls' original coordinates, so the order of the walls does not
 * change it. The second pass applies the proposals and rolls a wall back to its original ends if
 * snapping leaves it shorter than MinWallLenM. Ids act as keys in both passes, so when an id
 * appears twice the later wall's entries overwrite the earlier ones.
 */
namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// ปรับปลายกำแพงให้ไปชนกับเส้นของกำแพงข้างเคียง: ปลายที่อยู่ใกล้กำแพงอื่น
/// (ภายในครึ่งความหนาทั้งสอง + <see cref="ReachMarginM"/>) จะถูก snap เข้าจุดตัดของเส้นกำแพงทั้งสอง
/// ถ้าระยะเลื่อนไม่เกิน <see cref="MaxSnapM"/>.
///
/// <see cref="AdjustWalls"/> คำนวณ map id → AdjustedSeg (Ax,Ay,Bx,By) โดยไม่แตะ Z.
/// คู่กำแพงที่ช่วงระดับซ้อนกันเพียงบางส่วนจะไม่ถูก snap แต่เพิ่มคำเตือนแทน.
/// </summary>
public static class WallJoinGeometry
{
    // 1e-12 ใช้ตัดแม่นยำ 2D (เปรียบเทียบค่า small). 1e-6 m = 0.001 mm สำหรับเทียบระดับ.
    private const double ParallelEps = 1e-12;
    /// <summary>
    /// This is the elevation tolerance, 0.001 mm, used in every level comparison.
    /// </summary>
    private const double NodeEqM = 1e-6;
    /// <summary>
    /// Two 200 mm walls give a reach of 0.1 + 0.1 + 0.05 = 0.25 m.
    /// </summary>
    private const double ReachMarginM = 0.05;
    /// <summary>
    /// An endpoint moves only if its snap point is at most 1 m away.
    /// </summary>
    private const double MaxSnapM = 1.0;
    private const double MinWallLenM = 0.05;

    /// <summary>
    /// Coordinates are in metres because they are compared with ThicknessMm / 2000. BottomElevM and
    /// TopElevM are used only for the level tests.
    /// </summary>
    public readonly record struct WallSeg(
        string Id, double Ax, double Ay, double Bx, double By,
        double ThicknessMm, double BottomElevM, double TopElevM);

    public readonly record struct AdjustedSeg(double Ax, double Ay, double Bx, double By);

    /// <summary>
    /// Adjusted gets an entry for every wall, including walls that did not move. Its keys are
    /// compared ordinally.
    /// </summary>
    public sealed class Result
    {
        public Dictionary<string, AdjustedSeg> Adjusted { get; } = new(StringComparer.Ordinal);
        public List<string> Warnings { get; } = new();
    }

    /// <summary>คำนวณ map id → AdjustedSeg ของทุก wall (snap หรือคงเดิม)</summary>
    public static Result AdjustWalls(IReadOnlyList<WallSeg> walls)
    {
        var result = new Result();
        // A null or empty list returns an empty Result with no warnings.
        if (walls == null || walls.Count == 0) return result;

        // Proposal เดียวต่อ (wall, endpoint) — เลือกจุดตัดที่ใกล้ปลายที่สุด
        var nodeProposal = new Dictionary<(string Id, int EpIdx), (double X, double Y)>();
        // คู่กำแพงที่เตือนไปแล้ว — เตือนครั้งเดียวต่อคู่
        var warnedPairs = new HashSet<string>(StringComparer.Ordinal);

        for (int i = 0; i < walls.Count; i++)
        {
            var W = walls[i];
            double halfW = W.ThicknessMm / 2000.0;

            for (int ep = 0; ep < 2; ep++) // ep == 0 → endpoint A ; ep == 1 → endpoint B
            {
                double px = ep == 0 ? W.Ax : W.Bx;
                double py = ep == 0 ? W.Ay : W.By;

                // Because the comparison is strict, a tie keeps the candidate found first, the one
                // with the lower j.
                double bestDist = double.MaxValue;
                (double X, double Y)? best = null;

                for (int j = 0; j < walls.Count; j++)
                {
                    if (j == i) continue;
                    // The level test ahead needs a strict overlap. W at 0–3 m and V at 3–6 m fail
                    // it because 3 < 3 - 1e-6 is false, so walls stacked storey on storey are
                    // never compared.
                    var V = walls[j];

                    // Z-overlap — ห้าม snap ข้าม level (กำแพงต่างชั้น 2D บังกัน)
                    if (!(W.BottomElevM < V.TopElevM - NodeEqM && V.BottomElevM < W.TopElevM - NodeEqM))
                        continue;

                    double halfV = V.ThicknessMm / 2000.0;
                    double requiredReach = halfW + halfV + ReachMarginM;

                    // The distance is measured to V's segment, not its infinite line. Any endpoint
                    // beyond the reach is skipped.
                    if (EndpointToSegDist(px, py, V.Ax, V.Ay, V.Bx, V.By) > requiredReach) continue;

                    // snap เฉพาะเมื่อ V ครอบช่วงระดับของ W ทั้งหมด
                    bool vCoversW = V.BottomElevM <= W.BottomElevM + NodeEqM && V.TopElevM >= W.TopElevM - NodeEqM;
                    // The snap needs V's level range to contain W's. With V at 0–6 m and W at 0–3
                    // m, W snaps. With W at 0–6 m and V at 0–3 m, there is neither a snap nor a
                    // warning.
                    if (vCoversW)
                    {
                        // The two infinite lines are intersected, so the point can lie past V's
                        // ends. Example: W from (0,0) to (5,0) and V from (5.1,-2) to (5.1,2). B
                        // is 0.1 m from V, and the intersection (5.1,0) is 0.1 m away, so B moves
                        // there. Parallel lines give no proposal.
                        if (TryIntersect(
                            W.Ax, W.Ay, W.Bx, W.By,
                            V.Ax, V.Ay, V.Bx, V.By,
                            out double nx, out double ny))
                        {
                            double dist = Dist(px, py, nx, ny);
                            if (dist <= MaxSnapM && dist < bestDist)
                            {
                                bestDist = dist;
                                best = (nx, ny);
                            }
                        }
                    }
                    else
                    {
                        // ซ้อนกันเพียงบางส่วน (ไม่มีฝ่ายใดครอบอีกฝ่าย) → เตือน
                        bool wCoversV = W.BottomElevM <= V.BottomElevM + NodeEqM && W.TopElevM >= V.TopElevM - NodeEqM;
                        // This branch warns only when the ranges overlap and neither contains the
                        // other, for example W at 0–4 m and V at 2–6 m.
                        if (!wCoversV)
                        {
                            // The key puts the ordinally smaller id first, and the other id
                            // follows a resolved separator.
                            string pairKey = string.CompareOrdinal(W.Id, V.Id) < 0
                                ? W.Id + StringLookup.Resolve(ConstantTables.ConstantBlob65.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + V.Id
                                : V.Id + StringLookup.Resolve(ConstantTables.ConstantBlob64.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + W.Id;

                            // HashSet.Add returns false for a key already seen. This stops a
                            // second warning when both endpoints of W, or a later pass over the
                            // same pair, reach this branch with an identical key.
                            if (warnedPairs.Add(pairKey))
                            {
                                // The message joins resolved text pieces with both ids and the
                                // four elevations, each formatted with a resolved format string.
                                string warning =
                                    StringLookup.Resolve(ConstantTables.ConstantBlob66.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + W.Id
                                    + StringLookup.Resolve(ConstantTables.ConstantBlob67.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + V.Id
                                    + StringLookup.Resolve(ConstantTables.ConstantBlob68.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + StringLookup.Resolve(ConstantTables.ConstantBlob69.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + W.BottomElevM.ToString(StringLookup.Resolve(ConstantTables.DataBlock0113.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                                    + StringLookup.Resolve(ConstantTables.DataBlock0218.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + W.TopElevM.ToString(StringLookup.Resolve(ConstantTables.DataBlock0318.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                                    + StringLookup.Resolve(ConstantTables.DataBlock0418.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + V.BottomElevM.ToString(StringLookup.Resolve(ConstantTables.DataBlock0518.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                                    + StringLookup.Resolve(ConstantTables.DataBlock0618.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + V.TopElevM.ToString(StringLookup.Resolve(ConstantTables.DataBlock0718.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                                    + StringLookup.Resolve(ConstantTables.DataBlock0818.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                                    + StringLookup.Resolve(ConstantTables.DataBlock0918.Payload, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                                result.Warnings.Add(warning);
                            }
                        }
                    }
                }

                // Walls with no usable neighbour get no proposal and keep their original endpoint.
                if (best.HasValue)
                    nodeProposal[(W.Id, ep)] = best.Value;
            }
        }

        foreach (var W in walls)
        {
            double curAx = W.Ax, curAy = W.Ay, curBx = W.Bx, curBy = W.By;
            if (nodeProposal.TryGetValue((W.Id, 0), out var prA))
            {
                curAx = prA.X; curAy = prA.Y;
            }
            if (nodeProposal.TryGetValue((W.Id, 1), out var prB))
            {
                curBx = prB.X; curBy = prB.Y;
            }

            // length guard — snap อาจทำให้กำแพงสั้นจนต่ำกว่า MinWallLenM
            double postLen = Math.Sqrt((curAx - curBx) * (curAx - curBx) + (curAy - curBy) * (curAy - curBy));
            // If both ends snap close together, for example onto the same point, the wall keeps
            // both original endpoints rather than only one.
            if (postLen < MinWallLenM)
            {
                // ปัดทิ้ง — คืนตำแหน่งดั้งเดิม (no-op)
                curAx = W.Ax; curAy = W.Ay;
                curBx = W.Bx; curBy = W.By;
            }

            result.Adjusted[W.Id] = new AdjustedSeg(curAx, curAy, curBx, curBy);
        }

        return result;
    }

    // ============================================================
    // โครงเรขาคณิต
    // ============================================================

    /// <summary>
    /// ตัดเส้น (p1→p2) กับ (p3→p4) ใน 2D ด้วย parametric t,u. คืน true เมื่อไม่ขนาน.
    /// </summary>
    private static bool TryIntersect(
        double p1x, double p1y, double p2x, double p2y,
        double p3x, double p3y, double p4x, double p4y,
        out double ix, out double iy)
    {
        // The outputs are zeroed first, so a parallel result still assigns the out parameters.
        ix = iy = 0;
        double d1x = p2x - p1x, d1y = p2y - p1y;
        double d2x = p4x - p3x, d2y = p4y - p3y;
        // This is the 2D cross product of the two directions, and zero means the lines are
        // parallel. The tolerance is absolute, so it does not scale with the lengths of the walls.
        double det = d1x * d2y - d1y * d2x;
        if (Math.Abs(det) < ParallelEps) return false;
        // f(t) = P1 + t*d1, f(u) = P3 + u*d2 → หา t: P1 + t*d1 = P3 + u*d2
        double t = ((p3x - p1x) * d2y - (p3y - p1y) * d2x) / det;
        // t = cross(P3 - P1, d2) / det places the point on W's line. u is never computed, so the
        // point is not bounded to either segment.
        ix = p1x + t * d1x;
        iy = p1y + t * d1y;
        return true;
    }

    /// <summary>ระยะ endpoint P → segment AB (clamp inside [0,1])</summary>
    private static double EndpointToSegDist(
        double px, double py, double ax, double ay, double bx, double by)
    {
        double dx = bx - ax, dy = by - ay;
        double len2 = dx * dx + dy * dy;
        // A zero-length V is treated as a single point at A.
        if (len2 < ParallelEps) return Dist(px, py, ax, ay);
        // t is the projection of P onto AB, clamped to [0,1] so the nearest point stays between A
        // and B.
        double t = ((px - ax) * dx + (py - ay) * dy) / len2;
        if (t < 0) t = 0; else if (t > 1) t = 1;
        return Dist(px, py, ax + t * dx, ay + t * dy);
    }

    private static double Dist(double ax, double ay, double bx, double by)
    {
        return Math.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
    }
}
