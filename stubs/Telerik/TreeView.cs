// Stand-in for Telerik UI for WPF (RadTreeView, RadTreeViewItem): WPF's tree with a SelectedItems
// collection and items that know their data item, parent item and depth.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTreeView : TreeView
    {
        public RadTreeView()
        {
            SelectedItemChanged += (_, e) =>
            {
                SelectedItems.Clear();
                if (e.NewValue != null)
                {
                    SelectedItems.Add(e.NewValue);
                }
            };
        }

        /// <summary>The selected data items; WPF's tree selects one item at a time.</summary>
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;
    }

    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>The data item this container shows.</summary>
        public object Item => ItemsControlFromItemContainer(this)?.ItemContainerGenerator.ItemFromContainer(this);

        /// <summary>The item this one is nested in; null at the top level.</summary>
        public RadTreeViewItem ParentItem => ItemsControlFromItemContainer(this) as RadTreeViewItem;

        /// <summary>0 at the top level, 1 for its children, and so on.</summary>
        public int Level => ParentItem == null ? 0 : ParentItem.Level + 1;

        protected override DependencyObject GetContainerForItemOverride() => new RadTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is RadTreeViewItem;
    }
}
