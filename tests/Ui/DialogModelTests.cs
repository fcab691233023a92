/*
 * Checks the view models behind the dialogs: the area split and its search filter, the pipe type
 * dialog's result, and the status colour of a results row. Each test builds its view model
 * directly and drives it the way the dialog would, then reads back the model it produces.
 */
using System.Collections.Generic;
using System.Linq;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.Dimensioning;
using CalHydraConnect.Ui.AreaMapping.Implementation.Controls.ViewModels;
using CalHydraConnect.Ui.Controls.ReDimensioning;
using CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels;
using Dendrit.Api.Upw;
using Dendrit.Labeling.Data;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.Labeling.Data.Types;
using Xunit;
using AreaMapping = CalHydraConnect.Ui.AreaMapping.Contracts.AreaMapping;

namespace CalHydraConnect.Tests.Ui
{
    public class DialogModelTests
    {
        /// <summary>
        /// The areas get empty position lists, since only their id, name and number matter here.
        /// </summary>
        private static RevitArea Area(string id, string name, string number) => new RevitArea(id, name, number, new List<UpwPosition>());

        [Fact]
        public void TheAreaSplitAndItsFilterComeBackAsAnAreaMapping()
        {
            var areas = new[] { Area("a1", "Dach Nord 1", "1"), Area("a2", "Dach Süd 2", "2"), Area("a3", "Hof 3", "3"), Area("a4", "Garten 4", "4") };
            var viewModel = new AreaMappingViewModel();

            // a2 starts as a roof area and a4 as an open area, so only a1 and a3 are unassigned.
            viewModel.Init(areas, new AreaMapping(new[] { "a2" }, new[] { "a4" }, "dach"));

            Assert.Equal("dach", viewModel.SearchPattern);
            // The filter ignores case, so "dach" keeps "Dach Nord 1" (shown as "1 - Dach Nord")
            // and drops "Hof 3".
            Assert.Equal(new[] { "1 - Dach Nord" }, viewModel.AvailableFlächenFiltered.Select(a => a.IndexAndName));

            // what dragging an area from the available list onto the open areas does
            var dragged = viewModel.AvailableFlächenFiltered[0];
            viewModel.AvailableFlächenFiltered.Remove(dragged);
            viewModel.Freiflächen.Add(dragged);
            // After a1 is assigned, clearing the filter leaves only a3.
            viewModel.SearchPattern = "";

            Assert.Equal(new[] { "a3" }, viewModel.AvailableFlächenFiltered.Select(a => a.UniqueId));
            var mapping = viewModel.GetAreasMappings();
            Assert.Equal(new[] { "a2" }, mapping.DachflächenIds);
            // The dragged area is added after the open areas that were already there.
            Assert.Equal(new[] { "a4", "a1" }, mapping.FreiflächenIds);
            Assert.Equal("", mapping.AreaSearchPattern);
        }

        [Fact]
        public void ThePipeTypeDialogGivesTheMappingItWasSetTo()
        {
            // Two empty templates, so the selection can be told apart by name only.
            var mappings = new List<IParameterMapping>
            {
                new Template<ParameterMappingSetting>("Standard", new ParameterMappingSetting[0]),
                new Template<ParameterMappingSetting>("Projekt", new ParameterMappingSetting[0]),
            };
            var viewModel = new PipeTypesDialogViewModel
            {
                PipeTypeViewModels =
                {
                    new PipeTypeViewModel { CalhydraPipeType = new CalhydraPipeType { Rohrfolge = "Kupfer" }, SelectedRevitPipeType = new RevitPipeType { DisplayName = "Kupfer - Hartgelötet" } },
                    new PipeTypeViewModel { CalhydraPipeType = new CalhydraPipeType { Rohrfolge = "HT" } },
                },
                AdjustPipeTypes = true,
                AdjustPipeInsulations = true,
                DoParameterTransfer = true,
                ParameterMappingConfiguration = new ParameterMappingConfiguration(mappings) { SelectedTemplate = mappings[1] },
            };

            Assert.True(viewModel.OnOk());

            var mapping = viewModel.PipeTypeMapping;
            // A row with no Revit pipe type chosen gives an empty Revit id.
            Assert.Equal(new[] { ("Kupfer - Hartgelötet", "Kupfer"), ("", "HT") }, mapping.PipeTypeMappingItems.Select(i => (i.RevitPipeTypeId, i.CalhydraPipeTypeId)));
            // Flags not set on the view model come back false.
            Assert.Equal((false, false, true, true, false, true), (mapping.ExchangeComponents, mapping.AdjustPipeDimensions, mapping.AdjustPipeTypes, mapping.AdjustPipeInsulations, mapping.DoLabeling, mapping.DoParameterTransfer));
            // The mapping keeps the name of the selected template, not the template itself.
            Assert.Equal("Projekt", mapping.SelectedParameterMapping);
        }

        [Theory]
        [InlineData(20, 25, StatusColor.Green)]
        [InlineData(20, 15, StatusColor.Red)]
        [InlineData(20, 20, StatusColor.Equal)]
        [InlineData(20, null, StatusColor.Varia)]
        public void AResultsRowGetsItsStatusColour(int calculated, int? inModel, StatusColor expected)
        {
            // The section has one element id (7), a calculated size and an optional size from the
            // model.
            var row = new RedimItemViewModel(new SectionComparingItem("TS-1", 1, new HashSet<long> { 7 }, calculated, inModel));

            // A model size above the calculated one gives green, a smaller one red, an equal one
            // Equal, and no model size Varia.
            Assert.Equal(expected, row.StatusColor);
        }
    }
}
