/*
 * Implements IFamilyMappingsSelector. It keeps the trade passed to its constructor and forwards
 * each request to the dialog factory. It returns null when the user cancels or showing the dialog
 * fails.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using Dendrit.Api.CalHydra;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    public class FamilyMappingsSelector : IFamilyMappingsSelector
    {
        private readonly CalHydraTrade _trade;

        public FamilyMappingsSelector(CalHydraTrade trade)
        {
            _trade = trade;
        }

        public IEnumerable<FamilyMapping> SelectFamilyMappings(IEnumerable<RevitFamily> families, IEnumerable<FamilyMapping> inputMappings)
        {
            return FamilyMappingsDialogFactory.ShowDialog(families, inputMappings, _trade);
        }
    }
}
