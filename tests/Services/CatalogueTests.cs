/*
 * Checks the component catalogue, the connection mapper, the layer rules of each trade and the
 * family tree shipped with each trade. The retriever and the mapper are reached as shared
 * instances configured through a backend address. The family tree test changes the process-wide UI
 * culture and restores it in a finally block, so later tests see the original culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using CalHydraConnect.Services.ConnectionMappings;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.Extensions;
using CalHydraConnect.Services.PredefinedFamilies;
using Dendrit.Api.CalHydra;
using Xunit;

namespace CalHydraConnect.Tests.Services
{
    public class CatalogueTests
    {
        public const string BackendUrl = "https://componentmapper.example/";

        [Fact]
        public void ComponentsAreFilteredByTradeAndGetThePipeSegment()
        {
            // The shared retriever is created with a backend address and German culture.
            var retriever = DendritComponentsRetriever.CreateSingleton(BackendUrl, new CultureInfo("de"));

            var waste = retriever.GetComponents(CalHydraTrade.WasteWater);

            // The waste-water trade gets its four components, with "PipeSegment" added last and
            // its two connections "1" and "2".
            Assert.Equal(new[] { "Waschtisch", "WC", "Bodenablauf", "ANSCHLUSSTEIL_SW", "PipeSegment" }, waste.Keys);
            Assert.Equal("Sanitärobjekte", waste["WC"].Category);
            Assert.Equal(new[] { "1", "2" }, waste["PipeSegment"].Connections.Select(c => c.Id));
            Assert.True(waste["Bodenablauf"].HasSelfConnection);
            Assert.False(waste["WC"].HasSelfConnection);
            Assert.True(retriever.TryGetComponent(CalHydraTrade.Heating, "Messfuehler").HasSelfConnection);
            Assert.Equal("Bidirectional", retriever.TryGetComponent(CalHydraTrade.Heating, "Messfuehler").Connections[0].Direction);
            // Null is returned both for an unknown id and for a component of another trade.
            Assert.Null(retriever.TryGetComponent(CalHydraTrade.PlumbingWater, "Musterbauteil"));
            Assert.Null(retriever.TryGetComponent(CalHydraTrade.PlumbingWater, "Heizkoerper"));
        }

        [Fact]
        public void ConnectionsAreMappedByLayerAndDirection()
        {
            // The static address has to be set before Instance is used.
            ConnectionsMapper.BackendUrl = BackendUrl;
            var basin = new[]
            {
                new RevitFamilyConnection("3", "Out", "Sanitary"),
                new RevitFamilyConnection("1", "In", "DomesticColdWater"),
                new RevitFamilyConnection("2", "In", "DomesticHotWater"),
            };
            var radiator = new[] { new RevitFamilyConnection("1", "Out", "SupplyHydronic") };

            // One result comes back per input, in input order.
            var result = ConnectionsMapper.Instance.TryMapConnections(new[]
            {
                new ConnectionMappingInput(basin, "Waschtisch"),
                new ConnectionMappingInput(radiator, "Heizkoerper"),
                new ConnectionMappingInput(basin, "Unbekannt"),
            }).ToArray();

            Assert.Equal(3, result.Length);
            // Basin connections are mapped by their Revit system type: cold water to PWC, hot
            // water to PWH and sanitary to "Ablauf". Keys are sorted so that the assertion does
            // not depend on dictionary order.
            Assert.Equal(new[] { ("1", "PWC"), ("2", "PWH"), ("3", "Ablauf") }, result[0].OrderBy(kv => kv.Key).Select(kv => (kv.Key, kv.Value)));
            // A component of another trade and an unknown component both give an empty map instead
            // of failing.
            Assert.Empty(result[1]);
            Assert.Empty(result[2]);
        }

        [Fact]
        public void TradesAcceptTheirOwnLayersAndNeutralOnes()
        {
            // Lower case "kw" is accepted, so layer names are compared without case.
            Assert.True(CalHydraTrade.PlumbingWater.IsLayerSupported("kw"));
            Assert.False(CalHydraTrade.PlumbingWater.IsLayerSupported("SW"));
            // One supported layer in the list is enough.
            Assert.True(CalHydraTrade.WasteWater.IsAnyLayerSupported(new[] { "VL", "RW" }));
            Assert.False(CalHydraTrade.Heating.IsAnyLayerSupported(new[] { "KW" }));
            // The neutral layer is accepted even by the undefined trade.
            Assert.True(CalHydraTrade.Undefined.IsLayerSupported("Neutral"));
            Assert.Equal("Heizung", CalHydraTrade.Heating.ToDendritTrade());
        }

        [Fact]
        public void FamilyTreeOfATradeIsReadWithTranslatedNames()
        {
            var culture = CultureInfo.CurrentUICulture;
            // CurrentUICulture is global, so it is saved here and restored in finally.
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                var tree = FamilyTreeLoader.ReadFamilyTree(CalHydraTrade.Heating);
                // The heating tree has a single group holding a single family.
                var radiator = tree.TreeItem.Single().TreeItem.Single();
                Assert.Equal(("Consumers", "Radiator", "Heizkoerper.rfa"), (tree.TreeItem[0].Name, radiator.Name, radiator.RfaFile));

                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                // With fr-FR the group name comes back in German, as the test expects.
                Assert.Equal("Abläufe", FamilyTreeLoader.ReadFamilyTree(CalHydraTrade.WasteWater).TreeItem[0].Name);
                Assert.True(File.Exists(FamilyTreeLoader.GetFullRfaFileName(CalHydraTrade.Heating, radiator.RfaFile)));
                // The undefined trade has no tree, so TreeItem is null.
                Assert.Null(FamilyTreeLoader.ReadFamilyTree(CalHydraTrade.Undefined).TreeItem);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
