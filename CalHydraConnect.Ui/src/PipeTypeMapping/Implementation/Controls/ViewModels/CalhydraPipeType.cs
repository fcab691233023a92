/*
 * Wraps a Rohrfolge string, which DisplayName returns unchanged.
 */
namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels {
    public sealed class CalhydraPipeType {
        
        public string Rohrfolge { get; set; }
        
        public string DisplayName => Rohrfolge;
    }
}
