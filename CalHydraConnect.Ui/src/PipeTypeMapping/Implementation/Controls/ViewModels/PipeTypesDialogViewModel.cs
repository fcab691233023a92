/*
 * Holds the state of a dialog that maps each CalHydra pipe sequence to a Revit pipe type and sets
 * the options applied with that mapping. The dialog fills the rows, available Revit types, option
 * flags and the labeling and parameter-mapping configurations before it is shown. When OK is
 * pressed, OnOk turns the rows and flags into a new PipeTypeMapping, which the dialog returns.
 */
namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels {
    using System.Collections.Generic;
    using Dendrit.Api.CalHydra;
    using CalHydraConnect.Services.Dimensioning;
    using Dendrit.Labeling.Data;
    using Dendrit.Labeling.Data.Persistence;
    using Dendrit.Ui.Wpf.ViewModels;

    public sealed class PipeTypesDialogViewModel : DendritDialogViewModel {
        /// <summary>
        /// Backing field, so that assigning the same instance again raises no change notification.
        /// </summary>
        private IEnumerable<RevitPipeType> _availableRevitPipeTypes;

        /// <summary>
        /// Both collections start empty rather than null, so the dialog can add rows and bindings
        /// have a list before any data arrives.
        /// </summary>
        public PipeTypesDialogViewModel() {
            PipeTypeViewModels = new List<PipeTypeViewModel>();
            AvailableRevitPipeTypes = new List<RevitPipeType>();
        }

        public CalHydraTrade Trade { get; set; }
        public List<PipeTypeViewModel> PipeTypeViewModels { get; set; }
        public IEnumerable<RevitPipeType> AvailableRevitPipeTypes {
            get => _availableRevitPipeTypes;
            set {
                if (Equals(value, _availableRevitPipeTypes)) return;
                _availableRevitPipeTypes = value;
                OnPropertyChanged(nameof(AvailableRevitPipeTypes));
            }
        }
        /// <summary>
        /// These flags raise no change notification, so bindings see values set in code only once
        /// the DataContext is reset, as the dialog does before showing itself.
        /// </summary>
        public bool ExchangeComponents { get; set; }
        public bool AdjustPipeTypes { get; set; }
        public bool AdjustPipeDimensions { get; set; }
        public bool AdjustPipeInsulations { get; set; }
        public bool DoLabeling { get; set; }
        public bool DoParameterTransfer { get; set; }
        /// <summary>
        /// Null when no configuration or template is selected; stored as the mapping's selected
        /// name.
        /// </summary>
        public string SelectedParameterMappingText => ParameterMappingConfiguration?.SelectedTemplate?.DisplayName;
        /// <summary>
        /// Null until OnOk runs, and only OnOk sets it.
        /// </summary>
        public PipeTypeMapping PipeTypeMapping { get; private set; }
        /// <summary>
        /// Null while its configuration has not been assigned, so bindings get no items.
        /// </summary>
        public IList<ILabelingTemplate> LabelingTemplates => LabelingTemplatesConfiguration?.Templates;
        public IList<IParameterMapping> AvailableConfigurations => ParameterMappingConfiguration?.Templates;

        public ILabelingTemplate SelectedLabelingTemplate {
            get => LabelingTemplatesConfiguration?.SelectedTemplate;
            // Throws if LabelingTemplatesConfiguration is still null when the binding writes.
            set => LabelingTemplatesConfiguration.SelectedTemplate = value;
        }

        public LabelingTemplatesConfiguration LabelingTemplatesConfiguration { get; set; }
        public ParameterMappingConfiguration ParameterMappingConfiguration { get; set; }
        public string UserConfigurationDirectory { get; set; }

        /// <summary>
        /// Builds the result mapping from the current rows; every row is kept, an unassigned one
        /// with an empty Revit type name.
        /// </summary>
        public bool OnOk() {
            var pipeTypeMappingItems = new List<PipeTypeMappingItem>();
            foreach (var pipeTypeViewModel in PipeTypeViewModels) {
                // The dialog later matches these back by name: the first argument against Revit
                // display names, the second against each row's Rohrfolge.
                var item = pipeTypeViewModel.SelectedRevitPipeType != null
                    ? new PipeTypeMappingItem(pipeTypeViewModel.SelectedRevitPipeType.DisplayName, pipeTypeViewModel.CalhydraPipeType.Rohrfolge)
                    : new PipeTypeMappingItem(string.Empty, pipeTypeViewModel.CalhydraPipeType.Rohrfolge);
                pipeTypeMappingItems.Add(item);
            }

            // Reads the flags at this moment, so the mapping is a snapshot of the options when OK
            // is pressed.
            PipeTypeMapping = new PipeTypeMapping(
                pipeTypeMappingItems.ToArray(), 
                ExchangeComponents,
                AdjustPipeDimensions, 
                AdjustPipeTypes, 
                AdjustPipeInsulations, 
                DoLabeling, 
                DoParameterTransfer, 
                SelectedParameterMappingText
            );

            // No check fails here, so Ok always goes on to close the dialog.
            return true;
        }

        /// <summary>
        /// The dialog closes only when OnOk returns true.
        /// </summary>
        protected override void Ok() {
            if (!OnOk()) return;
            base.Ok();
        }
    }
}
