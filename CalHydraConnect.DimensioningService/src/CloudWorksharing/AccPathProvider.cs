/*
 * Maps a Revit document to a local file path. Cloud-hosted models get a folder under the user's
 * personal documents folder, named after the worksharing central GUID and created on demand.
 * Non-cloud models keep their own path unchanged.
 */
using System;
using System.IO;

using Autodesk.Revit.DB;

namespace CalHydraConnect.DimensioningService.CloudWorksharing
{
    public static class AccPathProvider
    {
        const string UserDocsSubFolder = "CalhydraConnect";

        public static string GetLocalRevitFullFileName(Document revitDoc)
        {
            if (revitDoc.IsModelInCloud)
            {
                var directory = GetOrCreateRevitLocalPath(revitDoc);
                // Keeps the document's own file name, so a cloud model "Model.rvt" resolves to
                // Personal\CalhydraConnect\<guid>\Model.rvt.
                var fileName = Path.GetFileName(revitDoc.PathName);

                return Path.Combine(directory, fileName);
            }
            else
                return revitDoc.PathName;

        }

        private static string GetOrCreateRevitLocalPath(Document revitDoc)
        {
            if (revitDoc.IsModelInCloud)
            {
                var myDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string guid = revitDoc.WorksharingCentralGUID.ToString();

                string revitFolder = Path.Combine(myDocs, UserDocsSubFolder, guid);

                // Creating the folder here lets callers write to the returned path at once.
                if (!Directory.Exists(revitFolder))
                    Directory.CreateDirectory(revitFolder);

                return revitFolder;
            }

            return Path.GetDirectoryName(revitDoc.PathName);
        }

    }

}
