/*
 * Names a medium mapping and holds the piping systems assigned to it, starting with an empty list.
 */
namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation {
    using System.Collections.ObjectModel;
    using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls;
    using Dendrit.Api.Upw;
    using Dendrit.Common.Utilities.Attributes;

    public class DendritMediumToRevitMediaMapping {
        public string Name { get; }
        public UpwMedium UpwMedium { get; }
        public ObservableCollection<PipingSystemStoreItem> PipingSystems { get; }

        public DendritMediumToRevitMediaMapping(UpwMedium upwMedium) {
            PipingSystems = new ObservableCollection<PipingSystemStoreItem>();
            Name = $"{upwMedium} ({EnumTranslator.GetDisplayValue(upwMedium)})";
            // The replacement covers the display text too: a medium A_B shown as C_D becomes "A-B
            // (C-D)".
            Name = Name.Replace('_', '-');
            UpwMedium = upwMedium;
        }
    }
}
