/*
 * Decides which layer names each CalHydra trade accepts, using a fixed table of uppercase layer
 * names per trade. It also maps a trade to its Dendrit trade text, which FamilyTreeLoader uses in
 * file and folder names.
 */
namespace CalHydraConnect.Services.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using Dendrit.Api.CalHydra;
    using Dendrit.Common.Utilities;

    public static class CalHydraTradeExtensions
    {
        /// <summary>
        /// Entries are uppercase because IsLayerSupported upper-cases the layer before the lookup;
        /// a trade with no entry here accepts only the neutral layers.
        /// </summary>
        private static readonly Dictionary<CalHydraTrade, HashSet<string>> TradeLayers = new Dictionary<CalHydraTrade, HashSet<string>>
        {
            [CalHydraTrade.PlumbingWater] = new HashSet<string>() { "KW", "WW", "ZK", "AB", "CC", "NPW", "HYDR" },
            [CalHydraTrade.Heating] = new HashSet<string> { "VL", "RL", "KVL", "KRL" },
            [CalHydraTrade.WasteWater] = new HashSet<string> { "SW", "SW_G", "RW", "RW_G", "LT", "NE", "AMW", "FT", "RWDR", "NEDR", "VAC" },
        };

        public static bool IsAnyLayerSupported(this CalHydraTrade trade, IEnumerable<string> layers)
        {
            // Returns true as soon as one layer is supported; an empty sequence gives false.
            return layers.Any(layer => trade.IsLayerSupported(layer));
        }

        public static bool IsLayerSupported(this CalHydraTrade trade, string layer)
        {
            string layerUpper = layer.ToUpper();

            // Neutral and all layers fit every trade, which covers the "Neutral" layer that
            // DendritComponentConnection makes from a single "self" or "all".
            if (layerUpper == "NEUTRAL" || layerUpper == "ALL")
            {
                return true;
            }

            // For example, Heating with "vl" becomes "VL" and is found, while PlumbingWater with
            // "VL" is not.
            if (TradeLayers.TryGetValue(trade, out HashSet<string> list) && list.Contains(layerUpper))
            {
                return true;
            }

            return false;
        }

        public static string ToDendritTrade(this CalHydraTrade trade)
        {
            return trade.GetDescription();
        }
    }
}
