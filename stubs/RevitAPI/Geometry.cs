// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. Points, lines, boxes and
// transforms in Revit's internal units (feet), and the unit conversions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        internal double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);

        internal double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        internal double DistanceTo(XYZ other) => (this - other).GetLength();
        internal XYZ Normalize() => this * (1 / GetLength());
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public bool IsAlmostEqualTo(XYZ other) => DistanceTo(other) < 1e-9;
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class UV
    {
        /// <summary>
        /// Keeps neither coordinate in this stub; Revit's UV holds both as U and V.
        /// </summary>
        public UV(double u, double v) { }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public double Length => GetEndPoint(0).DistanceTo(GetEndPoint(1));
    }

    public class Line : Curve
    {
        private readonly XYZ _start, _end;

        private Line(XYZ start, XYZ end) { _start = start; _end = end; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // Only ends within 1e-9 feet are rejected here, with a plain ArgumentException; Revit
            // rejects lines under its short-curve tolerance and throws
            // ArgumentsInconsistentException.
            if (start.IsAlmostEqualTo(end)) throw new ArgumentException("The line is too short.");
            return new Line(start, end);
        }

        public XYZ Direction => (_end - _start).Normalize();

        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves;

        private CurveLoop(List<Curve> curves) { _curves = curves; }

        /// <summary>The curves must join end to start, the last back to the first.</summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            // This stub also requires the last curve to end where the first begins; Revit's
            // CurveLoop.Create accepts an open chain of contiguous curves.
            for (int i = 0; i < curves.Count; i++)
                if (!curves[i].GetEndPoint(1).IsAlmostEqualTo(curves[(i + 1) % curves.Count].GetEndPoint(0)))
                    throw new ArgumentException("The curves do not form a closed loop.");
            return new CurveLoop(curves.ToList());
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray
    {
        private readonly List<Curve> _curves = new List<Curve>();
        public void Append(Curve curve) => _curves.Add(curve);
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
    }

    /// <summary>A unit, spec or parameter group, by its type id.</summary>
    public class ForgeTypeId
    {
        internal ForgeTypeId(string typeId) { TypeId = typeId; }
        internal string TypeId { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("autodesk.unit.unit:centimeters");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:string.text");
        }
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data");
    }

    public static class UnitUtils
    {
        private static double FeetPer(ForgeTypeId unit)
        {
            switch (unit.TypeId)
            {
                case "autodesk.unit.unit:meters": return 1 / 0.3048;
                case "autodesk.unit.unit:centimeters": return 1 / 30.48;
                case "autodesk.unit.unit:millimeters": return 1 / 304.8;
                // Only these three length units convert in this stub; Revit converts every unit it
                // defines.
                default: throw new ArgumentException("Not a length unit: " + unit.TypeId);
            }
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value * FeetPer(unit);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value / FeetPer(unit);
    }
}
