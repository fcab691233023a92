using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// A physical connector of an element and the physical connectors it is joined to.
    /// </summary>
    public class ConnectorInfo
    {
        public ConnectorInfo(Connector physicalConnector, List<Connector> refConnectors)
        {
            PhysicalConnector = physicalConnector;
            RefConnectors = refConnectors;
        }

        public Connector PhysicalConnector { get; }
        public IEnumerable<Connector> RefConnectors { get; }
    }
}
