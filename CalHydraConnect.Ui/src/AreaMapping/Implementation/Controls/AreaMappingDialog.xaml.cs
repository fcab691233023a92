/*
 * A modal dialog for editing an area mapping: Execute passes the Revit areas and the current
 * mapping to the view model, shows the window, and returns either the untouched input or the
 * mapping the view model builds. The nested factory creates the dialog, sets its owner and runs it
 * in one call.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Ui.AreaMapping.Implementation.Controls.ViewModels;
using CalHydraConnect.Ui.Contracts;
using CalHydraConnect.Ui.Extensions;

namespace CalHydraConnect.Ui.AreaMapping.Implementation.Controls
{
    /// <summary>
    /// Interaktionslogik für AreaMappingDialog.xaml
    /// </summary>
    public partial class AreaMappingDialog
    {
        public AreaMappingDialog()
        {
            // The view model exists and is the DataContext before InitializeComponent loads the
            // markup, so bindings resolve against it from the start.
            ViewModel = new AreaMappingViewModel();
            DataContext = ViewModel;
            InitializeComponent();
        }
        public AreaMappingViewModel ViewModel { get; set; }

        internal Contracts.AreaMapping Execute(IReadOnlyList<RevitArea> revitAreas, Contracts.AreaMapping areaMapping)
        {
            ViewModel.Init(revitAreas, areaMapping);

            // Only an explicit false result returns the mapping passed in; any other result
            // returns the edited mapping.
            if (ShowDialog() == false)
            {
                return areaMapping;
            }

            return ViewModel.GetAreasMappings();
        }

        public static class AreaMappingDialogFactory
        {
            public static Contracts.AreaMapping Execute(IReadOnlyList<RevitArea> revitAreas, Contracts.AreaMapping areaMapping)
            {
                var dialog = new AreaMappingDialog();
                dialog.SetOwnerToMainWindow();
                return dialog.Execute(revitAreas, areaMapping);
            }
        }
    }
}
