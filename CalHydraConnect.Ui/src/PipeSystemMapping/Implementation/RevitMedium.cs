/*
 * Pairs a medium name with a number; both remain settable after construction.
 */
namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation {
    public class RevitMedium {
        public string Name { get; set; }
        public int No { get; set; }

        public RevitMedium(string name, int number) {
            Name = name;
            No = number;
        }
    }
}
