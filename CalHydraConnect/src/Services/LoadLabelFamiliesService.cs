/*
 * Loads every .rfa file from a LabelingFamilies folder beside the executing assembly into the
 * active document, using one transaction per file; if the folder is missing, the call does
 * nothing.
 */
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.Services.FamilyInsertionService.FamilyDropHandler;

namespace CalHydraConnect.Services
{
    internal static class LoadLabelFamiliesService
    {
        public static void LoadLabelFamilies(UIApplication uiApplication)
        {
            var labelingFamiliesDirectory = GetLabelingFamiliesDirectory();
            if (!Directory.Exists(labelingFamiliesDirectory))
            {
                return;
            }
            // Only the top level of the folder is searched, since EnumerateFiles defaults to
            // TopDirectoryOnly.
            foreach (var labelingDocFile in Directory.EnumerateFiles(labelingFamiliesDirectory, "*.rfa"))
            {
                LoadFamily(uiApplication.ActiveUIDocument.Document, labelingDocFile);
            }
        }

        private static string GetLabelingFamiliesDirectory()
        {
            var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(assemblyDirectory, "LabelingFamilies");
        }

        private static void LoadFamily(Document document, string familyFileName)
        {
            // Each load commits on its own, so families loaded before a failing file stay in the
            // document.
            using (var trans = new Transaction(document, "Add Labeling Family"))
            {
                trans.Start();

                Family family;
                document.LoadFamily(familyFileName, new FamilyOverrideOption(), out family);
                trans.Commit();
            }
        }
    }
}
