using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CallHydraConnect.UpwConverter.Extensions;
using Dendrit.Api.CalHydra;

namespace CallHydraConnect.UpwConverter.Services
{
    public static class AreaService
    {
        /// <summary>
        /// The areas of the model with their boundary points; the same for every trade.
        /// </summary>
        public static IReadOnlyList<RevitArea> GetAllRevitAreas(Document document, CalHydraTrade trade)
        {
            return new FilteredElementCollector(document).OfClass(typeof(Area)).Cast<Area>()
                .Select(a => new RevitArea(a.UniqueId, a.Name, a.Number, a.Boundary.Select(p => p.ToUpwPosition()).ToList()))
                .ToList();
        }
    }
}
