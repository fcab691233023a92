using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Utility;

namespace CalHydraConnect.DimensioningService.ParameterTransferServices;

/// <summary>
/// Writes the results of the calculated areas into the Revit areas they were imported from: each
/// result value goes into the writable area parameter of the same name, converted into Revit units
/// for number parameters and as text with its unit otherwise.
/// </summary>
public class AreaTransferService
{
    private readonly UnitsConversionService _unitsConversionService = new UnitsConversionService();

    /// <summary>
    /// Needs an open transaction.
    /// </summary>
    public void Execute(Document document, CalHydraTrade trade, CalculationResult calculationResult)
    {
        foreach (var areaResult in calculationResult.Areas)
        {
            if (!(document.GetElement(areaResult.CadHandle.Value) is Area area))
            {
                continue;
            }

            foreach (var property in areaResult.GetType().GetProperties())
            {
                var unit = property.GetCustomAttribute<ValueDescription>()?.Unit;
                var parameter = area.LookupParameter(property.Name);
                if (unit == null || parameter == null || parameter.IsReadOnly)
                {
                    continue;
                }

                var value = Convert.ToDouble(property.GetValue(areaResult), CultureInfo.InvariantCulture);
                if (parameter.StorageType == StorageType.Double)
                {
                    parameter.Set(_unitsConversionService.TryConvertToRevitBaseUnit(unit, value) ?? value);
                }
                else if (parameter.StorageType == StorageType.String)
                {
                    parameter.Set(value.ToString(CultureInfo.InvariantCulture) + " " + unit);
                }
            }
        }
    }
}
