/*
 * Holds a category name together with the array of components that belong to it. ToString returns
 * only the name, so a list that shows the item as plain text shows the category name.
 */
using System.Diagnostics;
using CalHydraConnect.Services.Contracts.Components.Dendrit;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    [DebuggerDisplay("Kategorie '{Name}': {Components.Length} items")]
    public class CategoryViewModel
    {
        public DendritComponent[] Components { get; }
        public string Name { get; }

        public CategoryViewModel(string name, DendritComponent[] components)
        {
            Name = name;
            Components = components;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
