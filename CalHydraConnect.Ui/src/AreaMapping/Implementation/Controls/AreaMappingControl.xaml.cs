/*
 * A WPF user control that receives its AreaMappingViewModel through a dependency property and
 * makes that view model its DataContext, so the control's markup binds against whatever view model
 * the host assigns.
 */
using System.Windows;
using System.Windows.Controls;
using CalHydraConnect.Ui.AreaMapping.Implementation.Controls.ViewModels;

namespace CalHydraConnect.Ui.AreaMapping.Implementation.Controls
{
    /// <summary>
    /// Interaktionslogik für AreaMappingControl.xaml
    /// </summary>
    public partial class AreaMappingControl : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AreaMappingViewModel), typeof(AreaMappingControl), new PropertyMetadata(null, OnViewModelChanged));

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AreaMappingControl)d;
            // Runs only when the value changes, so until ViewModel is first set the control keeps
            // its inherited DataContext; assigning null later sets DataContext to null locally.
            control.DataContext = control.ViewModel;
        }

        public AreaMappingViewModel ViewModel
        {
            get => (AreaMappingViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public AreaMappingControl()
        {
            InitializeComponent();
        }
    }
}
