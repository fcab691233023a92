/*
 * Pairs a component parameter with the family parameter chosen for it. A factory builds each
 * pairing with a choice list limited to family parameters whose unit matches the component
 * parameter's unit. The list starts with a not-assigned entry so the view always offers no mapping
 * as a choice. Changing the selection raises both SelectedFamilyParameter and DisplayName, because
 * DisplayName is derived from the selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CalHydraConnect.Services.Contracts.Components.Revit;
using Dendrit.Api.ComponentParameter;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ParameterMappingItem : INotifyPropertyChanged
    {
        private FamilyParameterItem? _selectedFamilyParameter;

        public ParameterMappingItem(ComponentParameterItem? componentParameter, FamilyParameterItem? selectedFamilyParameter,
            List<FamilyParameterItem> availableFamilyParameters)
        {
            _selectedFamilyParameter = selectedFamilyParameter;
            ComponentParameter = componentParameter;
            AvailableFamilyParameter = availableFamilyParameters;
        }

        public FamilyParameterItem? SelectedFamilyParameter
        {
            get => _selectedFamilyParameter;
            set
            {
                if (Equals(value, _selectedFamilyParameter)) return;
                _selectedFamilyParameter = value;
                OnPropertyChanged();
                // DisplayName has no setter of its own, so it must be raised here for the label to
                // refresh.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Replacing ComponentParameter or AvailableFamilyParameter raises no change notification.
        /// </summary>
        public ComponentParameterItem? ComponentParameter { get; set; }
        public List<FamilyParameterItem> AvailableFamilyParameter { get; set; }

        public string? DisplayName => SelectedFamilyParameter?.DisplayName;

        public event PropertyChangedEventHandler? PropertyChanged;

        public override string ToString()
        {
            return $"{ComponentParameter} => {SelectedFamilyParameter?.DisplayName}";
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal static class ParameterMappingItemFactory
    {
        public static ParameterMappingItem CreateParameterMappingItem(string? familyParameterId, ComponentParameterInfo componentParameterInfo,
            RevitFamilyParameter[] revitFamilyParameters, string talrovelUnit)
        {
            var componentParameterItem = new ComponentParameterItem(componentParameterInfo.Name, componentParameterInfo.Description, talrovelUnit);
            // Only family parameters that pass HasMatchingUnit for the component's unit are
            // offered, each wrapped by its id.
            var availableFamilyParameters = revitFamilyParameters
                .Where(revitFamilyParameter => revitFamilyParameter.HasMatchingUnit(talrovelUnit))
                .Select(revitFamilyParameter => new FamilyParameterItem(revitFamilyParameter.Id)).ToList();
            var notAssignedParameter = FamilyParameterItem.CreateNotAssignedParameter();
            // The not-assigned entry is inserted at index 0 after filtering, so it comes first. If
            // no family parameter matches, it is the only entry.
            availableFamilyParameters.Insert(0, notAssignedParameter);

            // SingleOrDefault returns null when no entry's RevitParameter equals
            // familyParameterId, and throws when more than one entry does.
            var selectedFamilyParameter = availableFamilyParameters.SingleOrDefault(p => p.RevitParameter == familyParameterId);

            return new ParameterMappingItem(componentParameterItem, selectedFamilyParameter, availableFamilyParameters);
        }
    }
}
