using Telerik.Windows.Controls;

namespace CalHydraConnect.Ui
{
    /// <summary>
    /// Makes the Telerik controls known before any XAML that names them is read: inside a host
    /// program the XAML reader finds the Telerik XAML namespace only in assemblies already loaded.
    /// </summary>
    public static class TelerikInitializer
    {
        /// <summary>Called once at start-up by the add-in.</summary>
        public static void Init()
        {
            LoadTelerikLibrariesWorkaround();
        }

        /// <summary>Loads the Telerik assembly; called before each InitializeComponent that needs it.</summary>
        public static void LoadTelerikLibrariesWorkaround()
        {
            _ = typeof(RadTabControl).Assembly;
        }
    }
}
