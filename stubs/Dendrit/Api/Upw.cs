// Stand-in for the company library (Dendrit.Api.Upw): the network document handed to the
// calculation program.
using System;
using System.Globalization;

namespace Dendrit.Api.Upw
{
    /// <summary>A point of the network; two positions with the same coordinates are equal.</summary>
    public class UpwPosition : IEquatable<UpwPosition>
    {
        public UpwPosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public bool Equals(UpwPosition other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => Equals(obj as UpwPosition);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}; {1}; {2})", X, Y, Z);
    }
}
