/*
 * Code-behind of the family mappings control. When the control has loaded and its data context is
 * the dialog view model, it subscribes to RequestRebind. The handler sets the data context to null
 * and back, which makes every binding below re-evaluate against the same view model.
 */
using System.Windows;
using CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    /// <summary>
    /// Interaction logic for FamilyMappingsControl.xaml
    /// </summary>
    public partial class FamilyMappingsControl
    {
        public FamilyMappingsDialogViewModel ViewModel => (FamilyMappingsDialogViewModel)this.DataContext;

        public FamilyMappingsControl()
        {
            InitializeComponent();

            Loaded += (_, __) =>
            {
                // If the data context is not the dialog view model at load time, no rebind handler
                // is attached.
                if (this.DataContext is FamilyMappingsDialogViewModel vm)
                {
                    vm.RequestRebind += () =>
                    {
                        var old = this.DataContext;
                        this.DataContext = null;
                        this.DataContext = old;
                    };
                }
            };
        }
    }
}
