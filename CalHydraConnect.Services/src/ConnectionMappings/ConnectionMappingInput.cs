/*
 * Carries the Revit connections of one family together with a target component id, as the input
 * from which ConnectionsMapper builds one mapping request entry.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Contracts.Components.Revit;

namespace CalHydraConnect.Services.ConnectionMappings
{
    public class ConnectionMappingInput
    {
        public IEnumerable<RevitFamilyConnection> FamilyConnections { get; }

        public string DendritComponentId { get; }

        public ConnectionMappingInput(IEnumerable<RevitFamilyConnection> familyConnections, string dendritComponentId)
        {
            FamilyConnections = familyConnections;
            DendritComponentId = dendritComponentId;
        }

        /// <summary>
        /// Joins the connections' own string forms with semicolons, then appends the id in single
        /// quotes.
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", FamilyConnections) + ", '" + DendritComponentId + "'";
        }
    }
}
