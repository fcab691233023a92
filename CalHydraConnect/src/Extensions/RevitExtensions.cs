using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace CalHydraConnect.Extensions
{
    public static class RevitExtensions
    {
        /// <summary>
        /// The piping systems of the document, one per name, since mappings name systems by name.
        /// </summary>
        public static IEnumerable<PipingSystem> GetDistinctPipingSystems(this Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(PipingSystem)).Cast<PipingSystem>()
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToArray();
        }

        /// <summary>
        /// Surface and logical connectors join no pipes, so they are no physical connectors.
        /// </summary>
        public static bool IsPhysicalConnector(this Connector connector)
        {
            return connector.ConnectorType != ConnectorType.Surface && connector.ConnectorType != ConnectorType.Logical;
        }
    }
}
