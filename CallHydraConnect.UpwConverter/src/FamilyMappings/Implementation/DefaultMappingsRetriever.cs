/*
 * Finds default mappings for family instances, trying local sources for each instance before
 * making one batched call to the component mapper backend. Each instance is first checked for a
 * component id stored in its type's parameters together with connector descriptions, and then for
 * the built-in cap case. Only instances left unresolved by both are described by their connectors
 * and parameters and sent to the backend in a single request. The results are written back at the
 * original positions, so the returned array lines up with the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallHydraConnect.UpwConverter.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Dendrit.ComponentMapperWrapper.Api;
using Dendrit.ComponentMapperWrapper.Client;
using Dendrit.ComponentMapperWrapper.Model;

namespace CallHydraConnect.UpwConverter.FamilyMappings.Implementation
{
    public class DefaultMappingsRetriever
    {
        /// <summary>
        /// Key under which the family name enters the description's parameters, before any Revit
        /// parameter is added.
        /// </summary>
        public const string FamilyNameFieldName = "TalrovelFamilyName";
        /// <summary>
        /// Name of the type parameter whose value is read as the component id.
        /// </summary>
        public const string UpwComponentId = "UpwComponentId";
        private static DefaultMappingsRetriever _instance;
        private readonly ComponentMapperApi _componentMapper;
        public static string BackendUrl { private get; set; }
        /// <summary>
        /// BackendUrl must be set before Instance is first read; the singleton keeps the URL it was
        /// built with, so later changes to BackendUrl have no effect.
        /// </summary>
        public static DefaultMappingsRetriever Instance => _instance ?? (_instance = new DefaultMappingsRetriever(BackendUrl));

        private DefaultMappingsRetriever(string backEndUrl)
        {
            var configuration = new Dendrit.ComponentMapperWrapper.Client.Configuration { BasePath = backEndUrl };
            _componentMapper = new ComponentMapperApi(configuration);
        }

        /// <summary>
        /// The result has one entry per input instance, in input order.
        /// </summary>
        public UpwMapping[] GetDefaultMappings(FamilyInstanceWrapper[] familyInstances)
        {
            var responseArray = familyInstances.Select(TryGetStaticMapping).ToArray();

            // The unresolved parts; positions holds their indices and is kept in step with them.
            var missingInstances = new List<FamilyInstanceWrapper>();
            var positions = new List<int>();
            int index = 0;
            foreach (var item in responseArray)
            {
                if (item == null)
                {
                    positions.Add(index);
                    missingInstances.Add(familyInstances[index]);
                }
                index++;
            }

            // The backend is called only when something is unresolved, and then once for all of
            // them, with responses taken in description order. Example: static results [m, null,
            // m, null] give positions [1, 3], two descriptions are sent, and responses [r0, r1]
            // yield [m, r0, m, r1].
            if (positions.Any())
            {
                var descriptions = missingInstances.Select(GetFamilyDescription).ToArray();
                var descriptionResponse = GetDefaultMappingsUsingWebService(descriptions).ToArray();

                int descriptionResponseIndex = 0;
                foreach (int missing in positions)
                {
                    responseArray[missing] = descriptionResponse[descriptionResponseIndex];
                    descriptionResponseIndex++;
                }
            }

            return responseArray;
        }

        /// <summary>
        /// The first value seen for a name is stored even if it is null or empty; a later parameter
        /// with that name replaces it only with a non-empty value that differs. Because type
        /// parameters are added before instance ones, a type value of "20 mm" survives an empty
        /// instance value but is replaced by an instance value of "25 mm".
        /// </summary>
        private static void AddParamIfNotEmpty(IDictionary<string, string> parameters, Parameter parameter)
        {
            var value = parameter.AsValueString();

            if (!parameters.ContainsKey(parameter.Definition.Name))
            {
                parameters.Add(parameter.Definition.Name, value);
            }
            else
            {
                if (!(string.IsNullOrEmpty(value) || parameters[parameter.Definition.Name] == value))
                {
                    parameters[parameter.Definition.Name] = value;
                }
            }
        }

        /// <summary>
        /// Reads the parameters of the element's type through its type id; if that id does not
        /// resolve to an ElementType, no parameters are returned.
        /// </summary>
        private static Parameter[] GetFamilyParameters(Element element)
        {
            var familySymbolId = element.GetTypeId();
            if (element.Document.GetElement(familySymbolId) is ElementType elementType)
            {
                return elementType.Parameters.OfType<Parameter>().ToArray();
            }
            return Array.Empty<Parameter>();
        }

        private UpwMapping[] GetDefaultMappingsUsingWebService(ComponentDescription[] descriptions)
        {
            return _componentMapper.ApiV20MapTryGetUpwMappingsPost(descriptions.ToList()).ToArray();
        }

        /// <summary>
        /// Each piping connector becomes a dictionary of id, connector type, flow direction and
        /// pipe system type. The parameters combine the family name with the type parameters and
        /// then the instance parameters.
        /// </summary>
        private ComponentDescription GetFamilyDescription(FamilyInstanceWrapper wrapper)
        {
            var connectorList = new List<ComponentConnectionDescription>();
            foreach (Connector connector in wrapper.FamilyInstance.GetConnectors())
            {
                string safeFlowDirection = FamilyInstanceExtensions.GetSafeFlowDirection(connector);

                var dictionary = new Dictionary<string, string>
                {
                    {"Id", connector.Id.ToString()},
                    {"ConnectorType", connector.ConnectorType.ToString()},
                    {"Direction", safeFlowDirection},
                    {"PipeSystemType", connector.PipeSystemType.ToString()}
                };

                connectorList.Add(new ComponentConnectionDescription(connector.Id.ToString(), dictionary));
            }
            var parameters = new Dictionary<string, string>{{FamilyNameFieldName, wrapper.FamilyInstance.GetFamilyId() } };
            foreach (var param in GetFamilyParameters(wrapper.FamilyInstance))
            {
                AddParamIfNotEmpty(parameters, param);
            }

            foreach (var param in wrapper.FamilyInstance.Parameters.OfType<Parameter>())
            {
                AddParamIfNotEmpty(parameters, param);
            }

            return new ComponentDescription(connectorList, ComponentDescription.ComponentTypeEnum.RevitComponent, parameters);
        }

        /// <summary>
        /// The type parameter UpwComponentId gives the component id, and each piping connector's
        /// Description names the component connection it maps to. One connector with a blank
        /// Description discards the whole mapping, while an instance with no piping connectors gets
        /// a mapping with no connection entries.
        /// </summary>
        private UpwMapping TryGetMappingDataFromFamilyData(FamilyInstanceWrapper wrapper)
        {
            var upwComponentIdParameter = GetFamilyParameters(wrapper.FamilyInstance).FirstOrDefault(p => p.Definition.Name == UpwComponentId);
            if (upwComponentIdParameter == null)
            {
                return null;
            }

            var storedComponentId = upwComponentIdParameter.AsValueString();

            if (string.IsNullOrWhiteSpace(storedComponentId))
            {
                return null;
            }

            var connectionMappings = new Dictionary<string, string>();
            foreach (Connector connector in wrapper.FamilyInstance.GetConnectors())
            {
                string connectorId = connector.Id.ToString();
                string componentConnectionId = connector.Description;
                if (string.IsNullOrWhiteSpace(componentConnectionId) || string.IsNullOrWhiteSpace(connectorId))
                {
                    return null;
                }

                connectionMappings[connectorId] = componentConnectionId;
            }

            return new UpwMapping(storedComponentId, connectionMappings);
        }

        //If ComponentMapper does not contain an Anschlussteil (cap),
        //it could be added either as Hardcode here
        //or in the mapping backend startup
        private UpwMapping TryGetSpecialMapping(FamilyInstanceWrapper wrapper)
        {
            var instance = wrapper.FamilyInstance;
            if (instance.IsCap())
            {
                // GetConnectors counts only piping connectors, so connectors of other domains do
                // not affect the single-connector check.
                var connectors = instance.GetConnectors();

                //only Anschlussteil with 1 connector exists
                if (connectors.Length != 1)
                {
                    return null;
                }

                var connector = connectors.Single();
                string capComponentId;
                // The component id follows the connector's pipe system type; any other system type
                // leaves the cap unmapped.
                switch (connector.PipeSystemType)
                {
                    case PipeSystemType.DomesticColdWater:
                        capComponentId = "ANSCHLUSSTEIL_PWC";
                        break;
                    case PipeSystemType.DomesticHotWater:
                        capComponentId = "ANSCHLUSSTEIL_PWH";
                        break;
                    case PipeSystemType.Sanitary:
                        capComponentId = "ANSCHLUSSTEIL_SW";
                        break;
                    default:
                        return null;
                }

                string capConnectionId = "Anschluss";
                string connectorId = connector.Id.ToString();
                return new UpwMapping(capComponentId, new Dictionary<string, string>
                {
                    { connectorId,capConnectionId }
                });
            }

            return null;
        }

        /// <summary>
        /// Data stored on the family takes precedence, and the cap rule is tried only when that
        /// yields null.
        /// </summary>
        private UpwMapping TryGetStaticMapping(FamilyInstanceWrapper wrapper)
        {
            return TryGetMappingDataFromFamilyData(wrapper) ?? TryGetSpecialMapping(wrapper);
        }
    }
}
