/*
 * Loads LabelingSetting templates from a template folder, also handing the persistence layer the
 * user configuration folder and the LabelingTemplates folder beside the add-in assembly, and
 * writes a template configuration back into a project folder.
 */
using System.IO;
using CalHydraConnect.Services;
using Dendrit.Labeling.Data.Persistence;
using Dendrit.Labeling.Data.Types;

namespace CalHydraConnect{
    public static class CcLabeling{
        public static LabelingTemplatesConfiguration LoadTemplatesData(string templatePath)
            => TemplateDataPersistence.LoadTemplateDataFromDirectory<LabelingSetting>(templatePath,
                LicenseService.GetUserConfigurationDirectory(),
                Path.Combine(Path.GetDirectoryName(typeof(CcLabeling).Assembly.Location) ?? string.Empty,
                    "LabelingTemplates"));

        public static void SaveTemplatesData(LabelingTemplatesConfiguration templatesData, string projectDirectory)
        {
            TemplateDataPersistence.SaveTemplateDataToDirectory(projectDirectory, templatesData);
        }
    }
}
