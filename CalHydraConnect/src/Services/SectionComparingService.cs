using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using CalHydraConnect.Services.Dimensioning;
using Dendrit.Api.Hydraulic.Common;

namespace CalHydraConnect.Services
{
    public static class SectionComparingService
    {
        /// <summary>
        /// Compares each calculated section with the model: its elements are the ids of its handles
        /// (without the "*n" of fitting parts), the model size is the smallest diameter of its
        /// pipes in millimetres, or null without pipes.
        /// </summary>
        public static SectionComparingItem[] Compare(Document document, CalculationResult calculationResult)
        {
            return calculationResult?.Sections.Select(section =>
            {
                var elementIds = section.CadHandles.Select(h => long.TryParse(h.Value.Split('*')[0], out var id) ? id : -1).Where(id => id >= 0).ToHashSet();
                var pipeSizes = elementIds.Select(id => document.GetElement(new ElementId(id))).OfType<Pipe>()
                    .Select(p => (int?)Math.Round(UnitUtils.ConvertFromInternalUnits(p.Diameter, UnitTypeId.Millimeters)));
                return new SectionComparingItem(section.Id, section.Number, elementIds, section.Nennweite, pipeSizes.Min());
            }).ToArray() ?? Array.Empty<SectionComparingItem>();
        }
    }
}
