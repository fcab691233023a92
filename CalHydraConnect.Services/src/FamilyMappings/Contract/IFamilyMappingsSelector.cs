/*
 * Contract for picking family mappings for the given Revit families out of a supplied set of
 * mappings.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Contracts.Components.Revit;

namespace CalHydraConnect.Services.FamilyMappings.Contract
{
    public interface IFamilyMappingsSelector
    {
        IEnumerable<FamilyMapping> SelectFamilyMappings(IEnumerable<RevitFamily> families,
            IEnumerable<FamilyMapping> inputMappings);
    }
}
