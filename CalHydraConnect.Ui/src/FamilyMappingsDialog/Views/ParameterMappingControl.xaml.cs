/*
 * Code-behind of the parameter mapping control. ViewModel casts the data context, so a context of
 * another type throws, and a null context gives null.
 */
using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    /// <summary>
    /// Interaction logic for ParameterMappingControl.xaml
    /// </summary>
    public partial class ParameterMappingControl
    {
        public ParameterMappingControl()
        {
            InitializeComponent();
        }

        public ParameterMappingControlViewModel ViewModel => (ParameterMappingControlViewModel)this.DataContext;
    }
}
