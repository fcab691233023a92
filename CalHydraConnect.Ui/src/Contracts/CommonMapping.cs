/*
 * Holds the area mapping as the root of a settings object and reads and writes it as an XML file.
 * Load and save each build an ObjectSerializer over the two known types and go through an
 * XmlDocument. They turn any failure into an InvalidOperationException whose message names the
 * file. CreateDefault wraps the area mapping's own default.
 */
using System;
using CalHydraConnect.Ui.AreaMapping.Contracts;
using Dendrit.Common.XmlSerialization;

namespace CalHydraConnect.Ui.Contracts
{
    public class CommonMapping
    {

        public CommonMapping(AreaMapping.Contracts.AreaMapping areaMapping)
        {
            AreaMapping = areaMapping;
        }

        public AreaMapping.Contracts.AreaMapping AreaMapping { get; set; }

        public static CommonMapping LoadFromFile(string fileName)
        {
            try
            {
                var serializer = CreateSerializer();
                var xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(fileName);
                return serializer.DeserializeXmlDocumentObject<CommonMapping>(xmlDocument);
            }
            catch (Exception ex)
            {
                // Only the original message is carried over; the caught exception is not attached
                // as the inner exception, so its type and stack trace do not appear in the new
                // one.
                throw new InvalidOperationException($"Fehler beim Laden der CommonMapping-Datei '{fileName}':\n{ex.Message}");
            }
        }

        public static void SaveToFile(string fileName, CommonMapping commonMapping)
        {
            // A null mapping writes nothing and raises no error, so any existing file stays as it
            // was.
            if (commonMapping == null)
                return;

            try
            {
                var serializer = CreateSerializer();
                var xmlDocument = serializer.SerializeObjectToXmlDocument(commonMapping);
                xmlDocument.Save(fileName);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Fehler beim Speichern der CommonMapping-Datei '{fileName}':\n{ex.Message}");
            }
        }

        public static CommonMapping CreateDefault()
        {
            var areaMapping = Ui.AreaMapping.Contracts.AreaMapping.CreateDefault();
            return new CommonMapping(areaMapping);
        }

        /// <summary>
        /// Both the root type and the nested AreaMapping type are passed to the serializer, which
        /// loading and saving use alike.
        /// </summary>
        private static readonly Type[] TypesToSerialize = [
            typeof(CommonMapping), typeof(AreaMapping.Contracts.AreaMapping)
        ];

        private static ObjectSerializer CreateSerializer() => new ObjectSerializer(TypesToSerialize);

    }
}
