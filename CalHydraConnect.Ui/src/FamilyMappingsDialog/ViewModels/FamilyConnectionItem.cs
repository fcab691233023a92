/*
 * Holds one family connection: id, assigned flow direction and medium. ToString and DisplayName
 * both join the three with hyphens. Equals is not overridden, so other code compares these items
 * by reference.
 */
namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class FamilyConnectionItem
    {
        public FamilyConnectionItem(string id, string assignedFlowDirection, string medium)
        {
            this.Id = id;
            this.AssignedFlowDirection = assignedFlowDirection;
            this.Medium = medium;
        }

        public string Id { get; }
        public string AssignedFlowDirection { get; }
        public string Medium { get; }

        public string DisplayName => ToString();

        public override string ToString()
        {
            return $"{this.Id}-{this.AssignedFlowDirection}-{this.Medium}";
        }
    }
}
