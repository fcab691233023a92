/*
 * Copies values from calculation components and pipe sections onto writeable parameters of the
 * Revit elements in the given piping systems, all inside one SubTransaction. Execute groups the
 * mapping settings by component class type name, then handles each system's family instances and
 * then its pipes. An element is matched by building a CadHandle from its element id string; pipes
 * use their first section and must also match the medium and section type parsed from the
 * mapping's display name. TrySetRevitParameter reads the mapped property by reflection and passes
 * the value to a typed setter, which adapts it to the parameter's storage type and converts units
 * through UnitsConversionService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.RevitApiAbstraction;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Api.Hydraulic.Identifiers;
using Dendrit.Api.Hydraulic.Utility;
using Dendrit.Labeling.Data;
using Dendrit.Labeling.Data.Types;

namespace CalHydraConnect.DimensioningService.ParameterTransferServices;

public class ParameterTransferService
{
    /// <summary>
    /// Turns the unit label of a double property into Revit internal units before it is written to
    /// a Double parameter.
    /// </summary>
    private readonly UnitsConversionService _unitsConversionService;

    public ParameterTransferService()
    {
        _unitsConversionService = new UnitsConversionService();
    }


    /// <summary>
    /// Starts a SubTransaction on the active document, so the caller must already have an open
    /// Transaction there. Elements whose id value is in elementIdsToIgnore are skipped for both
    /// family instances and pipes.
    /// </summary>
    public void Execute(UIApplication uiApplication, PipingSystem[] tradePipingSystemsArray,
        IDictionary<CadHandle, Component> componentsDictionary,
        Dictionary<CadHandle, List<Section>> cadHandleSectionsDict, IParameterMapping parameterMapping,
        HashSet<long> elementIdsToIgnore)
    {
        var doc = uiApplication.ActiveUIDocument.Document;
        // Keys are BeschriftungBauteilKlasseTypeName, which is later compared with the runtime
        // type FullName of a component or section. Several settings with the same class type end
        // up in one list, and all of them are applied in order.
        var mappingLookup = new Dictionary<string, List<ParameterMappingSetting>>();
        var validMappings = parameterMapping.GetParameterMappingSettings();
        foreach (var parameterMappingSetting in validMappings)
        {
            if (mappingLookup.TryGetValue(parameterMappingSetting.BeschriftungBauteilKlasseTypeName,
                    out var mappingItems))
            {
                mappingItems.Add(parameterMappingSetting);
            }
            else
            {
                var newList = new List<ParameterMappingSetting> { parameterMappingSetting };
                mappingLookup.Add(parameterMappingSetting.BeschriftungBauteilKlasseTypeName, newList);
            }
        }


        using var t = new SubTransaction(doc);
        t.Start();

        foreach (var pipingSystem in tradePipingSystemsArray)
        {
            // Family instances are written before pipes in each system, and all systems share the
            // one SubTransaction committed below.
            SetParameterForFamilyInstances(componentsDictionary, elementIdsToIgnore, pipingSystem, mappingLookup);
            SetParameterForPipes(cadHandleSectionsDict, elementIdsToIgnore, pipingSystem, mappingLookup);
        }


        t.Commit();
    }

    private void SetParameterForPipes(Dictionary<CadHandle, List<Section>> cadHandleSectionsDict,
        HashSet<long> elementIdsToIgnore, PipingSystem pipingSystem,
        Dictionary<string, List<ParameterMappingSetting>> mappingDict)
    {
        var allPipes = pipingSystem.GetPipes().ToArray();
        foreach (var pipe in allPipes)
        {
            if (elementIdsToIgnore.Contains(pipe.Id.GetValue()))
            {
                continue;
            }

            // The key is the element id as text, so the dictionary must have been filled with
            // handles built the same way.
            var cadHandle = new CadHandle(pipe.Id.ToString());
            if (!cadHandleSectionsDict.TryGetValue(cadHandle, out var sections))
            {
                continue;
            }

            // Only the first section of a pipe is used, and a pipe with an empty section list is
            // skipped.
            var componentMatchingSection = sections.FirstOrDefault();
            if (componentMatchingSection is null)
            {
                continue;
            }

            var sectionTypeFullName = componentMatchingSection.GetType().FullName;
            if (!string.IsNullOrEmpty(sectionTypeFullName) && !string.IsNullOrEmpty(sectionTypeFullName) &&
                mappingDict.TryGetValue(sectionTypeFullName, out var mappingItems))
            {
                var writeableParameter = GetWriteableRevitParameterDict(pipe);
                foreach (var mappingItem in mappingItems)
                {
                    // A setting whose display name does not have exactly four dot-separated parts
                    // gives null here and is skipped. Because the section type below is read from
                    // the same split, it is never null once this check passes.
                    var sectionMedium = TryGetMappingMediumFromMappingItem(mappingItem);
                    if (sectionMedium is null)
                    {
                        continue;
                    }

                    // The section's Medium enum name is compared case-insensitively with the
                    // medium text of the setting.
                    var sectionMappingMedium = SectionMediumToMappingMedium(componentMatchingSection.Medium);
                    if (!string.Equals(sectionMedium, sectionMappingMedium, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    var mappingTeilstreckenTyp = TryGetMappingTeilstreckenTypFromMappingItem(mappingItem);
                    var sectionTeilstreckenTyp = componentMatchingSection.Teilstreckentyp;
                    if (!string.Equals(mappingTeilstreckenTyp, sectionTeilstreckenTyp,StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // Settings naming a parameter that is missing or read-only on this pipe are
                    // skipped without notice.
                    if (writeableParameter.TryGetValue(mappingItem.RevitParameter, out var parameter))
                    {
                        TrySetRevitParameter(mappingItem.BeschriftungBauteilMerkmalTypeName, parameter,
                            componentMatchingSection);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces underscores with hyphens so an enum name such as A_B compares equal to the text A-B
    /// in a display name.
    /// </summary>
    private string SectionMediumToMappingMedium(Medium sectionMedium)
    {
        return sectionMedium.ToString().Replace('_', '-');
    }

    public string? TryGetMappingMediumFromMappingItem(ParameterMappingSetting parameterMappingSetting)
    {
        // For a display name "A.B.C.D" this returns "C"; any other number of segments gives null.
        var splitteText = parameterMappingSetting.BeschriftungsBauteilKlasseDisplayName.Split('.');
        if (splitteText.Length == 4)
        {
            return splitteText[2];
        }

        return null;
    }

    public string? TryGetMappingTeilstreckenTypFromMappingItem(ParameterMappingSetting parameterMappingSetting)
    {
        // For a display name "A.B.C.D" this returns "D", the part compared with the section's
        // Teilstreckentyp.
        var splitteText = parameterMappingSetting.BeschriftungsBauteilKlasseDisplayName.Split('.');
        if (splitteText.Length == 4)
        {
            return splitteText[3];
        }

        return null;
    }

    /// <summary>
    /// Keys are parameter definition names. When several writeable parameters share a name, the
    /// first one enumerated is kept and the rest are ignored.
    /// </summary>
    private Dictionary<string, Parameter> GetWriteableRevitParameterDict(Pipe pipe)
    {
        var parameterDict = new Dictionary<string, Parameter>();
        foreach (Parameter parameter in pipe.Parameters)
        {
            if (parameter is null || parameter.IsReadOnly || parameterDict.ContainsKey(parameter.Definition.Name))
            {
                continue;
            }

            parameterDict.Add(parameter.Definition.Name, parameter);
        }

        return parameterDict;
    }

    private void SetParameterForFamilyInstances(IDictionary<CadHandle, Component> componentsDictionary,
        HashSet<long> elementIdsToIgnore, PipingSystem pipingSystem,
        Dictionary<string, List<ParameterMappingSetting>> mappingDict)
    {
        var familyInstances = pipingSystem.GetFamilyInstances();
        foreach (var familyInstance in familyInstances)
        {
            if (elementIdsToIgnore.Contains(familyInstance.Id.GetValue()))
            {
                continue;
            }

            var cadHandle = new CadHandle(familyInstance.Id.ToString());
            if (!componentsDictionary.TryGetValue(cadHandle, out var component))
            {
                continue;
            }

            // Family instances are matched only on component type; unlike pipes, no medium or
            // section type check is made.
            var componentTypeFullName = component.GetType().FullName;
            if (!string.IsNullOrEmpty(componentTypeFullName) && !string.IsNullOrEmpty(componentTypeFullName) &&
                mappingDict.TryGetValue(componentTypeFullName, out var mappingItems))
            {
                var writeableParameter = GetWriteableRevitParameterDict(familyInstance);
                foreach (var mappingItem in mappingItems)
                {
                    if (writeableParameter.TryGetValue(mappingItem.RevitParameter, out var parameter))
                    {
                        TrySetRevitParameter(mappingItem.BeschriftungBauteilMerkmalTypeName, parameter, component);
                    }
                }
            }
        }
    }

    private Dictionary<string, Parameter> GetWriteableRevitParameterDict(FamilyInstance familyInstance)
    {
        var parameterDict = new Dictionary<string, Parameter>();
        foreach (Parameter parameter in familyInstance.Parameters)
        {
            if (parameter is null || parameter.IsReadOnly || parameterDict.ContainsKey(parameter.Definition.Name))
            {
                continue;
            }

            parameterDict.Add(parameter.Definition.Name, parameter);
        }

        return parameterDict;
    }

    /// <summary>
    /// Looks up a public property by name on the runtime type of the component or section. A
    /// missing property, a null value or a value of a type not listed in the switch leaves the
    /// parameter unchanged. ArticleNumber, ManufacturerId and CadHandle values are written through
    /// their Value text. The success results of the setters are not used.
    /// </summary>
    private void TrySetRevitParameter(string dendritPropertyName, Parameter revitParameter, object dendritComponent)
    {
        var dendritPropertyInfo = dendritComponent.GetType().GetProperty(dendritPropertyName);
        if (dendritPropertyInfo == null)
        {
            return;
        }

        var value = dendritPropertyInfo.GetValue(dendritComponent);
        if (value == null)
        {
            return;
        }

        switch (value)
        {
            case double doubleValue:
                TrySetDoubleParameter(revitParameter, doubleValue, dendritPropertyInfo);
                break;
            case int intValue:
                TrySetIntParameter(revitParameter, intValue, dendritPropertyInfo);
                break;
            case string stringValue:
                TrySetStringParameter(revitParameter, stringValue);
                break;
            case ArticleNumber articleNumber:
                TrySetStringParameter(revitParameter, articleNumber.Value);
                break;
            
            case ManufacturerId manufacturerId:
                TrySetStringParameter(revitParameter, manufacturerId.Value);
                break;
            case CadHandle cadHandle:
                TrySetStringParameter(revitParameter, cadHandle.Value);
                break;
            default:
                return;
        }
    }


    /// <summary>
    /// A Double parameter receives the value converted from the property's ValueDescription unit
    /// into Revit internal units, or the raw value when that unit label is unknown. A String
    /// parameter receives the value as invariant text followed by a space and the unit, for example
    /// 1.5 with unit "m" and no format gives "1.5 m", with format "0.00" it gives "1.50 m". Any
    /// other storage type returns false and writes nothing.
    /// </summary>
    private bool TrySetDoubleParameter(Parameter revitParameter, double value, PropertyInfo dendritPropertyInfo)
    {
        var type = revitParameter.StorageType;
        switch (type)
        {
            case StorageType.Double:
                var unitAttribute =
                    (ValueDescription)Attribute.GetCustomAttribute(dendritPropertyInfo, typeof(ValueDescription))!;
                var unit = unitAttribute.Unit;
                revitParameter.Set(ConvertUnit(value, unit) ?? value);
                return true;
            case StorageType.String:
                var valueDescription =
                    (ValueDescription)Attribute.GetCustomAttribute(dendritPropertyInfo, typeof(ValueDescription))!;
                var unitString = valueDescription.Unit;
                var valueFormatString = valueDescription.ValueFormat;

                if (string.IsNullOrWhiteSpace(valueFormatString))
                {
                    revitParameter.Set(value.ToString(CultureInfo.InvariantCulture) + " " + unitString);
                }
                else
                {
                    revitParameter.Set(value.ToString(valueFormatString, CultureInfo.InvariantCulture) + " " +
                                       unitString);
                }

                return true;
        }

        return false;
    }


    /// <summary>
    /// A String parameter receives invariant text plus the unit, for example 3 with unit "W" gives
    /// "3 W". Double and other storage types return false and write nothing.
    /// </summary>
    private bool TrySetIntParameter(Parameter revitParameter, int value, PropertyInfo dendritPropertyInfo)
    {
        var type = revitParameter.StorageType;
        switch (type)
        {
            case StorageType.Integer:
                // Integer parameters have no unit, so the value is set as it is.
                revitParameter.Set(value);
                return true;
            case StorageType.String:
                var unitAttribute =
                    (ValueDescription)Attribute.GetCustomAttribute(dendritPropertyInfo, typeof(ValueDescription))!;
                var unit = unitAttribute.Unit;
                revitParameter.Set(value.ToString(CultureInfo.InvariantCulture) + " " + unit);
                return true;
        }

        return false;
    }

    /// <summary>
    /// Text is parsed for Integer and Double parameters, and a failed parse returns false with the
    /// parameter unchanged. A parsed double is written without any unit conversion. Other storage
    /// types return false.
    /// </summary>
    private bool TrySetStringParameter(Parameter revitParameter, string value)
    {
        var type = revitParameter.StorageType;
        switch (type)
        {
            case StorageType.Integer:
                if (!int.TryParse(value, out var valueInt))
                {
                    return false;
                }

                revitParameter.Set(valueInt);
                return true;
            case StorageType.Double:
                if (!double.TryParse(value, out var valueDouble))
                {
                    return false;
                }

                revitParameter.Set(valueDouble);
                return true;
            case StorageType.String:
                revitParameter.Set(value.ToString(CultureInfo.InvariantCulture));
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Null means the unit label has no entry in the conversion table.
    /// </summary>
    private double? ConvertUnit(double value, string unit)
    {
        return _unitsConversionService.TryConvertToRevitBaseUnit(unit, value);
    }
}
