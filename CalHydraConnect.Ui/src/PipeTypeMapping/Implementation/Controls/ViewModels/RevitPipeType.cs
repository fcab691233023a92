/*
 * Holds only the display text of one Revit pipe type.
 */
namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels {
    public sealed class RevitPipeType {
        public string DisplayName { get; set; }
    }
}
