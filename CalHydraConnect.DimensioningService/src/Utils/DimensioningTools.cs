/*
 * Builds lookup tables that the dimensioning step uses to turn a calculation result into Revit
 * changes. One table maps CalHydra pipe type ids to Revit pipe types through the configured
 * mapping items. The other two map each CAD handle to its sections, or to the Rohrfolge of the
 * first section that lists the handle. MillimetersPerFoot converts between millimetres and Revit's
 * internal unit of feet (304.8 mm = 1 ft).
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.Services.Dimensioning;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using System.Linq;
using System.Collections.Generic;

namespace CalHydraConnect.DimensioningService.Utils
{
    public static class DimensioningTools
    {
        public const double MillimetersPerFoot = 304.8;

        public static Dictionary<string, PipeType> CreatePipeTypeDictionary(Autodesk.Revit.DB.Document doc, PipeTypeMappingItem[] pipeTypeMappingItems)
        {
            // Add pipe types to a dictionary with their name as the key
            var pipeTypeDictionary = new FilteredElementCollector(doc).OfClass(typeof(PipeType))
                .OfType<PipeType>().ToDictionary(p => p.Name);

            var pipeTypeDictionaryMapped = new Dictionary<string, PipeType>();

            foreach (var pipeTypeMappingItem in pipeTypeMappingItems)
            {
                PipeType pipeType;
                // RevitPipeTypeId is matched against the type's name; mapping items without a
                // matching name are skipped. Add throws if two matched items share a
                // CalhydraPipeTypeId.
                if (pipeTypeDictionary.TryGetValue(pipeTypeMappingItem.RevitPipeTypeId, out pipeType))
                {
                    pipeTypeDictionaryMapped.Add(pipeTypeMappingItem.CalhydraPipeTypeId, pipeType);
                }
            }

            return pipeTypeDictionaryMapped;
        }

        /// <summary>
        /// Lists every section that carries a handle, in input order, so a handle shared by two
        /// sections maps to both.
        /// </summary>
        public static Dictionary<CadHandle, List<Dendrit.Api.Hydraulic.Common.Section>> CreateSectionDictionary(Dendrit.Api.Hydraulic.Common.Section[] sections)
        {
            var sectionDictionary = new Dictionary<CadHandle, List<Dendrit.Api.Hydraulic.Common.Section>>();
            foreach (var section in sections)
            {
                foreach (var cadHandle in section.CadHandles)
                {
                    List<Dendrit.Api.Hydraulic.Common.Section> sectionList;
                    if (sectionDictionary.TryGetValue(cadHandle, out sectionList))
                    {
                        sectionList.Add(section);
                    }
                    else
                    {
                        var newList = new List<Dendrit.Api.Hydraulic.Common.Section> { section };
                        sectionDictionary.Add(cadHandle, newList);
                    }
                }
            }

            return sectionDictionary;
        }

        /// <summary>
        /// The first section listing a handle wins: if section A (h1, h2) comes before B (h2, h3),
        /// then h2 keeps A's Rohrfolge.
        /// </summary>
        public static Dictionary<CadHandle, string> CreateWerkstoffDictionary(Dendrit.Api.Hydraulic.Common.Section[] sections)
        {
            var werkstoffDictionary = new Dictionary<CadHandle, string>();
            foreach (var section in sections)
            {
                var werkstoff = section.Rohrfolge;
                foreach (var cadHandle in section.CadHandles)
                {
                    if (!werkstoffDictionary.ContainsKey(cadHandle))
                    {
                        werkstoffDictionary.Add(cadHandle, werkstoff);
                    }
                }
            }

            return werkstoffDictionary;
        }
    }
}
