/*
 * Shows a row's parameter mappings to the view, keeping only items whose component parameter has
 * an id. The row calls UpdateParameters after rebuilding its parameter list, so the view re-reads
 * the filtered set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ParameterMappingControlViewModel : INotifyPropertyChanged
    {
        private readonly MappingRowViewModel _mapping;

        public ParameterMappingControlViewModel(MappingRowViewModel mapping)
        {
            _mapping = mapping;
        }

        /// <summary>
        /// ToArray makes a new snapshot on each read, so the view sees changes to the row's list
        /// only after PropertyChanged is raised for this property.
        /// </summary>
        public IEnumerable<ParameterMappingItem> ParameterMappingsToShow => _mapping.ParameterMappings
            .Where(pm => pm.ComponentParameter != null && !string.IsNullOrEmpty(pm.ComponentParameter?.Id)).ToArray();

        public event PropertyChangedEventHandler? PropertyChanged;

        public void UpdateParameters()
        {
            OnPropertyChanged(nameof(ParameterMappingsToShow));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
