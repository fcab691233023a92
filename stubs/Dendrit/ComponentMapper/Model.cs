// Stand-in for the company's component-mapper web client (Dendrit.ComponentMapperWrapper): the
// client configuration and the models of the requests and answers.
using System.Collections.Generic;

namespace Dendrit.ComponentMapperWrapper.Client
{
    public class Configuration
    {
        public string BasePath { get; set; }
    }
}

namespace Dendrit.ComponentMapperWrapper.Model
{
    public enum ConnectionType
    {
        Neutral,
        Bidirectional,
        In,
        Out,
    }

    public class Component
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Symbol Symbol { get; set; }
        public List<ComponentTrade> Trades { get; set; } = new List<ComponentTrade>();
    }

    public class ComponentTrade
    {
        public string Id { get; set; }
        public string Category { get; set; }
    }

    public class Symbol
    {
        public bool? Visible { get; set; }
        public SymbolConnections Connections { get; set; }
    }

    public class SymbolConnections
    {
        public List<SymbolConnection> Items { get; set; } = new List<SymbolConnection>();
    }

    public class SymbolConnection
    {
        public string Id { get; set; }
        public ConnectionType Type { get; set; }
        public List<string> Layers { get; set; } = new List<string>();
        public string Name { get; set; }
    }

    public class ComponentConnectionDescription
    {
        public ComponentConnectionDescription(string id, Dictionary<string, string> parameters)
        {
            Id = id;
            Parameters = parameters;
        }

        public string Id { get; }
        public Dictionary<string, string> Parameters { get; }
    }

    public class ComponentDescription
    {
        public enum ComponentTypeEnum
        {
            RevitComponent,
        }

        public ComponentDescription(List<ComponentConnectionDescription> connections, ComponentTypeEnum componentType, Dictionary<string, string> parameters)
        {
            Connections = connections;
            ComponentType = componentType;
            Parameters = parameters;
        }

        public List<ComponentConnectionDescription> Connections { get; }
        public ComponentTypeEnum ComponentType { get; }
        public Dictionary<string, string> Parameters { get; }
    }

    public class ConnectionMappingDescription
    {
        public ConnectionMappingDescription(List<ComponentConnectionDescription> connections, string componentId)
        {
            Connections = connections;
            ComponentId = componentId;
        }

        public List<ComponentConnectionDescription> Connections { get; }
        public string ComponentId { get; }
    }

    /// <summary>A component for a family, with its connections: family connector id to component connection id.</summary>
    public class UpwMapping
    {
        public UpwMapping(string componentId, Dictionary<string, string> connectionIds)
        {
            ComponentId = componentId;
            ConnectionIds = connectionIds;
        }

        public string ComponentId { get; }
        public Dictionary<string, string> ConnectionIds { get; }
    }
}
