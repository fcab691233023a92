using Autodesk.Revit.DB;
using CalHydraConnect.DimensioningService.CloudWorksharing;
using CalHydraConnect.Services.Contracts;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// File names of documents for CalHydra: cloud models get a local folder of their own.
    /// </summary>
    public class DocumentFilenameServices : IDocumentFilenameServices
    {
        public string GetLocalRevitFullFileName(Document revitDocument)
        {
            return AccPathProvider.GetLocalRevitFullFileName(revitDocument);
        }
    }
}
