using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    /// <summary>
    ///     Stellt einen Revit-Familien-Parameter anhand seines Namens dar.
    /// </summary>
    public class FamilyParameterItem
    {
        /// <summary>
        /// Read on each access so the label follows the current resource culture.
        /// </summary>
        private string NotAssignedLabel => Properties.Resources.FamilyMappingsNichtZugeordnet;

        public FamilyParameterItem(string revitParameter)
        {
            RevitParameter = revitParameter;
        }

        public string RevitParameter { get; set; }

        public string DisplayName
        {
            get
            {
                // Only null shows the "not assigned" label; an empty name is shown as it is.
                if (null == RevitParameter)
                {
                    return NotAssignedLabel;
                }

                return RevitParameter;
            }
        }

        /// <summary>
        ///     Erstellt ein <see cref="FamilyParameterItem" />, der anzeigt, dass kein Familienparameter zugeordnet wurde
        /// </summary>
        public static FamilyParameterItem CreateNotAssignedParameter()
        {
            // A null parameter name marks the "not assigned" entry.
            return new FamilyParameterItem(null);
        }
    }
}
