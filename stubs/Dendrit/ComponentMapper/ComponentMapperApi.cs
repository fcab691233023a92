// Stand-in for the company's component-mapper web client (Dendrit.ComponentMapperWrapper.Api).
// No network: it answers in-process from ComponentCatalogue.xml beside this assembly. A family is
// matched to the first component whose Families patterns (wildcards * and ?, ';'-separated,
// ignoring case) fit its family name; connections are matched on the layer of their pipe system
// type and on their flow direction, each component connection used once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Dendrit.ComponentMapperWrapper.Client;
using Dendrit.ComponentMapperWrapper.Model;

namespace Dendrit.ComponentMapperWrapper.Api
{
    public class ComponentMapperApi
    {
        private const string FamilyNameParameter = "TalrovelFamilyName";

        private static readonly Dictionary<string, string> LayerOfPipeSystemType = new Dictionary<string, string>
        {
            ["DomesticColdWater"] = "KW",
            ["DomesticHotWater"] = "WW",
            ["Sanitary"] = "SW",
            ["Vent"] = "LT",
            ["Storm"] = "RW",
            ["SupplyHydronic"] = "VL",
            ["ReturnHydronic"] = "RL",
        };

        private readonly XElement _catalogue;

        public ComponentMapperApi(Configuration configuration)
        {
            Configuration = configuration;
            var file = Path.Combine(Path.GetDirectoryName(typeof(ComponentMapperApi).Assembly.Location), "ComponentMapper", "ComponentCatalogue.xml");
            _catalogue = XElement.Load(file);
        }

        public Configuration Configuration { get; }

        public List<Component> ApiV20MapGetComponentsPost(string language)
            => _catalogue.Elements("Component").Select(e => ToComponent(e, language)).ToList();

        /// <summary>One answer per description, in order; null where no component fits the family.</summary>
        public List<UpwMapping> ApiV20MapTryGetUpwMappingsPost(List<ComponentDescription> componentDescriptions)
        {
            return componentDescriptions.Select(d =>
            {
                d.Parameters.TryGetValue(FamilyNameParameter, out var familyName);
                var element = _catalogue.Elements("Component").FirstOrDefault(e => FitsFamily(e, familyName ?? string.Empty));
                return element == null ? null : new UpwMapping((string)element.Attribute("Id"), MapConnections(ToComponent(element, null), d.Connections));
            }).ToList();
        }

        /// <summary>One dictionary per description, in order, holding only the connections that fit.</summary>
        public List<Dictionary<string, string>> ApiV20MapTryGetConnectionMappingsPost(List<ConnectionMappingDescription> connectionMappingDescriptions)
        {
            return connectionMappingDescriptions.Select(d =>
            {
                var element = _catalogue.Elements("Component").FirstOrDefault(e => (string)e.Attribute("Id") == d.ComponentId);
                return element == null ? new Dictionary<string, string>() : MapConnections(ToComponent(element, null), d.Connections);
            }).ToList();
        }

        private static bool FitsFamily(XElement component, string familyName)
        {
            var patterns = ((string)component.Attribute("Families") ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
            return patterns.Any(p => Regex.IsMatch(familyName, "^" + Regex.Escape(p.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        private static Dictionary<string, string> MapConnections(Component component, IEnumerable<ComponentConnectionDescription> familyConnections)
        {
            var free = component.Symbol?.Connections?.Items.ToList() ?? new List<SymbolConnection>();
            var result = new Dictionary<string, string>();
            foreach (var familyConnection in familyConnections)
            {
                familyConnection.Parameters.TryGetValue("Direction", out var direction);
                familyConnection.Parameters.TryGetValue("PipeSystemType", out var pipeSystemType);
                var layer = pipeSystemType != null && LayerOfPipeSystemType.TryGetValue(pipeSystemType, out var l) ? l : null;
                var best = free.Select(c => (Connection: c, Score: Score(c, direction, layer)))
                    .Where(s => s.Score > 0)
                    .OrderByDescending(s => s.Score)
                    .FirstOrDefault();
                if (best.Connection != null)
                {
                    result[familyConnection.Id] = best.Connection.Id;
                    free.Remove(best.Connection);
                }
            }

            return result;
        }

        /// <summary>0 when the connection does not fit; a matching layer counts more than a matching direction.</summary>
        private static int Score(SymbolConnection connection, string direction, string layer)
        {
            var layerScore = layer != null && connection.Layers.Contains(layer, StringComparer.OrdinalIgnoreCase) ? 2
                : connection.Layers.Any(c => c.Equals("Neutral", StringComparison.OrdinalIgnoreCase) || c.Equals("all", StringComparison.OrdinalIgnoreCase) || c == "self") ? 1
                : 0;
            var directed = connection.Type == ConnectionType.In || connection.Type == ConnectionType.Out;
            var directionScore = directed && string.Equals(direction, connection.Type.ToString(), StringComparison.OrdinalIgnoreCase) ? 2
                : !directed || string.IsNullOrEmpty(direction) || direction == "Bidirectional" ? 1
                : 0;
            return layerScore == 0 || directionScore == 0 ? 0 : layerScore * 3 + directionScore;
        }

        private static Component ToComponent(XElement e, string language)
        {
            var name = e.Elements("Name").FirstOrDefault(n => (string)n.Attribute("Language") == language)?.Value ?? (string)e.Attribute("Name");
            return new Component
            {
                Id = (string)e.Attribute("Id"),
                Name = name,
                Symbol = new Symbol
                {
                    Visible = (bool?)e.Attribute("Visible") ?? true,
                    Connections = new SymbolConnections
                    {
                        Items = e.Elements("Connection").Select(c => new SymbolConnection
                        {
                            Id = (string)c.Attribute("Id"),
                            Type = Enum.Parse<ConnectionType>((string)c.Attribute("Type") ?? "Neutral"),
                            Layers = ((string)c.Attribute("Layers") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
                            Name = (string)c.Attribute("Name"),
                        }).ToList(),
                    },
                },
                Trades = e.Elements("Trade").Select(t => new ComponentTrade { Id = (string)t.Attribute("Id"), Category = (string)t.Attribute("Category") }).ToList(),
            };
        }
    }
}
