// Stand-in for the company library (Dendrit.Labeling.Data.Ui.Views): the controls that pick a
// labeling template or a parameter mapping from a list and ask, by an event carrying the picked
// one, for the list to be managed; afterwards they read the list and the pick again.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Dendrit.Labeling.Data.Ui.Views
{
    public abstract class TemplateSelectorControl : UserControl
    {
        public static readonly DependencyProperty TemplatesProperty = DependencyProperty.Register(
            nameof(Templates), typeof(IEnumerable), typeof(TemplateSelectorControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedTemplateProperty = DependencyProperty.Register(
            nameof(SelectedTemplate), typeof(object), typeof(TemplateSelectorControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        protected TemplateSelectorControl(string label)
        {
            var comboBox = new ComboBox { MinWidth = 180 };
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Templates)) { Source = this });
            comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedTemplate)) { Source = this, Mode = BindingMode.TwoWay });
            var manageButton = new Button { Content = "Verwalten …", Margin = new Thickness(4, 0, 0, 0) };
            manageButton.Click += (_, _) =>
            {
                RaiseManageClick(SelectedTemplate);
                comboBox.Items.Refresh();
                GetBindingExpression(SelectedTemplateProperty)?.UpdateTarget();
            };
            var panel = new DockPanel();
            panel.Children.Add(new Label { Content = label, MinWidth = 150 });
            DockPanel.SetDock(manageButton, Dock.Right);
            panel.Children.Add(manageButton);
            panel.Children.Add(comboBox);
            Content = panel;
        }

        public IEnumerable Templates
        {
            get => (IEnumerable)GetValue(TemplatesProperty);
            set => SetValue(TemplatesProperty, value);
        }

        public object SelectedTemplate
        {
            get => GetValue(SelectedTemplateProperty);
            set => SetValue(SelectedTemplateProperty, value);
        }

        protected abstract void RaiseManageClick(object selected);
    }

    public class BeschriftungsVorlagenSelectorControl : TemplateSelectorControl
    {
        public BeschriftungsVorlagenSelectorControl() : base("Beschriftungsvorlage")
        {
        }

        public event EventHandler<ILabelingTemplate> ManageTemplatesClick;

        protected override void RaiseManageClick(object selected) => ManageTemplatesClick?.Invoke(this, selected as ILabelingTemplate);
    }

    public class ParameterMappingConfigurationSelectorControl : TemplateSelectorControl
    {
        public ParameterMappingConfigurationSelectorControl() : base("Parameterzuordnung")
        {
        }

        public event EventHandler<IParameterMapping> ManageMappingConfigurationsClick;

        protected override void RaiseManageClick(object selected) => ManageMappingConfigurationsClick?.Invoke(this, selected as IParameterMapping);
    }
}
