/*
 * Pairs a family connection with a component connection as one grid row. Only changes to
 * FamilyConnection raise notifications, for that property and for DisplayName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CalHydraConnect.Ui.Extensions;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ConnectionMappingItem : INotifyPropertyChanged
    {
        private FamilyConnectionItem _familyConnection;

        public ConnectionMappingItem(FamilyConnectionItem familyConnection, ComponentConnectionItem componentConnection)
        {
            _familyConnection = familyConnection;
            this.ComponentConnection = componentConnection;
        }

        public FamilyConnectionItem FamilyConnection
        {
            get => _familyConnection;
            set
            {
                // FamilyConnectionItem does not override Equals, so this compares references. A
                // new instance with the same values still raises notifications.
                if (Equals(value, _familyConnection)) return;
                _familyConnection = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Setting this raises no notification, so bound views do not refresh when it changes.
        /// </summary>
        public ComponentConnectionItem ComponentConnection { get; set; }

        /// <summary>
        /// Requires FamilyConnection to be set, because ToString is called on it directly.
        /// </summary>
        public string DisplayName => this.FamilyConnection.ToString();

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // A null component connection shows as "???". A null family connection shows as empty
            // quotes.
            var connString = this.ComponentConnection?.GetDisplayString() ?? "???";
            return $"'{this.FamilyConnection}' => '{connString}'";
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
