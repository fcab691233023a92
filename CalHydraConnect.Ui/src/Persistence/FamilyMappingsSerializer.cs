/*
 * Reads and writes family mapping files as XML, wrapping the mappings in a FamilyMappings root
 * object. LoadFromFile reports errors in a message box and returns null. LoadFromXmlDoc returns
 * null silently. SaveToFile shows a message box and then rethrows, so callers must handle save
 * failures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using CalHydraConnect.Services.FamilyMappings.Contract;
using Dendrit.Common.XmlSerialization;

namespace CalHydraConnect.Ui.Persistence
{
    public static class FamilyMappingsSerializer
    {
        public static FamilyMapping[] LoadFromFile(string fileName)
        {
            try
            {
                var serializer = CreateSerializer();
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(fileName);

                var familyMappings = serializer.DeserializeXmlDocumentObject<FamilyMappings>(xmlDocument);

                // Returns the deserialized root's item array as is.
                return familyMappings.Items;
            }
            catch (System.Exception e)
            {
                // The message contains the file name and the exception text.
                MessageBox.Show($"Fehler beim Laden der Komponenten - Konfigurationsdatei '{fileName}':" + "\n" + e.Message);
                return null;
            }
        }

        public static FamilyMapping[] LoadFromXmlDoc(XmlDocument xmlDocument)
        {
            try
            {
                var serializer = CreateSerializer();
                var familyMappings = serializer.DeserializeXmlDocumentObject<FamilyMappings>(xmlDocument);

                return familyMappings.Items;
            }
            catch (System.Exception)
            {
                // Any failure, including a malformed document, gives null, so callers must check
                // the result.
                return null;
            }
        }

        public static void SaveToFile(string fileName, IEnumerable<FamilyMapping> mappings)
        {
            try
            {
                var serializer = CreateSerializer();

                // ToArray enumerates the mappings once. A null sequence throws here, which is
                // reported and rethrown like any other save error.
                var familyMappings = new FamilyMappings(mappings.ToArray());
                var doc = serializer.SerializeObjectToXmlDocument(familyMappings);
                doc.Save(fileName);
            }
            catch (System.Exception e)
            {
                MessageBox.Show($"Fehler beim Speichern der Komponenten-Konfigurationsdatei '{fileName}':" + "\n" + e.Message);
                throw;
            }
        }

        private static ObjectSerializer CreateSerializer()
        {
            // A new serializer is built per call with these four types, so loads and saves share
            // no serializer state.
            return new ObjectSerializer(new[]
            {
                typeof(FamilyMappings),
                typeof(FamilyMapping),
                typeof(ConnectionMapping),
                typeof(ParameterMapping)
            });
        }
    }
}
