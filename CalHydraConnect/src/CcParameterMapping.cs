/*
 * Loads the parameter mappings for a Revit project folder. When that folder holds none, it is
 * first seeded from the bundled ParameterTemplates files; if it is still empty, the user
 * configuration folder and then the bundled folder are tried. The result is wrapped in a
 * ParameterMappingConfiguration, whose Templates can later be written back to a folder.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using CalHydraConnect.Services;
using Dendrit.Labeling.Data;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.Labeling.Data.Types;

namespace CalHydraConnect
{
    public static class CcParameterMapping
    {
        public static string ParameterMappingsFolder = "ParameterTemplates";

        public static ParameterMappingConfiguration LoadParameterMappingDataFromDirectory(string revitProjectDir)
        {
            // The bundled folder sits beside the add-in assembly; if the location has no directory
            // part, the empty-string fallback leaves just the relative folder name.
            var defaultDirectory = Path.Combine(Path.GetDirectoryName(typeof(CcLabeling).Assembly.Location) ?? string.Empty, ParameterMappingsFolder);
            var userDirectory = LicenseService.GetUserConfigurationDirectory();

            var mappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(revitProjectDir);
            if (!mappings.Any())
            {
                // Runs only when the project folder yielded no mappings; files of the same name
                // there are kept.
                CopyDefaultParameterMapping(revitProjectDir);
                mappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(revitProjectDir);
            }

            // The user and default folders are only tried when the project folder is still empty
            // after copying; the default folder also when there is no user folder.
            if (!mappings.Any() && !string.IsNullOrEmpty(userDirectory))
            {
                mappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(userDirectory);
            }

            if (!mappings.Any() && !string.IsNullOrEmpty(defaultDirectory))
            {
                mappings = ParameterMappingPersistence.LoadParameterMappingsFromDirectory<ParameterMappingSetting>(defaultDirectory);
            }

            return new ParameterMappingConfiguration(mappings);
        }

        public static void CopyDefaultParameterMapping(string revitProjectDir)
        {
            var templateDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ParameterMappingsFolder);
            // Only files with the .paramMapping extension are copied; if the bundled folder is
            // missing, EnumerateFiles throws DirectoryNotFoundException before anything is copied.
            foreach (var sourceFile in Directory.EnumerateFiles(templateDirectory, "*.paramMapping"))
            {
                var fileName = Path.GetFileName(sourceFile);
                var targetFile = Path.Combine(revitProjectDir, fileName);
                // Existing project files are never overwritten, so mappings edited in the project
                // survive; File.Copy without overwrite would otherwise throw on a name clash.
                if (!File.Exists(targetFile))
                {
                    File.Copy(sourceFile, targetFile);
                }
            }
        }

        public static void SaveParameterMappingDataToDirectory(ParameterMappingConfiguration parameterMappingConfiguration, string projectDirectory)
        {
            // Only the configuration's Templates are written; note that the persistence call takes
            // the folder first, the reverse of this method's parameters.
            ParameterMappingPersistence.SaveParameterMappingsToDirectory(projectDirectory, parameterMappingConfiguration.Templates);
        }
    }
}
