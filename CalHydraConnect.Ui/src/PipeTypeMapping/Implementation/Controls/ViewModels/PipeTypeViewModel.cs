/*
 * Pairs one CalHydra pipe type with its chosen Revit pipe type, or null.
 */
namespace CalHydraConnect.Ui.PipeTypeMapping.Implementation.Controls.ViewModels {
    public sealed class PipeTypeViewModel {
        public RevitPipeType SelectedRevitPipeType { get; set; }
        public CalhydraPipeType CalhydraPipeType { get; set; }
    }
}
