/*
 * Builds a one-line label for a component connection in the form name-direction-layers. The
 * direction is looked up in the localized resources, and the layers are upper-cased and joined
 * with commas.
 */
using System.Linq;

namespace CalHydraConnect.Ui.Extensions
{
    using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

    internal static class ComponentConnectionExtensions
    {
        public static string GetDisplayString(this ComponentConnectionItem connection)
        {
            // Example: Name "V1", Direction "In" with no resource entry, and Layers ["hw","cw"]
            // give "V1-In-HW,CW". Null Layers leave an empty tail after the last hyphen.
            var layers = connection.Layers != null ? string.Join(",", connection.Layers.Select(l => l.ToUpperInvariant())) : string.Empty;
            return $"{connection.Name}-" +
                   $"{TranslateDirection(connection.Direction)}-" +
                   $"{layers}";
        }

        private static string TranslateDirection(string direction)
        {
            var translation = Properties.Resources.ResourceManager.GetString($"ConnectionDirection_{direction}", Properties.Resources.Culture);
            // A missing or empty resource entry falls back to the raw direction text.
            return string.IsNullOrEmpty(translation) ? direction : translation;
        }
    }
}
