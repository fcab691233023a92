/*
 * A WPF user control that exposes a delete command as a dependency property for the host to set.
 * It implements INotifyPropertyChanged with a SetField helper for plain field-backed properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalHydraConnect.Ui.Controls.Labeling
{
    /// <summary>
    /// Interaktionslogik für LabelingCtrl.xaml
    /// </summary>
    public partial class LabelingCtrl : UserControl, INotifyPropertyChanged
    {
        public ICommand DeleteLabelAttributesUiCommand
        {
            get { return (ICommand)GetValue(DeleteLabelAttributesUiCommandProperty); }
            set { SetValue(DeleteLabelAttributesUiCommandProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so no command is present until the host assigns one.
        /// </summary>
        public static readonly DependencyProperty DeleteLabelAttributesUiCommandProperty =
            DependencyProperty.Register("DeleteLabelAttributesUiCommand", typeof(ICommand), typeof(LabelingCtrl),
                new PropertyMetadata(null));

        public LabelingCtrl()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with the default equality comparer; an equal value returns false and raises
        /// nothing. Otherwise the field is assigned and PropertyChanged carries the calling
        /// member's name, e.g. a setter named Title raises "Title".
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
