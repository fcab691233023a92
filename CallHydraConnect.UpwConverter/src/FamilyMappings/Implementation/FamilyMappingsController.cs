/*
 * Holds the family mappings of one Revit document, keyed by family id, and fills them from several
 * sources. On construction it loads the XML stored in the document under the given extension key,
 * and it falls back to a mappings file only when no such key exists. Default mappings are added
 * later for families that still lack one, and UpdateMappings overwrites entries. Whatever the
 * source, a later mapping with the same family id replaces an earlier one.
 */
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Services.Persistence;
using CalHydraConnect.Ui.Persistence;
using CallHydraConnect.UpwConverter.Extensions;
using Autodesk.Revit.DB;
using Dendrit.ComponentMapperWrapper.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace CallHydraConnect.UpwConverter.FamilyMappings.Implementation
{
    public class FamilyMappingsController
    {
        private readonly Document _document;
        private string _extension;

        /// <summary>
        /// Keys are the family names returned by GetFamilyId.
        /// </summary>
        public IDictionary<string, FamilyMapping> FamilyMappings { get; } =
            new Dictionary<string, FamilyMapping>();

        public FamilyMappingsController(Document document, string fileName, string extension)
        {
            _document = document;
            _extension = extension;
            if (!TryLoadMappingsFromDocument())
            {
                LoadMappingsFromFile(fileName);
            }
        }

        /// <summary>
        /// A missing file leaves the current mappings untouched, while an existing file that yields
        /// no mappings clears them.
        /// </summary>
        public void LoadMappingsFromFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                var familyMappings = FamilyMappingsSerializer.LoadFromFile(fileName) ?? Array.Empty<FamilyMapping>();
                FamilyMappings.Clear();
                foreach (var familyMapping in familyMappings)
                {
                    FamilyMappings[familyMapping.FamilyId] = familyMapping;
                }
            }
        }

        /// <summary>
        /// Returns whether the document has the key, not whether mappings were loaded: if the
        /// stored XML comes back as null, the mappings stay as they were and the file is still not
        /// read.
        /// </summary>
        public bool TryLoadMappingsFromDocument()
        {
            bool containsXml = RevitPersistence.ExistsKey(_document, _extension);
            if (containsXml)
            {
                var doc = RevitPersistence.LoadXmlDoc(_document, _extension);
                LoadMappingsFromXmlDoc(doc);
            }
            return containsXml;
        }

        public void LoadMappingsFromXmlDoc(XmlDocument xmlDocument)
        {
            if (xmlDocument != null)
            {
                var familyMappings = FamilyMappingsSerializer.LoadFromXmlDoc(xmlDocument) ?? Array.Empty<FamilyMapping>();
                FamilyMappings.Clear();
                foreach (var familyMapping in familyMappings)
                {
                    FamilyMappings[familyMapping.FamilyId] = familyMapping;
                }
            }
        }

        /// <summary>
        /// Only instances whose family has no mapping yet are sent. Several instances of one family
        /// are all sent, and a later non-null result overwrites an earlier one for that family.
        /// </summary>
        public void AddDefaultMappings(IEnumerable<FamilyInstanceWrapper> familyInstances)
        {
            var instances = familyInstances.Where(w => !FamilyMappings.ContainsKey(w.FamilyInstance.GetFamilyId()))
                .ToArray();

            if (instances.Any() is false)
            {
                return;
            }

            var defaultMappings = DefaultMappingsRetriever.Instance.GetDefaultMappings(instances);
            int index = 0;
            // defaultMappings lines up with instances, so index advances for null results too;
            // those are skipped and leave the family unmapped.
            foreach (var defaultMapping in defaultMappings)
            {
                if (defaultMapping is not null)
                {
                    var familyInstanceWrapper = instances[index];
                    string familyId = familyInstanceWrapper.FamilyInstance.GetFamilyId();

                    var connectionMappings = new List<ConnectionMapping>();
                    // Every piping connector of the instance gets an entry, and connectors the
                    // default mapping does not name get a null component connection.
                    foreach (Connector connector in familyInstanceWrapper.FamilyInstance.GetConnectors())
                    {
                        string connectorId = connector.Id.ToString();
                        if (defaultMapping.ConnectionIds.TryGetValue(connectorId, out var componentConnectionId))
                        {
                            connectionMappings.Add(new ConnectionMapping(connectorId, componentConnectionId));
                        }
                        else
                        {
                            connectionMappings.Add(new ConnectionMapping(connectorId, null));
                        }
                    }

                    FamilyMappings[familyId] = new FamilyMapping(familyId, defaultMapping.ComponentId,
                        connectionMappings.ToArray(), new[]
                        {
                            new ParameterMapping(string.Empty, string.Empty)
                        });
                }
                index++;
            }
        }

        /// <summary>
        /// Mappings are added or replaced by family id, and families not in the input keep their
        /// entries.
        /// </summary>
        public void UpdateMappings(IEnumerable<FamilyMapping> mappings)
        {
            foreach (var mapping in mappings)
            {
                FamilyMappings[mapping.FamilyId] = mapping;
            }
        }
    }
}
