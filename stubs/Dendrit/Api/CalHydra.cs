// Stand-in for the company library (Dendrit.Api.CalHydra): the trades of the calculation program.
// The description of a trade is its id in the component catalogue and the prefix of its family tree.
using System.ComponentModel;

namespace Dendrit.Api.CalHydra
{
    public enum CalHydraTrade
    {
        [Description("Trinkwasser")]
        PlumbingWater = 0,

        [Description("Abwasser")]
        WasteWater = 1,

        [Description("Heizung")]
        Heating = 2,

        [Description("Undefiniert")]
        Undefined = -1,
    }
}
