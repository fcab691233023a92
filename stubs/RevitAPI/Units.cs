// Stand-in for Autodesk's Revit API (RevitAPI.dll): unit ids and conversions (see Document.cs).
// Internal units follow the host: lengths in feet, with kilograms, seconds and kelvin.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        /// <summary>
        /// A unit made with this public constructor has no conversion factor, so UnitUtils refuses
        /// it even when its TypeId is a known unit's, unlike Revit, which converts any valid unit
        /// id; here only the UnitTypeId properties convert.
        /// </summary>
        public ForgeTypeId(string typeId) => TypeId = typeId;

        internal ForgeTypeId(string typeId, string symbol, double toSi, int lengthExponent, double offset = 0d)
        {
            TypeId = typeId;
            Symbol = symbol;
            ToSi = toSi;
            LengthExponent = lengthExponent;
            Offset = offset;
        }

        public string TypeId { get; }
        internal string Symbol { get; }
        internal double ToSi { get; }
        internal int LengthExponent { get; }
        internal double Offset { get; }

        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;

        public override string ToString() => TypeId;

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class UnitTypeId
    {
        private static ForgeTypeId U(string name, string symbol, double toSi, int lengthExponent, double offset = 0d)
            => new ForgeTypeId("autodesk.unit.unit:" + name + "-1.0.1", symbol, toSi, lengthExponent, offset);

        public static ForgeTypeId Meters { get; } = U("meters", "m", 1, 1);
        public static ForgeTypeId Centimeters { get; } = U("centimeters", "cm", 0.01, 1);
        public static ForgeTypeId Millimeters { get; } = U("millimeters", "mm", 0.001, 1);
        public static ForgeTypeId SquareMillimeters { get; } = U("squareMillimeters", "mm²", 1e-6, 2);
        public static ForgeTypeId SquareMeters { get; } = U("squareMeters", "m²", 1, 2);
        public static ForgeTypeId CubicMeters { get; } = U("cubicMeters", "m³", 1, 3);
        public static ForgeTypeId Liters { get; } = U("liters", "L", 0.001, 3);
        public static ForgeTypeId LitersPerSecond { get; } = U("litersPerSecond", "L/s", 0.001, 3);
        public static ForgeTypeId LitersPerMinute { get; } = U("litersPerMinute", "L/min", 0.001 / 60, 3);
        public static ForgeTypeId LitersPerHour { get; } = U("litersPerHour", "L/h", 0.001 / 3600, 3);
        public static ForgeTypeId CubicMetersPerHour { get; } = U("cubicMetersPerHour", "m³/h", 1d / 3600, 3);
        public static ForgeTypeId LitersPerSecondSquareMeter { get; } = U("litersPerSecondSquareMeter", "L/(s·m²)", 0.001, 1);
        public static ForgeTypeId MetersPerSecond { get; } = U("metersPerSecond", "m/s", 1, 1);
        public static ForgeTypeId Pascals { get; } = U("pascals", "Pa", 1, -1);
        public static ForgeTypeId Bars { get; } = U("bars", "bar", 1e5, -1);
        public static ForgeTypeId PascalsPerMeter { get; } = U("pascalsPerMeter", "Pa/m", 1, -2);
        public static ForgeTypeId Kelvin { get; } = U("kelvin", "K", 1, 0);
        public static ForgeTypeId Celsius { get; } = U("celsius", "°C", 1, 0, 273.15);
        public static ForgeTypeId Watts { get; } = U("watts", "W", 1, 2);
        public static ForgeTypeId Kilowatts { get; } = U("kilowatts", "kW", 1000, 2);
        public static ForgeTypeId WattsPerSquareMeterKelvin { get; } = U("wattsPerSquareMeterKelvin", "W/(m²·K)", 1, 0);
        public static ForgeTypeId WattsPerMeterKelvin { get; } = U("wattsPerMeterKelvin", "W/(m·K)", 1, 1);
        public static ForgeTypeId Seconds { get; } = U("seconds", "s", 1, 0);
        public static ForgeTypeId Minutes { get; } = U("minutes", "min", 60, 0);
        public static ForgeTypeId KilogramsPerHour { get; } = U("kilogramsPerHour", "kg/h", 1d / 3600, 0);
        public static ForgeTypeId Percentage { get; } = U("percentage", "%", 0.01, 0);
    }

    public static class UnitUtils
    {
        private const double FootInMeters = 0.3048;

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            Check(unitTypeId);
            return (value * unitTypeId.ToSi + unitTypeId.Offset) / Math.Pow(FootInMeters, unitTypeId.LengthExponent);
        }

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            Check(unitTypeId);
            return (value * Math.Pow(FootInMeters, unitTypeId.LengthExponent) - unitTypeId.Offset) / unitTypeId.ToSi;
        }

        private static void Check(ForgeTypeId unitTypeId)
        {
            if (unitTypeId is null || unitTypeId.ToSi == 0d)
            {
                throw new ArgumentException("The unit is not a known unit.", nameof(unitTypeId));
            }
        }
    }
}
