/*
 * Checks storage of XML documents under string keys inside a Revit document, the refusal to save
 * inside an open transaction, and the file round trip and defaults of PipeTypeMapping. Each test
 * uses a fresh document or a temporary file.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.Revit.DB;
using CalHydraConnect.Services.Dimensioning;
using CalHydraConnect.Services.Persistence;
using Xunit;

namespace CalHydraConnect.Tests.Services
{
    public class PersistenceTests
    {
        /// <summary>
        /// Parses the text into a new XmlDocument for the save calls.
        /// </summary>
        private static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        [Fact]
        public void XmlMapsAreStoredInTheDocumentByKey()
        {
            var document = new Document(@"C:\Projekte\Haus.rvt");
            // A missing key gives false and null instead of throwing.
            Assert.False(RevitPersistence.ExistsKey(document, ".pipeMapping"));
            Assert.Null(RevitPersistence.LoadXmlDoc(document, ".pipeMapping"));

            RevitPersistence.SaveXmlDoc(document, ".pipeMapping", Xml("<a>1</a>"));
            RevitPersistence.SaveXmlDoc(document, ".commonMapping", Xml("<b/>"));
            // Saving under an existing key replaces the earlier XML.
            RevitPersistence.SaveXmlDoc(document, ".pipeMapping", Xml("<a>2</a>"));

            Assert.True(RevitPersistence.ExistsKey(document, ".commonMapping"));
            Assert.False(RevitPersistence.ExistsKey(document, ".componentsMapping"));
            Assert.Equal("<a>2</a>", RevitPersistence.LoadXmlDoc(document, ".pipeMapping").OuterXml);
            // XmlDocument writes an empty element as "<b />", so the stored "<b/>" comes back in
            // that form.
            Assert.Equal("<b />", RevitPersistence.LoadXmlDoc(document, ".commonMapping").OuterXml);
            // All keys share one DataStorage element.
            Assert.Single(new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage)));
        }

        [Fact]
        public void SavingInsideAnOpenTransactionIsRefused()
        {
            var document = new Document(@"C:\Projekte\Haus.rvt");
            // The using declaration keeps the transaction open until the end of the method, so the
            // save runs inside it.
            using var transaction = new Transaction(document, "outer");
            transaction.Start();
            // ThrowsAny also accepts subclasses of InvalidOperationException.
            Assert.ThrowsAny<InvalidOperationException>(() => RevitPersistence.SaveXmlDoc(document, ".pipeMapping", Xml("<a/>")));
        }

        [Fact]
        public void PipeTypeMappingSurvivesAFileRoundTrip()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeTypeMapping");
            // The flags are chosen so that neighbouring flags differ, so a swap in the round trip
            // would show up.
            var mapping = new PipeTypeMapping(new[] { new PipeTypeMappingItem("Kupfer", "Cu 15") }, true, false, true, false, true, true, "Eigene");
            PipeTypeMapping.SaveToFile(file, mapping);

            var loaded = PipeTypeMapping.LoadFromFile(file);

            Assert.Equal(("Kupfer", "Cu 15"), (loaded.PipeTypeMappingItems[0].RevitPipeTypeId, loaded.PipeTypeMappingItems[0].CalhydraPipeTypeId));
            Assert.Equal((true, false, true, false, true, true, "Eigene"),
                (loaded.ExchangeComponents, loaded.AdjustPipeDimensions, loaded.AdjustPipeTypes, loaded.AdjustPipeInsulations, loaded.DoLabeling, loaded.DoParameterTransfer, loaded.SelectedParameterMapping));

            var defaults = PipeTypeMapping.CreateDefault();
            // The default mapping has seven pipe type pairs, and of the flags it turns off only
            // component exchange and parameter transfer.
            Assert.Equal(7, defaults.PipeTypeMappingItems.Length);
            Assert.Equal((false, true, true, true, true, false, "Default"),
                (defaults.ExchangeComponents, defaults.AdjustPipeDimensions, defaults.AdjustPipeTypes, defaults.AdjustPipeInsulations, defaults.DoLabeling, defaults.DoParameterTransfer, defaults.SelectedParameterMapping));

            // A file of another contract type must be refused, with the file path in the error
            // message.
            File.WriteAllText(file, "<CommonMapping />");
            var error = Assert.Throws<InvalidOperationException>(() => PipeTypeMapping.LoadFromFile(file));
            Assert.Contains(file, error.Message);
            File.Delete(file);
        }
    }
}
