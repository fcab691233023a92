/*
 * Turns family inputs into connection mapping descriptions and sends them all in one POST to the
 * component mapper service, returning each response entry as a dictionary. One shared instance is
 * created lazily on first access to Instance, using whatever BackendUrl holds at that moment, so
 * BackendUrl has to be set before that first access.
 */
using System.Collections.Generic;
using System.Linq;
using Dendrit.ComponentMapperWrapper.Api;
using Dendrit.ComponentMapperWrapper.Client;
using Dendrit.ComponentMapperWrapper.Model;

namespace CalHydraConnect.Services.ConnectionMappings
{
    public class ConnectionsMapper
    {

        private readonly ComponentMapperApi _componentMapper;

        public static string BackendUrl { private get;  set; }

        private static ConnectionsMapper _instance;


        /// <summary>
        /// Later changes to BackendUrl do not reach an instance that has already been built.
        /// </summary>
        public static ConnectionsMapper Instance => _instance ?? (_instance = new ConnectionsMapper(BackendUrl));

        private ConnectionsMapper(string backEndUrl)
        {
            var config = new Configuration { BasePath = backEndUrl};
            _componentMapper = new ComponentMapperApi(config);
        }

        public IEnumerable<IReadOnlyDictionary<string, string>> TryMapConnections(IEnumerable<ConnectionMappingInput> families)
        {
            var connectionMappingDescriptions = families.Select(CreateConnectionMappingDescription).ToList();
            // ToArray sends the request right away; the dictionaries below are built lazily, again
            // on each enumeration of the returned sequence.
            var result = _componentMapper.ApiV20MapTryGetConnectionMappingsPost(connectionMappingDescriptions).ToArray();
            return result.Select(r => r.ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        private ConnectionMappingDescription CreateConnectionMappingDescription(ConnectionMappingInput input)
        {
            var connectionDescriptions = new List<ComponentConnectionDescription>();
            foreach (var connection in input.FamilyConnections)
            {
                // Each connection keeps its Id and passes its flow direction and medium as the two
                // named parameters; an input with no connections yields a description with an
                // empty connection list.
                var @params = new Dictionary<string, string>
                {
                    { "Direction", connection.AssignedFlowDirection },
                    { "PipeSystemType", connection.Medium }
                };
                connectionDescriptions.Add(new ComponentConnectionDescription(connection.Id, @params));
            }

            return new ConnectionMappingDescription(connectionDescriptions, input.DendritComponentId);
        }
    }
}
