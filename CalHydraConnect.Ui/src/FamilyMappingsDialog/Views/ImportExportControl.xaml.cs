namespace CalHydraConnect.Ui.FamilyMappingsDialog.Views
{
    /// <summary>
    /// Interaction logic for ImportExportControl.xaml
    /// </summary>
    public partial class ImportExportControl
    {
        public ImportExportControl()
        {
            InitializeComponent();
        }
    }
}
