/*
 * Wraps a family instance for the mapping code and gives it a readable form: ToString returns the
 * family name, then the piping connectors in id order. Each connector is written as id, connector
 * type, flow direction and pipe system type, joined by hyphens, and connectors are separated by
 * semicolons.
 */
using System.Collections.Generic;
using System.Linq;
using CallHydraConnect.UpwConverter.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace CallHydraConnect.UpwConverter.FamilyMappings.Implementation
{
    public class FamilyInstanceWrapper
    {
        public FamilyInstanceWrapper(FamilyInstance familyInstance)
        {
            FamilyInstance = familyInstance;
        }

        public FamilyInstance FamilyInstance { get; }

        public override string ToString()
        {
            return GetName();
        }

        private string GetName()
        {
            var familyId = FamilyInstance.GetFamilyId();
            var connectors = FamilyInstance.GetConnectors().OrderBy(c => c.Id);
            var connectorList = new List<string>();
            foreach (var connector in connectors)
            {
                var connectorString = $"{connector.Id}-{connector.ConnectorType}-{connector.AssignedFlowDirection}-{connector.PipeSystemType}";
                connectorList.Add(connectorString);
            }
            return $"{familyId}: {string.Join(";", connectorList)}";
        }
    }
}
