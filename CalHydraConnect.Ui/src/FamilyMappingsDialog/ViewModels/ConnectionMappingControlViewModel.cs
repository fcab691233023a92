/*
 * Drives the connection grid of one mapping row. It works directly on the row's shared list of
 * connection mappings, which also keeps family connections that are not yet assigned, in items
 * with no component connection. The grid shows only items with a component connection id whose
 * layers the trade supports. The combo boxes list every family connection in the list. A selection
 * change moves family connections between items and parks any connection it frees in such an item.
 * It then raises change notifications and tells the mapping row.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CalHydraConnect.Services.Extensions;
using Dendrit.Api.CalHydra;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ConnectionMappingControlViewModel : INotifyPropertyChanged
    {
        private readonly MappingRowViewModel _mapping;
        private readonly CalHydraTrade _trade;
        private IEnumerable<FamilyConnectionItem> _availableFamilyConnections;

        public ConnectionMappingControlViewModel(MappingRowViewModel mapping, CalHydraTrade trade)
        {
            _mapping = mapping;
            _trade = trade;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<FamilyConnectionItem> AvailableFamilyConnections
        {
            get
            {
                if (_availableFamilyConnections == null)
                {
                    // Built on first read and cached as an array sorted by display name. List
                    // changes are not reflected until UpdateConnections clears the cache. Parked
                    // items are included, so unassigned family connections stay selectable.
                    _availableFamilyConnections = this.ConnectionMappings
                        .Where(c => c.FamilyConnection != null)
                        .Select(c => c.FamilyConnection)
                        .OrderBy(fc => fc.DisplayName)
                        .ToArray();
                }

                return _availableFamilyConnections;
            }
        }

        /// <summary>
        /// The same list instance the mapping row owns, so every Add or Remove here changes the
        /// row's data.
        /// </summary>
        public List<ConnectionMappingItem> ConnectionMappings => _mapping.ConnectionMappings;

        public IEnumerable<ConnectionMappingItem> ConnectionMappingsToShow
        {
            get
            {
                // Hides parked items, which have no component connection, and connections whose
                // layers the trade does not support. The result is sorted by component connection
                // id.
                return this.ConnectionMappings
                    .Where(cm => cm.ComponentConnection != null && !string.IsNullOrEmpty(cm.ComponentConnection?.Id) && _trade.IsAnyLayerSupported(cm.ComponentConnection.Layers))
                    .OrderBy(cm => cm.ComponentConnection.Id)
                    .ToArray();
            }
        }

        public void UpdateConnections()
        {
            // The cache is cleared before notifying, so bound views that re-read the property get
            // a rebuilt list.
            this._availableFamilyConnections = null;
            this.OnPropertyChanged(nameof(AvailableFamilyConnections));
            this.OnPropertyChanged(nameof(ConnectionMappingsToShow));
        }

        public void OnFamilyConnectionSelectionChanged(ConnectionMappingItem currentRow, string idOfSelectedFamily)
        {
            // An empty selection clears the current item.
            if (string.IsNullOrEmpty(idOfSelectedFamily))
            {
                // flip current selected; a row without a family connection has nothing to park
                if (currentRow.FamilyConnection != null)
                    this.ConnectionMappings.Add(new ConnectionMappingItem(currentRow.FamilyConnection, null));
                currentRow.FamilyConnection = null;
            }
            else if (currentRow.FamilyConnection?.Id != idOfSelectedFamily)
            {
                // First throws if no item holds the selected id.
                var toSwitch = this.ConnectionMappings.First(cm => cm?.FamilyConnection?.Id == idOfSelectedFamily);
                var swFamilyConnection = toSwitch.FamilyConnection;

                // An item that is a real mapping loses the connection. A parked item keeps it
                // until it is removed below.
                if (!string.IsNullOrEmpty(toSwitch.ComponentConnection?.Id))
                {
                    toSwitch.FamilyConnection = null;
                }

                if (!string.IsNullOrEmpty(currentRow.FamilyConnection?.Id))
                    this.ConnectionMappings
                        .Add(new ConnectionMappingItem(currentRow.FamilyConnection, null));

                // Still holding it means toSwitch was a parked item, which is dropped now that its
                // connection is assigned. Example: A holds F1 and B holds F2, and F2 is picked on
                // A. B is cleared, F1 is parked, and A gets F2.
                if (toSwitch.FamilyConnection == swFamilyConnection)
                {
                    this.ConnectionMappings.Remove(toSwitch);
                }

                currentRow.FamilyConnection = swFamilyConnection;
            }

            this.OnPropertyChanged(nameof(ConnectionMappingsToShow));
            _mapping.RaiseConnectionMappingChanged();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
