// Stand-in for Telerik UI for WPF (RadGridView and its columns and rows): WPF's DataGrid without
// the new-item row, with a SelectionChanged event of Telerik's shape.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            CanUserAddRows = false;
            CanUserDeleteRows = false;
        }

        /// <summary>Telerik's grouping panel; the stand-in has none to show.</summary>
        public bool ShowGroupPanel { get; set; }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs());
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();
    }

    public class SelectionChangeEventArgs : EventArgs
    {
    }

    /// <summary>A column that shows the value of DataMemberBinding.</summary>
    public class GridViewDataColumn : DataGridTextColumn
    {
        public BindingBase DataMemberBinding
        {
            get => Binding;
            set => Binding = value;
        }
    }

    /// <summary>A column that shows its CellTemplate.</summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
    }
}
