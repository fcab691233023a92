/*
 * Describes one trade: its display name from EnumTranslator, the trade value, an optional image
 * and a list of medium mappings that starts empty rather than null.
 */
namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation {
    using System.Collections.Generic;
    using System.Windows.Media;
    using Dendrit.Api.CalHydra;
    using Dendrit.Common.Utilities.Attributes;

    public class DendritTrade {
        public DendritTrade(CalHydraTrade calHydraTrade) {
            Name = EnumTranslator.GetDisplayValue(calHydraTrade);
            CalHydraTrade = calHydraTrade;
        }

        public string Name { get; set; }

        public ImageSource ImageSource { get; set; }

        public CalHydraTrade CalHydraTrade { get; set; }

        public List<DendritMediumToRevitMediaMapping> Layers { get; set; } = new List<DendritMediumToRevitMediaMapping>();
    }
}
