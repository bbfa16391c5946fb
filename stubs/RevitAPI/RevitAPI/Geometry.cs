// Stand-in for Autodesk Revit's API (RevitAPI.dll): XYZ, UV, BoundingBoxXYZ, BoundingBoxUV, Transform, Curve, Line,
// Location, LocationPoint, LocationCurve, Reference. This is not Revit; it is a plain in-memory stand-in with the real
// Revit 2024/2025 signatures (lengths in feet, Revit's internal unit).
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A 3D point or vector.</summary>
    public partial class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ source) => (this - source).GetLength();
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static XYZ operator -(XYZ source) => new XYZ(-source.X, -source.Y, -source.Z);
        public static XYZ operator *(XYZ left, double value) => new XYZ(left.X * value, left.Y * value, left.Z * value);
        public static XYZ operator /(XYZ left, double value) => new XYZ(left.X / value, left.Y / value, left.Z / value);

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);
    }

    /// <summary>A 2D point or vector.</summary>
    public partial class UV
    {
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }
        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
    }

    /// <summary>An axis-aligned 3D box.</summary>
    public partial class BoundingBoxXYZ : APIObject
    {
        /// <summary>Stand-in convenience constructor.</summary>
        public BoundingBoxXYZ(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
        }

        public XYZ Min { get; set; }
        public XYZ Max { get; set; }

        /// <summary>Stand-in: whether the point lies in the box (faces included).</summary>
        internal bool Contains(XYZ p) =>
            Min != null && Max != null
            && p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
    }

    /// <summary>An axis-aligned 2D box.</summary>
    public partial class BoundingBoxUV : APIObject
    {
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    /// <summary>An affine transform (rotation part as basis vectors, plus origin).</summary>
    public partial class Transform : APIObject
    {
        private Transform() { }

        public static Transform Identity => new Transform
        {
            Origin = XYZ.Zero,
            BasisX = XYZ.BasisX,
            BasisY = XYZ.BasisY,
            BasisZ = XYZ.BasisZ,
        };

        public static Transform CreateTranslation(XYZ vector)
        {
            var t = Identity;
            t.Origin = vector;
            return t;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public bool IsIdentity =>
            Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY)
            && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;
    }

    /// <summary>A curve.</summary>
    public abstract partial class Curve : APIObject
    {
        public abstract XYZ GetEndPoint(int index);

        /// <summary>Point at a parameter (normalized: 0..1 along the curve).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        public abstract double Length { get; }

        public abstract Curve CreateTransformed(Transform transform);
    }

    /// <summary>A straight line segment.</summary>
    public partial class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("endpoint");
            // Lines shorter than half of 1/1024 ft (about 0.00049 ft) are refused here, while
            // Revit refuses lines below its short-curve tolerance of about 0.0026 ft, so a line
            // whose length falls between the two values is created in this stub but rejected by
            // Revit.
            if (endpoint1.DistanceTo(endpoint2) < 1.0 / 1024 / 2)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2);
        }

        public override XYZ GetEndPoint(int index) =>
            index == 0 ? _start : index == 1 ? _end : throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(index));

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            return _start + (_end - _start) * t;
        }

        public override double Length => _start.DistanceTo(_end);

        public override Curve CreateTransformed(Transform transform) =>
            new Line(transform.OfPoint(_start), transform.OfPoint(_end));
    }

    /// <summary>Where an element is.</summary>
    public abstract partial class Location : APIObject
    {
        public virtual bool Move(XYZ translation) => false;
    }

    /// <summary>A location by a point.</summary>
    public partial class LocationPoint : Location
    {
        /// <summary>Stand-in constructor.</summary>
        public LocationPoint(XYZ point, double rotation = 0.0)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; set; }
        public double Rotation { get; }

        public override bool Move(XYZ translation)
        {
            Point = Point + translation;
            return true;
        }
    }

    /// <summary>A location by a curve (walls, lines).</summary>
    public partial class LocationCurve : Location
    {
        /// <summary>Stand-in constructor.</summary>
        public LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; set; }

        public override bool Move(XYZ translation)
        {
            Curve = Curve.CreateTransformed(Transform.CreateTranslation(translation));
            return true;
        }
    }

    /// <summary>A reference to an element (as returned by a pick).</summary>
    public partial class Reference : APIObject
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        public ElementId ElementId { get; }
    }
}
