/*
 * Stores XML documents in a Revit document under string keys and reads them back. All three
 * methods work through the DataStorage element that RevitXmlStorage finds by the schema from
 * RevitXmlSchema, whose map field holds each document's OuterXml under its key. Only SaveXmlDoc
 * changes the model, inside its own transaction, and it creates the storage element on first use.
 * ExistsKey and LoadXmlDoc only read, and they report a missing storage element or key as false or
 * null.
 */
namespace CalHydraConnect.Services.Persistence
{
    using System.Collections.Generic;
    using System.Xml;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;

    public class RevitPersistence
    {
        public static void SaveXmlDoc(Document doc, string key, XmlDocument xmlDoc)
        {
            // Get the schema
            Schema schema = RevitXmlSchema.GetSchema();

            // Start a transaction
            using (Transaction t = new Transaction(doc, "Save " + key))
            {
                // Creating the storage element and setting the entity both change the model, so
                // both must happen after Start.
                t.Start();

                // Get or create the data storage element
                DataStorage dataStorage = RevitXmlStorage.Get(doc);
                if (dataStorage == null)
                {
                    dataStorage = RevitXmlStorage.Create(doc);
                }

                // Get the entity
                Entity entity = dataStorage.GetEntity(schema);

                Field xmlDocumentsField = schema.GetField(RevitXmlSchema.MapFieldId);
                // The stored map is read whole, changed and written back; a null map is replaced
                // by an empty one.
                var xmlDocuments = entity.Get<IDictionary<string, string>>(xmlDocumentsField) ?? new Dictionary<string, string>();

                // An existing entry under the same key is overwritten, so each key holds only its
                // latest document.
                xmlDocuments[key] = xmlDoc.OuterXml;

                // Set the entity back to the data storage
                entity.Set(xmlDocumentsField, xmlDocuments);
                // The change takes effect only once the entity is set on the storage element and
                // the transaction commits; disposing the transaction without Commit rolls the
                // change back.
                dataStorage.SetEntity(entity);

                // Commit the transaction
                t.Commit();
            }
        }

        public static bool ExistsKey(Document doc, string key)
        {
            Schema schema = RevitXmlSchema.GetSchema();
            DataStorage dataStorage = RevitXmlStorage.Get(doc);
            // No storage element means nothing has been saved in this document.
            if (dataStorage == null)
            {
                return false;
            }

            Entity entity = dataStorage.GetEntity(schema);
            Field xmlDocumentsField = schema.GetField(RevitXmlSchema.MapFieldId);
            var xmlDocumentsMap = entity.Get<IDictionary<string, string>>(xmlDocumentsField);

            return xmlDocumentsMap != null && xmlDocumentsMap.ContainsKey(key);
        }

        public static XmlDocument LoadXmlDoc(Document doc, string key)
        {
            Schema schema = RevitXmlSchema.GetSchema();
            DataStorage dataStorage = RevitXmlStorage.Get(doc);
            if (dataStorage == null)
            {
                return null;
            }

            Entity entity = dataStorage.GetEntity(schema);
            // Stops before the field read if the entity is not valid for the schema.
            if (!entity.IsValid())
            {
                return null;
            }

            Field xmlDocumentsField = schema.GetField(RevitXmlSchema.MapFieldId);
            var xmlDocumentsMap = entity.Get<IDictionary<string, string>>(xmlDocumentsField);
            if (xmlDocumentsMap == null || !xmlDocumentsMap.TryGetValue(key, out string xml))
            {
                return null;
            }

            XmlDocument result = new XmlDocument();
            // LoadXml throws XmlException if the stored text is not well-formed XML.
            result.LoadXml(xml);

            return result;
        }
    }
}
