/*
 * Holds the settings for adjusting pipes: pairs that link a Revit pipe type id to a CalHydra pipe
 * type id, switches that select which adjustments run, and the name of the selected parameter
 * mapping. The settings are read from and written to XML files through ObjectSerializer, with the
 * mapping and item types registered. CreateDefault supplies a built-in set of settings when no
 * file is used.
 */
namespace CalHydraConnect.Services.Dimensioning
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using Dendrit.Common.XmlSerialization;

    public class PipeTypeMapping
    {
        /// <summary>
        /// Every instance returned by CreateDefault shares this one array, so replacing one of its
        /// elements would change the defaults everywhere.
        /// </summary>
        private static readonly PipeTypeMappingItem[] DefaultPipeTypeMappingItems =
        {
            new PipeTypeMappingItem("Kupfer - Hartgelötet", "Kupfer"),
            new PipeTypeMappingItem("Stahl - geschweißt", "Geschweißte Stahlrohre DIN EN 10220"),
            new PipeTypeMappingItem("Abwasser HT", "HT"),
            new PipeTypeMappingItem("Stahl - Pressfitting", "Mapress C-Stahl Systemrohr (außen verzinkt)"),
            new PipeTypeMappingItem("Edelstahl - Pressfitting", "Niro-Stahl"),
            new PipeTypeMappingItem("Kupfer - Pressfittings", "Kupfer dünnwandig. Mapress Kupfer"),
            new PipeTypeMappingItem("Standard", "duktiles Gusseisen"),
        };

        /// <summary>
        /// The switch parameters come in a different order from the properties below, so positional
        /// callers such as CreateDefault must follow this constructor order.
        /// </summary>
        public PipeTypeMapping(
            PipeTypeMappingItem[] pipeTypeMappingItems,
            bool exchangeComponents,
            bool adjustPipeDimensions, 
            bool adjustPipeTypes,
            bool adjustPipeInsulations,
            bool doLabeling,
            bool doParameterTransfer,
            string selectedParameterMapping)
        {
            this.PipeTypeMappingItems = pipeTypeMappingItems;
            this.ExchangeComponents = exchangeComponents;
            this.AdjustPipeDimensions = adjustPipeDimensions;
            this.AdjustPipeTypes = adjustPipeTypes;
            this.AdjustPipeInsulations = adjustPipeInsulations;
            this.DoLabeling = doLabeling;
            this.DoParameterTransfer = doParameterTransfer;
            this.SelectedParameterMapping = selectedParameterMapping;
        }

        public PipeTypeMappingItem[] PipeTypeMappingItems { get; }
        public bool AdjustPipeDimensions { get; }
        public bool AdjustPipeTypes { get; }
        public bool AdjustPipeInsulations { get; }
        public bool ExchangeComponents { get; }
        public bool DoLabeling { get; }
        public bool DoParameterTransfer { get; }
        public string SelectedParameterMapping { get; }

        public static PipeTypeMapping LoadFromFile(string fileName)
        {
            // Any failure, whether a missing file, malformed XML or failed deserialization, is
            // rethrown as InvalidOperationException whose message names the file and carries over
            // the original message text.
            try
            {
                Type[] extraTypes = new Type[] { typeof(PipeTypeMapping), typeof(PipeTypeMappingItem) };
                ObjectSerializer objectSerializer = new ObjectSerializer(extraTypes);
                var doc = new XmlDocument();
                doc.Load(fileName);
                return objectSerializer.DeserializeXmlDocumentObject<PipeTypeMapping>(doc);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Fehler beim Laden der Rohrkonfigurationsdatei '{fileName}':\n" + ex.Message);
            }
        }

        public static void SaveToFile(string fileName, PipeTypeMapping pipeTypeMapping)
        {
            // A null mapping writes nothing and leaves any existing file as it is.
            if (pipeTypeMapping == null)
            {
                return;
            }

            // Serialize settings
            Type[] extraTypes = new Type[] { typeof(PipeTypeMapping), typeof(PipeTypeMappingItem) };
            // Registers the same types as LoadFromFile, so a saved file can be read back by it.
            ObjectSerializer objectSerializer = new ObjectSerializer(extraTypes);
            XmlDocument xmlDoc = objectSerializer.SerializeObjectToXmlDocument(pipeTypeMapping);

            // Save to file
            xmlDoc.Save(fileName);
        }

        public static PipeTypeMapping CreateDefault()
        {
            // In constructor order, the defaults are: no component exchange; dimensions, pipe
            // types and insulations adjusted; labeling on; no parameter transfer; and parameter
            // mapping "Default".
            return new PipeTypeMapping(DefaultPipeTypeMappingItems, false, true, true, true, true, false, "Default");
        }
    }

    /// <summary>
    /// One pair linking a Revit pipe type id to the CalHydra pipe type id it maps to.
    /// </summary>
    public class PipeTypeMappingItem
    {
        public PipeTypeMappingItem(string revitPipeTypeId, string calhydraPipeTypeId)
        {
            this.RevitPipeTypeId = revitPipeTypeId;
            this.CalhydraPipeTypeId = calhydraPipeTypeId;
        }

        public string RevitPipeTypeId { get; }
        public string CalhydraPipeTypeId { get; }
    }
}
