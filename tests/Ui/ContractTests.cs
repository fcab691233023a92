/*
 * Checks that the mapping contracts of the dialogs survive being written and read again. The area
 * and pipe-system mappings go through files in a new temporary folder. The family mappings go
 * through an in-memory XmlDocument, with ObjectSerializer on the writing side and
 * FamilyMappingsSerializer on the reading side, so both must agree on the registered types.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Ui.Contracts;
using CalHydraConnect.Ui.Persistence;
using CalHydraConnect.Ui.PipeSystemMapping.Contracts;
using Dendrit.Api.Upw;
using Dendrit.Common.XmlSerialization;
using Xunit;
using AreaMapping = CalHydraConnect.Ui.AreaMapping.Contracts.AreaMapping;

namespace CalHydraConnect.Tests.Ui
{
    public class ContractTests
    {
        [Fact]
        public void TheMappingContractsSurviveAFileRoundTrip()
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            var commonFile = Path.Combine(directory, "Haus.commonMapping");
            var pipeFile = Path.Combine(directory, "Haus.pipeMapping");

            // The area mapping is saved wrapped in a CommonMapping.
            CommonMapping.SaveToFile(commonFile, new CommonMapping(new AreaMapping(new[] { "d1" }, new[] { "f1", "f2" }, "Dach")));
            PipeSystemMapping.SaveToFile(pipeFile, new PipeSystemMapping(new[] { new PipeSystemMappingItem("KW-01", UpwMedium.ColdWater), new PipeSystemMappingItem("SW-01", UpwMedium.BlackWater) }));

            var area = CommonMapping.LoadFromFile(commonFile).AreaMapping;
            Assert.Equal(new[] { "d1" }, area.DachflächenIds);
            Assert.Equal(new[] { "f1", "f2" }, area.FreiflächenIds);
            Assert.Equal("Dach", area.AreaSearchPattern);
            // the add-in reads the pipe-system mapping with this serializer
            var pipeDocument = new XmlDocument();
            pipeDocument.Load(pipeFile);
            // The serializer is given both the mapping type and its item type so that it can read
            // the nested items.
            var pipes = new ObjectSerializer(typeof(PipeSystemMapping), typeof(PipeSystemMappingItem)).DeserializeXmlDocumentObject<PipeSystemMapping>(pipeDocument);
            Assert.Equal(new[] { ("KW-01", UpwMedium.ColdWater), ("SW-01", UpwMedium.BlackWater) }, pipes.Items.Select(i => (i.PipingSystemId, i.UpwMedium)));
            // A missing file is reported as InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => CommonMapping.LoadFromFile(Path.Combine(directory, "fehlt.commonMapping")));

            // the add-in writes the family mappings into the document with this serializer
            var familyDocument = new ObjectSerializer(typeof(FamilyMappings), typeof(FamilyMapping), typeof(ConnectionMapping), typeof(ParameterMapping))
                .SerializeObjectToXmlDocument(new FamilyMappings(new[]
                {
                    new FamilyMapping("WT", "Waschtisch", new[] { new ConnectionMapping("2", "PWH"), new ConnectionMapping("1", null) }, new[] { new ParameterMapping("Durchfluss", "Berechnungsdurchfluss_PWC") }),
                }));
            // LoadFromXmlDoc returns a list of family mappings, and this document holds one.
            var family = FamilyMappingsSerializer.LoadFromXmlDoc(familyDocument).Single();
            Assert.Equal(("WT", "Waschtisch"), (family.FamilyId, family.ComponentId));
            // The connections were written as "2" then "1" and are expected back sorted by family
            // connection id. The null component id survives.
            Assert.Equal(new[] { ("1", (string)null), ("2", "PWH") }, family.ConnectionMappings.Select(c => (c.FamilyConnectionId, c.ComponentConnectionId)));
            Assert.Equal(("Durchfluss", "Berechnungsdurchfluss_PWC"), (family.ParameterMappings[0].FamilyParameterId, family.ParameterMappings[0].ComponentPropertyId));
            var notAMapping = new XmlDocument();
            notAMapping.LoadXml("<PipeSystemMapping />");
            // XML of another contract gives null instead of an exception.
            Assert.Null(FamilyMappingsSerializer.LoadFromXmlDoc(notAMapping));
        }
    }
}
