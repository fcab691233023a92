/*
 * Opens a modal dialog that maps each pipe type found in a calculation result to a Revit pipe
 * type, along with the transfer options. The factory builds a dialog, sets its owner and calls
 * Execute. Execute checks the result, hands the configurations to the view model and builds both
 * type lists. ShowDialog seeds the rows and options from the old mapping before showing the
 * window.
 */
namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.Views {
    using System.Linq;
    using CalHydraConnect.Services;
    using CalHydraConnect.Services.Dimensioning;
    using CalHydraConnect.Ui.Extensions;
    using CalHydraConnect.Ui.Properties;
    using Dendrit.Api.Hydraulic.Common;
    using Dendrit.Labeling.Data;
    using Dendrit.Labeling.Data.Persistence;
    using Dendrit.Ui.Wpf.Dialogs;
    using System.Collections.Generic;
    using System.Windows;
    using ViewModels;

    /// <summary>
    /// Interaction logic for PipeTypesDialog.xaml
    /// </summary>
    public partial class PipeTypesDialog : DendritDialog {
        public PipeTypesDialog() {
            // Both steps run before InitializeComponent, so the view model is already the
            // DataContext when the XAML loads.
            TelerikInitializer.LoadTelerikLibrariesWorkaround();
            DataContext = new PipeTypesDialogViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext and throws InvalidCastException if it was replaced with another type;
        /// the private ViewModel below does the same.
        /// </summary>
        public PipeTypesDialogViewModel PipeTypesDialogViewModel => (PipeTypesDialogViewModel) DataContext;
        
        internal PipeTypeMapping Execute(IEnumerable<string> revitPipeTypes, PipeTypeMapping oldPipeTypeMapping, CalculationResult calculationResult, LabelingTemplatesConfiguration labelingTemplatesConfiguration,
            ParameterMappingConfiguration parameterMappingConfiguration, string userConfigurationDirectory) {
            // With no calculated sections there is nothing to map, so the user gets a message and
            // the caller gets null instead of the old mapping.
            if (calculationResult == null || !calculationResult.Sections.Any()) {
                MessageBox.Show(Properties.Resources.ImportFehler_NochKeinBerechnungsergebnis);
                return null;
            }

            PipeTypesDialogViewModel.LabelingTemplatesConfiguration = labelingTemplatesConfiguration;
            PipeTypesDialogViewModel.ParameterMappingConfiguration = parameterMappingConfiguration;
            PipeTypesDialogViewModel.UserConfigurationDirectory = userConfigurationDirectory;
            
            var revitPipeTypesArray = revitPipeTypes.Select(rp => new RevitPipeType { DisplayName = rp }).ToArray();
            // Duplicates are removed by name here; the Distinct after it compares the new objects
            // by reference. Sections A, A, B yield two types.
            var calhydraPipeTypesNames = calculationResult.Sections.Select(s => s.Rohrfolge).Distinct();
            var calhydraPipeTypes = calhydraPipeTypesNames.Select(s => new CalhydraPipeType { Rohrfolge = s }).Distinct().ToArray();

            return ShowDialog(calhydraPipeTypes, revitPipeTypesArray, oldPipeTypeMapping);
        }

        private PipeTypesDialogViewModel ViewModel => (PipeTypesDialogViewModel) DataContext;

        private PipeTypeMapping ShowDialog(CalhydraPipeType[] calhydraPipeTypes, RevitPipeType[] availableRevitPipeTypes, PipeTypeMapping oldPipeTypeMapping) {
            foreach (var calhydraPipeType in calhydraPipeTypes) {
                // Null when the old mapping has no entry for this type; SingleOrDefault throws if
                // it has two.
                var pipeTypeMappingItem = oldPipeTypeMapping.PipeTypeMappingItems.SingleOrDefault(it => it.CalhydraPipeTypeId == calhydraPipeType.Rohrfolge);
                var pipeTypeViewModel = new PipeTypeViewModel {
                    CalhydraPipeType = calhydraPipeType,
                    SelectedRevitPipeType = availableRevitPipeTypes.SingleOrDefault(i => pipeTypeMappingItem != null && i.DisplayName == pipeTypeMappingItem.RevitPipeTypeId),
                };

                // Rows are appended, so one dialog instance would keep rows from every call; the
                // factory builds a new dialog each time.
                ViewModel.PipeTypeViewModels.Add(pipeTypeViewModel);
            }
            
            ViewModel.AvailableRevitPipeTypes = availableRevitPipeTypes;
            ViewModel.AdjustPipeDimensions = oldPipeTypeMapping.AdjustPipeDimensions;
            ViewModel.AdjustPipeTypes = oldPipeTypeMapping.AdjustPipeTypes;
            ViewModel.AdjustPipeInsulations = oldPipeTypeMapping.AdjustPipeInsulations;
            ViewModel.ExchangeComponents = oldPipeTypeMapping.ExchangeComponents;
            ViewModel.DoLabeling = oldPipeTypeMapping.DoLabeling;
            ViewModel.DoParameterTransfer = oldPipeTypeMapping.DoParameterTransfer;
            // Falls back to the first configuration when the saved name matches none, and to null
            // when the list is empty.
            var selectedParameterMapping = ViewModel.AvailableConfigurations.FirstOrDefault(t => t.DisplayName == oldPipeTypeMapping.SelectedParameterMapping)
                                           ?? ViewModel.AvailableConfigurations.FirstOrDefault();
            ViewModel.ParameterMappingConfiguration.SelectedTemplate = selectedParameterMapping;
            // The view model raises no change for the values set above; setting it again makes
            // the bindings read them.
            var viewModel = ViewModel;
            DataContext = null;
            DataContext = viewModel;
            var dialogResult = ShowDialog();

            // Only a true result returns the edited mapping; false, or null for a closed dialog,
            // keeps the old one.
            return dialogResult == true ? ViewModel.PipeTypeMapping : oldPipeTypeMapping;
        }
    }

    public static class PipeTypesDialogFactory {
        public static PipeTypeMapping Execute(IEnumerable<string> revitPipeTypes, PipeTypeMapping oldPipeTypeMapping, CalculationResult calculationResult,
            LabelingTemplatesConfiguration labelingTemplatesConfiguration, ParameterMappingConfiguration parameterMappingConfiguration, string userConfigurationDirectory) {
            var dialog = new PipeTypesDialog();
            // The owner is set before Execute, which is where the dialog opens.
            dialog.SetOwnerToMainWindow();
            return dialog.Execute(revitPipeTypes, oldPipeTypeMapping, calculationResult, labelingTemplatesConfiguration, parameterMappingConfiguration, userConfigurationDirectory);
        }
    }
}
