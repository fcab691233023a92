/*
 * Handles the two manage buttons of the pipe type view. Each handler loads shipped definitions
 * from a folder beside the labeling assembly and the user's definitions from the view model's user
 * configuration directory. It passes both, together with the view model's configuration, to an
 * editor, and writes to the user directory only when the editor returns true. The control also
 * exposes a bindable command property.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using CalHydraConnect.Ui.Controls.Labeling;
using CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels;
using Dendrit.Labeling.Data;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.Labeling.Data.Types;
using Dendrit.Labeling.Data.Ui;
using Telerik.Windows.Controls;

namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.Views;

/// <summary>
/// Interaktionslogik für PipeTypesControl.xaml
/// </summary>
public partial class PipeTypesControl {

    /// <summary>
    /// Names the folder beside the assembly that holds shipped parameter mappings; it is static and
    /// not readonly, so any code can change it for every instance.
    /// </summary>
    public static string ParameterMappingsFolder = "ParameterTemplates";
    /// <summary>
    /// Registers EditLabelTemplateUiCommand as a dependency property so it can be bound; its
    /// default is null.
    /// </summary>
    public static readonly DependencyProperty EditLabelTemplateUiCommandProperty = DependencyProperty.Register(
        "EditLabelTemplateUiCommand", typeof(ICommand), typeof(PipeTypesControl), new PropertyMetadata(default(ICommand)));

    public PipeTypesControl() {
        InitializeComponent();
    }

    public ICommand EditLabelTemplateUiCommand {
        get => (ICommand)GetValue(EditLabelTemplateUiCommandProperty);
        set => SetValue(EditLabelTemplateUiCommandProperty, value);
    }

    private void BeschriftungsVorlagenSelectorControl_OnManageTemplatesClick(object sender, ILabelingTemplate e)
    {
        // Falls back to an empty string when the directory is null, which leaves a relative path
        // "LabelingTemplates".
        var production =
            Path.Combine(
                Path.GetDirectoryName(typeof(LabelingCtrl).Assembly.Location) ?? System.String.Empty,
                "LabelingTemplates");

        var productionTemplates = LabelingPersistence.LoadTemplatesFromDirectory<LabelingSetting>(production);

        // Throws if the DataContext is not a PipeTypesDialogViewModel.
        var user = ((PipeTypesDialogViewModel)DataContext).UserConfigurationDirectory;
        var userTemplates = LabelingPersistence.LoadTemplatesFromDirectory<LabelingSetting>(user);
        var configuration = ((PipeTypesDialogViewModel)DataContext).LabelingTemplatesConfiguration;

        // Saves only when the editor reports true, so nothing is written when the user cancels.
        if (LabelingEditors.EditTemplates(configuration, userTemplates, productionTemplates)) {
            LabelingPersistence.SaveTemplatesToDirectory(user, userTemplates);
        }
    }

    private void MappingConfigurationSelectorControl_OnManageMappingConfigsClick(object sender, IParameterMapping e)
    {
        var production =
            Path.Combine(
                Path.GetDirectoryName(typeof(LabelingCtrl).Assembly.Location) ?? System.String.Empty,
                ParameterMappingsFolder);

        var productionMappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(production);

        var user = ((PipeTypesDialogViewModel)DataContext).UserConfigurationDirectory;
        var userMappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(user);
        var configuration = ((PipeTypesDialogViewModel)DataContext).ParameterMappingConfiguration;

        // Here the configuration, not the loaded user mappings, is what gets written after a true
        // result.
        if (ParameterMappingEditors.EditTemplates(configuration, userMappings, productionMappings)) {
            ParameterMappingDataPersistence.SaveParameterMappingDataToDirectory(user, configuration);
        }
    }
}
