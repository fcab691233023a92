// Stand-in for the company library's licensing (Dendrit.Utils.Lic.Licensing). The licence server
// cannot be had here: this stand-in always refuses a licence.
namespace Dendrit.Utils.Lic.Licensing
{
    public class LicenseClient
    {
        public LicenseClient(string product) => Product = product;

        public string Product { get; }

        /// <summary>Asks the licence server for a licence of the product; refused here, with the reason.</summary>
        public bool TryAcquire(out string message)
        {
            message = $"Für {Product} ist keine Lizenz verfügbar: der Lizenzserver ist nicht erreichbar.";
            return false;
        }

        public void Release()
        {
        }
    }
}
