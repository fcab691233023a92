/*
 * Builds the flat parameter list for the network document from the parts that became components.
 * Each component's id is parsed as an element id to find its part, and the part's family id finds
 * its mapping. ComponentParameterObjectFactory then gives that component's parameter names and
 * units. Every parameter mapping that names a family parameter and a known component property is
 * read from the part, converted with UnitsConversionService, and added as an UpwParameter when a
 * value results.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.ParameterTransferServices;
using CallHydraConnect.UpwConverter.Extensions;
using CallHydraConnect.UpwConverter.FamilyMappings.Implementation;
using Dendrit.Api.ComponentParameter;
using Dendrit.Api.Upw;

namespace CallHydraConnect.UpwConverter.Services
{
    /// <summary>
    /// Reads the family parameters mapped to component parameters from the parts that became
    /// components, in the units of the component parameters.
    /// </summary>
    public class ParameterListConverter
    {
        /// <summary>
        /// Its FamilyMappings are keyed by family id.
        /// </summary>
        private readonly FamilyMappingsController _familyMappingsController;
        private readonly IEnumerable<UpwComponent> _components;
        private readonly Document _document;
        private readonly UnitsConversionService _unitsConversionService;

        public ParameterListConverter(FamilyMappingsController familyMappingsController, IEnumerable<UpwComponent> components, Document document,
            UnitsConversionService unitsConversionService)
        {
            _familyMappingsController = familyMappingsController;
            // Enumerated once per GetParameterList call.
            _components = components;
            _document = document;
            _unitsConversionService = unitsConversionService;
        }

        /// <summary>
        /// An instance parameter wins over the type parameter of the same name; parameters without
        /// a value, or whose unit does not fit, are left out.
        /// </summary>
        public UpwParameter[] GetParameterList()
        {
            var factory = new ComponentParameterObjectFactory();
            var result = new List<UpwParameter>();
            foreach (var component in _components)
            {
                // Components are skipped when their id is not a number (such as "abc"), when the
                // element is not a family instance, or when its family has no mapping.
                if (!long.TryParse(component.Id, out var id) || !(_document.GetElement(new ElementId(id)) is FamilyInstance familyInstance)
                    || !_familyMappingsController.FamilyMappings.TryGetValue(familyInstance.GetFamilyId(), out var mapping))
                {
                    continue;
                }

                // Maps each component parameter name to its unit; a name listed twice by the
                // factory would make ToDictionary throw.
                var units = factory.TryGetComponentParameterInfos(mapping.ComponentId).ToDictionary(i => i.Name, i => i.Unit);
                // Mappings without a family parameter name, or with a property the component does
                // not list, are skipped; the latter check also keeps the lookup of units below
                // from failing.
                foreach (var parameterMapping in mapping.ParameterMappings.Where(p => !string.IsNullOrEmpty(p.FamilyParameterId) && units.ContainsKey(p.ComponentPropertyId)))
                {
                    var parameter = familyInstance.LookupParameter(parameterMapping.FamilyParameterId)
                                    ?? familyInstance.Symbol.LookupParameter(parameterMapping.FamilyParameterId);
                    // A missing parameter, one without a value, or a value ReadValue cannot give
                    // is left out.
                    var value = parameter == null || !parameter.HasValue ? null : ReadValue(parameter, units[parameterMapping.ComponentPropertyId]);
                    if (value != null)
                    {
                        result.Add(new UpwParameter(component.Id, parameterMapping.ComponentPropertyId, value));
                    }
                }
            }

            return result.ToArray();
        }

        private object ReadValue(Parameter parameter, string unit)
        {
            // When the property has a unit, the conversion service alone decides the value,
            // including returning null.
            if (!string.IsNullOrEmpty(unit))
            {
                return _unitsConversionService.TryConvertToDendritUnit(unit, parameter);
            }

            // Without a unit, the raw value is taken by storage type; doubles stay in Revit's
            // internal units, and ElementId parameters fall to AsString, which returns null for
            // them, so they are left out.
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    return parameter.AsDouble();
                case StorageType.Integer:
                    return parameter.AsInteger();
                default:
                    return parameter.AsString();
            }
        }
    }
}
