/*
 * Enumerates mapping states and tags each one with a resource key and the CcUiResourceLoader type
 * through EnumDescription.
 */
using Dendrit.Common.Utilities.Attributes;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

public enum MappingStatus
{
    [EnumDescription("MappingStatusOk", typeof(Properties.CcUiResourceLoader))]
    Ok,

    [EnumDescription("MappingStatusZuweisungFehlt", typeof(Properties.CcUiResourceLoader))]
    ZuweisungFehlt,

    [EnumDescription("MappingStatusAnschlusszuweisungFehlt", typeof(Properties.CcUiResourceLoader))]
    AnschlusszuweisungFehlt
}
