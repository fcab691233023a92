using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

// ReSharper disable RedundantExtendsListEntry

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    /// <summary>
    /// Interaction logic for ConnectionMappingControl.xaml
    /// </summary>
    public partial class ConnectionMappingControl
    {
        /// <summary>
        /// Set when a combo box loads and cleared when its data context changes, then set again once
        /// the rebinding is done, since a recycled combo box does not load again. Selection changes
        /// raised while a cell is being rebound are therefore ignored. One flag is shared by all
        /// combo boxes in the grid.
        /// </summary>
        private bool _isLoaded = false;
        public ConnectionMappingControlViewModel ViewModel => (ConnectionMappingControlViewModel)this.DataContext;

        public ConnectionMappingControl()
        {
            this.InitializeComponent();
        }

        private void RadComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // No added items means a pure deselection, which leaves the mapping unchanged.
            if (!_isLoaded || ViewModel == null || e.AddedItems.Count == 0)
            {
                return;
            }

            var radCombBox = (RadComboBox)sender;
            // Single throws unless the combo box sits inside exactly one RadGridView.
            var radGridView = radCombBox.GetParents().OfType<RadGridView>().Single();
            // The row comes from the grid's selection, not from the combo box.
            // CheckUpdateSelectedRows on GotFocus makes the focused combo box's row the selected
            // one.
            var currentRow = (ConnectionMappingItem)radGridView.SelectedItem;
            var selectedFamilyConnection = (FamilyConnectionItem)e.AddedItems[0];
            ViewModel.OnFamilyConnectionSelectionChanged(currentRow, selectedFamilyConnection.Id);
        }

        private void RadComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
        }

        private void RadComboBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _isLoaded = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(() => _isLoaded = true));
        }

        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            CheckUpdateSelectedRows(e);
        }

        private void CheckUpdateSelectedRows(RoutedEventArgs e)
        {
            // Walks up the visual tree to the root. The row containing the focused element becomes
            // the only selected row.
            DependencyObject control = (DependencyObject)e.OriginalSource;
            while (control != null)
            {
                control = VisualTreeHelper.GetParent(control);
                if (control is GridViewRow row)
                {
                    if (!row.IsSelected)
                    {
                        this.ConnectionGrid.SelectedItems.Clear();
                        row.IsSelected = true;
                    }
                }
            }
        }
    }
}
