/*
 * Maps the unit labels used by calculation properties to Revit unit type ids, with an optional
 * correction factor, and converts values between those units and Revit internal units.
 * DendToRevitUnitsDict is the forward map; the constructor derives the reverse map from it,
 * grouping labels by Revit unit. Conversion into Revit multiplies by the factor before
 * ConvertToInternalUnits, and conversion back divides by it after ConvertFromInternalUnits. The
 * reverse map is static, so it is shared by all instances and rebuilt each time one is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace CalHydraConnect.DimensioningService.ParameterTransferServices;

public class UnitsConversionService
{
    /// <summary>
    /// Labels are matched with the default case-sensitive comparer, so "KW" and "kW" differ.
    /// Several labels share one Revit unit, for example "l", "Liter" and "ltr" all map to liters.
    /// The factor turns the label's value into the Revit unit first: 2.5 hPa times 100 is 250 Pa,
    /// and since a hectare is 10000 m², l/(s·ha) times 0.0001 gives l/(s·m²).
    /// </summary>
    public static readonly Dictionary<string, UnitItem> DendToRevitUnitsDict = new()
    {
        { "m", new UnitItem(UnitTypeId.Meters) },
        { "mm", new UnitItem(UnitTypeId.Millimeters) },
        { "W/(m*K)", new UnitItem(UnitTypeId.WattsPerMeterKelvin) },
        { "l", new UnitItem(UnitTypeId.Liters) },
        { "l/s", new UnitItem(UnitTypeId.LitersPerSecond) },
        { "cm/m", new UnitItem(UnitTypeId.Percentage) },
        { "cm", new UnitItem(UnitTypeId.Centimeters) },
        { "m/s", new UnitItem(UnitTypeId.MetersPerSecond) },
        { "%", new UnitItem(UnitTypeId.Percentage) },
        { "hPa", new UnitItem(UnitTypeId.Pascals ,100) },
        { "hPa/m", new UnitItem(UnitTypeId.PascalsPerMeter, 100) },
        { "°C", new UnitItem(UnitTypeId.Celsius) },
        { "W", new UnitItem(UnitTypeId.Watts) },
        { "l/h", new UnitItem(UnitTypeId.LitersPerHour) },
        { "s", new UnitItem(UnitTypeId.Seconds) },
        { "Liter", new UnitItem(UnitTypeId.Liters) },
        { "l/min", new UnitItem(UnitTypeId.LitersPerMinute) },
        { "kg/h", new UnitItem(UnitTypeId.KilogramsPerHour) },       
        { "m³/h", new UnitItem(UnitTypeId.CubicMetersPerHour) },
        { "K", new UnitItem(UnitTypeId.Kelvin) },
        { "m³", new UnitItem(UnitTypeId.CubicMeters) },
        { "KW", new UnitItem(UnitTypeId.Kilowatts) },
        { "mm²", new UnitItem(UnitTypeId.SquareMillimeters) },
        { "bar", new UnitItem(UnitTypeId.Bars) },
        { "m²", new UnitItem(UnitTypeId.SquareMeters) },
        { "l/(s·ha)", new UnitItem(UnitTypeId.LitersPerSecondSquareMeter, 0.0001) },
        { "min", new UnitItem(UnitTypeId.Minutes,1) },
        { "l/(s*Ha)", new UnitItem(UnitTypeId.LitersPerSecondSquareMeter, 0.0001) },
        { "ltr", new UnitItem(UnitTypeId.Liters) }
    };

    /// <summary>
    /// A null correction factor means the value needs no scaling before the Revit unit conversion.
    /// </summary>
    public class UnitItem
    {
        public UnitItem(ForgeTypeId revitUnit, double? correctionFactor = null)
        {
            RevitUnit = revitUnit;
            CorrectionFactor = correctionFactor;
        }

        public ForgeTypeId RevitUnit { get; }
        public double? CorrectionFactor { get; }
    }


    /// <summary>
    /// For each Revit unit, lists every label that maps to it, in the enumeration order of the
    /// forward map.
    /// </summary>
    public static Dictionary<ForgeTypeId, List<string>> RevitToDendUnitsDict;

    public UnitsConversionService()
    {
        RevitToDendUnitsDict = new Dictionary<ForgeTypeId, List<string>>();
        foreach (var keyValuePair in DendToRevitUnitsDict)
        {
            var dendritText = keyValuePair.Key;
            var unitItem = keyValuePair.Value;
            if (RevitToDendUnitsDict.TryGetValue(unitItem.RevitUnit, out var units))
            {
                units.Add(dendritText);
            }
            else
            {
                var newList = new List<string> { dendritText };
                RevitToDendUnitsDict.Add(unitItem.RevitUnit, newList);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown label. For example "hPa" with 2.5 becomes 250, which is then
    /// converted from pascals into Revit internal units.
    /// </summary>
    public double? TryConvertToRevitBaseUnit(string unitLabel, double value)
    {
        if (!DendToRevitUnitsDict.TryGetValue(unitLabel, out var unitItem))
        {
            return null;
        }

        if (unitItem.CorrectionFactor is not null)
        {
            value = value * unitItem.CorrectionFactor.Value;
        }

        return UnitUtils.ConvertToInternalUnits(value, unitItem.RevitUnit);
    }

    /// <summary>
    /// Only Double-storage parameters with a unit found in the reverse map give results, for
    /// example a liters parameter gives "l", "Liter" and "ltr". All other cases give an empty
    /// sequence.
    /// </summary>
    public IEnumerable<string> GetMatchingDendritUnitsForRevitParameter(Parameter revitParameter)
    {
        if (revitParameter.StorageType == StorageType.Double)
        {
            var unit = revitParameter.GetUnitTypeId();
            if (unit != null && RevitToDendUnitsDict.TryGetValue(unit, out var unitsString))
            {
                return unitsString;
            }
        }

        return [];
    }

    /// <summary>
    /// Returns null when the parameter has no value, the label is unknown, the parameter's unit
    /// cannot be read or the label is not listed for that unit.
    /// </summary>
    public object? TryConvertToDendritUnit(string dendritUnit, Parameter revitParameter)
    {
        if (!revitParameter.HasValue)
        {
            return null;
        }

        if (!DendToRevitUnitsDict.TryGetValue(dendritUnit, out var dendritUnitItem))
        {
            return null;
        }

        ForgeTypeId unitTypeId;
        try
        {
            unitTypeId = revitParameter.GetUnitTypeId();
        }
        catch (Exception)
        {
            return null;
        }

        if (unitTypeId is null)
        {
            return null;
        }

        if (RevitToDendUnitsDict.TryGetValue(unitTypeId, out var items))
        {
            // Passing this check means the label's Revit unit equals the parameter's unit, so
            // converting back with it is consistent. For example a pascals parameter holding 250
            // Pa read as "hPa" gives 250 / 100 = 2.5.
            if (items.Contains(dendritUnit))
            {
                switch (revitParameter.StorageType)
                {
                    case StorageType.Double:

                        double returnDouble = UnitUtils.ConvertFromInternalUnits(revitParameter.AsDouble(), dendritUnitItem.RevitUnit);
                        if (dendritUnitItem.CorrectionFactor is not null)
                        {
                            returnDouble = returnDouble / dendritUnitItem.CorrectionFactor.Value;
                        }


                        return returnDouble;
                    case StorageType.Integer:
                        // Integer and String values are returned as stored, without unit
                        // conversion or correction factor.
                        return revitParameter.AsInteger();
                    case StorageType.String:
                        return revitParameter.AsString();
                    default:
                        return null;
                }
            }
        }

        return null;
    }
}
