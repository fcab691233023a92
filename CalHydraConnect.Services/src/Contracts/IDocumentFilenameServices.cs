using Autodesk.Revit.DB;

namespace CalHydraConnect.Services.Contracts
{
    /// <summary>
    ///   Access from CalHydraConnect to calhydra filename helper services
    /// </summary>
    public interface IDocumentFilenameServices
    {
        /// <summary>
        ///   Get the Autodesk Revit Document filename in a format compatible with CalHydra
        /// </summary>
        string GetLocalRevitFullFileName(Document revitDocument);
    }
}
