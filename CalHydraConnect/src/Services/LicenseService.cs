using System;
using System.IO;
using Autodesk.Revit.UI;
using Dendrit.Utils.Lic.Licensing;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// Holds the licence of the add-in for the session; without one, the main view shows only its
    /// licence tab.
    /// </summary>
    public class LicenseService
    {
        private readonly LicenseClient _licenseClient = new LicenseClient("CalHydraConnect");
        private string _message;

        public LicenseService()
        {
            RequestLicense();
        }

        public bool IsLicenseAvailable { get; private set; }

        /// <summary>
        /// Asks for the licence again and tells the user the outcome.
        /// </summary>
        public void ShowLicenseManager()
        {
            RequestLicense();
            TaskDialog.Show("CalHydraConnect", IsLicenseAvailable ? "Die Lizenz ist verfügbar." : _message);
        }

        public void ReleaseLicense()
        {
            if (IsLicenseAvailable)
            {
                _licenseClient.Release();
                IsLicenseAvailable = false;
            }
        }

        /// <summary>
        /// The folder for the user's own templates and mappings.
        /// </summary>
        public static string GetUserConfigurationDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talrovel", "CalHydraConnect");
        }

        private void RequestLicense()
        {
            IsLicenseAvailable = IsLicenseAvailable || _licenseClient.TryAcquire(out _message);
        }
    }
}
