// Stand-in for Autodesk's Revit API (RevitAPI.dll): points, transforms and lines (see Document.cs).
using System;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;

        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public XYZ Normalize()
        {
            var length = GetLength();
            return length == 0 ? Zero : this / length;
        }

        public double DistanceTo(XYZ o) => (this - o).GetLength();

        public bool IsAlmostEqualTo(XYZ o, double tolerance = 1e-9) => DistanceTo(o) <= tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);

        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    public class Transform
    {
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>A rotation by angle (radians, right hand) about axis through point.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            var rotation = new Transform(XYZ.Zero, Rotate(XYZ.BasisX, axis, angle), Rotate(XYZ.BasisY, axis, angle), Rotate(XYZ.BasisZ, axis, angle));
            return new Transform(point - rotation.OfVector(point), rotation.BasisX, rotation.BasisY, rotation.BasisZ);
        }

        private static XYZ Rotate(XYZ v, XYZ axis, double angle)
        {
            var k = axis.Normalize();
            return v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public Transform Multiply(Transform right)
            => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);

        public abstract XYZ Evaluate(double parameter, bool normalized);
    }

    public class Line : Curve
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
            // Only points within 1e-9 of each other are refused, and with a plain
            // ArgumentException, whereas Revit refuses any line shorter than the application's
            // short-curve tolerance.
            if (endpoint1.IsAlmostEqualTo(endpoint2))
            {
                throw new ArgumentException("The end points are too close to each other.");
            }

            return new Line(endpoint1, endpoint2);
        }

        public XYZ Origin => _start;
        public XYZ Direction => (_end - _start).Normalize();
        public double Length => _start.DistanceTo(_end);

        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;

        public override XYZ Evaluate(double parameter, bool normalized)
            => _start + (_end - _start).Normalize() * (normalized ? parameter * Length : parameter);
    }

    public static class ElementTransformUtils
    {
        /// <summary>Turns the element, its location and its connectors about the axis line.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            var element = document.GetElement(elementId);
            var rotation = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            switch (element.Location)
            {
                case LocationPoint point:
                    element.Change(() => point.Point, p => point.Point = p, rotation.OfPoint(point.Point));
                    break;
                case LocationCurve curve:
                    // Any curve becomes a straight line between its turned end points, whereas
                    // Revit keeps the curve's shape when it rotates an element.
                    var line = Line.CreateBound(rotation.OfPoint(curve.Curve.GetEndPoint(0)), rotation.OfPoint(curve.Curve.GetEndPoint(1)));
                    element.Change(() => curve.Curve, c => curve.Curve = c, line);
                    break;
            }

            if (element is FamilyInstance familyInstance)
            {
                element.Change(() => familyInstance.Transform, t => familyInstance.Transform = t, rotation.Multiply(familyInstance.Transform));
            }

            var connectors = (element as FamilyInstance)?.MEPModel?.ConnectorManager ?? (element as MEPCurve)?.ConnectorManager;
            foreach (var connector in connectors?.Connectors.Cast<Connector>() ?? Enumerable.Empty<Connector>())
            {
                element.Change(() => connector.Origin, o => connector.Origin = o, rotation.OfPoint(connector.Origin));
            }
        }
    }
}
