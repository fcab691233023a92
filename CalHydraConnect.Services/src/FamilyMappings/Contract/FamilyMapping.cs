/*
 * Holds the mapping from Revit families to components: for each family, which of its connections
 * corresponds to which component connection, and which family parameter goes with which component
 * property. FamilyMapping sorts its connection mappings by family connection id, and
 * FamilyMappings sorts its items by family id, so output built from them comes in a fixed order.
 * Parameter mappings keep the order they were given in.
 */
namespace CalHydraConnect.Services.FamilyMappings.Contract
{
    using System.Linq;

    public class ConnectionMapping
    {
        public string FamilyConnectionId { get; }
        public string ComponentConnectionId { get; }

        public ConnectionMapping(string familyConnectionId, string componentConnectionId)
        {
            this.FamilyConnectionId = familyConnectionId;
            this.ComponentConnectionId = componentConnectionId;
        }

        public override string ToString()
        {
            // A missing component connection prints as "?", e.g. "C1 => ?".
            return $"{this.FamilyConnectionId} => {this.ComponentConnectionId ?? "?"}";
        }
    }

    public class FamilyMapping
    {
        public FamilyMapping(string familyId, string componentId, ConnectionMapping[] connectionMappings, ParameterMapping[] parameterMappings)
        {
            this.FamilyId = familyId;
            this.ComponentId = componentId;
            // Sorting builds a new array, so the caller's array keeps its order; a null array
            // makes OrderBy throw.
            this.ConnectionMappings = connectionMappings.OrderBy(c => c.FamilyConnectionId).ToArray();
            this.ParameterMappings = parameterMappings;
        }

        public string FamilyId { get; }
        public string ComponentId { get; }
        public ConnectionMapping[] ConnectionMappings { get; }
        public ParameterMapping[] ParameterMappings { get; }

        public override string ToString()
        {
            string connectionString = string.Join("; ", this.ConnectionMappings.Select(c => c.ToString()));
            return $"{this.FamilyId} => {this.ComponentId}: {connectionString}";
        }
    }

    public class FamilyMappings
    {
        public FamilyMapping[] Items { get; }

        public FamilyMappings(FamilyMapping[] items)
        {
            // Sorting uses the default string comparer, which depends on the current culture.
            this.Items = items.OrderBy(i => i.FamilyId).ToArray();
        }
    }

    public class ParameterMapping
    {
        public string FamilyParameterId { get; }
        public string ComponentPropertyId { get; }

        public ParameterMapping(string familyParameterId, string componentPropertyId)
        {
            this.FamilyParameterId = familyParameterId;
            this.ComponentPropertyId = componentPropertyId;
        }

        public override string ToString()
        {
            // Prints the component property first, the reverse of the constructor order, and shows
            // "?" for a missing family parameter.
            return $"{this.ComponentPropertyId} => {this.FamilyParameterId ?? "?"}";
        }
    }
}
