/*
 * Holds one component connection: id, direction, layers and name. An empty id is stored as null,
 * so later checks only need to handle null. ToString builds a key such as "A-in-x,y" from id "A",
 * direction "in" and layers x and y.
 */
using System.Linq;
using CalHydraConnect.Ui.Extensions;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class ComponentConnectionItem
    {
        public ComponentConnectionItem(string id, string direction, string[] layers, string name)
        {
            this.Id = string.IsNullOrEmpty(id) ? null : id;
            this.Direction = direction;
            this.Layers = layers;
            this.Name = name;
        }

        public string Id { get; }
        public string Direction { get; }
        public string[] Layers { get; }
        public string Name { get; }

        public string DisplayString => this.GetDisplayString();

        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Id))
            {
                // With no id the text is a fixed placeholder, whatever direction and layers hold.
                return "???";
            }

            // Null layers give an empty tail, so id "A" and direction "in" yield "A-in-".
            var laysStr = this.Layers != null ? string.Join(",", this.Layers) : string.Empty;
            return $"{this.Id}-{Direction}-{laysStr}";
        }
    }
}
