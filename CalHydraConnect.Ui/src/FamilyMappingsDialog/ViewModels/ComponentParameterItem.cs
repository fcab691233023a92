/*
 * Holds one component parameter: id, description and unit. An empty id is stored as null, and
 * ToString then begins with just "-", because string concatenation treats null as empty.
 */
namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ComponentParameterItem
    {
        public ComponentParameterItem(string id, string description, string unit)
        {
            this.Id = string.IsNullOrEmpty(id) ? null : id;
            this.Description = description;
            this.Unit = unit;
        }

        public string Id { get; }
        public string Unit { get; }
        public string Description { get; }

        public override string ToString()
        {
            return this.Id + "-" + this.Description;
        }
    }
}
