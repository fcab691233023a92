/*
 * Creates the family mappings dialog, gives it the main window as owner and shows it. Any
 * exception thrown while showing is swallowed and returns null, the same value as a cancel, so
 * callers cannot tell the two apart.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Ui.Extensions;
using Dendrit.Api.CalHydra;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    public static class FamilyMappingsDialogFactory
    {
        public static IEnumerable<FamilyMapping> ShowDialog(IEnumerable<RevitFamily> families,
            IEnumerable<FamilyMapping> inputMappings,
            CalHydraTrade trade)
        {
            // Creation and owner setup are outside the try block, so exceptions there reach the
            // caller.
            var dlg = new FamilyMappingsDialog();
            dlg.SetOwnerToMainWindow();

            try
            {
                return dlg.ShowDialog(families, inputMappings, trade);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
