// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the XAML namespace, thin subclasses
// of the WPF controls the project uses, ViewModelBase, DropPosition, the tree-walking extensions and
// the licence registration (which has nothing to register here).
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.DragDrop.Behaviors")]

namespace Telerik.Windows.Controls
{
    public class RadTabControl : TabControl
    {
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadRadioButton : RadioButton
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    /// <summary>A toggle button that shows CheckedContent when on and UncheckedContent when off.</summary>
    public class RadToggleSwitchButton : ToggleButton
    {
        public static readonly DependencyProperty CheckedContentProperty = DependencyProperty.Register(
            nameof(CheckedContent), typeof(object), typeof(RadToggleSwitchButton), new PropertyMetadata(null, (d, e) => ((RadToggleSwitchButton)d).ShowState()));

        public static readonly DependencyProperty UncheckedContentProperty = DependencyProperty.Register(
            nameof(UncheckedContent), typeof(object), typeof(RadToggleSwitchButton), new PropertyMetadata(null, (d, e) => ((RadToggleSwitchButton)d).ShowState()));

        public object CheckedContent
        {
            get => GetValue(CheckedContentProperty);
            set => SetValue(CheckedContentProperty, value);
        }

        public object UncheckedContent
        {
            get => GetValue(UncheckedContentProperty);
            set => SetValue(UncheckedContentProperty, value);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ShowState();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            ShowState();
        }

        private void ShowState() => Content = IsChecked == true ? CheckedContent : UncheckedContent;
    }

    public enum DropPosition
    {
        Before,
        Inside,
        After,
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The parents of the element in the visual tree, nearest first.</summary>
        public static IEnumerable<DependencyObject> GetParents(this DependencyObject element)
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                yield return parent;
            }
        }

        /// <summary>The nearest parent of type T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            foreach (var parent in element.GetParents())
            {
                if (parent is T match)
                {
                    return match;
                }
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
            => element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
    }
}

namespace Telerik.Licensing
{
    public static class TelerikLicensing
    {
        /// <summary>The stand-in needs no licence, so there is nothing to register.</summary>
        public static void Register()
        {
        }
    }
}
