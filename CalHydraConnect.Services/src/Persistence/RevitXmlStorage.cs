/*
 * Finds or creates the DataStorage element that carries the XML map entity in a Revit document.
 */
namespace CalHydraConnect.Services.Persistence
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;

    internal static class RevitXmlStorage
    {
        public static DataStorage Get(Document doc)
        {
            Schema schema = RevitXmlSchema.GetSchema();

            // Returns the first storage element that holds a valid entity of the schema, or null
            // if none does; other DataStorage elements are skipped.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(DataStorage))
                .Cast<DataStorage>()
                .FirstOrDefault(ds => ds.GetEntity(schema).IsValid());
        }

        internal static DataStorage Create(Document doc)
        {
            Schema schema = RevitXmlSchema.GetSchema();

            // DataStorage.Create changes the model, so it must run inside an open transaction,
            // such as the one SaveXmlDoc opens.
            DataStorage ds = DataStorage.Create(doc);

            Entity entity = new Entity(schema);

            // The map starts empty, so readers find a non-null map right after creation.
            IDictionary<string, string> xmlDocuments = new Dictionary<string, string>();
            entity.Set(schema.GetField(RevitXmlSchema.MapFieldId), xmlDocuments);

            ds.SetEntity(entity);
            return ds;
        }
    }
}
