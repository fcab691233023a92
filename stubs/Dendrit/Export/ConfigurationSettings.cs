// Stand-in for the company library (Dendrit.pdod.Export.Services): the settings of the product
// data export, set by the application at start-up.
namespace Dendrit.pdod.Export.Services
{
    public static class ConfigurationSettings
    {
        public static string BackEndUrl { get; set; }
    }
}
