/*
 * Tests the family-mapping dialog's view model using one Revit family: a basin with three
 * connections and two parameters, matched against the plumbing-water component catalogue. Each
 * test gets its single mapping row from Row, which sets shared static backend settings before it
 * builds the dialog view model. The tests then choose a component or family connection on that row
 * and check the mapped pairs, the status text and the parameter choices offered. Pairs turns the
 * row's mappings into sorted tuples so that order does not affect the comparisons.
 */
using System.Globalization;
using System.Linq;
using CalHydraConnect.Services.ConnectionMappings;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;
using Dendrit.Api.CalHydra;
using Xunit;

namespace CalHydraConnect.Tests.Ui
{
    public class FamilyMappingTests
    {
        private const string BackendUrl = "https://componentmapper.example/";

        /// <summary>
        /// Basin is the only family given to the dialog, which is why Row can call Single on
        /// MappingItems.
        /// </summary>
        private static readonly RevitFamily Basin = new RevitFamily("WT", "Waschtisch 60",
            new[]
            {
                new RevitFamilyConnection("1", "In", "DomesticColdWater"),
                new RevitFamilyConnection("2", "In", "DomesticHotWater"),
                new RevitFamilyConnection("3", "Out", "Sanitary"),
            },
            new[] { new RevitFamilyParameter("Durchfluss", new[] { "l/s" }, false), new RevitFamilyParameter("Druck", new[] { "hPa" }, false) });

        private static MappingRowViewModel Row(params FamilyMapping[] stored)
        {
            // These static settings are set on every call, before the view model is built, so that
            // construction sees them.
            DendritComponentsRetriever.CreateSingleton(BackendUrl, new CultureInfo("de"));
            ConnectionsMapper.BackendUrl = BackendUrl;
            return new FamilyMappingsDialogViewModel(new[] { Basin }, stored, CalHydraTrade.PlumbingWater).MappingItems.Single();
        }

        /// <summary>
        /// Tuples are sorted by component id, then by family id, and the default string comparer
        /// puts null first. So in the stored-mapping test, ("2", null) and ("3", null) come before
        /// (null, "Ablauf").
        /// </summary>
        private static (string Family, string Component)[] Pairs(MappingRowViewModel row)
            => row.ConnectionMappings.Select(c => (c.FamilyConnection?.Id, c.ComponentConnection?.Id)).OrderBy(p => p.Item2).ThenBy(p => p.Item1).ToArray();

        [Fact]
        public void ChoosingAComponentMapsItsConnectionsAndSetsTheStatus()
        {
            var row = Row();
            Assert.Equal("Zuweisung fehlt", row.Status);

            // Choosing the component alone maps all three family connections by their system
            // types.
            row.SelectedComponent = row.AvailableComponents.Single(c => c.Id == "Waschtisch");

            Assert.Equal(new[] { ("3", "Ablauf"), ("1", "PWC"), ("2", "PWH") }, Pairs(row));
            Assert.Equal("OK", row.Status);
            // The drain connection is mapped but not listed here; only PWC and PWH are shown.
            Assert.Equal(new[] { "PWC", "PWH" }, row.ConnectionMappingControlViewModel.ConnectionMappingsToShow.Select(c => c.ComponentConnection.Id));
            var parameters = row.ParameterMappingControlViewModel.ParameterMappingsToShow.ToArray();
            Assert.Equal(new[] { "Berechnungsdurchfluss_PWC", "Berechnungsdurchfluss_PWH", "Mindestfliessdruck" }, parameters.Select(p => p.ComponentParameter.Id));
            // Each parameter's choices start with the unassigned entry and then list only the
            // family parameters offered for it.
            Assert.Equal(new[] { "Nicht zugeordnet", "Durchfluss" }, parameters[0].AvailableFamilyParameter.Select(p => p.DisplayName));
            Assert.Equal(new[] { "Nicht zugeordnet", "Druck" }, parameters[2].AvailableFamilyParameter.Select(p => p.DisplayName));
        }

        [Fact]
        public void AFamilyConnectionChosenOnAnotherRowMovesThereAndTheStatusFollows()
        {
            var row = Row();
            row.SelectedComponent = row.AvailableComponents.Single(c => c.Id == "Waschtisch");
            var connections = row.ConnectionMappingControlViewModel;
            ConnectionMappingItem Shown(string componentConnection) => connections.ConnectionMappingsToShow.Single(c => c.ComponentConnection.Id == componentConnection);

            // Family connection 2 was mapped to PWH, so giving it to PWC leaves PWH empty instead
            // of mapping it twice.
            connections.OnFamilyConnectionSelectionChanged(Shown("PWC"), "2");

            Assert.Equal("2", Shown("PWC").FamilyConnection.Id);
            Assert.Null(Shown("PWH").FamilyConnection);
            Assert.Equal("Anschlusszuweisung fehlt", row.Status);

            connections.OnFamilyConnectionSelectionChanged(Shown("PWH"), "1");

            Assert.Equal(new[] { ("3", "Ablauf"), ("2", "PWC"), ("1", "PWH") }, Pairs(row));
            Assert.Equal("OK", row.Status);
        }

        [Fact]
        public void AStoredMappingComesBackInItsRow()
        {
            // Connection 2 is stored explicitly unmapped, and connection 3 is not stored at all.
            var stored = new FamilyMapping("WT", "Waschtisch",
                new[] { new ConnectionMapping("1", "PWC"), new ConnectionMapping("2", null) },
                new[] { new ParameterMapping("Durchfluss", "Berechnungsdurchfluss_PWC") });

            var row = Row(stored);

            Assert.Equal("Entnahmestellen", row.SelectedCategory.Name);
            Assert.Equal("Waschtisch", row.SelectedComponent.Id);
            // Both stored-unmapped and absent family connections end up with no component
            // connection, and PWH stays open. This is why the status reports a missing connection
            // assignment.
            Assert.Equal(new[] { ("2", null), ("3", null), (null, "Ablauf"), ("1", "PWC"), (null, "PWH") }, Pairs(row));
            Assert.Equal("Anschlusszuweisung fehlt", row.Status);
            Assert.Equal(new[] { "Durchfluss", "Nicht zugeordnet", "Nicht zugeordnet" }, row.ParameterMappings.Select(p => p.DisplayName));
        }
    }
}
