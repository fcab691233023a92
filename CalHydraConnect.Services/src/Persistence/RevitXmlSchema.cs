/*
 * Provides the extensible storage schema that keeps XML documents in a Revit model; the schema is
 * looked up by its fixed Guid and built on first use.
 */
namespace CalHydraConnect.Services.Persistence
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;

    internal static class RevitXmlSchema
    {
        public static readonly Guid SchemaGuid = new Guid("A7C0B4F4-5E7F-4F09-A9F4-0E2F0C9A9C25");
        public const string SchemaNameId = "RevitXmlPersistence";

        public const string MapFieldId = "XmlDocuments";

        public static Schema GetSchema()
        {
            // The Guid identifies the schema across sessions and documents, and Lookup by a
            // different Guid does not find data stored under this one, so changing the Guid cuts
            // off data already saved.
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema != null)
            {
                return schema;
            }

            var b = new SchemaBuilder(SchemaGuid);
            b.SetSchemaName(SchemaNameId);
            // Public read and write access lets any application read and change the stored
            // documents.
            b.SetReadAccessLevel(AccessLevel.Public);
            b.SetWriteAccessLevel(AccessLevel.Public);

            // String-to-string map: key to the OuterXml of one document.
            b.AddMapField(MapFieldId, typeof(string), typeof(string));

            return b.Finish();
        }
    }
}
