/*
 * Modal family mappings dialog. ShowDialog builds a view model from the families, the input
 * mappings and the trade, and makes it the data context. It shows the window and returns the view
 * model's output mappings only when the dialog result is true. Otherwise it returns null.
 */
using System.Collections.Generic;
using System.Windows;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using Dendrit.Api.CalHydra;
using Dendrit.Ui.Wpf.Dialogs;
using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    /// <summary>
    /// Interaction logic for FamilyMappingsDialog.xaml
    /// </summary>
    public partial class FamilyMappingsDialog : DendritDialog
    {
        public FamilyMappingsDialog()
        {
            // Called before InitializeComponent, so whatever it loads is in place when the XAML is
            // parsed.
            TelerikInitializer.LoadTelerikLibrariesWorkaround();
            this.InitializeComponent();
        }

        public IEnumerable<FamilyMapping> ShowDialog(IEnumerable<RevitFamily> families, IEnumerable<FamilyMapping> inputMappings, CalHydraTrade trade)
        {
            var viewModel = new FamilyMappingsDialogViewModel(families, inputMappings, trade);
            this.DataContext = viewModel;

            var dialogResult = base.ShowDialog();
            // A null dialog result counts as false, so closing the window without a result also
            // returns null.
            return dialogResult.GetValueOrDefault() ? viewModel.OutputMappings : null;
        }
    }
}
